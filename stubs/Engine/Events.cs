// Stand-in for Unity's UnityEngine.Events (not served here): UnityEvent/UnityEvent<T> with runtime listeners (AddListener) and
// persistent calls (the ones a view file sets up). Invoke runs the persistent calls, then the runtime listeners. Instantiate
// copies the persistent calls (re-pointed into the clone) but not the runtime listeners.
using System.Reflection;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    // A call set up in a view: a method by name on a target object, with an optional fixed argument.
    internal sealed class PersistentCall
    {
        public object Target;
        public string MethodName;
        public object Argument;
        public bool HasArgument;

        public void Invoke(object[] eventArgs)
        {
            if (Target is Object o && !o) return;
            var methods = Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Where(m => m.Name == MethodName).ToList();
            var args = HasArgument ? new[] { Argument } : eventArgs;
            var method = methods.FirstOrDefault(m => m.GetParameters().Length == args.Length) ?? methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (method == null) { Debug.LogError($"Persistent call target method {MethodName} not found on {Target}"); return; }
            method.Invoke(Target, method.GetParameters().Length == 0 ? null : args);
        }
    }

    [Serializable]
    public abstract class UnityEventBase
    {
        internal List<PersistentCall> _persistent = new();
        internal readonly List<Delegate> _listeners = new();

        internal void AddPersistentCall(object target, string method, object argument, bool hasArgument) =>
            _persistent.Add(new PersistentCall { Target = target, MethodName = method, Argument = argument, HasArgument = hasArgument });

        protected void AddDelegate(Delegate d) { lock (_listeners) _listeners.Add(d); }

        protected void InvokeAll(params object[] args)
        {
            foreach (var call in _persistent.ToList())
            {
                try { call.Invoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            Delegate[] listeners;
            lock (_listeners) listeners = _listeners.ToArray();
            foreach (var d in listeners)
            {
                try { d.DynamicInvoke(args); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        internal UnityEventBase CloneForInstantiate(Func<object, object> remap)
        {
            var copy = (UnityEventBase)Activator.CreateInstance(GetType(), true)!;
            copy._persistent = _persistent.Select(p => new PersistentCall
            {
                Target = remap(p.Target), MethodName = p.MethodName, Argument = remap(p.Argument), HasArgument = p.HasArgument,
            }).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }
}
