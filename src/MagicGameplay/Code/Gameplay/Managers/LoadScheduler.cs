/*
 * Unloads by destroying every root GameObject found, between the start and end unload
 * notifications, and then calls the callback. Loads a level's scene by its name and hands the
 * callback a list holding that scene.
 */
using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;

// A level: the scene that holds it
public class LevelDescriptor : ScriptableObject
{
    public string sceneName;
}

// Loads and unloads the game's scenes, and tells the game through LoadSchedulerNotifier
public class LoadScheduler : SingletonNoEdit<LoadScheduler>
{
    public bool AtLeastOnePlayerInLoadedScenes { get; set; }

    public static void UnloadAll(Action onUnloaded)
    {
        LoadSchedulerNotifier.OnUnloadStart?.Invoke();
        foreach (GameObject gameObject in FindObjectsOfType<GameObject>())
        {
            // Only roots are destroyed, since destroying a parent also destroys its children.
            if (!gameObject.transform.parent)
            {
                Destroy(gameObject);
            }
        }
        LoadSchedulerNotifier.OnUnloadEnd?.Invoke();
        onUnloaded?.Invoke();
    }

    public static void LoadScene(LevelDescriptor level, Action<List<Scene>> onLoaded, LoadSceneMode mode)
    {
        SceneManager.LoadScene(level.sceneName, mode);
        onLoaded?.Invoke(new List<Scene> { SceneManager.GetSceneByName(level.sceneName) });
    }
}
