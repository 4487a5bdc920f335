/*
 * Pauses and resumes play through static calls on a scene singleton. PauseGame sets the paused
 * flag, remembers the current time scale, drops time to pausedTimeScale when not online, and
 * notifies GameRunManager and the instance hook. ResumeGame undoes each of these steps and
 * restores the remembered scale. Both calls check IsPaused first, so a repeated call does nothing
 * until the opposite call has run.
 */
using System.Collections.Generic;
using Magic.Completion;
using Magic.Gameplay.GameRunEvents;
using MagicLoading.LoadingSystem;
using CYVATRA.MagicRoomEditor;
using Rewired;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PauseManager : SingletonNoEdit<PauseManager>
{
    #region Fields

    /// <summary>
    /// Time scale applied on an offline pause; IsTimePaused treats any scale at or below this value
    /// as paused.
    /// </summary>
    public float pausedTimeScale;
    static float oldTimeScale;

    static List<UserControllableSimple> playerControllersToEnable;
    private static bool isPaused;

    #endregion Fields

    #region Properties

    public static bool IsPaused
    {
        get { return isPaused; }
        set { isPaused = value; }
    }

    public static bool IsTimePaused
    {
        get { return Time.timeScale <= SingletonNoEdit<PauseManager>.singleton.pausedTimeScale; }
    }
    #endregion Properties

    #region Methods
    
    public static void PauseGame()
    {
        if (!IsPaused)
        {
            IsPaused = true;
            TimeManager.StopSlowMotion();
            // Captured after slow motion stops, and only on the first pause, so a repeated
            // PauseGame cannot overwrite it with the paused scale.
            oldTimeScale = TimeManager.CurrentTimeScale;
            // Online, time keeps running and only the flag and the callbacks change.
            if (!GameState.isOnline)
                TimeManager.SetTimeScale(singleton.pausedTimeScale);
       
            GameRunManager.singleton?.OnPause(true);
            singleton.Pause();

            GcCustomBehavior.EnableGC();
        }
    }

    public static void ResumeGame()
    {
       
        if (IsPaused)
        {
            InputHandlerHelper.NoInput = false;
            IsPaused = false;
            // Restored even online, where PauseGame left the scale as it was.
            TimeManager.SetTimeScale(oldTimeScale);
            GameRunManager.singleton?.OnPause(false);
            singleton.Resume();
            GcCustomBehavior.DisableGC();
        }
    }

    public static void RestartGame()
    {
        PlayerSpawner.UnspawnAllPlayers();
        // FindObjectsOfType returns only active objects, so inactive ones are not destroyed here.
        var objects = GameObject.FindObjectsOfType<GameObject>();
        
        foreach (var o in objects)
            GameObject.Destroy(o);

        SceneManager.LoadScene("SceneLoader");
    }
    
    protected virtual void Pause()
    {

    }

    protected virtual void Resume()
    {

    }

    public virtual void EnableMenuInputRule(bool enable)
    {
    }

    #endregion Methods

    public override void Awake()
    {
        base.Awake();
        // Seeds the remembered scale so that it holds a real value before the first pause.
        oldTimeScale = TimeManager.CurrentTimeScale;
    }

}
