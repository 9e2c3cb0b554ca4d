// Stand-in for Unity's Debug (with the On.UnityEngine.Debug hooks that MonoMod's HookGen makes for it), Application and
// GUIUtility (not served here). Debug.Log prints to the console (through BepInEx's "Unity Log" source).
namespace UnityEngine
{
    public static class Debug
    {
        // What Unity logs goes to the console and the log file through BepInEx's "Unity Log" source, as under BepInEx.
        private static readonly BepInEx.Logging.ManualLogSource UnityLog = BepInEx.Logging.Logger.CreateLogSource("Unity Log");

        public static void Log(object message) => On.UnityEngine.Debug.Run_Log_object(message);
        public static void LogError(object message) => Write(BepInEx.Logging.LogLevel.Error, message);
        public static void LogException(Exception exception) => Write(BepInEx.Logging.LogLevel.Error, exception);
        public static void LogException(Exception exception, Object context) => Write(BepInEx.Logging.LogLevel.Error, exception);

        internal static void Write(BepInEx.Logging.LogLevel level, object message) => UnityLog.Log(level, message is null ? "Null" : message.ToString());
    }

    public static class Application
    {
        public static bool isEditor => false;
        public static string persistentDataPath => Path.Combine(BepInEx.Paths.GameRootPath, "SaveData");

        public static event Action quitting;

        public static void OpenURL(string url) => Console.WriteLine($"[Browser] {url}");

        // Stand-in only: the host quits the game (sends OnApplicationQuit to the live behaviours, then raises quitting, as Unity does).
        public static void Quit()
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
    // Log_object_Object is kept and never run: nothing calls Debug.Log(message, context).
    public static class Debug
    {
        public delegate void orig_Log_object(object message);
        public delegate void hook_Log_object(orig_Log_object orig, object message);
        public delegate void orig_Log_object_Object(object message, global::UnityEngine.Object context);
        public delegate void hook_Log_object_Object(orig_Log_object_Object orig, object message, global::UnityEngine.Object context);

        public static event hook_Log_object Log_object;
        public static event hook_Log_object_Object Log_object_Object;

        internal static void Run_Log_object(object message)
        {
            var hooks = Log_object?.GetInvocationList() ?? [];
            Chain(hooks, hooks.Length - 1)(message);
        }

        private static orig_Log_object Chain(Delegate[] hooks, int i) =>
            i < 0 ? m => global::UnityEngine.Debug.Write(BepInEx.Logging.LogLevel.Info, m) : m => ((hook_Log_object)hooks[i])(Chain(hooks, i - 1), m);
    }
}
