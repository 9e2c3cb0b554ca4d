// Stand-in for Unity's scene management (UnityEngine.SceneManagement, not served here). Stand-in only: RegisterScene(name, build)
// lets the game stand-in register the code that builds each scene's objects. LoadScene destroys every object not marked with
// Object.DontDestroyOnLoad, sets the active scene and runs the builder.
namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name) => this.name = name;
        public string name { get; }
    }

    public static class SceneManager
    {
        private static readonly Dictionary<string, Action> Builders = new();
        private static string _active = "";

        public static void RegisterScene(string name, Action build)
        {
            lock (Builders) Builders[name] = build;
        }

        public static Scene GetActiveScene() => new(_active);

        public static void LoadScene(string sceneName)
        {
            Action build;
            lock (Builders)
                if (!Builders.TryGetValue(sceneName, out build)) throw new ArgumentException($"Scene '{sceneName}' couldn't be loaded because it has not been registered");
            EngineLoop.OnMain(() =>
            {
                foreach (var go in GameObject.LiveObjects())
                    if (go.transform.parent == null && !go._dontDestroyOnLoad) Object.DestroyImmediate(go);
                _active = sceneName;
                build();
            });
        }
    }
}
