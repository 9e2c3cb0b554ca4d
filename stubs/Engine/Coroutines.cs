// Stand-in for Unity's coroutines (not served here): Coroutine, YieldInstruction, WaitForSeconds, WaitUntil and
// CustomYieldInstruction, stepped by the frame loop after Update.
// A yielded IEnumerator runs nested and its parent waits for its end; a yielded Coroutine is waited for; `null` waits a frame.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) => _predicate = predicate;
        public override bool keepWaiting => !_predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        private static readonly List<Coroutine> All = new();
        private readonly Stack<IEnumerator> _stack = new();
        private readonly MonoBehaviour _owner;
        private float _resumeAt;
        private IEnumerator _custom;
        private Coroutine _waitFor;
        private int _lastFrame = -1;
        internal bool Done { get; private set; }

        private Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            lock (EngineLoop.Gate) { owner._coroutines.Add(c); All.Add(c); }
            // Unity checks the object's active state at once and returns null from StartCoroutine.
            // Here the check runs later in the main-loop callback, and the Coroutine already
            // returned is stopped.
            EngineLoop.OnMain(() =>
            {
                if (c.Done) return;
                if (!Object.Alive(owner) || !owner.gameObject.activeInHierarchy)
                {
                    Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                    c.Stop();
                    return;
                }
                c.Advance();
            });
            return c;
        }

        internal void Stop()
        {
            Done = true;
            lock (EngineLoop.Gate) { _owner._coroutines.Remove(this); All.Remove(this); }
        }

        // One step of every waiting coroutine whose wait is over (called by the frame loop after Update).
        internal static void StepAll()
        {
            List<Coroutine> all;
            lock (EngineLoop.Gate) all = All.ToList();
            foreach (var c in all)
            {
                if (c.Done || c._lastFrame == Time.frameCount) continue;
                // Only a destroyed owner ends a coroutine here. In Unity, deactivating the owner's
                // GameObject also stops its coroutines.
                if (!Object.Alive(c._owner)) { c.Stop(); continue; }
                if (c._resumeAt > Time.time + 1e-4f) continue;
                if (c._custom != null && c._custom.MoveNext()) continue;
                if (c._waitFor != null && !c._waitFor.Done) continue;
                c.Advance();
            }
        }

        private void Advance()
        {
            _resumeAt = 0; _custom = null; _waitFor = null;
            _lastFrame = Time.frameCount;
            while (!Done)
            {
                if (_stack.Count == 0) { Stop(); return; }
                var top = _stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, _owner); Stop(); return; }
                if (!moved) { _stack.Pop(); continue; }
                switch (top.Current)
                {
                    case WaitForSeconds w: _resumeAt = Time.time + w.m_Seconds; return;
                    case CustomYieldInstruction y: _custom = y; return;
                    case Coroutine other: _waitFor = other; return;
                    case IEnumerator nested: _stack.Push(nested); continue;
                    default: return;
                }
            }
        }
    }
}
