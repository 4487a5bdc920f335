// Stand-in for UnityEngine.SceneManagement (Unity engine, not rebuilt): one scene name kept, a load clears the scene at the end of the frame.
namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        internal Scene(string name) => this.name = name;

        public string name { get; }

        public bool IsValid() => name != null;
    }

    public static class SceneManager
    {
        internal const string DefaultScene = "SampleScene";
        internal static string activeSceneName = DefaultScene;
        internal static string pendingScene;

        public static void LoadScene(string sceneName) => pendingScene = sceneName;

        // An additive load adds nothing here: there are no scene files
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                LoadScene(sceneName);
            }
        }

        /// <summary>
        /// Valid for any non-null name, unlike Unity: loaded scenes only.
        /// </summary>
        public static Scene GetSceneByName(string name) => new Scene(name);

        public static Scene GetActiveScene() => new Scene(activeSceneName);
    }
}
