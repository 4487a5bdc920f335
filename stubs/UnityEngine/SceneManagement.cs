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
    }

    public static class SceneManager
    {
        internal const string DefaultScene = "SampleScene";
        internal static string activeSceneName = DefaultScene;
        internal static string pendingScene;

        public static void LoadScene(string sceneName) => pendingScene = sceneName;
    }
}
