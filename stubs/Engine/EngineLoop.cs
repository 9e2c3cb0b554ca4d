// Stand-in for Unity's player loop and UnitySynchronizationContext (not served here): the host calls Init() once on its main
// thread and then Frame() for each frame (posted callbacks, pending Awake/OnEnable, Start, Update, coroutines, pending Destroy,
// key presses cleared). Calls made off the main thread are queued and run there at the start of the next frame.
using System.Collections.Concurrent;

namespace UnityEngine
{
    public static class EngineLoop
    {
        internal static readonly object Gate = new();
        private static int _mainThread;
        private static readonly ConcurrentQueue<Action> Queue = new();
        private static readonly List<Behaviour> PendingStart = new();
        private static readonly List<Object> PendingDestroy = new();

        internal static bool IsMainThread => _mainThread == 0 || Environment.CurrentManagedThreadId == _mainThread;

        private static readonly EngineSynchronizationContext Context = new();

        public static void Init()
        {
            _mainThread = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        // Runs the action now on the main thread, or at the start of the next frame when called from another thread.
        internal static void OnMain(Action action)
        {
            if (IsMainThread) action();
            else Queue.Enqueue(action);
        }

        internal static void AddPendingStart(Behaviour b) { lock (Gate) if (!PendingStart.Contains(b)) PendingStart.Add(b); }

        internal static void ScheduleDestroy(Object obj) { lock (Gate) PendingDestroy.Add(obj); }

        // The thread that runs the frames is the main thread (a test runner may drive them from another thread than Init's);
        // during a frame the engine's SynchronizationContext is current.
        public static void Frame()
        {
            _mainThread = Environment.CurrentManagedThreadId;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(Context);
            try { RunFrame(); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        private static void RunFrame()
        {
            Time.Advance();
            InputSystem.Keyboard.current.BeginFrame();
            InputSystem.Mouse.current.BeginFrame();
            for (var n = Queue.Count; n > 0 && Queue.TryDequeue(out var action); n--)
            {
                try { action(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            List<Behaviour> starting;
            lock (Gate) { starting = PendingStart.ToList(); PendingStart.Clear(); }
            foreach (var b in starting)
            {
                if (b._started || !Object.Alive(b)) continue;
                if (!b._onEnableCalled) continue; // OnEnable queues it again
                b._started = true;
                Messages.Send(b, "Start");
            }
            SendToAll("Update");
            Coroutine.StepAll();
            List<Object> destroying;
            lock (Gate) { destroying = PendingDestroy.ToList(); PendingDestroy.Clear(); }
            foreach (var obj in destroying) Object.DestroyImmediate(obj);
            InputSystem.Keyboard.current.EndFrame();
            InputSystem.Mouse.current.EndFrame();
        }

        internal static void SendToAll(string message, bool startedOnly = true)
        {
            foreach (var go in GameObject.LiveObjects())
            {
                if (!go.activeInHierarchy) continue;
                foreach (var c in go.ComponentSnapshot())
                    if (c is Behaviour { _onEnableCalled: true, _destroyed: false } b && (b._started || !startedOnly) && Messages.Has(b, message))
                        Messages.Send(b, message);
            }
        }

        public static void RunFor(float seconds)
        {
            var end = Time.time + seconds - Time.deltaTime / 2;
            while (Time.time < end) Frame();
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            var end = Time.time + timeoutSeconds;
            while (!done())
            {
                if (Time.time >= end) return false;
                Frame();
            }
            return true;
        }

        private sealed class EngineSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Queue.Enqueue(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public static class Time
    {
        public static float deltaTime => 0.02f;
        public static float time => (float)timeAsDouble;
        public static double timeAsDouble { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance()
        {
            frameCount++;
            timeAsDouble = frameCount * 0.02;
        }
    }
}
