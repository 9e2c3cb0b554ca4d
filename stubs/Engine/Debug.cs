// Stand-in for Unity's Debug (with the On.UnityEngine.Debug hooks that MonoMod's HookGen makes for it), Application,
// GUIUtility and LogType (not served here). Debug.Log prints to the console (through BepInEx's "Unity Log" source).
namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        // What Unity logs goes to the console and the log file through BepInEx's "Unity Log" source, as under BepInEx.
        private static readonly BepInEx.Logging.ManualLogSource UnityLog = BepInEx.Logging.Logger.CreateLogSource("Unity Log");

        public static void Log(object message) => On.UnityEngine.Debug.Run_Log_object(message);
        public static void Log(object message, Object context) => On.UnityEngine.Debug.Run_Log_object_Object(message, context);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogError(object message, Object context) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Write(LogType.Exception, exception);

        internal static void Write(LogType type, object message)
        {
            var text = message is null ? "Null" : message.ToString();
            UnityLog.Log(type switch { LogType.Log => BepInEx.Logging.LogLevel.Info, LogType.Warning => BepInEx.Logging.LogLevel.Warning, _ => BepInEx.Logging.LogLevel.Error }, text);
        }
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static string productName => "Lethal Company";
        public static string dataPath => Path.Combine(BepInEx.Paths.GameRootPath, "Lethal Company_Data");
        public static string persistentDataPath => Path.Combine(BepInEx.Paths.GameRootPath, "SaveData");
        public static string lastOpenedURL { get; private set; }   // stand-in only: the last URL given to OpenURL

        public static event Action quitting;

        public static void OpenURL(string url)
        {
            lastOpenedURL = url;
            Console.WriteLine($"[Browser] {url}");
        }

        // Stand-in only: the host quits the game (sends OnApplicationQuit to the live behaviours, then raises quitting, as Unity does).
        public static void Quit() => Quit(0);
        public static void Quit(int exitCode)
        {
            EngineLoop.SendToAll("OnApplicationQuit", false);
            quitting?.Invoke();
        }
    }

    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = "";
    }
}

namespace On.UnityEngine
{
    // HookGen's shape for UnityEngine.Debug: orig_X / hook_X delegates and an event per method; the last hook added is outermost.
    public static class Debug
    {
        public delegate void orig_Log_object(object message);
        public delegate void hook_Log_object(orig_Log_object orig, object message);
        public delegate void orig_Log_object_Object(object message, global::UnityEngine.Object context);
        public delegate void hook_Log_object_Object(orig_Log_object_Object orig, object message, global::UnityEngine.Object context);

        private static readonly List<hook_Log_object> LogHooks = new();
        private static readonly List<hook_Log_object_Object> LogContextHooks = new();

        public static event hook_Log_object Log_object
        {
            add { lock (LogHooks) LogHooks.Add(value); }
            remove { lock (LogHooks) { var i = LogHooks.LastIndexOf(value); if (i >= 0) LogHooks.RemoveAt(i); } }
        }

        public static event hook_Log_object_Object Log_object_Object
        {
            add { lock (LogContextHooks) LogContextHooks.Add(value); }
            remove { lock (LogContextHooks) { var i = LogContextHooks.LastIndexOf(value); if (i >= 0) LogContextHooks.RemoveAt(i); } }
        }

        internal static void Run_Log_object(object message)
        {
            hook_Log_object[] hooks;
            lock (LogHooks) hooks = LogHooks.ToArray();
            Chain(hooks, hooks.Length - 1)(message);
        }

        private static orig_Log_object Chain(hook_Log_object[] hooks, int i) =>
            i < 0 ? m => global::UnityEngine.Debug.Write(global::UnityEngine.LogType.Log, m) : m => hooks[i](Chain(hooks, i - 1), m);

        internal static void Run_Log_object_Object(object message, global::UnityEngine.Object context)
        {
            hook_Log_object_Object[] hooks;
            lock (LogContextHooks) hooks = LogContextHooks.ToArray();
            Chain(hooks, hooks.Length - 1)(message, context);
        }

        private static orig_Log_object_Object Chain(hook_Log_object_Object[] hooks, int i) =>
            i < 0 ? (m, _) => global::UnityEngine.Debug.Write(global::UnityEngine.LogType.Log, m) : (m, c) => hooks[i](Chain(hooks, i - 1), m, c);
    }
}
