using UnityEngine.SceneManagement;

namespace Magic.Packages.Magicloading.Runtime.Debug
{
    // Commands of the loading package's debug console
    public static class DebugCommands
    {
        public static void ReloadAllScenes()
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
