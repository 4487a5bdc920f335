/*
 * RestartCurrentScene reloads through a debug command. BackToMainMenu unloads every scene, then
 * shows the loading screen and loads the splash scene additively. Once the splash scene has
 * loaded, it fades in, hides the loading screen and broadcasts SceneLoaded. The callbacks chain in
 * that order.
 */
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UI = Magic.UI;
/// <summary>
/// Reloads the scenes or goes back to the splash scene, loaded as an additive scene.
/// </summary>
public class TimelineLoadingSignal: MonoBehaviour
{
    public LevelDescriptor splashScene;

    public void RestartCurrentScene()
    {
        Magic.Packages.Magicloading.Runtime.Debug.DebugCommands.ReloadAllScenes();
    }

    public void BackToMainMenu()
    {
        LoadScheduler.UnloadAll(UnloadCallback);
    }

    void UnloadCallback()
    {
        // load splash scene
        if (UI.LoadingScreen.singleton)
        {
            UI.LoadingScreen.singleton.Show(0);
        }

        LoadScheduler.LoadScene(splashScene, SceneLoadedCallback, LoadSceneMode.Additive);
    }

    void SceneLoadedCallback(List<Scene> scene)
    {
        // Fades in with transition index 0.
        UI.FadeTransitionManager.singleton.DoFadeIn(0);

        if (UI.LoadingScreen.singleton)
        {
            UI.LoadingScreen.singleton.Hide();
        }

        EventManager.SendMessage((int)EventTypes.SceneLoaded);
    }
}
