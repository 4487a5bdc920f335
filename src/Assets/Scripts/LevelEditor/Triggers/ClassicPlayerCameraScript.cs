/*
 * Moves a side-view gameplay camera rig to follow one or more players, with zoom, offset and
 * off-screen handling. Update rebuilds the followed-player list and runs off-camera timers, which
 * teleport or kill players left out of view. It also picks the multiplayer and dezoom depths, and
 * writes cameraPosTarget from a weighted player centroid plus a stick-driven offset, clamped
 * runtime offsets and weighted influence points. LateUpdate turns the gap to that target into a
 * per-axis step through the easing chosen by movementType, limited by a dead zone, follow factors,
 * movement multipliers and camera-frame corrections. It then applies everything queued in
 * movementToAddNextFrame and refreshes the viewport corners that the next frame's checks read.
 * Coroutines and static helpers act on the singleton to hold, ramp or push these values over time,
 * and InitializeCamera resets the whole state on awake, on flag changes and on the events it
 * subscribes to.
 */
using Cinemachine;
using FMODUnity;
using System;
using System.Collections;
using System.Collections.Generic;
using Magic.AudioSystem.Runtime.Emitters;
using Magic.AudioSystem.Runtime.FX;
using Magic.Helpers;
using Magic.PoolingSystem;
using Magic.UI;
using Magic.Visual;
using CYVATRA.UI;
using UnityEngine;
using UnityEngine.Rendering;


/// <summary>
/// Camera made for regular gameplay like Kid Icarus, Little Nightmare, etc.
/// </summary>
public class ClassicPlayerCamera : SerializedSingletonMagic<ClassicPlayerCamera>, IPlayerCamera, IFlagable
{
    /// <summary>
    /// Enables the dead zone in LateUpdate; it applies only while GetCamTargetInUpdate is set and
    /// railActive is off, and InitializeCamera turns it back on.
    /// </summary>
    public bool useSafeZone;
    /// <summary>
    /// Dead-zone half-width as a fraction of ViewportSize.x, further scaled by SafeZoneSizeRatio;
    /// e.g. 0.1 on a 40-unit-wide view with ratio 1 lets the target drift 4 units either side
    /// before the camera moves.
    /// </summary>
    [Range(0, 1)]
    public float minimumXFromCenter;
    /// <summary>
    /// Same dead-zone fraction for the vertical axis, measured against ViewportSize.y and
    /// SafeZoneSizeRatio.
    /// </summary>
    [Range(0, 1)]
    public float minimumYFromCenter = 20;
    /// <summary>
    /// Multiplied by ViewportSize.y, without SafeZoneSizeRatio, to give the vertical gap beyond
    /// which LateUpdate starts pulling zoomDezoomHandler back toward maxDezoomIfYFar.
    /// </summary>
    public float minimumYFromCenterDezoom = 15;
    /// <summary>
    /// Local z that zoomDezoomHandler eases toward while the target is too far vertically;
    /// speedDezoomIfYFar scales that move and speedZoomIfYFar the return to z 0.
    /// </summary>
    public float maxDezoomIfYFar = 10;
    public float speedDezoomIfYFar = 5;
    public float speedZoomIfYFar = 1;
    /// <summary>
    /// Seconds the dezoom is held, loaded into shouldDezoomIn, after the last frame that asked for
    /// it, before UpdateZoomDezoomHandler eases back.
    /// </summary>
    public float waitBeforeZoomIfYFar = 3;
    /// <summary>
    /// Hysteresis bands for the multiplayer depth offset in CheckOffScreenPlayers: a spread of at
    /// least this fraction of the view on either axis pulls back, and a spread under
    /// screenRatioMultiplayerZoom on both axes returns to the minimum offset.
    /// </summary>
    public float screenRatioMultiPlayerDezoom = 0.5f;
    public float screenRatioMultiplayerZoom = 0.25f;
    /// <summary>
    /// Per-second speeds used by UpdateMultiplayerEffects, the first when the handler must move
    /// back (z decreasing) and the second when it moves forward.
    /// </summary>
    public float multiplayerDezoomBaseSpeed = 2f;
    public float multiplayerZoomBaseSpeed = .5f;
    /// <summary>
    /// When set and a joystick was last used, the horizontal offset follows the sprite facing
    /// instead of stick input, so it stays shifted while standing still.
    /// </summary>
    public bool changeOffsetWhenNotMoving = false;
    /// <summary>
    /// Per-axis strength fed to the easing method chosen by movementType, unless
    /// OverrideCameraSpringStrength is set.
    /// </summary>
    public Vector2 springStrength = new Vector2(5, 5);
    /// <summary>
    /// Lerp rates, scaled by TimeManager.SpecialDeltaTime, for moving CurrentOffset toward the side
    /// and falling offsets, the centre offset, and the top and bottom offsets.
    /// </summary>
    public float switchOffsetSpeed = 1f;
    public float centerswitchOffsetSpeed = 1f;
    public float topBottomSwitchOffsetSpeed = 2f;
    /// <summary>
    /// Seconds vertical stick input must be held before the top or bottom offset starts; Start
    /// builds the two timers from these values.
    /// </summary>
    public float timeInSecondsForTopCamera = 1f;
    public float timeInSecondsForBottomCamera = 1f;
    /// <summary>
    /// Cap on the length of all movement queued in a frame; with 50, a step of (40, 40), length
    /// about 56.6, is scaled down to about (35.4, 35.4).
    /// </summary>
    public float cameraMaxSpeed = 50f;
    /// <summary>
    /// Target weight, before the off-camera factor, that GetCentroid eases non-farthest players
    /// toward while a camera path is in use; the farthest player eases toward 2 × (count − 1) + 1
    /// instead.
    /// </summary>
    [Tooltip("Ratio applied on player weight when camera get center of player, for player that are not farthest on camerapath")]
    public float notFarthestPlayerWeight;
    /// <summary>
    /// Rate for those weight eases, multiplied by TimeManager.SpecialDeltaTime to form a Lerp
    /// factor.
    /// </summary>
    public float changePlayerWeightSpeed = 5.25f;
    /// <summary>
    /// CameraFrameZoomHandler uses the dezoom speed and the minimum time to ease cameraZoomHandler
    /// back to z 0 once no camera frame has been active for that many seconds.
    /// </summary>
    public float cameraFrameDezoomSpeed = 1f;
    public float cameraFrameZoomSpeed = 2f;
    public float cameraFrameZoomMinTimeBeforeDezoom = 2f;
    /// <summary>
    /// When set, the DesiredFieldOfView setter converts the requested angle per camera so the
    /// horizontal extent matches a 16:9 view; otherwise the angle is copied unchanged.
    /// </summary>
    public bool aspectRatioInfluenceCameraFOV = true;

    /// <summary>
    /// Trigger overrides for multiplayer depth: a negative or NaN z offset means use the global
    /// far-apart offset, and the minimum offset is what a tight group returns to; InitializeCamera
    /// sets them to -1 and 0.
    /// </summary>
    private float multiPlayerZOffsetOverrideFromTrigger = -1;
    private float multiPlayerZMinimumOffsetOverrideFromTrigger = 0;
    private float multiPlayerDezoomSpeedOverrideFromTrigger;
    private float multiPlayerZoomSpeedOverrideFromTrigger;
    /// <summary>
    /// Fallback angle used by the DesiredFieldOfView setter when it receives zero or less;
    /// InitializeCamera fills it from the global normal camera FoV.
    /// </summary>
    private float normalDesiredFieldOfView = 0;
    public bool FilmMode { get; set; } = false;
    public bool AlwaysCenterOffset { get; set; } = false;
    /// <summary>
    /// Gates the zoom-dezoom, multiplayer, cine and camera-component local setters, which replace a
    /// lower z with the current one while it is false; the zoom-back handlers and
    /// UpdateMultiplayerEffects also need it.
    /// </summary>
    public bool CanDezoom { get; set; } = false;
    /// <summary>
    /// These flags tell the zoom setters which screen edge must stay put when the view narrows; see
    /// SetZoomDezoomLocalPosition.
    /// </summary>
    public bool BlockedLeft { get; set; } = false;
    public bool BlockedUp { get; set; } = false;
    public bool BlockedDown { get; set; } = false;
    public bool BlockedRight { get; set; } = false;
    /// <summary>
    /// Stops the stick from moving CurrentOffset; the offset is then set straight to centerOffset
    /// each frame.
    /// </summary>
    public bool BlockedJoystickMovement { get; set; } = false;
    /// <summary>
    /// Scales the dead zone and blends the easing ratio toward 1: at 1 the full dead zone applies,
    /// at 0 the dead zone vanishes and the curve is sampled at 1.
    /// </summary>
    public float SafeZoneSizeRatio { get; set; }
    /// <summary>
    /// While set, LateUpdate skips the dead zone and samples the easing curve at the target's
    /// distance as a fraction of half the view.
    /// </summary>
    public bool railActive { get; set; } = false;
    /// <summary>
    /// Points that pull cameraPosTarget toward themselves in UpdateInfluenceCameraTarget;
    /// AddInfluence keeps entries unique.
    /// </summary>
    public List<InfluenceTarget> allInfluences = new List<InfluenceTarget>();

    public float MultiPlayerZOffsetOverrideFromTrigger { get => multiPlayerZOffsetOverrideFromTrigger; set => multiPlayerZOffsetOverrideFromTrigger = value; }
    public float MultiPlayerZMinimumOffsetOverrideFromTrigger { get => multiPlayerZMinimumOffsetOverrideFromTrigger; set => multiPlayerZMinimumOffsetOverrideFromTrigger = value; }
    public float MultiPlayerDezoomSpeedOverrideFromTrigger { get => multiPlayerDezoomSpeedOverrideFromTrigger; set => multiPlayerDezoomSpeedOverrideFromTrigger = value; }
    public float MultiPlayerZoomSpeedOverrideFromTrigger { get => multiPlayerZoomSpeedOverrideFromTrigger; set => multiPlayerZoomSpeedOverrideFromTrigger = value; }

    /// <summary>
    /// Flag-selected data set; CurrentData supplies zValue, the rotation offset, the gameplay
    /// offset limit and the off-camera teleport permission.
    /// </summary>
    public CustomFlagToData allData = new CustomFlagToData();
    /// <summary>
    /// Offsets added to the player centre for each stick direction; CurrentOffset eases between
    /// them in UpdateNormalBehaviorCameraTarget.
    /// </summary>
    public Vector2 centerOffset = Vector3.zero;
    public Vector2 leftOffset = Vector3.left;
    public Vector2 rightOffset = Vector3.right;
    public Vector2 topOffset = Vector3.up;
    public Vector2 bottomOffset = Vector3.down;
    public Vector2 fallingOffset = Vector3.zero;

    /// <summary>
    /// Chooses the easing helper used by GetNextHorizontalMove and GetNextVerticalMove.
    /// </summary>
    public MovementType movementType;
    /// <summary>
    /// Speed curves sampled by the easing helpers at a 0–1 ratio; X and Y serve the horizontal and
    /// vertical moves and Z the depth moves in GetZNextMove.
    /// </summary>
    public AnimationCurve speedDependingOnDistX;
    public AnimationCurve speedDependingOnDistY;
    public AnimationCurve speedDependingOnDistZ;

    /// <summary>
    /// Per-axis follow factors multiplied into each LateUpdate step; 0 freezes that axis, 1 follows
    /// fully, and LerpFollowXToFull and LerpFollowYToFull bring them back to 1.
    /// </summary>
    [HideInInspector] public float followX = 1f;
    private float followY = 1f;
    private const float normalFollowXValue = 1f;
    private const float normalFollowYValue = 1f;

    /// <summary>
    /// Last angle accepted by the DesiredFieldOfView setter; Update writes it back through the
    /// setter on each unpaused frame so all cameras are refreshed for the current aspect.
    /// </summary>
    private float desiredFieldOfView = 0; //0 = use scriptable
    /// <summary>
    /// Raw teleport switch; the public getters also require the current data to allow teleporting.
    /// </summary>
    private bool teleportOffCamPlayers;
    private bool updateWhenGameInPause = false;
    private bool canTakeInterpolateTriggerDuringCine;
    private bool canTakeCameraFrameDuringCine;
    /// <summary>
    /// When false, Update skips the offset and target logic and LateUpdate skips the follow step,
    /// but movement queued by other code is still applied.
    /// </summary>
    private bool enabledMovementBehavior = true;

    /// <summary>
    /// Extra post-process volumes that ChangeAdditionnalVolume and ResetAdditionnalVolume swap and
    /// blend by index.
    /// </summary>
    public VolumeAndData[] additionalVolumes;

    /// <summary>
    /// Point the rig should reach, written in Update and by SetCamTarget and read in LateUpdate;
    /// the copy taken before influences is returned by GetCamTargetBeforeInfluence.
    /// </summary>
    private Vector3 cameraPosTarget;
    private Vector3 cameraPosTargetBeforeInfluence;

    /// <summary>
    /// Transforms whose local z is eased for the vertical-distance dezoom and for the camera-frame
    /// zoom respectively; InitializeCamera zeroes both.
    /// </summary>
    public Transform zoomDezoomHandler;
    public Transform cameraZoomHandler;
    public Volume volume;
    public CinemachineVirtualCamera virtualCam;

    /// <summary>
    /// Transform whose local z holds the multiplayer pull-back; normalMultiPlayerHandlerPosition is
    /// the rest position it is measured from.
    /// </summary>
    public Transform multiPlayerEffectsHandler;
    private Vector3 normalMultiPlayerHandlerPosition = Vector3.zero;
    private OffsetDirection currentOffsetDirection = OffsetDirection.center;
    /// <summary>
    /// Rest z of the rig, read in Awake and replaced from the current data in InitializeCamera; the
    /// zoom ratios divide by its absolute value.
    /// </summary>
    private float normalZValue = -45f;
    /// <summary>
    /// Per-axis factors applied to every normal-follow step; the ChangeAllMovementMultiplier
    /// coroutines ramp them and BugCheck restores an axis left at 0.1 or below.
    /// </summary>
    private Vector2 allMovementMultiplier = Vector2.one;
    /// <summary>
    /// Movement accumulated during the frame by LateUpdate, AddCameraMovement and the movement
    /// coroutines, applied and cleared in ApplyCurrentFrameForces.
    /// </summary>
    private Vector2 movementToAddNextFrame = Vector2.zero;
    /// <summary>
    /// Per-axis velocity state for the Damp and CustomSpring easings; InitializeCamera zeroes it.
    /// </summary>
    private Vector2 camVelocity = Vector2.zero;

    /// <summary>
    /// Handles of running coroutines so a new request can stop the previous one; the multiplier
    /// handles are nulled when their coroutine finishes, which IsMovementChangeRunning relies on.
    /// </summary>
    private Coroutine changeAllMovementX;
    private Coroutine changeAllMovementY;
    private Coroutine changeEnabledMovement;
    private Coroutine changeTeleportOffCamPlayers;
    private Coroutine blockCameraTo;

    /// <summary>
    /// Set by UpdateNormalBehaviorCameraTarget while vertical input holds a timer; Update clears
    /// them first and stops any timer not held this frame, so releasing the stick restarts the
    /// delay.
    /// </summary>
    private bool shouldKeepTopTimer;
    private bool shouldKeepBottomTimer;
    private MagicTimer topOffsetTimer;
    private MagicTimer bottomOffsetTimer;

    /// <summary>
    /// Depth the multiplayer handler should sit back, chosen in CheckOffScreenPlayers and consumed
    /// by UpdateMultiplayerEffects.
    /// </summary>
    private float multiPlayerZOffset = 0;
    /// <summary>
    /// Living, visible players the camera follows, rebuilt by GetPlayerTargets; stays null until
    /// the first rebuild.
    /// </summary>
    private List<UserControllableSimple> targetControllers;
    private CameraSwitching cameraSwitching;

    public Camera cameraComp;
    public Camera cameraCompPlayground;
    public Camera foregroundCam;
    public Camera uiCam;
    /// <summary>
    /// Cameras whose field of view the DesiredFieldOfView setter rewrites; the setter reads each
    /// entry without a null check, so none may be null.
    /// </summary>
    public Camera[] allGameplayCamera;

    public Camera CameraComp { get { return cameraComp; } set { cameraComp = value; } }
    public Camera CameraCompPlayground { get { return cameraCompPlayground; } set { cameraCompPlayground = value; } }
    public Camera ForegroundCam { get { return foregroundCam; } set { foregroundCam = value; } }
    public Camera UiCam { get { return uiCam; } set { uiCam = value; } }
    public Volume PostProcessVolume { get { return volume; } set { volume = value; } }
    public float NormalDesiredFieldOfView { get => normalDesiredFieldOfView; set => normalDesiredFieldOfView = value; }

    /// <summary>
    /// Player given the heaviest weight in GetCentroid and exempt from off-camera handling unless
    /// CameraTeleportEvenFirstPlayerOff is set.
    /// </summary>
    public UserControllableSimple farthestTargetController { get; set; }
    /// <summary>
    /// When set, Update rebuilds the player list, lets the normal behaviour write cameraPosTarget
    /// and applies influences; InitializeCamera sets both.
    /// </summary>
    public bool GetPlayersInUpdate { get; set; } = false;
    public bool GetCamTargetInUpdate { get; set; } = false;
    /// <summary>
    /// Seconds since the last active camera frame, counted by CameraFrameZoomHandler.
    /// </summary>
    float timeSinceNoFrames = 0;
    /// <summary>
    /// Decremented by Time.deltaTime in UpdateCanInfluence while positive, so it can end slightly
    /// below zero.
    /// </summary>
    public float influenceCooldown { get; set; }

    /// <summary>
    /// Off-camera rules: whether the farthest player is also tracked, whether an expired player
    /// dies rather than teleports, whether checks are skipped (which also empties the list), and
    /// how many seconds out of view are allowed.
    /// </summary>
    public bool CameraTeleportEvenFirstPlayerOff { get; set; }
    public bool PlayerOffCamAreKilled { get; set; } = false;
    public bool NoOffCamCheck { get; set; } = false;
    public float MaxTimeOffCam { get; set; }

    /// <summary>
    /// Offset set up in triggers or script for restricted scenes
    /// </summary>
    public Vector3 RuntimeOffset { get; set; } = Vector3.zero;
    /// <summary>
    /// The three runtime offsets are summed and clamped per axis by GetEffectiveRuntimeOffset;
    /// RuntimeOffset.z alone also drives the dezoom handler in LateUpdate.
    /// </summary>
    public Vector3 RuntimeOffset2 { get; set; } = Vector3.zero; //Can be needed for pvp modes
    public Vector3 RuntimeOffset3 { get; set; } = Vector3.zero; //Can be needed for pvp modes

    public Transform toolAndCineOffsetHandler;

    /// <summary>
    /// When set, the easing uses OverrideCameraSpringStrengthValue per axis instead of
    /// springStrength.
    /// </summary>
    public bool OverrideCameraSpringStrength { get; set; } = false;
    public Vector2 OverrideCameraSpringStrengthValue { get; set; } = Vector2.zero;

    /// <summary>
    /// Does this script still constraint the camera during cinematic
    /// </summary>
    public bool CanTakeInterpolateTriggerDuringCine
    {
        get
        {
            //If not in cine, return true, because you CAN ALWAYS USE interpolate during non-cine
            return !CinematicManager.isInCinematic || canTakeInterpolateTriggerDuringCine;
        }
        set
        {
            canTakeInterpolateTriggerDuringCine = value;
        }
    }
    /// <summary>
    /// Does this script still constraint the camera during cinematic
    /// </summary>
    public bool CanTakeCameraFrameDuringCine
    {
        get
        {
            //if not in cine return true, because you CAN ALWAYS USE camera frame not in cine
            return !CinematicManager.isInCinematic || canTakeCameraFrameDuringCine;
        }
        set
        {
            canTakeCameraFrameDuringCine = value;
        }
    }
    /// <summary>
    /// Variable getter only to keep the real value of CanTake[...] without taking into account if in cine or not
    /// </summary>
    public bool RealCanTakeInterpolateTriggerDuringCine
    {
        get
        {
            return canTakeInterpolateTriggerDuringCine;
        }
    }
    /// <summary>
    /// same as RealCanTakeInterpolateTriggerDuringCine
    /// </summary>
    public bool RealCanTakeCameraFrameDuringCine
    {
        get
        {
            return canTakeCameraFrameDuringCine;
        }
    }

    /// <summary>
    /// Design wants triggers to be able to disable teleportation of off cam players and not being on scriptable object where values are set once and don't change
    /// </summary>
    public bool TeleportOffCamPlayers
    {
        // Teleporting happens only when both the runtime switch and the current data allow it.
        get { return teleportOffCamPlayers && allData.CurrentData.canTeleportOffCamPlayers; }
        set
        {
            // Turning teleport off empties the off-camera list and destroys its warning icons, so
            // timers start from zero when it is turned back on.
            if (value == false)
            {
                ClearPlayerOffCamList();
            }
            teleportOffCamPlayers = value;
        }
    }
    /// <summary>
    /// Same getter, but the setter leaves the off-camera list and its timers untouched.
    /// </summary>
    public bool TeleportOffCamPlayersNoClear
    {
        get { return teleportOffCamPlayers && allData.CurrentData.canTeleportOffCamPlayers; }
        set
        {
            teleportOffCamPlayers = value;
        }
    }

    private Vector2 CenterOffset
    {
        get
        {
            // Under the reverse-gravity rule the centre offset is mirrored vertically, e.g. (0, 2)
            // becomes (0, -2); only code reading this property sees the mirror, the field itself
            // is unchanged.
            if (SingletonNoEdit<SpecialRules>.singleton.IsRuleActive(SpecialRules.RuleType.ReverseGravitySpecialRule))
            {
                Vector2 newCenterOffset = centerOffset;
                newCenterOffset.y *= -1;
                return newCenterOffset;
            }
            else
            {
                return centerOffset;
            }
        }
    }

    public float FollowX
    {
        get => followX;
        set
        {
            // Writing the factor directly cancels any running lerp so the new value is not
            // overwritten next frame.
            startedLerpFollowX = false;
            followX = value;
        }
    }
    public float FollowY
    {
        get => followY;
        set
        {
            startedLerpFollowY = false;
            followY = value;
        }
    }

    public float DesiredFieldOfView
    {
        get => desiredFieldOfView;
        set
        {
            // Outside play mode the setter does nothing, so the stored angle is not changed
            // either.
            if (UnityEngine.Application.isPlaying)
            {
                // Zero or negative requests fall back to NormalDesiredFieldOfView.
                if (value <= 0)
                {
                    desiredFieldOfView = NormalDesiredFieldOfView;
                }
                else
                {
                    desiredFieldOfView = value;
                }
                if (aspectRatioInfluenceCameraFOV)
                {
                    // Each camera gets its own converted angle because the conversion depends on
                    // its pixel aspect; the virtual camera uses the playground camera's.
                    float effectiveFoV = FromDesiredFovToEffectiveFov(desiredFieldOfView, cameraCompPlayground);
                    if (virtualCam)
                    {
                        virtualCam.m_Lens.FieldOfView = effectiveFoV;
                    }
                    for (int i = 0; i < allGameplayCamera.Length; i++)
                    {
                        allGameplayCamera[i].fieldOfView = FromDesiredFovToEffectiveFov(desiredFieldOfView, allGameplayCamera[i]);
                    }
                }
                else
                {
                    if (virtualCam)
                    {
                        virtualCam.m_Lens.FieldOfView = desiredFieldOfView;
                    }
                    for (int i = 0; i < allGameplayCamera.Length; i++)
                    {
                        allGameplayCamera[i].fieldOfView = desiredFieldOfView;
                    }
                }
            }
        }
    }

    public bool EnabledMovementBehavior
    {
        get => enabledMovementBehavior;
        set
        {
            // Re-enabling snaps the target to the current position so the first step afterwards is
            // zero instead of a jump toward an old target.
            if (value == true && enabledMovementBehavior == false)
            {
                cameraPosTarget = transform.position;
            }
            enabledMovementBehavior = value;
        }
    }
    public bool UpdateWhenGameInPause { get => updateWhenGameInPause; set => updateWhenGameInPause = value; }
    public Vector3 CurrentOffset { get; set; }
    public AudioListener AudioListener { get; set; }
    /// <summary>
    /// While true, ChangeAllMovementMultiplier ignores requests that are not high priority.
    /// </summary>
    private bool lastChangeWasHighPrio { get; set; }
    /// <summary>
    /// Raised by AspectCheck when the main camera's aspect differs from the previous frame.
    /// </summary>
    public System.Action OnCameraAspectChanged { get; set; }
    /// <summary>
    /// World-space corners and size of the visible area on the gameplay plane, refreshed at the end
    /// of LateUpdate and read by the off-camera, safe-zone and zoom code.
    /// </summary>
    public Vector2 ViewportBottomLeft { get; set; }
    public Vector2 ViewportBottomRight { get; set; }
    public Vector2 ViewportUpLeft { get; set; }
    public Vector2 ViewportUpRight { get; set; }
    public Vector2 ViewportSize { get; set; }

    /// <summary>
    /// Registers this rig and the scene's CameraSwitching in MainCamera, records the rest z, and
    /// runs InitializeCamera before Start, while the off-camera list is still null.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        if (!cameraSwitching)
        {
            cameraSwitching = FindObjectOfType<CameraSwitching>();
        }
        MainCamera.Cam = this;
        MainCamera.camSwitching = cameraSwitching;

        normalZValue = transform.localPosition.z;
        AudioListener = GetComponentInChildren<AudioListener>();
        InitializeCamera();
        // The ratio handler is set up from the main camera after the initial reset.
        SingletonScriptableObject<CameraRatioHandler>.Instance.Init(cameraComp);
        // The virtual camera is looked up only after InitializeCamera, so that first reset's FoV
        // write uses whatever the inspector assigned.
        if (virtualCam == null)
        {
            virtualCam = GetComponentInChildren<CinemachineVirtualCamera>();
        }

    }
    /// <summary>
    /// InitializeCamera runs again on a network connection request and whenever an unload finishes;
    /// OnDisable removes both subscriptions so a disabled rig is not reset.
    /// </summary>
    public void OnEnable()
    {
        EventManager.AddListener(EventMessages.IS_REQUESTING_CONNECT_TO_NETWORK, InitializeCamera);
        Magic.Packages.MagicLoading.Runtime.Loading.LoadSchedulerNotifier.OnUnloadEnd += InitializeCamera;
    }
    public void OnDisable()
    {
        EventManager.RemoveListener(EventMessages.IS_REQUESTING_CONNECT_TO_NETWORK, InitializeCamera);
        Magic.Packages.MagicLoading.Runtime.Loading.LoadSchedulerNotifier.OnUnloadEnd -= InitializeCamera;
    }

    /// <summary>
    /// Start creates the off-camera and weight lists; code that uses playersAndTimeOffCamera
    /// without a null check, like CheckOffScreenPlayers, needs Start to have run.
    /// </summary>
    public void Start()
    {
        playersAndTimeOffCamera = new List<PlayerAndTimeOffCamera>();
        currentTargetsAndWeight = new List<TargetAndWeight>();
        CurrentOffset = (Vector3)centerOffset;
        // Timers are created with the top and bottom delays read at this moment.
        topOffsetTimer = MagicTimer.Init(this, timeInSecondsForTopCamera);
        bottomOffsetTimer = MagicTimer.Init(this, timeInSecondsForBottomCamera);
        cameraComp.transform.localPosition = Vector3.zero;
        followX = 1;
        followY = 1;
        EnabledMovementBehavior = true;
    }

    /// <summary>
    /// OFF_CAM_PLAYER_WEIGHT_MALUS is the weight factor for an off-camera player, where 0 removes
    /// its pull, and also the start value BugCheck ramps from; MIN_CAM_DISTANCE_TO_COLLIDER (0.1)
    /// is both the stick dead zone and BugCheck's multiplier threshold.
    /// </summary>
    private const float OFF_CAM_PLAYER_WEIGHT_MALUS = 0;
    private const float MIN_CAM_FORCE = 0.05f;
    private const float MIN_CAM_DISTANCE_TO_COLLIDER = 0.1f;
    /// <summary>
    /// Direction of the last applied movement; the falling offset only starts once the camera is
    /// already moving down, with y below -0.1 here.
    /// </summary>
    private Vector2 lastNormalizedMovement = new Vector2(0,0);
    /// <summary>
    /// Target used in the previous LateUpdate; zero after InitializeCamera, which makes the next
    /// LateUpdate skip the follow step once.
    /// </summary>
    private Vector3 lastCameraTarget = new Vector3(0, 0);
    /// <summary>
    /// Seconds left before the vertical-distance dezoom may ease back; reloaded on every frame the
    /// dezoom is wanted.
    /// </summary>
    private float shouldDezoomIn = 0;
    /// <summary>
    /// Aspect seen in the previous frame; starting at 0 makes AspectCheck raise the event on the
    /// first frame.
    /// </summary>
    private float lastAspect;

    public void OnDrawGizmos()
    {
    }

    /// <summary>
    /// Per-frame order matters: player list first, then off-camera and depth handlers, then the
    /// target; LateUpdate then moves toward the target computed here.
    /// </summary>
    public void Update()
    {
        if (!UpdateWhenGameInPause)
        {
            // Unless UpdateWhenGameInPause is set, a paused game or edit mode skips the whole
            // frame, including timers and the FoV refresh.
            if (PauseManager.IsPaused || !UnityEngine.Application.isPlaying)
            {
                return;
            }
        }

        DesiredFieldOfView = DesiredFieldOfView; //use desired field of view setter to override body;
        // Cleared here and set again by the offset logic while vertical input is held; read below
        // to stop timers that were not held.
        shouldKeepTopTimer = false;
        shouldKeepBottomTimer = false;

        // True only when the list already exists and was empty last frame; while the list is still
        // null it is false, so the snap below happens when a created, empty list gains players.
        bool firstGetTarget = targetControllers != null && targetControllers.Count <= 0;

        if (GetPlayersInUpdate)
        {
            GetPlayerTargets();
        }



        if (targetControllers != null && targetControllers.Count > 0)
        {
            if (firstGetTarget)
            {
                // Snaps the rig to the first player's x and y: StartCoroutine runs BlockPositionTo
                // up to its first yield, so SetPosition happens now and StopBlockPosition ends the
                // pin at once.
                BlockCameraPositionTo(new Vector3(targetControllers[0].movementHandler.GetPosition().x, targetControllers[0].movementHandler.GetPosition().y, GetPosition().z), false);
                StopBlockPosition();
            }
            // These run in this order so the multiplayer depth chosen by CheckOffScreenPlayers is
            // applied in the same frame.
            CheckOffScreenPlayers();
            UpdateMultiplayerEffects();
            UpdateZoomDezoomHandler();
            CameraFrameZoomHandler();
            if (EnabledMovementBehavior)
            {
                //Update Normal Behavior camera, then cine influence that has priority above it on target pos
                UpdateNormalBehaviorCameraTarget(GetCamTargetInUpdate);
                if (GetCamTargetInUpdate)
                {
                    UpdateInfluenceCameraTarget();
                }
            }

        }
        else
        {
            // With no one to follow, stale records are still cleaned so warning icons of dead or
            // removed players go away.
            CleanPlayerOffCamList();
        }

        if (EnabledMovementBehavior)
        {
            // A timer not held this frame is stopped so the next press waits the full delay again.
            if (!shouldKeepBottomTimer && bottomOffsetTimer.IsTimerStarted())
            {
                bottomOffsetTimer.StopTimer();
            }
            if (!shouldKeepTopTimer && topOffsetTimer.IsTimerStarted())
            {
                topOffsetTimer.StopTimer();
            }
            // Follow factors only ramp back while movement is enabled.
            UpdateLerpFollow();
        }

        // These checks run whether or not any player is followed.
        UpdateCanInfluence();
        BugCheck();
        AspectCheck();

        UIcamCopyParams();
    }

    private void UIcamCopyParams()
    {
        if (UiCam)
        {
            // Keeps the UI camera's angle equal to the playground camera's so overlays line up.
            UiCam.fieldOfView = cameraCompPlayground.fieldOfView;
        }
    }

    private void AspectCheck()
    {
        // Exact float comparison: any change in aspect raises the event once, then lastAspect
        // catches up.
        if (cameraComp.aspect != lastAspect)
        {
            OnCameraAspectChanged?.Invoke();
        }
        lastAspect = cameraComp.aspect;
    }

    private void BugCheck()
    {
        // Outside cinematics, an axis multiplier at or below 0.1 with no ramp running is ramped
        // from 0 to 1 over 2 seconds; the high-priority flag is cleared first so the request is
        // accepted.
        if (!CinematicManager.isInCinematic)
        {
            if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.GetAllMovementMultiplier().y <= MIN_CAM_DISTANCE_TO_COLLIDER && !IsMovementChangeRunning(AllMov.y))
            {
                if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio)
                    SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio = false;
                ChangeAllMovementMultiplier(OFF_CAM_PLAYER_WEIGHT_MALUS, 1, 2, AllMov.y);
            }
            if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.GetAllMovementMultiplier().x <= MIN_CAM_DISTANCE_TO_COLLIDER && !IsMovementChangeRunning(AllMov.x))
            {
                if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio)
                    SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio = false;
                ChangeAllMovementMultiplier(OFF_CAM_PLAYER_WEIGHT_MALUS, 1, 2, AllMov.x);
            }
        }
    }

    /// <summary>
    /// Counts influenceCooldown down with Time.deltaTime, while most timers here use
    /// TimeManager.SpecialDeltaTime.
    /// </summary>
    private void UpdateCanInfluence()
    {
        if (influenceCooldown > 0)
        {
            influenceCooldown -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Moves the rig at once and keeps z: the target is set so LateUpdate does not pull back, and
    /// the block coroutine's first pass sets the position before it is stopped.
    /// </summary>
    public void TeleportCamTo(Vector2 pos)
    {
        Vector3 pos3 = new Vector3(pos.x, pos.y, GetPosition().z);
        SetCamTarget(pos3);
        BlockCameraPositionTo(pos3, false);
        StopBlockPosition();
    }

    /// <summary>
    /// Computes CurrentOffset from the first player's input and state and, when asked, writes
    /// cameraPosTarget as centre + offset + clamped runtime offset with the rig's own z.
    /// </summary>
    private void UpdateNormalBehaviorCameraTarget(bool changeCamPosTarget = true)
    {
        float xSpeed = 0;
        float ySpeed = 0;

        int nb = 1;

        // Reads the stored player weights without updating them, since computeWeight is false.
        Vector3 center = GetCenterOfPlayers(true, false, false);
        //Player can move the offset, so can modifyy cameraPosTarget and has priority above other effect which can modify cameraPosTarget

        if (nb != 0 && !targetControllers[0].Statemachine.IsStateActive("GodMode") && !targetControllers[0].Statemachine.IsStateActive("Freeze"))
        {
            // Only joystick input moves the offset; with other devices CurrentOffset ends up at
            // centerOffset this frame.
            var isStickUsed = InputVisual.GetLastActiveControllerType(targetControllers[0].PlayerInput) == Rewired.ControllerType.Joystick;
            if (changeOffsetWhenNotMoving & isStickUsed)
            {
                // Uses the sprite direction in place of horizontal input.
                xSpeed = targetControllers[0].uturnHandler.GetSpriteDirection();
            }
            else
            {
                // Input reads as zero while time is paused, so the offset eases back to centre.
                xSpeed = PauseManager.IsTimePaused ? 0f : targetControllers[0].inputHandler.GenericData.Horizontal;
            }


            ySpeed = PauseManager.IsTimePaused ? 0f : targetControllers[0].inputHandler.GenericData.Vertical;
            // For non-joystick devices the offset is zeroed here and then replaced by centerOffset
            // in the else branch below.
            if (!isStickUsed)
            {
                CurrentOffset = Vector2.zero;
            }
            // Offset changes need a joystick, AlwaysCenterOffset off and joystick movement not
            // blocked; otherwise the offset is set straight to centerOffset.
            if (targetControllers.Count > 0 && AlwaysCenterOffset == false && isStickUsed && !BlockedJoystickMovement)
            {

                // Vertical input wins when it dominates horizontal input and the player is
                // grounded.
                if (Mathf.Abs(ySpeed) > Mathf.Abs(xSpeed) && targetControllers[0].movementHandler.GetIsGrounded())
                {
                    // Inside the 0.1 dead zone the offset drifts to centre; at a rate of 1 and 60
                    // fps each frame closes about 1.7 % of the remaining gap.
                    if (Mathf.Abs(ySpeed) < MIN_CAM_DISTANCE_TO_COLLIDER)
                    {
                        CurrentOffset = Vector3.Lerp(CurrentOffset, centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
                    }
                    else
                    {
                        // Pushing down (-1) or up (+1) must be held past its timer before the
                        // bottom or top offset applies; until then the offset eases to centre.
                        int signDirectionPos = (int)Mathf.Sign(ySpeed);
                        switch (signDirectionPos)
                        {
                            case -1:
                                // The first held frame starts the timer; shouldKeepBottomTimer
                                // keeps it alive and Update stops it once input is released.
                                if (!bottomOffsetTimer.IsTimerStarted())
                                {
                                    bottomOffsetTimer.ResetTimer();
                                }
                                else if (bottomOffsetTimer.IsElapsed())
                                {
                                    if (currentOffsetDirection != OffsetDirection.bottom)
                                    {
                                        currentOffsetDirection = OffsetDirection.bottom;
                                    }
                                    CurrentOffset = Vector3.Lerp(CurrentOffset, bottomOffset, topBottomSwitchOffsetSpeed * TimeManager.SpecialDeltaTime);
                                }
                                else
                                {
                                    CurrentOffset = Vector3.Lerp(CurrentOffset, (Vector3)centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
                                }
                                shouldKeepBottomTimer = true;
                                break;
                            case 1:
                                if (!topOffsetTimer.IsTimerStarted())
                                {
                                    topOffsetTimer.ResetTimer();
                                }
                                else if (topOffsetTimer.IsElapsed())
                                {
                                    if (currentOffsetDirection != OffsetDirection.top)
                                    {
                                        currentOffsetDirection = OffsetDirection.top;
                                    }
                                    CurrentOffset = Vector3.Lerp(CurrentOffset, topOffset, topBottomSwitchOffsetSpeed * TimeManager.SpecialDeltaTime);
                                }
                                else
                                {
                                    CurrentOffset = Vector3.Lerp(CurrentOffset, (Vector3)centerOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
                                }
                                shouldKeepTopTimer = true;
                                break;
                            default:
                                break;
                        }
                    }

                }
                else if (!targetControllers[0].movementHandler.GetIsGrounded() && !targetControllers[0].Statemachine.IsStateActive("StickOnWall") && targetControllers[0].movementHandler.Velocity.y < 0 && lastNormalizedMovement.y < -0.1f)
                {
                    // Falling offset: airborne, not stuck to a wall, falling, and the camera
                    // already moving downward.
                    currentOffsetDirection = OffsetDirection.falling;
                    CurrentOffset = Vector3.Lerp(CurrentOffset, (Vector3)fallingOffset, switchOffsetSpeed * TimeManager.SpecialDeltaTime);
                }
                else if (Mathf.Abs(xSpeed) >= MIN_CAM_DISTANCE_TO_COLLIDER && !targetControllers[0].Statemachine.IsStateActive("StickOnWall"))
                {

                    // Horizontal input at or above the 0.1 dead zone, outside wall-stick, picks
                    // the left or right offset by its sign.
                    if ((int)Mathf.Sign(xSpeed) == -1)
                    {
                        currentOffsetDirection = OffsetDirection.left;
                        CurrentOffset = Vector3.Lerp(CurrentOffset, (Vector3)leftOffset, switchOffsetSpeed * TimeManager.SpecialDeltaTime);
                    }
                    else
                    {
                        currentOffsetDirection = OffsetDirection.right;
                        CurrentOffset = Vector3.Lerp(CurrentOffset, (Vector3)rightOffset, switchOffsetSpeed * TimeManager.SpecialDeltaTime);
                    }
                }
                else
                {
                    // No qualifying input: ease back to the centre offset, mirrored under reverse
                    // gravity.
                    currentOffsetDirection = OffsetDirection.center;
                    CurrentOffset = Vector3.Lerp(CurrentOffset, CenterOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
                }
            }
            else
            {
                // Offset changes not allowed: snap to the unmirrored centre offset.
                CurrentOffset = centerOffset;
            }
        }
        else
        {
            // God mode or freeze on the first player: ease to the centre offset.
            currentOffsetDirection = OffsetDirection.center;
            CurrentOffset = Vector3.Lerp(CurrentOffset, CenterOffset, centerswitchOffsetSpeed * TimeManager.SpecialDeltaTime);
        }
        if (changeCamPosTarget)
        {
            // Example: centre (10, 5), CurrentOffset (2, 1) and runtime offset (0, 3) give a
            // target of (12, 9), with the rig's current z.
            cameraPosTarget = center + CurrentOffset + GetEffectiveRuntimeOffset();
            cameraPosTargetBeforeInfluence = cameraPosTarget;
            cameraPosTarget.z = transform.position.z;//KEEP Z
        }
    }

    /// <summary>
    /// Sums the three runtime offsets and clamps x and y independently to ±maxOffsetFromGameplay;
    /// e.g. (3, 0) + (4, -1) with a limit of (5, 2) gives (5, -1). z passes through unclamped.
    /// </summary>
    private Vector3 GetEffectiveRuntimeOffset()
    {
        Vector3 retVec = RuntimeOffset + RuntimeOffset2 + RuntimeOffset3;
        if (Mathf.Abs(retVec.x) > allData.CurrentData.maxOffsetFromGameplay.x)
        {
            retVec.x = Mathf.Sign(retVec.x) * allData.CurrentData.maxOffsetFromGameplay.x;
        }
        if (Mathf.Abs(retVec.y) > allData.CurrentData.maxOffsetFromGameplay.y)
        {
            retVec.y = Mathf.Sign(retVec.y) * allData.CurrentData.maxOffsetFromGameplay.y;
        }
        return retVec;
    }

    /// <summary>
    /// Blends the target with each influence point using normalized weights: the current target has
    /// weight 1 and each influence its influence value, all divided by 1 plus their sum.
    /// </summary>
    private void UpdateInfluenceCameraTarget()
    {
        if (allInfluences.Count > 0)
        {
            float baseWeight = 1f;
            Vector2 newPosition;
            for (int i = 0; i < allInfluences.Count; i++)
            {
                baseWeight += allInfluences[i].influence;
            }
            // Example: target (0, 0) and one influence of 1 at (10, 4) give baseWeight 2 and a
            // result of (5, 2).
            newPosition = 1f / baseWeight * (Vector2)cameraPosTarget;
            for (int i = 0; i < allInfluences.Count; i++)
            {
                if (allInfluences[i].influenceTarget == null)
                {
                    continue;
                }
                // An x-only influence keeps the target's y, so the example above yields (5, 0); a
                // y-only one keeps x.
                if (allInfluences[i].type == AllMov.x)
                {
                    Vector2 targetByTypeTransform = allInfluences[i].influenceTarget.position;
                    targetByTypeTransform.y = cameraPosTarget.y;
                    newPosition += allInfluences[i].influence / baseWeight * targetByTypeTransform;
                }
                else if (allInfluences[i].type == AllMov.y)
                {
                    Vector2 targetByTypeTransform = allInfluences[i].influenceTarget.position;
                    targetByTypeTransform.x = cameraPosTarget.x;
                    newPosition += allInfluences[i].influence / baseWeight * targetByTypeTransform;
                }
                else
                {
                    newPosition += allInfluences[i].influence / baseWeight * (Vector2)allInfluences[i].influenceTarget.position;
                }

            }
            // Assigning a Vector2 here sets the target's z to 0.
            cameraPosTarget = newPosition;
        }

    }

    /// <summary>
    /// Turns the gap to cameraPosTarget into this frame's step, limits it, lets camera frames and
    /// segments correct it, then applies all queued movement and refreshes the viewport.
    /// </summary>
    public void LateUpdate()
    {
        if (!UpdateWhenGameInPause)
        {
            // Unlike Update, this ignores edit mode and only checks pause.
            if (PauseManager.IsPaused)
            {
                return;
            }
        }

        //NORMAL MOVEMENT, HANDLE VIEWPORT OFFSET AFTER FOR CLAMPING
        if (EnabledMovementBehavior && targetControllers != null && targetControllers.Count > 0 && lastCameraTarget != Vector3.zero)
        {
            // During cinematics the gap is measured from the cine offset handler, not the rig
            // root.
            Vector3 currentPos = CinematicManager.isInCinematic ? GetCinePosition() : GetPosition();
            Vector2 newPos;
            Vector2 viewportOffset;
            Vector2 effectiveCamTarget = cameraPosTarget;
            // Dead-zone half-sizes in world units from the last viewport; the dezoom threshold
            // does not use SafeZoneSizeRatio.
            float currentMinimumXFromCenter = ViewportSize.x * minimumXFromCenter * SafeZoneSizeRatio;
            float currentMinimumYFromCenter = ViewportSize.y * minimumYFromCenter * SafeZoneSizeRatio;
            float currentMinimumYFromCenterDezoom = ViewportSize.y * minimumYFromCenterDezoom;
            if (GetCamTargetInUpdate && useSafeZone && !railActive)
            {
                //AXIS X
                if (Mathf.Abs(cameraPosTarget.x - currentPos.x) < currentMinimumXFromCenter)
                {
                    // Inside the dead zone this axis does not move.
                    newPos.x = 0;
                }
                else
                {
                    float moveDifference = cameraPosTarget.x - currentPos.x;
                    // The target used for clamping sits the dead-zone width short of the real one;
                    // with the camera at 0, target 10 and dead zone 4 it is 6.
                    effectiveCamTarget.x = currentPos.x + (moveDifference - Mathf.Sign(moveDifference) * currentMinimumXFromCenter);
                    // The curve ratio is that remaining distance over half the view width: 6 / 20
                    // = 0.3 for a 40-wide view. SafeZoneSizeRatio 0.5 would give a dead zone of 2
                    // and ratio 0.4, then lerp(0.4, 1, 0.5) = 0.7.
                    float ratioMax = Mathf.Abs(effectiveCamTarget.x - currentPos.x) / (ViewportSize.x * 0.5f);
                    ratioMax = Mathf.Clamp(Mathf.Lerp(ratioMax, 1, 1 - SafeZoneSizeRatio), 0, 1);
                    // The easing step still aims at the real target; the correction block below
                    // stops it at the effective one.
                    newPos.x = GetNextHorizontalMove(currentPos.x, cameraPosTarget.x, ratioMax); //Horizontal;
                }

                //AXIS Y
                if (Mathf.Abs(cameraPosTarget.y - currentPos.y) < currentMinimumYFromCenter)
                {
                    newPos.y = 0;
                }
                else
                {
                    float moveDifference = cameraPosTarget.y - currentPos.y;
                    effectiveCamTarget.y = currentPos.y + (moveDifference - Mathf.Sign(moveDifference) * currentMinimumYFromCenter);
                    // Same as the x axis, except the clamp to 0–1 happens before the
                    // SafeZoneSizeRatio blend.
                    float ratioMax = Mathf.Clamp(Mathf.Abs(effectiveCamTarget.y - currentPos.y) / (ViewportSize.y * 0.5f), 0, 1);
                    ratioMax = Mathf.Lerp(ratioMax, 1, 1 - SafeZoneSizeRatio);
                    newPos.y = GetNextVerticalMove(currentPos.y, cameraPosTarget.y, ratioMax); //Vertical
                }

                //USE IT FOR DEZOOM EFFECT TO RECENTER VIEW ON PLAYER WHILE STILL HAVING INFLUENCE ON POSITION
                if (allInfluences.Count <= 0 && CameraFrame.activeFrameCount <= 0)
                {
                    // With no influence and no active camera frame, a vertical gap beyond the
                    // dezoom threshold holds the dezoom for waitBeforeZoomIfYFar seconds and eases
                    // zoomDezoomHandler toward maxDezoomIfYFar.
                    if (Mathf.Abs(cameraPosTarget.y - currentPos.y) > currentMinimumYFromCenterDezoom)
                    {
                        shouldDezoomIn = waitBeforeZoomIfYFar;
                        // The ratio is the remaining z gap over the rest depth, clamped to 0–1;
                        // e.g. handler at 0, target 10 and rest z -45 give about 0.22.
                        float currentRatioMaxDezoom = Mathf.Clamp(Mathf.Abs(maxDezoomIfYFar - zoomDezoomHandler.localPosition.z) / Mathf.Abs(normalZValue), 0, 1);
                        SetZoomDezoomLocalPosition(zoomDezoomHandler.localPosition + Vector3.forward * GetZNextMove(zoomDezoomHandler.localPosition.z, maxDezoomIfYFar, TimeManager.SpecialDeltaTime * speedDezoomIfYFar, currentRatioMaxDezoom));
                    }
                }
                else if (RuntimeOffset.z != 0)
                {
                    // When influences or camera frames exist, a nonzero RuntimeOffset.z drives the
                    // same hold-and-ease toward that z instead.
                    shouldDezoomIn = waitBeforeZoomIfYFar;
                    float currentRatioMaxDezoom = Mathf.Clamp(Mathf.Abs(RuntimeOffset.z - zoomDezoomHandler.localPosition.z) / Mathf.Abs(normalZValue), 0, 1);
                    SetZoomDezoomLocalPosition(zoomDezoomHandler.localPosition + Vector3.forward * GetZNextMove(zoomDezoomHandler.localPosition.z, RuntimeOffset.z, TimeManager.SpecialDeltaTime * speedDezoomIfYFar, currentRatioMaxDezoom));
                }
            }
            else
            {
                Vector3 playerCamDiff = (cameraPosTarget - currentPos);
                // Without the dead zone the ratio is 1, or on a rail the gap over half the view,
                // unclamped.
                newPos.x = GetNextHorizontalMove(currentPos.x, cameraPosTarget.x, railActive ? Mathf.Abs(playerCamDiff.x) / (ViewportSize.x * 0.5f) : 1);
                newPos.y = GetNextVerticalMove(currentPos.y, cameraPosTarget.y, railActive ? Mathf.Abs(playerCamDiff.y) / (ViewportSize.y * 0.5f) : 1);
            }

            // A NaN FollowY is reset to 1 through the setter, which also cancels a running Y lerp.
            if (float.IsNaN(FollowY))
            {
                FollowY = 1;
            }
            // Example: a step of 2 on x with multiplier 0.5 and FollowX 1 becomes 1.
            Vector2 normalPositionAfterForce = new Vector2(allMovementMultiplier.x * FollowX * newPos.x, allMovementMultiplier.y * FollowY * newPos.y);
            //CORRECTION
            if (normalPositionAfterForce != Vector2.zero)
            {
                Vector2 checkIfPosNotTooFar = (Vector2)effectiveCamTarget - (Vector2)currentPos;
                // A step pointing away from the effective target is dropped and one longer than
                // the remaining distance is shortened to it; Mathf.Sign(0) is 1, so with no
                // distance left any nonzero step ends at 0.
                if (Mathf.Sign(checkIfPosNotTooFar.x) != Mathf.Sign(normalPositionAfterForce.x))
                {
                    normalPositionAfterForce.x = 0;
                }
                else if (Mathf.Abs(normalPositionAfterForce.x) > Mathf.Abs(checkIfPosNotTooFar.x))
                {
                    normalPositionAfterForce.x = checkIfPosNotTooFar.x;
                }
                if (Mathf.Sign(checkIfPosNotTooFar.y) != Mathf.Sign(normalPositionAfterForce.y))
                {
                    normalPositionAfterForce.y = 0;
                }
                if (Mathf.Abs(normalPositionAfterForce.y) > Mathf.Abs(checkIfPosNotTooFar.y))
                {
                    normalPositionAfterForce.y = checkIfPosNotTooFar.y;
                }
            }
            viewportOffset = Vector2.zero;
            // Camera frames and segment blockers receive the proposed step and return a corrected
            // one; the difference is added as viewportOffset. During cinematics this happens only
            // when CanTakeCameraFrameDuringCine allows it.
            if (CanTakeCameraFrameDuringCine)
            {
                viewportOffset = (Vector2)CameraSegmentBlocker.CheckViewportInSegment((Vector2)CameraFrame.CheckViewportInFrame(normalPositionAfterForce)) - normalPositionAfterForce;
            }
            AddCameraMovement(normalPositionAfterForce + viewportOffset);
        }
        else
        {
            CameraFrame.CheckViewportInFrame(Vector2.zero);
        }

        // The cap covers everything queued this frame, including coroutine moves, not only the
        // follow step.
        if (movementToAddNextFrame.sqrMagnitude > cameraMaxSpeed * cameraMaxSpeed)
        {
            movementToAddNextFrame = movementToAddNextFrame.normalized * cameraMaxSpeed;
        }
        // Order: apply movement, then measure the new viewport, then remember the target, then
        // move the cine offset into the root.
        ApplyCurrentFrameForces();
        RefreshViewPortValues();
        lastCameraTarget = cameraPosTarget;
        ApplyCineOffset();
    }

    /// <summary>
    /// During cinematics with the data flag set, the playground camera's world position is copied
    /// onto the rig root and its local offset zeroed, so the root holds where the cinematic left
    /// the view.
    /// </summary>
    private void ApplyCineOffset()
    {
        if (allData.CurrentData.applyPlaygroundCameraMoveToScriptHolderDuringCine && CinematicManager.isInCinematic)
        {
            Vector3 newPos = CameraCompPlayground.transform.position;
            SetPosition(newPos);
            CameraCompPlayground.transform.localPosition = Vector3.zero;
        }
    }

    #region MultiplayerEffects

    private void UpdateMultiplayerEffects()
    {
        // Runs only when dezoom is allowed or the game mode uses PvP spawning.
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.CanDezoom || GameState.CurrentGameModeImplyPvpSpawning())
        {
            // maxZ is the depth left before the camera would pass
            // CameraGlobalParameters.maxZCamera; a negative value shrinks the pull-back.
            float maxZ = Mathf.Abs(SingletonScriptableObject<CameraGlobalParameters>.Instance.maxZCamera) - (Mathf.Abs(cameraComp.transform.position.z) - Mathf.Abs(multiPlayerEffectsHandler.localPosition.z) + Mathf.Abs(normalMultiPlayerHandlerPosition.z) + multiPlayerZOffset);
            // Example: maxZCamera 60, camera z -45, handler and rest z 0, offset 20: maxZ = 60 −
            // (45 + 20) = −5, so the handler aims at z −15 instead of −20.
            Vector3 intendedMultiPlayerEffectsHandlerPosition = normalMultiPlayerHandlerPosition + (multiPlayerZOffset + (maxZ < 0 ? maxZ : 0)) * -Vector3.forward;

            // Moving back (target z lower) uses the dezoom speed, moving forward the zoom speed.
            float effectiveMultiplayerSpeed = (intendedMultiPlayerEffectsHandlerPosition.z < multiPlayerEffectsHandler.localPosition.z ? multiplayerDezoomBaseSpeed : multiplayerZoomBaseSpeed) * TimeManager.SpecialDeltaTime;
            // When the intended z is 0 the division gives infinity, clamped to 1, or with no gap
            // NaN, which GetZNextMove turns into 0.
            float ratio = Mathf.Clamp(Mathf.Abs(intendedMultiPlayerEffectsHandlerPosition.z - multiPlayerEffectsHandler.localPosition.z) / Mathf.Abs(intendedMultiPlayerEffectsHandlerPosition.z), 0, 1);

            SetMultiplayerLocalPosition(multiPlayerEffectsHandler.localPosition + Vector3.forward * GetZNextMove(multiPlayerEffectsHandler.localPosition.z, intendedMultiPlayerEffectsHandlerPosition.z, effectiveMultiplayerSpeed, ratio));
        }
    }

    #endregion

    #region ZoomEffect
    /// <summary>
    /// Counts shouldDezoomIn down; once it has run out and dezoom is allowed, zoomDezoomHandler
    /// eases back to local z 0 at speedZoomIfYFar.
    /// </summary>
    public void UpdateZoomDezoomHandler()
    {
        if (shouldDezoomIn <= 0)
        {
            if (CanDezoom)
            {
                // Ratio is the handler's remaining z over the rest depth, e.g. z −9 with rest −45
                // gives 0.2.
                float effectiveDezoomRatio = Mathf.Clamp(Mathf.Abs(0 - zoomDezoomHandler.localPosition.z) / Mathf.Abs(normalZValue), 0, 1);
                SetZoomDezoomLocalPosition(zoomDezoomHandler.localPosition + Vector3.forward * GetZNextMove(zoomDezoomHandler.localPosition.z, 0, TimeManager.SpecialDeltaTime * speedZoomIfYFar, effectiveDezoomRatio));
            }
        }
        else
        {
            shouldDezoomIn -= TimeManager.SpecialDeltaTime;
        }
    }
    /// <summary>
    /// Counts time without active camera frames and, after cameraFrameZoomMinTimeBeforeDezoom
    /// seconds with dezoom allowed, eases cameraZoomHandler back to z 0.
    /// </summary>
    public void CameraFrameZoomHandler()
    {
        if (CameraFrame.activeFrameCount <= 0)
        {
            timeSinceNoFrames += TimeManager.SpecialDeltaTime;
        }
        else
        {
            timeSinceNoFrames = 0;
        }
        //Dezoom effect, depends on player position if he's near bounds or not
        if (cameraZoomHandler && CameraFrame.activeFrameCount <= 0 && timeSinceNoFrames > cameraFrameZoomMinTimeBeforeDezoom && CanDezoom)
        {
            float effectiveDezoomRatio = Mathf.Clamp(Mathf.Abs(0 - cameraZoomHandler.localPosition.z) / Mathf.Abs(normalZValue), 0, 1);
            SetCameraFrameZoomLocalPosition(cameraZoomHandler.localPosition + Vector3.forward * GetZNextMove(cameraZoomHandler.localPosition.z, 0, TimeManager.SpecialDeltaTime * cameraFrameDezoomSpeed, effectiveDezoomRatio));
        }
    }
    #endregion

    #region LerpFollow
    /// <summary>
    /// Advances the follow-factor ramps started by LerpFollowXToFull and LerpFollowYToFull; e.g. a
    /// 2-second Y ramp from 0 gives 0.5 after one second. The value is set before time advances, so
    /// the first frame keeps the start value.
    /// </summary>
    private void UpdateLerpFollow()
    {
        if (startedLerpFollowY)
        {
            float ratio = timeSinceStartedLerpFollowY / totalTimeLerpFollowY;
            if (ratio >= 1)
            {
                // On completion Y is set exactly to 1.
                followY = Mathf.Lerp(followYValueWhenLerpStarted, normalFollowYValue, 1f);
                startedLerpFollowY = false;
            }
            else
            {
                followY = Mathf.Lerp(followYValueWhenLerpStarted, normalFollowYValue, ratio);
                timeSinceStartedLerpFollowY += TimeManager.SpecialDeltaTime;
            }

        }
        if (startedLerpFollowX)
        {
            float ratio = timeSinceStartedLerpFollowX / totalTimeLerpFollowX;
            if (ratio >= 1)
            {
                startedLerpFollowX = false;
            }
            else
            {
                followX = Mathf.Lerp(followXValueWhenLerpStarted, normalFollowXValue, ratio);
                timeSinceStartedLerpFollowX += TimeManager.SpecialDeltaTime;
            }
        }
    }
    #endregion

    #region Player Off Cam
    /// <summary>
    /// Per-player off-camera record: seconds spent out of view since registration and the warning
    /// icon instantiated for it.
    /// </summary>
    public class PlayerAndTimeOffCamera
    {
        public UserControllableSimple player;
        public float time;
        public GameObject warningIcon;
    }
    /// <summary>
    /// Records exist for players currently or recently out of view; a time of 0 means registered
    /// this frame or back in view, and GetCentroid treats only positive times as off camera.
    /// </summary>
    List<PlayerAndTimeOffCamera> playersAndTimeOffCamera;
    /// <summary>
    /// Whether warning icons are shown; icons created while this is false start inactive.
    /// </summary>
    private bool displayPlayerOffCameraWarning = true;
    public GameObject warningPlayerOutOfCamIconPrefab;
    /// <summary>
    /// Moves an off-camera record from one controller to another, so its timer and icon carry over;
    /// only the first match is changed.
    /// </summary>
    public void ChangeOutOfCamPlayer(UserControllableSimple oldC, UserControllableSimple newC)
    {
        for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
        {
            if (playersAndTimeOffCamera[i] != null && playersAndTimeOffCamera[i].player == oldC)
            {
                playersAndTimeOffCamera[i].player = newC;
                return;
            }
        }
    }
    /// <summary>
    /// Chooses the multiplayer depth offset from the players' spread and runs the off-camera timers
    /// that end in teleport or death; during cinematics or time pause the depth offset is reset to
    /// 0 instead.
    /// </summary>
    public void CheckOffScreenPlayers()
    {
        if (targetControllers != null && targetControllers.Count > 0 && !CinematicManager.isInCinematic && !PauseManager.IsTimePaused)
        {
            // Spread example with the default ratios and a 40-wide view: an x spread of 22 (≥ 20)
            // pulls back, 8 (< 10, with y also under a quarter of the height) returns to the
            // minimum, and 15 leaves the offset unchanged.
            if (targetControllers.Count > 1)
            {
                int minIndex = 0;
                int maxIndex = 0;
                // The helpers fill in the indices of the extreme players; minIndex and maxIndex
                // are reused for y.
                MagicGeometryHelper.GetMinAndMaxXindex(targetControllers, ref minIndex, ref maxIndex);
                float minX = targetControllers[minIndex].movementHandler.GetPosition().x;
                float maxX = targetControllers[maxIndex].movementHandler.GetPosition().x;

                MagicGeometryHelper.GetMinAndMaxYindex(targetControllers, ref minIndex, ref maxIndex);
                float minY = targetControllers[minIndex].movementHandler.GetPosition().y;
                float maxY = targetControllers[maxIndex].movementHandler.GetPosition().y;

                //Min and max pos are in viewport Values
                if (Mathf.Abs(minX - maxX) >= screenRatioMultiPlayerDezoom * Mathf.Abs(ViewportSize.x)
                    ||
                    Mathf.Abs(minY - maxY) >= screenRatioMultiPlayerDezoom * Mathf.Abs(ViewportSize.y))
                {
                    // A trigger override of zero or more wins; -1 from InitializeCamera means use
                    // the global value.
                    if (MultiPlayerZOffsetOverrideFromTrigger >= 0 && !float.IsNaN(MultiPlayerZOffsetOverrideFromTrigger))
                    {
                        multiPlayerZOffset = MultiPlayerZOffsetOverrideFromTrigger;
                    }
                    else
                    {
                        multiPlayerZOffset = SingletonScriptableObject<CameraGlobalParameters>.Instance.zOffsetWhenPlayersFarFromEachOther;
                    }
                }
                else if (Mathf.Abs(minX - maxX) < screenRatioMultiplayerZoom * Mathf.Abs(ViewportSize.x) &&
                         Mathf.Abs(minY - maxY) < screenRatioMultiplayerZoom * Mathf.Abs(ViewportSize.y))
                {
                    multiPlayerZOffset = MultiPlayerZMinimumOffsetOverrideFromTrigger;
                }
            }
            else
            {
                multiPlayerZOffset = 0;
            }
            // With NoOffCamCheck set the list is emptied instead.
            if (!NoOffCamCheck)
            {
                for (int i = 0; i < targetControllers.Count; i++)
                {
                    // The farthest player is exempt unless CameraTeleportEvenFirstPlayerOff is
                    // set; null entries are skipped.
                    if (CameraTeleportEvenFirstPlayerOff || targetControllers[i] != farthestTargetController)
                    {
                        if (targetControllers[i] != null)
                        {
                            // Counted as off camera only if alive, outside the last viewport and
                            // not in the Transform state.
                            if (!targetControllers[i].healthManager.IsDead && !IsInCamera(targetControllers[i].movementHandler.GetPosition()) && !targetControllers[i].Statemachine.IsStateActive("Transform"))
                            {
                                int found = -1;
                                for (int j = 0; j < playersAndTimeOffCamera.Count; j++)
                                {
                                    if (targetControllers[i] == playersAndTimeOffCamera[j].player)
                                    {
                                        found = j;
                                        break;
                                    }
                                }
                                // The first frame out of view only registers the player with time
                                // 0, so it keeps full weight until the next frame.
                                if (found < 0)
                                {
                                    var newPlayerOffCamInfo = new PlayerAndTimeOffCamera();
                                    newPlayerOffCamInfo.player = targetControllers[i];
                                    newPlayerOffCamInfo.time = 0;
                                    playersAndTimeOffCamera.Add(newPlayerOffCamInfo);
                                }
                                else
                                {
                                    // Icon point: the nearest point of the viewport box, centred
                                    // on the camera component, to the player, pulled in to 90 % of
                                    // its distance from the rig root.
                                    Vector2 closestPointToCenter = (Vector2)new Bounds(GetCameraCompPosition(), (Vector3)ViewportSize).ClosestPoint(
                                        playersAndTimeOffCamera[found].player.movementHandler.GetPosition()
                                        ) - (Vector2)transform.position;
                                    Vector3 ClampedUIPoint = (Vector3)((Vector2)transform.position + 0.9f * closestPointToCenter);
                                    if (warningPlayerOutOfCamIconPrefab && playersAndTimeOffCamera[found].warningIcon == null)
                                    {
                                        playersAndTimeOffCamera[found].warningIcon = Instantiate(warningPlayerOutOfCamIconPrefab, new Vector3(ClampedUIPoint.x, ClampedUIPoint.y, 0), Quaternion.identity, transform);
                                        if (!displayPlayerOffCameraWarning)
                                        {
                                            playersAndTimeOffCamera[found].warningIcon.SetActive(false);
                                        }
                                    }
                                    if (playersAndTimeOffCamera[found].warningIcon)
                                    {
                                        // The icon glides toward that point at a Lerp factor of 5
                                        // × SpecialDeltaTime per frame.
                                        playersAndTimeOffCamera[found].warningIcon.transform.position = Vector3.Lerp(playersAndTimeOffCamera[found].warningIcon.transform.position, new Vector3(ClampedUIPoint.x, ClampedUIPoint.y, 0), TimeManager.SpecialDeltaTime * 5f);
                                    }

                                    // Once time reaches MaxTimeOffCam the player is killed if
                                    // PlayerOffCamAreKilled, or else teleported when allowed;
                                    // before that, time accumulates.
                                    if (playersAndTimeOffCamera[found].time >= MaxTimeOffCam)
                                    {
                                        if (PlayerOffCamAreKilled)
                                        {
                                            if (playersAndTimeOffCamera[found].warningIcon)
                                            {
                                                MagicGameObject.Destroy(playersAndTimeOffCamera[found].warningIcon);
                                            }

                                            playersAndTimeOffCamera.RemoveAt(found);
                                            targetControllers[i].Statemachine.TransitionTo("Dead");
                                            // Returning here skips the remaining players and the
                                            // list cleanup for this frame.
                                            return;
                                        }
                                        else if (TeleportOffCamPlayers)
                                        {
                                                // Picks the first other player inside the view who
                                                // is on a safe place; if none qualifies the record
                                                // stays expired and the attempt repeats next frame.
                                                for (int j = 0; j < targetControllers.Count; j++)
                                                {
                                                    if (targetControllers[j] == targetControllers[i])
                                                    {
                                                        continue;
                                                    }
                                                    if (IsInCamera(targetControllers[j].movementHandler.GetPosition()))
                                                    {
                                                        var tp = targetControllers[j];

                                                        if (tp.IsOnSafePlace())
                                                        {
                                                            // Players use TeleportPlayerTo unless either side
                                                            // reports IsControlledByPlayerButNotPlayer, in which
                                                            // case the position is set directly, 2.5 units above
                                                            // the partner at z 0.
                                                            if (!targetControllers[i].IsControlledByPlayerButNotPlayer() && !tp.IsControlledByPlayerButNotPlayer())
                                                            {
                                                                targetControllers[i].TeleportPlayerTo(tp);
                                                            }
                                                            else
                                                            {
                                                                targetControllers[i].controller.Transform.position = new Vector3(tp.movementHandler.GetPosition().x, tp.movementHandler.GetPosition().y + 2.5f, 0);
                                                            }

                                                            // The teleport effect spawns only when its
                                                            // addressable key is valid.
                                                            if(FxList.FxListRef.fxReferences.onTeleportPlayer.RuntimeKeyIsValid())
                                                            {
                                                                FxSpawner.SpawnFx(FxList.FxListRef.fxReferences.onTeleportPlayer, targetControllers[i].controller.Transform.position);
                                                            }

                                                            if (playersAndTimeOffCamera[found].warningIcon)
                                                            {
                                                                MagicGameObject.Destroy(playersAndTimeOffCamera[found].warningIcon);
                                                            }

                                                            // Removing the record ends the timer, and the break
                                                            // stops the search for a partner.
                                                            playersAndTimeOffCamera.RemoveAt(found);
                                                            break;
                                                        }
                                                    }
                                                }
                                        }
                                    }
                                    else
                                    {
                                        playersAndTimeOffCamera[found].time += TimeManager.SpecialDeltaTime;
                                    }
                                }
                            }
                            else
                            {
                                // Back in view: the icon is destroyed and the timer set to 0, but
                                // the record is kept and found again next time.
                                int found = -1;
                                for (int j = 0; j < playersAndTimeOffCamera.Count; j++)
                                {
                                    if (targetControllers[i] == playersAndTimeOffCamera[j].player)
                                    {
                                        found = j;
                                        break;
                                    }
                                }
                                if (found >= 0)
                                {
                                    if (playersAndTimeOffCamera[found].warningIcon)
                                    {
                                        MagicGameObject.Destroy(playersAndTimeOffCamera[found].warningIcon);
                                    }

                                    playersAndTimeOffCamera[found].time = 0;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                ClearPlayerOffCamList();
            }
        }
        else
        {
            multiPlayerZOffset = 0;
        }
        // Cleanup runs at the end of every pass that does not return early.
        CleanPlayerOffCamList();
    }

    #endregion

    #region Movement Type

    /// <summary>
    /// Dispatches the horizontal step to the easing chosen by movementType with the x strength and
    /// curve; Damp and CustomSpring carry velocity in camVelocity.x between frames, and unknown
    /// values fall back to Simple. Each helper returns a delta, not a position.
    /// </summary>
    private float GetNextHorizontalMove(float current, float targetX, float ratioMax)
    {
        float strengthToApply = OverrideCameraSpringStrength ? OverrideCameraSpringStrengthValue.x : springStrength.x;
        switch (movementType)
        {
            case MovementType.Simple:
                return SimpleMovement(current, targetX, strengthToApply, ratioMax, speedDependingOnDistX);
            case MovementType.Lerp:
                return LerpMovement(current, targetX, strengthToApply, ratioMax, speedDependingOnDistX);
            case MovementType.Damp:
                return SmoothDampMovement(current, targetX, ref camVelocity.x, strengthToApply);
            case MovementType.CustomSpring:
                return CriticallyDampedSpring(current, targetX, ref camVelocity.x, strengthToApply);
            case MovementType.MoveTowards:
                return MoveToward(current, targetX, strengthToApply, ratioMax, speedDependingOnDistX);
            case MovementType.None:
                return NoLerp(current, targetX, ref camVelocity.x);
            default:
                return SimpleMovement(current, targetX, strengthToApply, ratioMax, speedDependingOnDistX);
        }
    }

    /// <summary>
    /// Vertical twin of GetNextHorizontalMove, using the y strength, curve and velocity.
    /// </summary>
    private float GetNextVerticalMove(float current, float targetY, float ratioMax)
    {
        float strengthToApply = OverrideCameraSpringStrength ? OverrideCameraSpringStrengthValue.y : springStrength.y;
        switch (movementType)
        {
            case MovementType.Simple:
                return SimpleMovement(current, targetY, strengthToApply, ratioMax, speedDependingOnDistY);
            case MovementType.Lerp:
                return LerpMovement(current, targetY, strengthToApply, ratioMax, speedDependingOnDistY);
            case MovementType.Damp:
                return SmoothDampMovement(current, targetY, ref camVelocity.y, strengthToApply);
            case MovementType.CustomSpring:
                return CriticallyDampedSpring(current, targetY, ref camVelocity.y, strengthToApply);
            case MovementType.MoveTowards:
                return MoveToward(current, targetY, strengthToApply, ratioMax, speedDependingOnDistY);
            case MovementType.None:
                return NoLerp(current, targetY, ref camVelocity.y);
            default:
                return SimpleMovement(current, targetY, strengthToApply, ratioMax, speedDependingOnDistY);
        }
    }

    /// <summary>
    /// Returns a z delta: SmoothStep from current toward target with t = strength × curve(ratio),
    /// which SmoothStep clamps to 0–1. Example: 0 to 10 with t 0.1 eases t to 0.028 and returns
    /// 0.28.
    /// </summary>
    public float GetZNextMove(float current, float target, float strength, float ratio)
    {
        if (float.IsNaN(ratio))
        {
            ratio = 0;
        }
        return Mathf.SmoothStep(current, target, strength * speedDependingOnDistZ.Evaluate(ratio)) - current;
    }
    /// <summary>
    /// Frame-rate-scaled SmoothStep with t = 50 × dt × strength × curve(ratio). At 60 fps with
    /// strength 5 and curve 1, t is about 4.2 and clamps to 1, so the whole gap is covered; with
    /// strength 0.5, t ≈ 0.42, eased to about 0.38 of the gap.
    /// </summary>
    private float SimpleMovement(float current, float target, float strength, float ratioMax, AnimationCurve curve)
    {
        // NaN or infinite ratios, such as from dividing by a zero viewport size, sample the curve
        // at 0.
        if (float.IsNaN(ratioMax) || float.IsInfinity(ratioMax))
            ratioMax = 0;
        return Mathf.SmoothStep(current, target, 50 * TimeManager.SpecialDeltaTime * strength * curve.Evaluate(ratioMax)) - current;
    }

    /// <summary>
    /// Covers the whole gap at once; the velocity argument only matches the other signatures.
    /// </summary>
    private float NoLerp(float current, float target, ref float velocity)
    {
        return target - current;
    }

    /// <summary>
    /// Moves at most strength × curve(ratio) units per call, not scaled by frame time.
    /// </summary>
    private float MoveToward(float current, float target, float strength, float ratioMax, AnimationCurve curve)
    {
        return Mathf.MoveTowards(current, target, strength * curve.Evaluate(ratioMax)) - current;
    }

    /// <summary>
    /// Covers strength × curve(ratio) of the gap per call, clamped to 0–1 and not scaled by frame
    /// time.
    /// </summary>
    private float LerpMovement(float current, float target, float strength, float ratioMax, AnimationCurve curve)
    {
        return Mathf.Lerp(current, target, strength * curve.Evaluate(ratioMax)) - current;
    }
    /// <summary>
    /// SmoothDamp with smooth time 10 / strength (strength 5 gives 2 s) over Time.deltaTime;
    /// velocity persists in camVelocity.
    /// </summary>
    private float SmoothDampMovement(float current, float target, ref float velocity, float strength)
    {
        return Mathf.SmoothDamp(current, target, ref velocity, 10f / strength) - current;
    }

    /// <summary>
    /// Critically damped spring with stiffness strength and damping 2√strength, integrated
    /// semi-implicitly: velocity first, then the returned step velocity × dt. Example: strength 4,
    /// gap 10, velocity 0, dt 0.02 give acceleration 40, velocity 0.8 and a step of 0.016.
    /// </summary>
    private float CriticallyDampedSpring(float current, float target, ref float velocity, float strength)
    {

        // NaN or infinite velocity is reset so one bad frame does not persist.
        if (float.IsNaN(velocity) || float.IsInfinity(velocity))
        {
            velocity = 0;
        }


        float diff = (target - current) * strength;
        float diff2 = -velocity * 2 * Mathf.Sqrt(strength);

        float acceleration = diff + diff2;
        velocity += acceleration * TimeManager.SpecialDeltaTime;

        return velocity * TimeManager.SpecialDeltaTime;

    }
    #endregion

    #region CameraMaths

    /// <summary>
    /// Projects viewport corners through the playground camera at a depth of minus the main
    /// camera's world z, which is the plane z = 0 when an unrotated camera sits at negative z.
    /// </summary>
    private void RefreshViewPortValues()
    {
        float distance = MainCamera.Cam.CameraComp.transform.position.z;
        ViewportBottomLeft = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0, 0, -distance));
        ViewportBottomRight = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1, 0, -distance));
        ViewportUpLeft = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0, 1, -distance));
        ViewportUpRight = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1, 1, -distance));
        // Size is the absolute span between the (1,1) and (0,0) corners.
        ViewportSize = new Vector2(Mathf.Abs(ViewportUpRight.x - ViewportBottomLeft.x), Mathf.Abs(ViewportUpRight.y - ViewportBottomLeft.y));
    }
    #endregion

    #region Movements
    /// <summary>
    /// Sets both axis multipliers at once without touching running ramps, which may overwrite them
    /// on their next step.
    /// </summary>
    public void SetAllMovementMultiplier(float t)
    {
        allMovementMultiplier.x = t;
        allMovementMultiplier.y = t;
    }
    public void SetAllMovementMultiplier(Vector2 t)
    {
        allMovementMultiplier = t;
    }
    /// <summary>
    /// Positions that fail MagicGeometry.IsValid are ignored rather than applied.
    /// </summary>
    public void SetPosition(Vector3 newPosition)
    {
        if (MagicGeometry.IsValid(newPosition))
        {
            transform.position = newPosition;
        }
    }
    /// <summary>
    /// Moves the vertical-distance dezoom handler, refusing to lower z while CanDezoom is false,
    /// and when z grows shifts the rig so a blocked screen edge stays put.
    /// </summary>
    public void SetZoomDezoomLocalPosition(Vector3 newPosition)
    {
        if (MagicGeometry.IsValid(newPosition))
        {
            bool increaseZ = newPosition.z > zoomDezoomHandler.localPosition.z;
            bool decreaseZ = newPosition.z < zoomDezoomHandler.localPosition.z;

            if (!CanDezoom && decreaseZ)
            {
                newPosition.z = zoomDezoomHandler.localPosition.z;
            }

            zoomDezoomHandler.localPosition = newPosition;
            if (increaseZ)
            {
                Vector3 posToCenter = cameraPosTarget - GetPosition();
                // These are the (0,0) and (1,1) viewport corners after the move; mathOGloulou is
                // how much the visible size shrank compared with the last refreshed viewport.
                Vector3 topLeft = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0, 0, -cameraCompPlayground.transform.position.z));
                Vector3 bottomRight = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1, 1, -cameraCompPlayground.transform.position.z));
                Vector2 actualRect = new Vector2(bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
                Vector2 mathOGloulou = ViewportSize - actualRect;
                // Example: view width 40 shrinking to 36 gives 4; with the target to the right and
                // BlockedRight set, the rig moves right by 2, so its right edge stays at the old
                // centre + 20.
                if (posToCenter.x > 0 && BlockedRight)
                {
                    SetPosition(GetPosition() + Vector3.right * (mathOGloulou.x * 0.5f));
                }
                else if (posToCenter.x < 0 && BlockedLeft)
                {
                    SetPosition(GetPosition() + Vector3.left * (mathOGloulou.x * 0.5f));
                }
                if (posToCenter.y > 0 && BlockedUp)
                {
                    SetPosition(GetPosition() + Vector3.up * (mathOGloulou.y * 0.5f));
                }
                else if (posToCenter.y < 0 && BlockedDown)
                {
                    SetPosition(GetPosition() + Vector3.down * (mathOGloulou.y * 0.5f));
                }
            }
        }
    }
    /// <summary>
    /// Moves the camera-frame zoom handler without the CanDezoom check or blocked-edge shift that
    /// the other zoom setters apply.
    /// </summary>
    public void SetCameraFrameZoomLocalPosition(Vector3 newPosition)
    {
        if (MagicGeometry.IsValid(newPosition))
        {
            cameraZoomHandler.localPosition = newPosition;
        }
    }

    /// <summary>
    /// Multiplayer twin of SetZoomDezoomLocalPosition, with the same CanDezoom guard and
    /// blocked-edge shift.
    /// </summary>
    public void SetMultiplayerLocalPosition(Vector3 newPosition)
    {
        if (MagicGeometry.IsValid(newPosition))
        {
            bool increaseZ = newPosition.z > multiPlayerEffectsHandler.localPosition.z;
            if (newPosition.z < multiPlayerEffectsHandler.localPosition.z && !CanDezoom)
            {
                newPosition.z = multiPlayerEffectsHandler.localPosition.z;
            }

            multiPlayerEffectsHandler.localPosition = newPosition;
            if (increaseZ)
            {
                Vector3 posToCenter = cameraPosTarget - GetPosition();
                Vector3 topLeft = cameraCompPlayground.ViewportToWorldPoint(new Vector3(0, 0, -cameraCompPlayground.transform.position.z));
                Vector3 bottomRight = cameraCompPlayground.ViewportToWorldPoint(new Vector3(1, 1, -cameraCompPlayground.transform.position.z));
                Vector2 actualRect = new Vector2(bottomRight.x - topLeft.x, bottomRight.y - topLeft.y);
                Vector2 mathOGloulou = ViewportSize - actualRect;
                if (posToCenter.x > 0 && BlockedRight)
                {
                    SetPosition(GetPosition() + Vector3.right * (mathOGloulou.x * 0.5f));
                }
                else if (posToCenter.x < 0 && BlockedLeft)
                {
                    SetPosition(GetPosition() + Vector3.left * (mathOGloulou.x * 0.5f));
                }
                if (posToCenter.y > 0 && BlockedUp)
                {
                    SetPosition(GetPosition() + Vector3.up * (mathOGloulou.y * 0.5f));
                }
                else if (posToCenter.y < 0 && BlockedDown)
                {
                    SetPosition(GetPosition() + Vector3.down * (mathOGloulou.y * 0.5f));
                }
            }
        }
    }

    /// <summary>
    /// Stores a world position as an offset from the rig root in the cine handler.
    /// </summary>
    public void SetCinePosition(Vector3 newPosition)
    {
        if (toolAndCineOffsetHandler && MagicGeometry.IsValid(newPosition))
        {
            toolAndCineOffsetHandler.localPosition = newPosition - transform.position;
        }
    }
    /// <summary>
    /// Same CanDezoom guard on z as the other local setters.
    /// </summary>
    public void SetCineLocalPosition(Vector3 newLocalPosition)
    {
        if (toolAndCineOffsetHandler && MagicGeometry.IsValid(newLocalPosition))
        {
            if (!CanDezoom && newLocalPosition.z < toolAndCineOffsetHandler.localPosition.z)
            {
                newLocalPosition.z = toolAndCineOffsetHandler.localPosition.z;
            }

            toolAndCineOffsetHandler.localPosition = newLocalPosition;
        }
    }
    public Vector3 GetPosition()
    {
        return transform.position;
    }
    public Vector3 GetCineLocalPosition()
    {
        return toolAndCineOffsetHandler.localPosition;
    }
    public Vector3 GetCinePosition()
    {
        return toolAndCineOffsetHandler.position;
    }
    /// <summary>
    /// The data's rotation offset is applied on top of the requested rotation.
    /// </summary>
    public void SetRotation(Quaternion newRot)
    {
        transform.rotation = newRot * Quaternion.Euler(allData.CurrentData.rotationOffset);
    }
    public void SetCineRotation(Quaternion newRot)
    {
        if (toolAndCineOffsetHandler)
        {
            // RotateTowards with 360° always reaches newRot, so this assigns newRot as the local
            // rotation.
            toolAndCineOffsetHandler.localRotation = Quaternion.RotateTowards(GetRotation(), newRot, 360);
        }
    }
    public void SetCineLocalRotation(Quaternion newLocalRot)
    {
        if (toolAndCineOffsetHandler)
        {
            toolAndCineOffsetHandler.localRotation = newLocalRot;
        }
    }
    public Quaternion GetRotation()
    {
        return transform.rotation;
    }
    public Quaternion GetCineLocalRotation()
    {
        return toolAndCineOffsetHandler.localRotation;
    }
    /// <summary>
    /// Queues movement; it is capped and applied by the next ApplyCurrentFrameForces.
    /// </summary>
    public void AddCameraMovement(Vector2 mov)
    {
        movementToAddNextFrame += mov;
    }
    public void ResetMovementToAddNextFrame()
    {
        movementToAddNextFrame = Vector2.zero;
    }
    /// <summary>
    /// Restores the global normal FoV and clears all three runtime offsets.
    /// </summary>
    public void ResetPotentialZoom()
    {
        DesiredFieldOfView = SingletonScriptableObject<CameraGlobalParameters>.Instance.normalCameraFoV;
        RuntimeOffset = Vector3.zero;
        RuntimeOffset2 = Vector3.zero;
        RuntimeOffset3 = Vector3.zero;
    }
    /// <summary>
    /// Apply added movement as completion of movement behavior and reset it
    /// </summary>
    public void ApplyCurrentFrameForces()
    {
        // Applies queued movement to the root, keeps its direction for the falling-offset test,
        // and clears the queue.
        SetPosition(GetPosition() + (Vector3)movementToAddNextFrame);
        lastNormalizedMovement = movementToAddNextFrame.normalized;
        movementToAddNextFrame = Vector2.zero;
    }
    /// <summary>
    /// Needs both cameras assigned; lowering z is refused while CanDezoom is false.
    /// </summary>
    public void SetCameraCompLocalPosition(Vector3 newLocalPosition)
    {
        if (cameraComp && cameraCompPlayground && MagicGeometry.IsValid(newLocalPosition))
        {
            bool decreaseZ = newLocalPosition.z < cameraComp.transform.localPosition.z;
            if (!CanDezoom && decreaseZ)
            {
                newLocalPosition.z = cameraComp.transform.localPosition.z;
            }
            cameraComp.transform.localPosition = newLocalPosition;
        }
    }
    public void SetCameraCompPosition(Vector3 newPosition)
    {
        if (cameraComp && MagicGeometry.IsValid(newPosition))
        {
            cameraComp.transform.position = newPosition;
        }
    }
    public void SetCameraCompLocalRotation(Quaternion newLocalRot)
    {
        if (cameraComp)
        {
            cameraComp.transform.localRotation = newLocalRot;
        }
    }
    public void SetCameraCompRotation(Quaternion newRot)
    {
        if (cameraComp)
        {
            cameraComp.transform.rotation = newRot;
        }
    }
    public Vector3 GetCameraCompPosition()
    {
        if (cameraComp)
        {
            return cameraComp.transform.position;
        }
        return Vector3.zero;
    }
    public Quaternion GetCameraCompRotation()
    {
        if (cameraComp)
        {
            return cameraComp.transform.rotation;
        }
        return Quaternion.identity;
    }
    public Vector3 GetCameraCompLocalPosition()
    {
        if (cameraComp)
        {
            return cameraComp.transform.localPosition;
        }
        return Vector3.zero;
    }
    public Quaternion GetCameraCompLocalRotation()
    {
        if (cameraComp)
        {
            return cameraComp.transform.localRotation;
        }
        return Quaternion.identity;
    }
    public GameObject GetCameraCompGo()
    {
        if (cameraComp)
        {
            return cameraComp.gameObject;
        }
        return null;
    }
    /// <summary>
    /// Returns 60 when no camera component is assigned.
    /// </summary>
    public float GetCameraCompEffectiveFieldOfView()
    {
        if (cameraComp)
        {
            return cameraComp.fieldOfView;
        }
        return 60f;
    }
    public void SetCameraCompEffectiveFieldOfView(float newVal)
    {
        if (cameraComp)
        {
            cameraComp.fieldOfView = newVal;
        }
    }
    public Vector2 GetAllMovementMultiplier()
    {
        return allMovementMultiplier;
    }
    public float GetMaxAllMovementMultiplier()
    {
        return Mathf.Max(allMovementMultiplier.x, allMovementMultiplier.y);
    }
    /// <summary>
    /// None means an unscaled 1; both or unknown values return the larger axis.
    /// </summary>
    public float GetAllMovementMultiplier(AllMov allmove)
    {
        switch (allmove)
        {
            case AllMov.None:
                return 1;
            case AllMov.x:
                return GetAllMovementMultiplier().x;
            case AllMov.y:
                return GetAllMovementMultiplier().y;
            case AllMov.both:
            default:
                return GetMaxAllMovementMultiplier();
        }
    }

    public void DisableCameraComp()
    {
        if (cameraComp)
        {
            cameraComp.enabled = false;
        }
    }
    public void EnableCameraComp()
    {
        if (cameraComp)
        {
            cameraComp.enabled = true;
        }
    }
    public void SetCamTarget(Vector3 newTarget)
    {
        if (MagicGeometry.IsValid(newTarget))
        {
            cameraPosTarget = newTarget;
        }
    }
    public Vector3 GetCamTarget()
    {
        return cameraPosTarget;
    }

    public Vector3 GetCamTargetBeforeInfluence()
    {
        return cameraPosTargetBeforeInfluence;
    }

    /// <summary>
    /// Duplicates are not added; entries are references, so FadeInfluence changes are seen here
    /// directly.
    /// </summary>
    public void AddInfluence(InfluenceTarget target)
    {
        MagicGameObject.AddUniqueList(allInfluences, target);
    }
    public void RemoveInfluence(InfluenceTarget target)
    {
        allInfluences.Remove(target);
    }
    public void ClearAllInfluences()
    {
        allInfluences.Clear();
    }
    public int InfluencesCount()
    {
        return allInfluences.Count;
    }

    /// <summary>
    /// Starts a coroutine that ramps the influence weight; returns null for a null target.
    /// </summary>
    public Coroutine FadeInfluence(InfluenceTarget target, float targetValue, float time, bool removeAtEnd = false, AnimationCurve curve = null)
    {
        if (target != null)
        {
            return StartCoroutine(InfluenceRun(target, targetValue, time, removeAtEnd, curve));

        }
        return null;
    }
    /// <summary>
    /// Lerps from the current weight to targetValue over time seconds, optionally shaped by curve,
    /// then sets the exact value and removes the influence if asked. A time of 0 or less skips the
    /// loop and sets the value at once.
    /// </summary>
    private IEnumerator InfluenceRun(InfluenceTarget target, float targetValue, float time, bool removeAtEnd = false, AnimationCurve curve = null)
    {
        float currentTime = 0;
        float baseValue = target.influence;
        while (currentTime < time)
        {
            if (curve != null)
            {
                target.influence = Mathf.Lerp(baseValue, targetValue, curve.Evaluate(currentTime / time));
            }
            else
            {
                target.influence = Mathf.Lerp(baseValue, targetValue, currentTime / time);
            }

            currentTime += Time.deltaTime;
            yield return null;
        }
        target.influence = targetValue;
        if (removeAtEnd)
        {
            RemoveInfluence(target);
        }
    }


    public void FadeOutRandomMove()
    {

    }

    public void FadeInRandomMove()
    {

    }
    #endregion

    #region Misc
    /// <summary>
    /// Check if a point is in viewport view
    /// </summary>
    /// <param name="pointToTest"></param>
    /// <returns></returns>
    public bool IsInCamera(Vector3 pointToTest)
    {
        // Uses the corners from the last RefreshViewPortValues, so calls made in Update see the
        // view as of the previous LateUpdate.
        return MagicGeometry.isInsideSquareV2(ViewportUpRight, ViewportUpLeft, ViewportBottomRight, pointToTest);
    }

    /// <summary>
    /// Check if a point is in viewport view with a scale
    /// </summary>
    /// <param name="pointToTest"></param>
    /// <param name="scale"></param>
    /// <returns></returns>
    public bool IsInCameraScaled(Vector3 pointToTest, float scale = 1)
    {
        // Builds a box of the viewport size times scale around the playground camera position;
        // scale 1.2 tests a box 20 % wider and taller.
        Vector2 newTopRight = new Vector2(ViewportSize.x * scale * 0.5f + cameraCompPlayground.transform.position.x, ViewportSize.y * scale * 0.5f + cameraCompPlayground.transform.position.y);
        Vector2 newUpLeft = new Vector2(cameraCompPlayground.transform.position.x - ViewportSize.x * scale * 0.5f, ViewportSize.y * scale * 0.5f + cameraCompPlayground.transform.position.y);
        Vector2 newBottomRight = new Vector2(ViewportSize.x * scale * 0.5f + cameraCompPlayground.transform.position.x, cameraCompPlayground.transform.position.y - ViewportSize.y * scale * 0.5f);
        return MagicGeometry.isInsideSquareV2(newTopRight, newUpLeft, newBottomRight, pointToTest);
    }

    /// <summary>
    /// Resets the rig to its default state; the object parameter lets it serve as an event
    /// listener, and nothing is reset if no CameraSwitching exists.
    /// </summary>
    public void InitializeCamera(object obj = null)
    {
        if (!cameraSwitching)
        {
            cameraSwitching = FindObjectOfType<CameraSwitching>();
        }
        if (!cameraSwitching)
        {
            return;
        }
        cameraSwitching.enabled = true;
        // Pending cinematic and trigger changes are cancelled before the local state is reset.
        cameraSwitching.ResetChangesFromTrigger(0);
        cameraSwitching.StopCineCoroutines(true);
        ShakeCam.ShakeCamInstance.StopCamShake();
        InfluenceCameraTrigger.StopInfluenceAll();
        StopBlockPosition();
        FightZoom.StopZoomInstant();
        ClearAllInfluences();
        followX = 1;
        followY = 1;
        CameraPath.UseCameraPath = true;
        CurrentOffset = (Vector3)centerOffset;

        EnabledMovementBehavior = true;
        TeleportOffCamPlayers = true;
        GetCamTargetInUpdate = true;
        AlwaysCenterOffset = false;
        GetPlayersInUpdate = true;
        displayPlayerOffCameraWarning = true;
        railActive = false;

        CanDezoom = true;
        lastChangeWasHighPrio = false;
        useSafeZone = true;
        // Clears off-camera records; before Start the list is null and this does nothing.
        ClearPlayerOffCamList();
        SetAllMovementMultiplier(1);
        SafeZoneSizeRatio = 1;
        timeSinceNoFrames = 0;
        influenceCooldown = 0;
        RuntimeOffset = Vector3.zero;
        RuntimeOffset2 = Vector3.zero;
        RuntimeOffset3 = Vector3.zero;
        OverrideCameraSpringStrength = false;
        // -1 means no trigger override for the depth offset.
        MultiPlayerZOffsetOverrideFromTrigger = -1;
        MultiPlayerZMinimumOffsetOverrideFromTrigger = 0;
        MultiPlayerDezoomSpeedOverrideFromTrigger = -1;
        MultiPlayerZoomSpeedOverrideFromTrigger = -1;
        movementToAddNextFrame = Vector2.zero;
        // The viewport is refreshed before the depth and FoV resets; lastCameraTarget zero makes
        // the next LateUpdate skip one follow step.
        RefreshViewPortValues();
        lastCameraTarget = Vector3.zero;
        camVelocity = Vector2.zero;
        // The rest z comes from the current data when there is one, and the root is placed at that
        // z.
        if (allData.CurrentData)
            normalZValue = allData.CurrentData.zValue;
        // The setter falls back to NormalDesiredFieldOfView when the global value is zero or less.
        DesiredFieldOfView = SingletonScriptableObject<CameraGlobalParameters>.Instance.normalCameraFoV;
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, normalZValue);
        SetCameraCompLocalRotation(Quaternion.identity);

        cameraComp.transform.localPosition = Vector3.zero;
        SetRotation(Quaternion.identity);
        SetMultiplayerLocalPosition(Vector3.zero);
        // currentTargetsAndWeight has a field initializer, so clearing it is valid even when
        // called from Awake before Start.
        currentTargetsAndWeight.Clear();
        zoomDezoomHandler.localPosition = Vector3.zero;
        DistanceInterpolate_CameraTrigger.activeCameraInterpolates.Clear();
        cameraZoomHandler.localPosition = Vector3.zero;
        if (toolAndCineOffsetHandler)
        {
            toolAndCineOffsetHandler.localPosition = Vector3.zero;
        }

        // NormalDesiredFieldOfView follows the accepted angle unless it is 0 or -1.
        if (DesiredFieldOfView == 0 || DesiredFieldOfView == -1)
        {
            NormalDesiredFieldOfView = SingletonScriptableObject<CameraGlobalParameters>.Instance.normalCameraFoV;
        }
        else
        {
            NormalDesiredFieldOfView = DesiredFieldOfView;
        }

        // The off-camera limit returns to the global default on each reset.
        MaxTimeOffCam = SingletonScriptableObject<CameraGlobalParameters>.Instance.normalTimeBeforeDeathPlayerOffCam;
        canTakeInterpolateTriggerDuringCine = false;
        canTakeCameraFrameDuringCine = true;
        CameraTeleportEvenFirstPlayerOff = true;
        PlayerOffCamAreKilled = false;
        NoOffCamCheck = false;

        cameraComp.transform.localPosition = Vector3.zero;

        // Listeners learn the reset finished; the payload is false.
        EventManager.SendMessage(EventMessages.CAMERA_INITIALIZED, false);

    }

    /// <summary>
    /// Reference aspect of 16:9 whose horizontal extent the conversion preserves.
    /// </summary>
    private static float normalAspect = (float)16 / 9f;
    /// <summary>
    /// Converts a vertical FoV meant for 16:9 into the vertical FoV that keeps the same horizontal
    /// extent on the given camera; e.g. 60° at 4:3 becomes about 75.2°, and at 16:9 stays 60°.
    /// </summary>
    public static float FromDesiredFovToEffectiveFov(float v, Camera cameraCompL)
    {
        float currentAspect = (float)cameraCompL.pixelWidth / (float)cameraCompL.pixelHeight;
        float fovInRadian = v * Mathf.Deg2Rad;
        // Intermediate horizontal angle at 16:9: 60° gives about 91.5°.
        float newVerticalFieldOfViewRadian = 2f * Mathf.Atan(Mathf.Tan(fovInRadian * 0.5f) * normalAspect);
        // The result is clamped to 1–360 degrees.
        return Mathf.Clamp(2f * Mathf.Atan(Mathf.Tan(newVerticalFieldOfViewRadian * 0.5f) / currentAspect) * Mathf.Rad2Deg, 1, 360);
    }
    #endregion

    #region CenterOfPlayers

    private List<TargetAndWeight> currentTargetsAndWeight = new List<TargetAndWeight>();

    /// <summary>
    /// Smoothed centroid weight per followed player; the farthest target eases up to 2 × (count −
    /// 1) + 1.
    /// </summary>
    public class TargetAndWeight
    {
        public UserControllableSimple target;
        public float weight;  //weight 0-NumPlayers
    }

    /// <summary>
    /// Returns the point the camera centres on: its own position or all spawned players when no one
    /// is followed, the single player directly, otherwise a weighted centroid with off-camera
    /// players down-weighted.
    /// </summary>
    private Vector3 GetCenterOfPlayers(bool usePlayerPath = true, bool nobodyOnCamMeanTakeCameraPos = false, bool computeWeight = true)
    {
        Vector2 centroid = Vector2.zero;
        float massTotal = 0;

        if (targetControllers == null || targetControllers.Count <= 0)
        {
            // With no followed targets, spawned players are averaged with nobodyOnCam true, so
            // none is down-weighted.
            if (!nobodyOnCamMeanTakeCameraPos && PlayerSpawner.SpawnedPlayers.Count > 0)
            {
                GetCentroid(PlayerSpawner.SpawnedPlayers, usePlayerPath, computeWeight, ref centroid, ref massTotal, true);

                return centroid;
            }
            else
            {
                return GetPosition();
            }
        }

        if (targetControllers.Count == 1)
        {
            // A single player returns its transform position including z;
            // UpdateNormalBehaviorCameraTarget overwrites the z.
            return targetControllers[0].movementHandler.GetTransformPosition();
        }

        // Players count as off camera only once their timer is above 0.
        int nbOfPlayerOffCam = 0;
        for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
        {
            if (playersAndTimeOffCamera[i].time > 0)
            {
                nbOfPlayerOffCam++;
            }
        }

        // When everyone is off camera nobody is down-weighted, so the centroid keeps its mass.
        bool nobodyOnCam = nbOfPlayerOffCam >= targetControllers.Count;

        if (nobodyOnCamMeanTakeCameraPos && nobodyOnCam)
            centroid = GetPosition();
        else
            GetCentroid(targetControllers, usePlayerPath, computeWeight, ref centroid, ref massTotal, nobodyOnCam);

        return centroid;

    }

    /// <summary>
    /// Sums position × weight and divides by the total weight. Weights come from the smoothed list
    /// on a camera path, otherwise 1, or 0 for off-camera players when someone is on camera outside
    /// PvP spawning.
    /// </summary>
    private void GetCentroid(List<UserControllableSimple> controllers, bool usePlayerPath, bool computeWeight, ref Vector2 centroid, ref float massTotal, bool nobodyOnCam)
    {
        for (int i = 0; i < controllers.Count; i++)
        {
            if (controllers[i] == null)
            {
                continue;
            }

            bool targetControllerIsOffCam = false;
            for (int j = 0; j < playersAndTimeOffCamera.Count; j++)
            {
                if (playersAndTimeOffCamera[j].player == controllers[i])
                {
                    targetControllerIsOffCam = playersAndTimeOffCamera[j].time > 0;
                    break;
                }
            }

            float weight = 1;
            // Example without a path: players at x 0 and x 10, the second off camera, get weights
            // 1 and 0, so the centroid is x 0.
            float weightOffCam = (targetControllerIsOffCam && nobodyOnCam == false && GameState.CurrentGameModeImplyPvpSpawning() == false) ? OFF_CAM_PLAYER_WEIGHT_MALUS : 1;
            if (CameraPath.UseCameraPath && usePlayerPath)
            {
                int found = -1;
                for (int j = 0; j < currentTargetsAndWeight.Count; j++)
                {
                    if (currentTargetsAndWeight[j].target == controllers[i])
                    {
                        found = j;
                        break;
                    }
                }
                // Players missing from the weight list keep weight 1 even on a camera path.
                if (found != -1)
                {
                    if (computeWeight)
                    {
                        if (controllers[i] == farthestTargetController)
                        {
                            // Example: with three players the farthest eases toward 5, by a factor
                            // of SpecialDeltaTime × changePlayerWeightSpeed per call.
                            currentTargetsAndWeight[found].weight = Mathf.Lerp(currentTargetsAndWeight[found].weight, 2 * (controllers.Count - 1) + 1, TimeManager.SpecialDeltaTime * changePlayerWeightSpeed);
                        }
                        else
                        {
                            currentTargetsAndWeight[found].weight = Mathf.Lerp(currentTargetsAndWeight[found].weight, notFarthestPlayerWeight * weightOffCam, TimeManager.SpecialDeltaTime * changePlayerWeightSpeed);
                        }
                    }
                    weight = currentTargetsAndWeight[found].weight;
                }
            }
            else
            {
                weight *= weightOffCam;
            }
            // Transform positions are used here, while the off-camera checks use
            // movementHandler.GetPosition.
            centroid += (Vector2)controllers[i].movementHandler.GetTransformPosition() * weight;
            massTotal += weight;
        }
        centroid /= massTotal;
    }
    /// <summary>
    /// Rebuilds the player list and recomputes the offset and target immediately, outside the
    /// normal Update.
    /// </summary>
    public void ForceUpdateCameraTarget()
    {
        GetPlayerTargets();
        UpdateNormalBehaviorCameraTarget(true);
    }

    /// <summary>
    /// Swaps a followed player for another, keeping its smoothed weight.
    /// </summary>
    public void UpdatePlayerTarget(UserControllableSimple target, UserControllableSimple newTarget)
    {
        targetControllers.Remove(target);
        MagicGameObject.AddUniqueList(targetControllers, newTarget);

        foreach (TargetAndWeight tw in currentTargetsAndWeight)
        {
            if (tw.target == target)
            {
                tw.target = newTarget;
            }
        }
    }

    /// <summary>
    /// No algo right now to be able to be more precize
    /// </summary>
    private void GetPlayerTargets()
    {
        // If the spawner list is null the previous targets are kept unchanged.
        if (PlayerSpawner.SpawnedPlayers == null)
        {
            return;
        }
        if (targetControllers == null)
        {
            targetControllers = new List<UserControllableSimple>();
        }
        targetControllers.Clear();
        List<UserControllableSimple> allControllers = PlayerSpawner.SpawnedPlayers;
        for (int i = 0; i < allControllers.Count; i++)
        {
            if (allControllers[i] != null)
            {
                // Invisible and dead players are not followed.
                if (allControllers[i].Invisible || allControllers[i].healthManager.IsDead)
                {
                    continue;
                }
                else
                {
                    MagicGameObject.AddUniqueList(targetControllers, allControllers[i]);
                }
            }
        }
        MagicUtility.RemoveNull(ref currentTargetsAndWeight);
        for (int i = 0; i < targetControllers.Count; i++)
        {
            bool createNew = true;
            for (int j = 0; j < currentTargetsAndWeight.Count; j++)
            {
                if (currentTargetsAndWeight[j].target == targetControllers[i])
                {
                    createNew = false;
                    break;
                }
            }

            if (createNew)
            {
                // A newcomer starts at weight 1 only if the list was empty, otherwise at 0, so it
                // eases in instead of yanking the centre.
                currentTargetsAndWeight.Add(new TargetAndWeight
                {
                    target = targetControllers[i],
                    weight = currentTargetsAndWeight.Count > 0 ? 0 : 1
                });
            }
        }
        // Removes weights of players no longer followed; stepping i back keeps the next entry from
        // being skipped.
        for (int i = 0; i < currentTargetsAndWeight.Count; i++)
        {
            if (!targetControllers.ContainsCustom(currentTargetsAndWeight[i].target))
            {
                currentTargetsAndWeight.RemoveAt(i);
                i--;
            }
        }

        if (targetControllers.Count > 0)
        {
            // In PvP spawning farthestTargetController is left as it was.
            if (GameState.CurrentGameModeImplyPvpSpawning())
            {
                return;
            }

            bool foundGodModeUser =  false;
            // With god mode enabled, the last player in god mode becomes farthest; otherwise the
            // first followed player does.
            if (SingletonScriptableObject<Magic.GlobalSettings.GlobalGameSettings>.Instance.godModeEnabled)
            {
                for (int i = 0; i < targetControllers.Count; i++)
                {
                    if (targetControllers[i].Statemachine.IsStateActive("GodMode"))
                    {
                        foundGodModeUser = true;
                        farthestTargetController = targetControllers[i];
                    }
                }
            }

            if (foundGodModeUser == false)
            {
                farthestTargetController = targetControllers[0];
            }
        }
    }


    /// <summary>
    /// Public access to the centroid without updating weights, taken from the singleton.
    /// </summary>
    public Vector3 FindCurrentPlayersCenterPoint(bool usePlayerPath = true, bool nobodyOnCamMeanTakeCameraPos = false)
    {
        return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.GetCenterOfPlayers(usePlayerPath, nobodyOnCamMeanTakeCameraPos, false);
    }
    #endregion
    #region Additionnal Volumes
    /// <summary>
    /// Puts a profile on an extra volume and enables it, then sets weight 1 or blends it from 0 to
    /// 1 over blendDuration; an out-of-range index or empty slot does nothing.
    /// </summary>
    public void ChangeAdditionnalVolume(VolumeProfile vp, int index = 0, float blendDuration = 0)
    {
        if (additionalVolumes == null || additionalVolumes.Length <= index || additionalVolumes[index] == null)
        {
            return;
        }
        if (additionalVolumes[index].volume != null)
        {
            additionalVolumes[index].volume.profile = vp;
            additionalVolumes[index].volume.enabled = true;
        }

        // A blend already running on that slot is stopped first so two coroutines do not compete
        // over the weight.
        if (additionalVolumes[index].BlendRun != null)
        {
            SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(additionalVolumes[index].BlendRun);
            additionalVolumes[index].BlendRun = null;
        }

        if (blendDuration <= 0)
        {
            if (additionalVolumes[index].volume != null)
            {
                additionalVolumes[index].volume.weight = 1;
            }
        }
        else if (additionalVolumes[index].BlendRun == null)
        {
            // Blends run on the shared CoroutineHandler, not on this component.
            additionalVolumes[index].BlendRun = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(BlendVolumeWeight(additionalVolumes[index].volume, blendDuration));
        }
    }

    /// <summary>
    /// Turns an extra volume off, either at once (profile cleared, volume disabled) or after
    /// blending its weight to 0.
    /// </summary>
    public void ResetAdditionnalVolume(int index = 0, float blendDuration = 0)
    {
        if (additionalVolumes == null || additionalVolumes.Length <= index || additionalVolumes[index] == null)
        {
            return;
        }

        if (additionalVolumes[index].BlendRun != null)
        {
            SingletonMagic<CoroutineHandler>.singleton.StopCoroutine(additionalVolumes[index].BlendRun);
            additionalVolumes[index].BlendRun = null;
        }

        if (blendDuration <= 0)
        {
            if (additionalVolumes[index].volume != null)
            {
                additionalVolumes[index].volume.profile = null;
                additionalVolumes[index].volume.enabled = false;
            }
        }
        else
        {
            additionalVolumes[index].BlendRun = SingletonMagic<CoroutineHandler>.singleton.StartCoroutine(BlendToZeroVolumeWeight(additionalVolumes[index].volume, blendDuration));
        }
    }
    [Serializable]
    public class VolumeAndData
    {
        public Volume volume;

        /// <summary>
        /// Handle of the blend started on this slot, set by the change and reset calls.
        /// </summary>
        public Coroutine BlendRun { get; set; }
    }

    /// <summary>
    /// Weight rises linearly as time / t each frame while time is below t.
    /// </summary>
    private IEnumerator BlendVolumeWeight(Volume v, float t)
    {
        float time = 0;
        while (time < t)
        {
            v.weight = time / t;
            time += Time.deltaTime;
            yield return null;
        }
    }
    /// <summary>
    /// Weight falls linearly toward 0, then the profile is cleared and the volume disabled.
    /// </summary>
    private IEnumerator BlendToZeroVolumeWeight(Volume v, float t)
    {
        float time = 0;
        while (time < t)
        {
            v.weight = 1 - time / t;
            time += Time.deltaTime;
            yield return null;
        }
        v.profile = null;
        v.enabled = false;
    }
    /// <summary>
    /// Reapplies a profile to an extra volume; weight is forced to 1 only when no blend handle is
    /// recorded.
    /// </summary>
    public void CheckAdditionnalVolume(VolumeProfile vp, int index = 0)
    {
        if (additionalVolumes == null || additionalVolumes.Length <= index || additionalVolumes[index] == null)
        {
            return;
        }

        //Change vp even on blending to be refreshed on runtime
        additionalVolumes[index].volume.profile = vp;
        additionalVolumes[index].volume.enabled = true;



        if (additionalVolumes[index].BlendRun == null)
        {
            additionalVolumes[index].volume.weight = 1;
        }
    }
    #endregion Additional Volumes
    #region Player Off CAm
    /// <summary>
    /// Reset Offset to nothing for triggers that need it, restrict camera for exemple
    /// </summary>
    public void ForceRecenterOffset()
    {
        // Resets the offset direction and snaps CurrentOffset to the possibly mirrored centre
        // offset, with no easing.
        currentOffsetDirection = OffsetDirection.center;
        CurrentOffset = (Vector3)CenterOffset;
    }
    /// <summary>
    /// Drops records for players no longer eligible (checks disabled, cinematic, player missing,
    /// dead, invisible or inactive) and destroys their icons.
    /// </summary>
    private void CleanPlayerOffCamList()
    {
        if (playersAndTimeOffCamera != null)
        {
            for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
            {
                if (NoOffCamCheck || CinematicManager.isInCinematic || playersAndTimeOffCamera[i].player == null || playersAndTimeOffCamera[i].player.healthManager.IsDead || playersAndTimeOffCamera[i].player.Invisible || !playersAndTimeOffCamera[i].player.controller.GameObject.activeInHierarchy)
                {
                    if (playersAndTimeOffCamera[i].warningIcon)
                    {
                        MagicGameObject.Destroy(playersAndTimeOffCamera[i].warningIcon);
                    }
                    // Stepping back after RemoveAt keeps the next record from being skipped.
                    playersAndTimeOffCamera.RemoveAt(i);
                    i--;
                }
            }
        }
    }
    /// <summary>
    /// When transition is done
    /// </summary>
    public void ClearPlayerOffCamList()
    {
        // Destroys each warning icon and removes each record; the remove-and-step-back loop
        // empties the list.
        if (playersAndTimeOffCamera != null)
        {
            for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
            {
                if (playersAndTimeOffCamera[i].warningIcon)
                {
                    MagicGameObject.Destroy(playersAndTimeOffCamera[i].warningIcon);
                }
                playersAndTimeOffCamera.RemoveAt(i);
                i--;
            }
        }
    }
    #endregion

    #region followXY
    private float timeSinceStartedLerpFollowY;
    private bool startedLerpFollowY;
    private float totalTimeLerpFollowY;
    private float followYValueWhenLerpStarted;
    /// <summary>
    /// Starts ramping followY from its current value back to 1 over time seconds; time is at least
    /// Mathf.Epsilon so the ratio never divides by zero.
    /// </summary>
    public void LerpFollowYToFull(float time)
    {
        time = Mathf.Max(Mathf.Epsilon, time);
        timeSinceStartedLerpFollowY = 0;
        startedLerpFollowY = true;
        totalTimeLerpFollowY = time;
        followYValueWhenLerpStarted = this.followY;
    }
    private float timeSinceStartedLerpFollowX;
    private bool startedLerpFollowX;
    private float totalTimeLerpFollowX;
    private float followXValueWhenLerpStarted;
    /// <summary>
    /// X twin of LerpFollowYToFull.
    /// </summary>
    public void LerpFollowXToFull(float time)
    {
        time = Mathf.Max(Mathf.Epsilon, time);
        timeSinceStartedLerpFollowX = 0;
        startedLerpFollowX = true;
        totalTimeLerpFollowX = time;
        followXValueWhenLerpStarted = this.followX;
    }

    #endregion

    #region ActivateOneCam
    /// <summary>
    /// Enables or disables each camera under the singleton rig.
    /// </summary>
    public static void ActivateAllCameraComponent(bool activate)
    {
        foreach (var item in SerializedSingletonMagic<ClassicPlayerCamera>.singleton.GetComponentsInChildren<Camera>())
        {
            item.enabled = activate;
        }
    }
    /// <summary>
    /// Camera.allCameras lists enabled cameras, so after this only currentCamera renders.
    /// </summary>
    public static void ActivateOnlyThisCamera(Camera currentCamera)
    {
        //Shut down all cameras first
        foreach (var item in Camera.allCameras)
        {
            item.enabled = false;
        }
        currentCamera.enabled = true;
    }
    /// <summary>
    /// Same as ActivateOnlyThisCamera for the rig's main camera, and does nothing if it is missing.
    /// </summary>
    public static void ActivateOnlyNormalPlayerCamera()
    {
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.cameraComp)
        {
            //Shut down all cameras first
            foreach (var item in Camera.allCameras)
            {
                item.enabled = false;
            }
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.cameraComp.enabled = true;
        }
    }
    #endregion
    #region Movement Behaviors
    /// <summary>
    /// Pushes the rig toward end in fixed steps through AddCameraMovement until it is within 1 unit
    /// or maxDuration seconds of fixed time pass, while easing the camera component back to local
    /// zero.
    /// </summary>
    public static IEnumerator MoveCameraToTargetPhysic(Vector3 end, float speed, bool constantMvmt, bool disablePlayerCollidersDuringTransition, float maxDuration)
    {
        float effectiveSpeed = speed;
        float time = 0;
        Vector2 startToEnd = end - SerializedSingletonMagic<ClassicPlayerCamera>.singleton.transform.position;
        while (startToEnd.sqrMagnitude > 1f && time < maxDuration)
        {
            time += Time.fixedDeltaTime;
            startToEnd = end - SerializedSingletonMagic<ClassicPlayerCamera>.singleton.transform.position;
            // speed doubles as the per-step Lerp factor for recentring the camera component.
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.cameraComp.transform.localPosition = Vector3.Lerp(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.cameraComp.transform.localPosition, Vector3.zero, effectiveSpeed);
            Vector2 directionOfMvmt = Vector2.zero;


            if (constantMvmt)
            {
                directionOfMvmt = startToEnd.normalized * effectiveSpeed;
            }
            else
            {
                // Constant mode steps speed units toward end; otherwise the step is the gap ×
                // speed but at least 10 × speed long. Example with speed 0.1: 30 units away steps
                // 3, 5 units away steps 1.
                directionOfMvmt = startToEnd.magnitude < 10 ? startToEnd.normalized * 10 * effectiveSpeed : startToEnd * effectiveSpeed;
            }
            // Movement is only queued; several fixed steps can queue before one LateUpdate applies
            // them, capped by cameraMaxSpeed.
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.AddCameraMovement(directionOfMvmt);
            yield return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.wait;
        }
    }

    /// <summary>
    /// Shared yield instruction reused by the fixed-step coroutines.
    /// </summary>
    WaitForFixedUpdate wait = new WaitForFixedUpdate();

    /// <summary>
    /// Stops the enable and multiplier coroutines, clears their handles and sets both multipliers
    /// to 1.
    /// </summary>
    public static void StopMovementBehaviorCoroutine_instance()
    {
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeEnabledMovement != null)
        {
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeEnabledMovement);
        }
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX != null)
        {
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX);
        }
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY != null)
        {
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY);
        }
        DisableMoveMultiplierCoroutine(AllMov.both);
        DisableMoveMultiplierCoroutine(AllMov.x);
        DisableMoveMultiplierCoroutine(AllMov.y);
        EffectiveSetMultiplierValue(AllMov.both, 1);
    }

    #region EnabledMovementBehavior
    /// <summary>
    /// Holds EnabledMovementBehavior at firstVal for duration seconds of fixed time, then sets
    /// neededVal and optionally ramps the multipliers; a new call replaces the running one.
    /// </summary>
    public static void EnabledMovementBehaviorTimed(bool firstVal, bool neededVal, float duration, float blendDurationAfter = 0)
    {
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeEnabledMovement != null)
        {
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeEnabledMovement);
        }
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeEnabledMovement = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StartCoroutine(ChangeEnabledMovementCoroutine(firstVal, neededVal, duration, blendDurationAfter));
    }
    private static IEnumerator ChangeEnabledMovementCoroutine(bool firstVal, bool neededVal, float duration, float blendDurationAfter = 0)
    {
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.EnabledMovementBehavior = firstVal;
        float time = 0;

        while (time < duration)
        {
            time += Time.fixedDeltaTime;

            // Reassigned on each fixed step so other writers cannot change it while the hold
            // lasts.
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.EnabledMovementBehavior = firstVal;
            yield return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.wait;
        }
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.EnabledMovementBehavior = neededVal;
        if (blendDurationAfter > 0)
        {
            // Example: firstVal false, neededVal true and blend 1 ramp both multipliers from 0 to
            // 1 over 1 second; the ramp is refused while a high-priority change is pending.
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.ChangeAllMovementMultiplier(firstVal ? 1 : 0, neededVal ? 1 : 0, blendDurationAfter, AllMov.both);
        }
    }
    #endregion

    #region TeleportPlayerOffCam
    /// <summary>
    /// Same hold-then-set pattern for TeleportOffCamPlayers; holding false clears the off-camera
    /// list on each fixed step.
    /// </summary>
    public static void ChangeTeleportOffCamPlayers(bool firstVal, bool neededVal, float duration)
    {
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeTeleportOffCamPlayers != null)
        {
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeTeleportOffCamPlayers);
        }
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeTeleportOffCamPlayers = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StartCoroutine(ChangeTeleportOffCamPlayersCoroutine(firstVal, neededVal, duration));
    }
    private static IEnumerator ChangeTeleportOffCamPlayersCoroutine(bool firstVal, bool neededVal, float duration)
    {
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.TeleportOffCamPlayers = firstVal;
        float time = 0;

        while (time < duration)
        {
            time += Time.fixedDeltaTime;
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.TeleportOffCamPlayers = firstVal;
            yield return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.wait;
        }
        SerializedSingletonMagic<ClassicPlayerCamera>.singleton.TeleportOffCamPlayers = neededVal;
    }
    #endregion
    #region AllMovementMultiplier
    /// <summary>
    /// Ramps one axis linearly from firstVal to neededVal in fixed steps, then sets the exact end
    /// value and clears its handle and the high-priority flag. Example: 0 to 1 over 2 s reaches 0.5
    /// after 1 s.
    /// </summary>
    private static IEnumerator ChangeAllMovementMultiplierCoroutine(float firstVal, float neededVal, float duration, AllMov type = AllMov.both)
    {
        float time = 0;

        EffectiveSetMultiplierValue(type, firstVal);

        while (time < duration)
        {
            time += Time.fixedDeltaTime;
            // Clamped so the last step cannot overshoot neededVal.
            float timeClamped = Mathf.Clamp(time / duration, 0, 1);
            float effectiveValue = firstVal + timeClamped * (neededVal - firstVal);

            EffectiveSetMultiplierValue(type, effectiveValue);

            yield return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.wait;
        }
        EffectiveSetMultiplierValue(type, neededVal);
        DisableMoveMultiplierCoroutine(type);
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio)
        {
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio = false;
        }
    }

    /// <summary>
    /// A high-priority call sets the flag that blocks later normal calls until a ramp finishes or
    /// the flag is cleared elsewhere; each axis has its own coroutine, and both starts two.
    /// </summary>
    public void ChangeAllMovementMultiplier(float firstVal, float neededVal, float duration, AllMov type = AllMov.both, bool highPrio = false)
    {
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton == null)
        {
            return;
        }

        if (highPrio)
        {
            SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio = true;
        }
        // Normal requests are ignored while a high-priority one is pending.
        if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.lastChangeWasHighPrio && highPrio == false)
        {
            return;
        }
        switch (type)
        {
            case AllMov.x:
                if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX != null)
                {
                    SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX);
                }
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, type));
                break;
            case AllMov.y:
                if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY != null)
                {
                    SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY);
                }
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, type));

                break;
            case AllMov.both:
            default:
                if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX != null)
                {
                    SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX);
                }
                if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY != null)
                {
                    SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StopCoroutine(SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY);
                }
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, AllMov.x));
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.StartCoroutine(ChangeAllMovementMultiplierCoroutine(firstVal, neededVal, duration, AllMov.y));
                break;
        }
    }

    /// <summary>
    /// True while an axis ramp handle is set; handles are cleared when a ramp ends or by
    /// DisableMoveMultiplierCoroutine.
    /// </summary>
    public static bool IsMovementChangeRunning(AllMov type)
    {
        switch (type)
        {
            case AllMov.x:
                return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX != null;
            case AllMov.y:
                return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY != null;
            case AllMov.both:
            default:
                return SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX != null || SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY != null;
        }
    }
    /// <summary>
    /// Only clears handles; the coroutines themselves are not stopped here.
    /// </summary>
    private static void DisableMoveMultiplierCoroutine(AllMov type)
    {
        switch (type)
        {
            case AllMov.x:
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX = null;
                break;
            case AllMov.y:
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY = null;
                break;
            case AllMov.both:
            default:
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementX = null; //stopping everything
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.changeAllMovementY = null;//stopping everything
                break;
        }
    }
    /// <summary>
    /// Writes one axis while keeping the other, or both at once.
    /// </summary>
    private static void EffectiveSetMultiplierValue(AllMov type, float effectiveValue)
    {
        Vector2 m;
        switch (type)
        {
            case AllMov.x:
                m = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.GetAllMovementMultiplier();
                m.x = effectiveValue;
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.SetAllMovementMultiplier(m);
                break;
            case AllMov.y:
                m = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.GetAllMovementMultiplier();
                m.y = effectiveValue;
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.SetAllMovementMultiplier(m);
                break;
            case AllMov.both:
            default:
                SerializedSingletonMagic<ClassicPlayerCamera>.singleton.SetAllMovementMultiplier(effectiveValue);
                break;
        }


    }
    #endregion
    #region Fading
    public void FadeInCamera()
    {

    }
    public void StopFadeInCamera()
    {

    }
    public void FadeOutCamera()
    {

    }
    /// <summary>
    /// With gcCollect, a forced full garbage collection is scheduled one second later.
    /// </summary>
    public void FadeOutThenInCamera(bool gcCollect = false)
    {
        if (gcCollect)
        {
            MagicUtility.RunAfter(() =>
            {
                GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            }, 1f);
        }
    }

    /// <summary>
    /// Same as FadeOutThenInCamera but drastic value
    /// </summary>
    public void LongFadeOutThenInCamera()
    {
    }

    #endregion
    #region CameraManagement
    public void ActivateCamera()
    {
        ActivateCamera(cameraComp);
    }


    /// <summary>
    /// Activates and enables the camera and records it as the art settings' main camera; a null
    /// camera is ignored.
    /// </summary>
    public static void ActivateCamera(Camera cam)
    {
        if (cam)
        {
            cam.gameObject.SetActive(true);
            cam.enabled = true;
            ArtSettingManager.MainCamera = cam.gameObject;
        }
    }

    /// <summary>
    /// StopBlockPosition leaves the handle set, so the running flag is what decides.
    /// </summary>
    public bool IsCameraBlocked()
    {
        return blockCameraTo != null && blockCameraRunning;
    }

    /// <summary>
    /// Replaces any running block; the coroutine pins the rig to position once per frame until
    /// StopBlockPosition.
    /// </summary>
    public void BlockCameraPositionTo(Vector3 position, bool finalPos = false)
    {
        if (blockCameraTo != null)
        {
            StopCoroutine(blockCameraTo);
        }
        blockCameraTo = StartCoroutine(BlockPositionTo(position, finalPos));
    }
    public void BlockCameraPositionTo(Vector3 position, float duration)
    {
        BlockCameraPositionTo(position);
        // Invoke looks the method up by name, so renaming StopBlockPosition would break this timed
        // release.
        Invoke("StopBlockPosition", duration);
    }
    public void StopBlockPosition()
    {
        if (blockCameraTo != null)
        {
            StopCoroutine(blockCameraTo);
        }
        blockCameraRunning = false;
    }
    private bool blockCameraRunning;
    /// <summary>
    /// finalPos also recentres the camera component on each pass.
    /// </summary>
    private IEnumerator BlockPositionTo(Vector3 position, bool finalPos = false)
    {
        blockCameraRunning = true;
        while (true)
        {
            if (finalPos)
            {
                SetPosition(position);
                SetCameraCompLocalPosition(Vector3.zero);
            }
            else
            {
                SetPosition(position);
            }
            // Resumes once per frame.
            yield return null;
        }
    }
    #endregion


    public void StopCineCoroutines(bool goBackToOldValues = false)
    {
        if (cameraSwitching)
        {
            cameraSwitching.StopCineCoroutines(goBackToOldValues);
        }
    }

    public bool GetPlayersOffCamWarningVisibility()
    {
        return displayPlayerOffCameraWarning;
    }

    /// <summary>
    /// Shows or hides existing warning icons; icons created later follow the stored setting.
    /// </summary>
    public void SetPlayersOffCamWarningVisibility(bool visibility)
    {
        displayPlayerOffCameraWarning = visibility;
        if (playersAndTimeOffCamera != null)
        {
            for (int i = 0; i < playersAndTimeOffCamera.Count; i++)
            {
                if (playersAndTimeOffCamera[i].warningIcon)
                {
                    playersAndTimeOffCamera[i].warningIcon.SetActive(visibility);
                }
            }
        }
    }

    /// <summary>
    /// Returns viewport coordinates (0–1 inside the view) of a point 2.5 units above each spawned
    /// player, dead or invisible ones included, as seen through cameraComp.
    /// </summary>
    public static List<Vector2> GetPlayerPositionsOnScreen()
    {
        List<Vector2> result = new List<Vector2>();
        var cam = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.cameraComp;
        var offset = new Vector3(0, 2.5f, 0);

        foreach (var player in PlayerSpawner.SpawnedPlayers)
        {
            if (player == null)
            {
                continue;
            }
            Vector2 viewportPosition = cam.WorldToViewportPoint(player.movementHandler.GetPosition() + offset);
            result.Add(viewportPosition);
        }
        return result;
    }

    #endregion

    public void FadeOutThenInCamera()
    {
        FadeOutThenInCamera(false);
    }

    public void StopMovementBehaviorCoroutine()
    {
        StopMovementBehaviorCoroutine_instance();
    }

    public void SetToolAndCineLocalPos(Vector3 newPos)
    {
        toolAndCineOffsetHandler.localPosition = newPos;
    }

    public Vector3 GetToolAndCineLocalPos()
    {
        return toolAndCineOffsetHandler.localPosition;
    }

    public void SetToolAndCineLocalRot(Quaternion newPos)
    {
        toolAndCineOffsetHandler.localRotation = newPos;
    }

    public void SetMultiplayerhandlerLocalPos(Vector3 newPos)
    {
        multiPlayerEffectsHandler.localPosition = newPos;
    }

    public void SetMultiplayerhandlerLocalRot(Quaternion newPos)
    {
        multiPlayerEffectsHandler.localRotation = newPos;
    }

    public Vector3 GetMultiplayerhandlerLocalPos()
    {
        return multiPlayerEffectsHandler.localPosition;
    }

    public Quaternion GetMultiplayerhandlerLocalRot()
    {
        return multiPlayerEffectsHandler.localRotation;
    }

    public void SetCameraCompLocalRot(Quaternion newPos)
    {
        cameraComp.transform.localRotation = newPos;
    }

    /// <summary>
    /// Parameterless overload used by SetThisFlags and other callers without an event payload.
    /// </summary>
    public void InitializeCamera()
    {
        InitializeCamera(null);
    }

    public Vector3 GetCameraZoomHandlerLocalPosition()
    {
        return cameraZoomHandler.localPosition;
    }


    void IPlayerCamera.SetCameraFrameZoomLocalPosition(Vector3 newPosition)
    {
        SetCameraFrameZoomLocalPosition(newPosition);
    }

    float IPlayerCamera.GetZNextMove(float current, float target, float strength, float ratio)
    {
        return GetZNextMove(current, target, strength, ratio);
    }

    /// <summary>
    /// Reinitializes the rig only when the flags changed the selected data.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        if (allData.RefreshCurrentDataFromFlags(flags))
        {
            InitializeCamera();
        }
    }

    /// <summary>
    /// Applies the global flag set.
    /// </summary>
    public void RefreshFlags()
    {
        SetThisFlags(SingletonMagic<GlobalFlagsHandler>.singleton.globalFlags);
    }

    /// <summary>
    /// Concrete, serializable forms of the generic flag types, used by allData.
    /// </summary>
    [Serializable]
    public class Couple : FlagDataCouple<ClassicPlayerCameraData>
    {
    }

    [Serializable]
    public class CustomFlagToData : FlagToDataList<ClassicPlayerCameraData, Couple>
    {
    }

    /// <summary>
    /// Stored values are the numbers given here, so renumbering changes what saved selections mean.
    /// </summary>
    public enum MovementType
    {
        Simple = 0,
        Lerp = 1,
        Damp = 2,
        CustomSpring = 3,
        MoveTowards = 4,
        None = 5,
    }

    /// <summary>
    /// Direction the stick offset is easing toward, written by UpdateNormalBehaviorCameraTarget and
    /// ForceRecenterOffset.
    /// </summary>
    public enum OffsetDirection
    {
        top = 0,
        bottom = 1,
        left = 2,
        right = 3,
        center = 4,
        falling = 5,
    }
}
