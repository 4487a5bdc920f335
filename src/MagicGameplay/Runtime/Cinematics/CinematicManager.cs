/*
 * Runs cinematics through static state plus a serialized singleton that holds the camera-switching
 * and player-camera references. StartCinematic refuses to start while one is running, makes
 * players unable to lose life, broadcasts OnStartCinematic, plays the cine, subscribes
 * EndOfCinematic to its finish event and asks the camera switcher for a cut or blended transition.
 * EndOfCinematic only unsubscribes and switches the camera back; EffectiveEndCine separately
 * releases the players, broadcasts OnFinishCinematic, resets time scale and clears the running
 * flag. Fast cinematics only set the flag and send the start event. Static lists remember which
 * controllers were frozen, hidden or hidden from enemies so the matching helpers can undo exactly
 * those.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using AnimationCurve = UnityEngine.AnimationCurve;
using Camera = UnityEngine.Camera;

public class CinematicManager : SerializedSingletonMagic<CinematicManager>
{
    /// <summary>
    /// Passed through unchanged to the camera switcher by StartCinematic.
    /// </summary>
    [Serializable]
    public class EndOfCineAdditionalParameters
    {
        public bool reactivateNormalCameraMovement = true;
    }

    /// <summary>
    /// EndOfCinematic casts the sender of cutsceneFinished to this interface, so implementations
    /// must raise the event with the cine itself (or null) as sender.
    /// </summary>
    public interface ICustomCine
    {
        void Play();
        void Stop();
        event EndOfCutScene cutsceneFinished;
    }

    public delegate void EndOfCutScene(object sender);
    public ICameraSwitching cameraSwitching;

    public IPlayerCamera playerCamera;
    /// <summary>
    /// cutIn and cutOut are stored at start so that EndOfCinematic, called later, picks the return
    /// transition that matches the start call.
    /// </summary>
    static private bool cutIn;
    static private bool cutOut;
    static private bool makePlayersInvisible;
    /// <summary>
    /// Shared by normal and fast cinematics; while true, both start methods return without doing
    /// anything.
    /// </summary>
    public static bool isInCinematic;
    public static ICustomCine currentCine = null;

    //Attrib aux var
    private static List<UserControllableSimple> movableControllers;
    /// <summary>
    /// Backing lists used by the parameterless MakeAllPlayerVisibleAgain and
    /// MakeAllPlayerVisibleFromEnemies wrappers.
    /// </summary>
    private static List<UserControllableSimple> invisibleControllers;
    private static List<UserControllableSimple> invisibleFromEnemiesControllers;
    static public void StartCinematic(ICustomCine cineToLaunch, Camera CameraTarget, bool cutInParam, bool cutOutParam, float timeTransIn, float timeTransOut, AnimationCurve transitionCurveIn = null, AnimationCurve transitionCurveOut = null, bool makePlayersInvisibleParam = true, EndOfCineAdditionalParameters endOfCineAdditionalParameters = null)
    {
        // A second start while one runs is dropped, so the new cine is never played and its camera
        // is never used.
        if (isInCinematic)
        {
            return;
        }

        cutIn = cutInParam;
        cutOut = cutOutParam;
        isInCinematic = true;

        makePlayersInvisible = makePlayersInvisibleParam;
        SerializedSingletonMagic<CinematicManager>.singleton.playerCamera.StopMovementBehaviorCoroutine();
        // Makes every spawned player unable to lose life for the duration; ForceReleasePlayer sets
        // this back to true.
        for (int i = 0; i < PlayerSpawner.SpawnedPlayers.Count; i++)
        {
            PlayerSpawner.SpawnedPlayers[i].healthManager.CanLooseLife = false;
        }

        EventManager.SendMessage(EventType.OnStartCinematic);

        EffectiveStartCine(cineToLaunch);

        // Without a camera switcher the cine still plays but the view stays on the game camera;
        // cutIn picks the instant switch, which takes no transition curves.
        if (SerializedSingletonMagic<CinematicManager>.singleton.cameraSwitching != null)
        {
            if (cutIn)
            {
                SerializedSingletonMagic<CinematicManager>.singleton.cameraSwitching.SwitchFromGameToCineCut(CameraTarget, timeTransIn, timeTransOut, endOfCineAdditionalParameters: endOfCineAdditionalParameters);
            }
            else
            {
                SerializedSingletonMagic<CinematicManager>.singleton.cameraSwitching.SwitchFromGameToCine(CameraTarget, timeTransIn, timeTransOut, transitionCurveIn, transitionCurveOut, endOfCineAdditionalParameters);
            }
        }

        SerializedSingletonMagic<CinematicManager>.singleton.playerCamera.ForceRecenterOffset();
    }

    /// <summary>
    /// When a cine object is set, it is stopped, the camera is sent back and players are released.
    /// When no cine object is set, as after StartFastCinematic, only the flag is cleared, without
    /// releasing players or sending OnFinishCinematic.
    /// </summary>
    static public void StopCurrentCine()
    {
        if (isInCinematic && currentCine != null)
        {
            currentCine.Stop();
            EndOfCinematic(currentCine);
            EffectiveEndCine();
        }

        isInCinematic = false;
    }

    /// <summary>
    /// Marks a cinematic as running without a cine object, camera switch or invulnerability;
    /// StopCurrentFastCine ends it.
    /// </summary>
    static public void StartFastCinematic(bool makePlayersInvisibleParam = true)
    {
        if (isInCinematic)
        {
            return;
        }
        isInCinematic = true;
        makePlayersInvisible = makePlayersInvisibleParam;

        EventManager.SendMessage(EventType.OnStartCinematic);
    }

    /// <summary>
    /// Ends through EffectiveEndCine, which returns at once if no cinematic is running.
    /// </summary>
    static public void StopCurrentFastCine()
    {
        EffectiveEndCine();
    }

    /// <summary>
    /// currentCine is assigned before Play so that StopCurrentCine can reach the cine from then on.
    /// </summary>
    private static void EffectiveStartCine(ICustomCine cineToLaunch)
    {
        currentCine = cineToLaunch;
        cineToLaunch.Play();
        cineToLaunch.cutsceneFinished += EndOfCinematic;
    }

    /// <summary>
    /// The guard keeps a second call from releasing players and broadcasting OnFinishCinematic
    /// twice; isInCinematic is cleared last, after the event and time-scale reset.
    /// </summary>
    public static void EffectiveEndCine()
    {
        if (!isInCinematic)
        {
            return;
        }

        ForceReleasePlayer();
        SingletonNoEdit<PauseManager>.singleton.EnableMenuInputRule(false);
        EventManager.SendMessage(EventType.OnFinishCinematic);

        currentCine = null;
        TimeManager.ResetTimeScale(null);
        isInCinematic = false;
    }

    /// <summary>
    /// Skips destroyed or missing players. For each remaining player it restores life loss, moves
    /// its state machine to "NormalMovement" and sets its movement overrides.
    /// </summary>
    private static void ForceReleasePlayer()
    {
        for (int i = 0; i < PlayerSpawner.SpawnedPlayers.Count; i++)
        {
            if (PlayerSpawner.SpawnedPlayers[i])
            {
                PlayerSpawner.SpawnedPlayers[i].healthManager.CanLooseLife = true;
                PlayerSpawner.SpawnedPlayers[i].Statemachine.TransitionTo("NormalMovement");
                PlayerSpawner.SpawnedPlayers[i].movementHandler.CanPerformNormalMovement = 0;
                PlayerSpawner.SpawnedPlayers[i].movementHandler.SetCanMoveOverride(true);
            }
        }
    }

    /// <summary>
    /// Restores the players hidden into the static invisibleControllers list.
    /// </summary>
    public static void MakeAllPlayerVisibleAgain()
    {
        MakeAllPlayerVisibleAgain(ref invisibleControllers);
    }

    public static void CanSpawnPlayers(bool enable)
    {
        PlayerSpawner.CanSpawnPlayer = enable;
    }

    #region UTILITARY.... not very clean....

    /// <summary>
    /// The ref parameter shadows the static field of the same name, so the caller's list is filled.
    /// The list is cleared or created first. Only visible, player-controlled controllers are
    /// frozen. A controller returned by SetWillNeverMoveBecauseOfCinematic is recorded too, so
    /// PlayersWillMove restores it as well.
    /// </summary>
    public static void PlayersWillNeverMove(ref List<UserControllableSimple> movableControllers)
    {
        if (movableControllers == null)
        {
            movableControllers = new List<UserControllableSimple>();
        }
        else
        {
            movableControllers.Clear();
        }

        List<UserControllableSimple> controllers = PlayerSpawner.SpawnedPlayers;
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i] != null && controllers[i].IsControlledByPlayer() && controllers[i].Invisible == false)
            {
                movableControllers.Add(controllers[i]);
                UserControllableSimple recursiveUserController = controllers[i].SetWillNeverMoveBecauseOfCinematic(false);
                if (recursiveUserController != null)
                {
                    movableControllers.Add(recursiveUserController);
                }
            }
        }
    }

    /// <summary>
    /// A null list is a no-op. Each recorded controller that is still player-controlled is unfrozen
    /// by passing true, and the list is emptied so a repeated call does nothing.
    /// </summary>
    public static void PlayersWillMove(ref List<UserControllableSimple> movableControllers)
    {
        if (movableControllers == null)
        {
            return;
        }

        for (int i = 0; i < movableControllers.Count; i++)
        {
            if (movableControllers[i] != null && movableControllers[i].IsControlledByPlayer())
            {
                movableControllers[i].SetWillNeverMoveBecauseOfCinematic(true);
            }
        }
        movableControllers.Clear();
    }

    /// <summary>
    /// Records only the controllers it actually hid, so players that were already invisible stay
    /// invisible when MakeAllPlayerVisibleAgain runs.
    /// </summary>
    public static void MakeAllPlayerInvisible(ref List<UserControllableSimple> invisibleControllers)
    {
        if (invisibleControllers == null)
        {
            invisibleControllers = new List<UserControllableSimple>();
        }
        else
        {
            invisibleControllers.Clear();
        }

        List<UserControllableSimple> controllers = PlayerSpawner.SpawnedPlayers;
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i] != null && controllers[i].IsControlledByPlayer() && controllers[i].Invisible == false)
            {
                controllers[i].Invisible = true;
                invisibleControllers.Add(controllers[i]);
            }
        }
    }

    /// <summary>
    /// Transformations and controllers no longer player-controlled stay invisible. The list is not
    /// cleared. OnEndCinematic is sent only when a list exists.
    /// </summary>
    public static void MakeAllPlayerVisibleAgain(ref List<UserControllableSimple> invisibleControllers)
    {
        if (invisibleControllers != null)
        {
            for (int i = 0; i < invisibleControllers.Count; i++)
            {
                if (invisibleControllers[i] != null && !invisibleControllers[i].IsTransformation && invisibleControllers[i].IsControlledByPlayer())
                {
                    invisibleControllers[i].Invisible = false;
                }
            }

            EventManager.SendMessage(EventType.OnEndCinematic);
        }
    }

    /// <summary>
    /// Forgets the recorded hidden players without making them visible again.
    /// </summary>
    public static void ReInitVisiblePlayers()
    {
        if (invisibleControllers == null)
        {
            invisibleControllers = new List<UserControllableSimple>();
        }
        else
        {
            invisibleControllers.Clear();
        }
    }

    /// <summary>
    /// Hiding (visible false) rebuilds the list from the spawned players, joined with Union to any
    /// recorded invisible players so none is missed or added twice. Showing (visible true) restores
    /// only the recorded ones and keeps the list. OnEndCinematic is sent on every call, including
    /// when hiding.
    /// </summary>
    public static void MakeAllPlayerVisibleFromEnemies(ref List<UserControllableSimple> invisibleFromEnemiesControllers, bool visible)
    {
        if (visible == false)
        {
            if (invisibleFromEnemiesControllers == null)
            {
                invisibleFromEnemiesControllers = new List<UserControllableSimple>();
            }
            else
            {
                invisibleFromEnemiesControllers.Clear();
            }

            IEnumerable<UserControllableSimple> controllers;
            if (invisibleControllers == null || invisibleControllers.Count <= 0)
            {
                controllers = PlayerSpawner.SpawnedPlayers;
            }
            else
            {
                controllers = PlayerSpawner.SpawnedPlayers.Union(invisibleControllers);
            }
            foreach (var player in controllers)
            {
                if (player != null && player.IsControlledByPlayer())
                {
                    player.InvisibleFromEnemies = !visible;
                    invisibleFromEnemiesControllers.Add(player);
                }
            }
        }
        else if (invisibleFromEnemiesControllers != null)
        {
            foreach (var player in invisibleFromEnemiesControllers)
            {
                if (player != null && player.IsControlledByPlayer())
                {
                    player.InvisibleFromEnemies = !visible;
                }
            }
        }
        EventManager.SendMessage(EventType.OnEndCinematic);
    }
    public static void MakeAllPlayerVisibleFromEnemies(bool visible)
    {
        MakeAllPlayerVisibleFromEnemies(ref invisibleFromEnemiesControllers, visible);
    }

    #endregion

    /// <summary>
    /// Unsubscribes from the finished cine so a reused cine does not call back twice, then returns
    /// the camera with a blend or a cut according to cutOut. It does not release players or clear
    /// isInCinematic; that is EffectiveEndCine.
    /// </summary>
    public static void EndOfCinematic(object sender)
    {
        if (sender != null)
        {
            ((ICustomCine)sender).cutsceneFinished -= EndOfCinematic;
        }

        if (SerializedSingletonMagic<CinematicManager>.singleton.cameraSwitching != null)
        {
            if (!cutOut)
            {
                SerializedSingletonMagic<CinematicManager>.singleton.cameraSwitching.SwitchFromCineToGame();
            }
            else
            {
                SerializedSingletonMagic<CinematicManager>.singleton.cameraSwitching.SwitchFromCineToGameCut();
            }
        }
    }

    /// <summary>
    /// Always returns false.
    /// </summary>
    public static bool IsSkippingCine()
    {
        return false;
    }
}
