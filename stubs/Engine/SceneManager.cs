// Stand-in for Unity's scene management (UnityEngine.SceneManagement, not served here). Stand-in only: RegisterScene(name, build)
// lets the game stand-in register the code that builds each scene's objects. LoadScene destroys every object not marked with
// Object.DontDestroyOnLoad, sets the active scene and runs the builder.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name) => this.name = name;
        public string name { get; }
        public bool isLoaded => name != null;
        public bool IsValid() => name != null;
        public GameObject[] GetRootGameObjects()
        {
            var n = name;
            return GameObject.LiveObjects().Where(g => g.transform.parent == null && g.scene.name == n).ToArray();
        }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> Builders = new();
        private static string _active = "";

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;
        public static int sceneCount => 1;

        public static void RegisterScene(string name, Action build)
        {
            lock (Builders) Builders[name] = build;
        }

        public static Scene GetActiveScene() => new(_active);

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Action build;
            lock (Builders)
                if (!Builders.TryGetValue(sceneName, out build)) throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been registered");
            EngineLoop.OnMain(() => Load(sceneName, mode, build));
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            var op = new AsyncOperation();
            LoadScene(sceneName, mode);
            EngineLoop.OnMain(op.Complete);
            return op;
        }

        private static void Load(string sceneName, LoadSceneMode mode, Action build)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in GameObject.LiveObjects())
                    if (go.transform.parent == null && !go._dontDestroyOnLoad) Object.DestroyImmediate(go);
                sceneUnloaded?.Invoke(old);
                _active = sceneName;
                activeSceneChanged?.Invoke(old, GetActiveScene());
            }
            build();
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }
    }
}
