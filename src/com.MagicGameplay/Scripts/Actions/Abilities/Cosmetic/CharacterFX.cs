/*
 * Drives a pooled visual effect that is attached to a character. When its inspector data changes,
 * InitFX collects the effect's particle systems, VFX graphs, animator and sprite animator and sets
 * up a fixed set of option objects. When a manager calls Activate, the effect records the calling
 * controller, places itself by the chosen start rule, may attach a follower component, starts
 * playback and applies a per-type scale and offset. Deactivate undoes this and divides the scale
 * back out. OnRelease runs Deactivate and then raises OnFXRelease. CharacterFXList maps event
 * names, and ground type plus event, to prefab names.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading.Factories;
using Magic.Visual;
using Sirenix.OdinInspector;
using Spine.Unity;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;
using Magic.Packages.MagicLoading.Runtime.Loading;

[UnityEngine.HelpURL("http://fxdocs.example/w/page/114830641/FX%20Workflow")]
public class CharacterFX : MonoBehaviour, IPooled
{
    /// <summary>
    /// InitFX maps AutoTime to release without a timer, WithTime to release after
    /// timeBeforeDestroy, and NoRelease to releaseFx = false.
    /// </summary>
    public enum ReleaseMode { AutoTime, WithTime, NoRelease }
    /// <summary>
    /// Activate uses this only when overrideStartPosition is set; otherwise it just adds Offset to
    /// the current position.
    /// </summary>
    public enum StartPosition { OnTarget, OnGround, OnWall, OnBone }
    /// <summary>
    /// Copied into the FollowPosition component as its followPositionType when the effect follows a
    /// target or the player.
    /// </summary>
    public enum FollowPositionEnum { Transform, ControllerCenter, ControllerTop, ControllerBottom }
    /// <summary>
    /// TransformRotation copies the controller's rotation; Movement_LastMove turns the effect to
    /// face the controller's averaged last move.
    /// </summary>
    public enum ApplyControllerRotationMode { TransformRotation, Movement_LastMove }
    //the position of this fx when he is spawn
    [HideInInspector]
    public bool overrideStartPosition;
    [HideInInspector]
    public bool linkHandleToFx;
    public StartPosition startPosition;

    //some names and parameters in function of the magicCharacterFx
    public SerializableStringDictionary boneNames;
    [HideInInspector]
    public SerializableStringFloatDictionary scales;
    [HideInInspector]
    public SerializableStringVector2Dictionary offsets;

    [HideInInspector]
    public bool follow;
    [HideInInspector]
    public FollowPositionEnum followType;
    [HideInInspector]
    public bool followPlayer;

    public ReleaseMode releaseMode;

    //automatic component filed
    public Animator animator;

    public bool haveAnimateSprite;

    public AnimateSprite animSprite;
    [HideInInspector]
    public List<ParticleSystem> particleSystems = new List<ParticleSystem>();
    [HideInInspector]
    public List<VisualEffect> visualEffects = new List<VisualEffect>();

    /// <summary>
    /// GetToRelease reports this reference through its bool conversion.
    /// </summary>
    public PooledObject toRelease;

    //if the system choose this mode for the fx it will just release them after this amount of time
    public float timeBeforeDestroy;

    //the animation to play with the animator when the fx is spawn
    public string animationToPlay;

    //positon offset use for follow the character or anything, on spawn this number is put on the front of the level (z=-10)
    public Vector3 offset;
    /// <summary>
    /// Effective offset that the placement and follow code reads: the serialized offset plus
    /// SecondaryOffset. For example, offset (0,1,0) plus SecondaryOffset (2,0,0) gives (2,1,0). The
    /// setter writes only the serialized part.
    /// </summary>
    public Vector3 Offset
    {
        get
        {
            return offset + SecondaryOffset;
        }
        set // implemented also for backwards compatibility
        {
            offset = value;
        }
    }

    public Vector3 SecondaryOffset { get; set; } = Vector3.zero;

    /// <summary>
    /// Extra reach for the ground and wall circle casts; each cast adds twice the radius plus 10
    /// units to it, so the default Infinity makes the cast unbounded.
    /// </summary>
    public float maxDistance = Mathf.Infinity;

    public bool applyControllerRotation;
    public ApplyControllerRotationMode applyControllerRotationMode;
    public bool invertControllerRotation;
    /// <summary>
    /// When set, the controller rotation is applied once in Activate and LateUpdate no longer
    /// reapplies it each frame.
    /// </summary>
    public bool applyCtrlRotOnlyOnActivate;
    public bool applyBoneScale;
    public bool applyBoneRotation;

    public bool applyTimeDestroy;
    public bool applyTagToCleanRelease;

    public bool releaseFx = true;
    /// <summary>
    /// Lets Update run options while the effect is inactive; OptionList.Init also copies it into
    /// the release option's forceDelay.
    /// </summary>
    public bool isNotSpawnByCharacterFx;
    public string currentCharacterFxType { get; set; }

    //the main script
    public ControllerMovement ctrMove { get; private set; }
    public GroundControllerMovement groundMove { get; private set; }

    public OptionList Options = new OptionList();
    /// <summary>
    /// Extra offset handed in by the caller of Activate; it is added to Offset when following a
    /// target, the player or the ground.
    /// </summary>
    private Vector3 offsetFromAction = Vector3.zero;
    /// <summary>
    /// Set by the scale lookup in Activate and read by Deactivate to undo the scale change.
    /// </summary>
    protected float scaleValue = 1f;
    /// <summary>
    /// Holds whichever follower component was last attached, so a later activation reuses it when
    /// the needed type matches and Deactivate can disable it.
    /// </summary>
    protected MonoBehaviour followComponent;
    protected bool flipped;

    [field: HideInInspector]
    public event Action<CharacterFX> OnFXRelease;

    /// <summary>
    /// Guards Activate and Deactivate so that each runs only once per cycle, and gates the
    /// per-frame option updates.
    /// </summary>
    public bool isActive { get; private set; }

    public IEnumerable<CharacterFXOption> EnabledOptions => Options.EnabledOptions;

    public bool GetToRelease()
    {
        return (bool)toRelease;
    }

    [Serializable]
    public class OptionList // GOTCHA: all public elements of this will get initialized in InitFX
    {
        private List<CharacterFXOption> all;

        public void Init(CharacterFX fx)
        {
            // Clears the cached list so that All rebuilds it from the current fields, which may
            // have been replaced by editor serialization.
            all = null; // refresh all (for editor)
            foreach (var o in All)
            {
                o.FX = fx;
            }
            // The release option follows the effect's flags. With releaseFx and applyTimeDestroy
            // both set, it waits timeBeforeDestroy seconds. With only releaseFx set, it gets no
            // timer. With releaseFx cleared, it is turned off.
            if (fx.releaseFx)
            {
                releaseAfterAnimationOrEmitter.enabled = true;
                if (fx.applyTimeDestroy) {
                    releaseAfterAnimationOrEmitter.applyTimeToRelease = true;
                    releaseAfterAnimationOrEmitter.waitTimeToRelease = fx.timeBeforeDestroy;
                } else { 
                    releaseAfterAnimationOrEmitter.applyTimeToRelease = false;
                }
            }
            else
            {
                releaseAfterAnimationOrEmitter.enabled = false;
            }
            releaseAfterAnimationOrEmitter.forceDelay = fx.isNotSpawnByCharacterFx;
        }

        // members
        public FXOptionHorizontalFlipper horizontalFlipper = new FXOptionHorizontalFlipper();
        public FXOptionOnlyWhenGrounded onlyWhenGrounded = new FXOptionOnlyWhenGrounded();
        public FXOptionScaleWithSpeed scaleWithSpeed = new FXOptionScaleWithSpeed();
        public FXOptionHandleToVFX handleToVFX = new FXOptionHandleToVFX();
        public FXOptionRotateTowardsAttackDirection rotateTowardsAttack = new FXOptionRotateTowardsAttackDirection();
        public FXOptionReleaseAfterAnimationOrEmitter releaseAfterAnimationOrEmitter = new FXOptionReleaseAfterAnimationOrEmitter();

        // properties
        public List<CharacterFXOption> All =>
            this.all = this.all ?? new List<CharacterFXOption> { // lazy init in case the containing structure isn't serialized
                horizontalFlipper,
                onlyWhenGrounded,
                handleToVFX,
                scaleWithSpeed,
                releaseAfterAnimationOrEmitter,
                rotateTowardsAttack
            };

        public IEnumerable<CharacterFXOption> EnabledOptions => All.Where(option => option != null && option.enabled);
    }

    /// <summary>
    /// Rebuilds the cached component lists and the option setup. OnValidate calls it in the editor.
    /// </summary>
    public void InitFX()
    {
        // Options.Init reads releaseFx and applyTimeDestroy as they stand before the releaseMode
        // switch below rewrites them.
        Options.Init(this);

        // Passing true also collects components on inactive children, so effects nested under
        // disabled objects can still be started in Activate.
        particleSystems = GetComponentsInChildren<ParticleSystem>(true).ToList();
        visualEffects = GetComponentsInChildren<VisualEffect>(true).ToList();
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
        animSprite = GetComponentInChildren<AnimateSprite>();
        // haveAnimateSprite is only ever set to true here, never reset, even if the sprite
        // animator is later removed.
        if (animSprite != null)
        {
            haveAnimateSprite = true;
        }

        switch (releaseMode)
        {
            case ReleaseMode.AutoTime:
                releaseFx = true;
                applyTimeDestroy = false;
                break;
            case ReleaseMode.WithTime:
                releaseFx = true;
                applyTimeDestroy = true;
                break;
            case ReleaseMode.NoRelease:
                releaseFx = false;
                break;
        }

        // Each option gets its owner reassigned and its own Init called, whether or not it is
        // enabled.
        for (int i = 0; i < Options.All.Count; i++)
        {
            Options.All[i].FX = this;
            Options.All[i].Init();
        }

        // Only the first VisualEffect's asset supplies the exposed property names to the
        // handle-to-VFX option. With no asset, an empty list is passed.
        if (visualEffects.Count > 0)
        {
            var list = new List<VFXExposedProperty>();
            visualEffects[0].visualEffectAsset?.GetExposedProperties(list);
            Options.handleToVFX.FillExposedPropertyList(list);
        }
    }

    // MonoBehaviour
    /////////////////////

    public void Awake()
    {
    }

    public void Update()
    {
        // Update also runs for effects spawned outside the character flow, while FixedUpdate and
        // LateUpdate below need an active effect.
        if (!isActive && !isNotSpawnByCharacterFx) return;

        for (int i = 0; i < Options.All.Count; i++)
        {
            if (Options.All[i].enabled)
                Options.All[i].Update();
        }
    }

    public void FixedUpdate()
    {
        if (!isActive) return;

        for (int i = 0; i < Options.All.Count; i++)
        {
            if (Options.All[i].enabled)
                Options.All[i].FixedUpdate();
        }
    }

    public void LateUpdate()
    {
        if (!isActive) return;

        for (int i = 0; i < Options.All.Count; i++)
        {
            if (Options.All[i].enabled)
                Options.All[i].LateUpdate();
        }

        // Runs after the options' LateUpdate, so it overrides any rotation an option set this
        // frame.
        if (applyControllerRotation && !applyCtrlRotOnlyOnActivate)
        {
            ApplyControllerRotation();
        }
    }

    [HideInInspector]
    public bool calculateOffsetAtStart = true;

    /// <summary>
    /// Runs on inspector edits. It can clear the release option's wait flags when nothing exists to
    /// wait for, but it never sets them.
    /// </summary>
    public void OnValidate()
    {
        int animatorNumber = this.GetComponentsInChildren<Animator>().Count();
        if (Options.releaseAfterAnimationOrEmitter.WaitForParticleSystems)
        {
            // Reads the lists stored by the last InitFX, since InitFX only runs after this check.
            Options.releaseAfterAnimationOrEmitter.WaitForParticleSystems = (particleSystems != null && particleSystems.Count() > 0) || (visualEffects != null && visualEffects.Count() > 0);
        }
        if (Options.releaseAfterAnimationOrEmitter.WaitForAnimators)
        {
            Options.releaseAfterAnimationOrEmitter.WaitForAnimators = animatorNumber > 0;
        }
        if (Application.isEditor)
        {
            InitFX();
        }
    }

    /// <summary>
    /// Called when the FX was called from FXManager, we use this because we need data before the FX is turned on
    /// </summary>
    /// <param name="ctrMov"></param>
    public virtual void Activate(string characterFxType, ControllerMovement ctrMov, ControllerAnimation anim, GroundControllerMovement groundMove = null, Vector3 _offsetFromAction = default(Vector3))
    {
        // A second Activate without a Deactivate in between is ignored, which keeps the scale from
        // being multiplied twice.
        if (isActive)
        {
            return;
        }

        currentCharacterFxType = characterFxType;

        //init variable
        ctrMove = ctrMov;
        this.groundMove = groundMove;
        isActive = true;
        // we defaulted it to Vector3.zero in case this wasn't added
        offsetFromAction = _offsetFromAction;

        // Keeps the tag in step with applyTagToCleanRelease in both directions, because a pooled
        // instance may carry the tag from an earlier configuration.
        if (applyTagToCleanRelease && gameObject.tag != "CleanRelease")
        {
            gameObject.tag = "CleanRelease";
        }
        else if (!applyTagToCleanRelease && gameObject.tag == "CleanRelease")
        {
            gameObject.tag = "Untagged";
        }

        if (overrideStartPosition)
        {
            switch (startPosition)
            {
                case StartPosition.OnTarget:
                    SetPositionOnTarget();
                    break;
                case StartPosition.OnGround:
                    SetPositionOnGround(anim);
                    break;
                case StartPosition.OnWall:
                    SetPositionOnWall(anim);
                    break;
                case StartPosition.OnBone:
                    SetPositionOnBone(anim);
                    break;
                default:
                    break;
            }
        }
        else
        {
            ApplyOffset();
        }

        // An effect that is inactive in the hierarchy stops here, after placement. Rotation,
        // options, playback and the per-type scale and offset are then skipped, so Deactivate's
        // scale division has no multiply to undo.
        if (!gameObject.activeInHierarchy) return;

        if (applyControllerRotation)
        {
            ApplyControllerRotation();
        }

        if (Options != null)
        {
            for (int i = 0; i < Options.All.Count; i++)
            {
                if (Options.All[i].enabled)
                {
                    // Each enabled option first checks its data against this effect, then gets the
                    // controller that triggered it.
                    Options.All[i].CheckData(this);
                    Options.All[i].OnActivation(ctrMove);
                }
            }
        }
        //set bone or animator parameters
        if (anim != null && animator != null)
        {
            animator.enabled = true;
            animator.Play(animationToPlay);
        }


        //Make sure the FX is visible
        if (particleSystems != null)
        {
            for (int i = 0; i < particleSystems.Count; i++)
            {
                var emission = particleSystems[i].emission;
                emission.enabled = true;
                particleSystems[i].Play();
            }
        }
        if (visualEffects != null)
        {
            for (int i = 0; i < visualEffects.Count; i++)
            {
                visualEffects[i].enabled = true;
                visualEffects[i].Play();
            }
        }
        // With no particles, VFX or animator, the sprite animator is looked up again as the only
        // visual left.
        if (particleSystems.Count == 0 && visualEffects.Count == 0 && animator == null)
        {
            animSprite = GetComponentInChildren<AnimateSprite>();
        }

        //Handle scale and offset
        scaleValue = 1f;
        // When no entry exists, the lookup still overwrites scaleValue, so the value Deactivate
        // reads comes from this lookup and not from the 1 set above.
        if (scales.TryGetValue(characterFxType, out scaleValue))
        {
            transform.localScale *= scaleValue;
        }

        Vector2 offsetValue = Vector2.zero;
        // The type offset is added after placement. A FollowPosition follower would otherwise pull
        // the effect back to its own offset, so that offset gets the same value.
        if (offsets.TryGetValue(characterFxType, out offsetValue))
        {
            transform.position += (Vector3)offsetValue;
            if (follow || followPlayer)
            {
                if (followComponent is FollowPosition)
                {
                    (followComponent as FollowPosition).offset += (Vector3)offsetValue;
                }
            }
        }
    }

    /// <summary>
    /// Called by the fxManager when we stop the fxManager
    /// </summary>
    public virtual void Deactivate()
    {
        if (!isActive)
        {
            return;
        }
        // The follower is disabled but kept in followComponent, so the next activation can reuse
        // it.
        if (followComponent != null)
        {
            followComponent.enabled = false;
        }

        isActive = false;
        ctrMove = null;
        groundMove = null;
        //stop particule
        if (particleSystems != null)
        {
            for (int i = 0; i < particleSystems.Count; i++)
            {
                particleSystems[i].Stop();
            }
        }
        if (visualEffects != null)
        {
            for (int i = 0; i < visualEffects.Count; i++)
            {
                visualEffects[i].Stop();
            }
        }
        //call all option stop to reset value
        if (Options != null)
        {
            for (int i = 0; i < Options.All.Count; i++)
            {
                if (Options.All[i].enabled)
                    Options.All[i].OnDeactivation();
            }
        }

        //disable the animator when inactive he is reactivate when spawn
        if (animator != null)
        {
            animator.enabled = false;
        }

        //Handle scale
        if (scaleValue > 0)
        {
            transform.localScale /= scaleValue;
        }
    }

    private void ApplyOffset()
    {
        transform.position += Offset;
    }

    /// <summary>
    /// Only acts with a controller present. With follow set, it snaps to the controller and follows
    /// it; otherwise, with followPlayer and a spawned player, it snaps to the first player and
    /// follows that player. In any other case the position is left unchanged.
    /// </summary>
    private void SetPositionOnTarget()
    {
        if (ctrMove == null) return;

        if (follow)
        {
            var followTransform = ctrMove.controller.Transform;
            transform.position = followTransform.position;
            transform.position += Offset + offsetFromAction;
            FollowPosition( followTransform, ctrMove);
        }
        else if(followPlayer && PlayerSpawner.AtLeastOneSpawnedPlayer())
        {
            var player = PlayerSpawner.GetFirstPlayer();
            if (player)
            {
                var followTransform = player.controller.gameObject.transform;
                transform.position = followTransform.position;
                transform.position += Offset + offsetFromAction;
                FollowPlayer(player);
            }

        }
    }

    /// <summary>
    /// Drops the effect onto the ground under the controller, or under the bone named for this type
    /// if that bone exists, keeping the current z. Without ground movement it copies the
    /// controller's position and rotation, and Offset is not applied.
    /// </summary>
    private void SetPositionOnGround(ControllerAnimation anim)
    {
        if (groundMove != null)
        {
            var bottomController = groundMove.GetControllerBottom(false);
            var boneKeyName = string.Empty;
            var rawPosition = groundMove.GetPosition();

            if (anim && boneNames.TryGetValue(currentCharacterFxType, out boneKeyName))
            {
                var bone = anim.GetBone(boneKeyName);
                if (bone != null)
                {
                    rawPosition = anim.GetWorldBonePosition(bone);
                    // Only x comes from the bone, so the cast still starts at the controller's
                    // bottom height.
                    bottomController.x = rawPosition.x;
                }
            }

            float radius = 0.375f;
            //As long as the radius starts from the middle of the object, the distance must not be the
            //same one of a ray cast, so, this fix that.
            bottomController.y += radius * 2;

            // The cast starts 0.75 above the bottom and points along the controller's down axis.
            // With maxDistance at 5 it reaches 5 + 0.75 + 10 = 15.75 units.
            var hit = Physics2D.CircleCast(
                    bottomController,
                    radius,
                    -ctrMove.controller.Transform.up,
                    maxDistance + ((radius * 2) + 10f),
                    groundMove.groundCheck.allData.CurrentData.groundLayer);

            // On a miss the effect stays at the raw ground or bone position with the ground
            // rotation. On a hit it sits on the hit point, with its up axis turned to the surface
            // normal.
            if (!hit)
            {
                transform.position = new Vector3(rawPosition.x, rawPosition.y, transform.position.z);
                transform.rotation = groundMove.GetRotation();
                transform.position += Offset;
            }
            else
            {
                transform.position = new Vector3(hit.point.x, hit.point.y, transform.position.z);
                transform.rotation = Quaternion.FromToRotation(Vector2.up, hit.normal);
                transform.position += Offset;
            }

            if (follow)
            {
                FollowGroundNoRaycast();
            }
        }
        else if (ctrMove)
        {
            transform.position = ctrMove.GetPosition();
            transform.rotation = ctrMove.GetRotation();
        }
    }

    /// <summary>
    /// Works like the ground placement but casts sideways. It needs ground movement and a
    /// UturnHandler on the controller; otherwise it copies the controller's position and rotation.
    /// </summary>
    private void SetPositionOnWall(ControllerAnimation anim)
    {
        UturnHandler uturn = null;

        if (groundMove != null && ctrMove.controller.TryGetSpecificBehavior<UturnHandler>(ref uturn))
        {
            var bottomController = groundMove.GetControllerBottom(false);
            var boneKeyName = string.Empty;
            var rawPosition = groundMove.GetPosition();

            if (anim != null && boneNames.TryGetValue(currentCharacterFxType, out boneKeyName))
            {
                var bone = anim.GetBone(boneKeyName);
                if (bone != null)
                {
                    rawPosition = anim.GetWorldBonePosition(bone);
                    // On a wall only y comes from the bone, so the cast starts from the bottom
                    // point at the bone's height.
                    bottomController.y = rawPosition.y;
                }
            }

            float radius = 0.3f;

            // Casts along the controller's negative right axis times the sprite direction. That
            // way the cast direction changes with the way the character faces.
            var hit = Physics2D.CircleCast(
                    bottomController,
                    radius,
                    -ctrMove.controller.Transform.right * uturn.GetSpriteDirection(),
                    maxDistance + ((radius * 2) + 10f),
                    groundMove.groundCheck.allData.CurrentData.groundLayer);

            if (!hit)
            {
                transform.position = new Vector3(rawPosition.x, rawPosition.y, transform.position.z);
                transform.rotation = groundMove.GetRotation();
                transform.position += Offset;
            }
            else
            {
                transform.position = new Vector3(hit.point.x, hit.point.y, transform.position.z);
                transform.rotation = Quaternion.FromToRotation(Vector2.up, hit.normal);
                transform.position += Offset;
            }

            if (follow)
            {
                FollowGroundNoRaycast();
            }
        }
        else if (ctrMove)
        {
            transform.position = ctrMove.GetPosition();
            transform.rotation = ctrMove.GetRotation();
        }
    }

    /// <summary>
    /// Puts the effect on the bone named for this type. It falls back to target placement when the
    /// type has no bone name, there is no classic custom animator, or the bone lookup fails.
    /// </summary>
    private void SetPositionOnBone(ControllerAnimation anim)
    {
        string boneKeyName = null;
        //find the bone key name and set it up
        if (!boneNames.TryGetValue(currentCharacterFxType, out boneKeyName))
        {
            SetPositionOnTarget();
            return;
        }

        if (anim != null && anim.GetCustomAnimatorClassic() &&
            anim.GetCustomAnimatorClassic().TryGetBoneData(boneKeyName, out var bone))
        {
            var position = (Vector3)anim.GetWorldBonePosition(bone);

            transform.position = position;
            transform.position += Offset;
            if (applyBoneRotation)
            {
                // The bone's world rotation is applied around z on top of the graphic object's
                // rotation.
                transform.localRotation = anim.GetGraphicObject().transform.rotation * Quaternion.Euler(0f, 0f, bone.WorldRotationX);
            }
            if (applyBoneScale)
            {
                // Takes the size from the bone's scale but keeps the sign of the current axes, so
                // an already mirrored effect stays mirrored.
                transform.localScale =
                    new Vector3(
                        Mathf.Sign(transform.localScale.x) * bone.ScaleX,
                        Mathf.Sign(transform.localScale.y) * bone.ScaleY,
                        transform.localScale.z
                        );
            }
        }
        else
        {
            SetPositionOnTarget();
            return;
        }

        if (follow)
        {
            // A follower of another type left from an earlier activation is not reused; a
            // CustomBoneFollower is fetched or added instead.
            var followBone = followComponent as CustomBoneFollower;

            if (followBone == null)
            {
                followBone = MagicGameObject.GetOrAddComponent<CustomBoneFollower>(gameObject);
            }

            followBone.boneName = boneKeyName;
            followBone.followZPosition = true;
            followBone.followBoneRotation = applyBoneRotation;
            followBone.offset = Offset;
            followBone.followBoneScaleXY = applyBoneScale;
            followBone.enabled = true;
            followBone.CustomAnimator = anim ? anim.GetCustomAnimatorClassic() : null;
            followBone.Initialize();
            followComponent = followBone;
        }
    }

    /// <summary>
    /// Points a FollowPosition component at the given transform and controller, with Offset plus
    /// the action offset, and stores it as the current follower.
    /// </summary>
    private void FollowPosition(Transform _object, ControllerMovement move)
    {
        var followScript = followComponent as FollowPosition;
        if (followScript == null)
        {
            followScript = MagicGameObject.GetOrAddComponent<FollowPosition>(gameObject);
        }
        followScript.followThis = _object;
        followScript.controllerMovementToFollow = move;
        followScript.followPositionType = followType;
        followScript.enabled = true;
        followScript.offset = Offset + offsetFromAction;
        followComponent = followScript;
    }

    private void FollowPlayer(UserControllableSimple player)
    {
        var followTransform = player.controller.gameObject.transform;
        var followScript = followComponent as FollowPosition;

        if (followScript == null)
        {
            followScript = MagicGameObject.GetOrAddComponent<FollowPosition>(gameObject);
        }
        followScript.followThis = followTransform;
        followScript.controllerMovementToFollow = player.movementHandler;
        followScript.followPositionType = followType;
        followScript.enabled = true;
        // Keeps the effect where it spawned relative to the player. For example, caster at (5,0),
        // player at (2,0) and offset (0,1) give a follow offset of (3,1). This path uses the
        // serialized offset without SecondaryOffset.
        if (calculateOffsetAtStart)
            followScript.offset = ctrMove.controller.Transform.position + offset + offsetFromAction - followTransform.position;
        else
            followScript.offset = Offset + offsetFromAction;
        // Called after the follow target and offset are set, since the visibility registration is
        // the last step of setting up the player follow.
        followScript.RegisterVisibilityChange();
        followComponent = followScript;
    }

    /// <summary>
    /// Attaches a FollowGroundNoRaycast follower to the ground controller. It turns with the
    /// controller only when applyControllerRotation is set.
    /// </summary>
    private void FollowGroundNoRaycast()
    {
        var followScript = followComponent as FollowGroundNoRaycast;

        if (followScript == null)
        {
            followScript = MagicGameObject.GetOrAddComponent<FollowGroundNoRaycast>(gameObject);
        }
        followScript.controllerToFollow = groundMove;
        followScript.followRotation = applyControllerRotation;
        followScript.enabled = true;
        followScript.offset = Offset + offsetFromAction;
        followComponent = followScript;
    }

    private void ApplyControllerRotation()
    {
        if (ctrMove != null)
        {
            switch (applyControllerRotationMode)
            {
                case ApplyControllerRotationMode.TransformRotation:
                    break;
                // Returns before the shared assignment below. For example, an angle of 270 becomes
                // 90 when inverted, and 90 becomes 270.
                case ApplyControllerRotationMode.Movement_LastMove:
                    var dif = MagicGeometry.AngleFromVector2(ctrMove.GetAvrLastMove(), true);
                    if (invertControllerRotation)
                    {
                        dif = (dif + 180) % 360;
                    }
                    transform.localRotation = Quaternion.Euler(0f, 0f, dif);
                    return;
            }

            //we invert because to set the rotation we first need to know the angle difference with a quaternion then apply it to the fx
            //we code ctrMove.GetRotation which need non inverted fx like a clone
            transform.localRotation = ctrMove.GetRotation();
        }
        else
        {
            // With no controller, the rotation is reset so that a pooled instance does not keep
            // the last user's rotation.
            transform.localRotation = Quaternion.identity;
        }
    }

    // PoolObject
    /////////////////////
    public IEnumerator OnPrePool()
    {
        if (animator == null)
        {
            animator = transform.root.GetComponentInChildren<Animator>();
        }
        Options.Init(this);
        yield return null;
    }

    public void OnInstantiate()
    {

    }

    /// <summary>
    /// Deactivate runs before OnFXRelease is raised, so listeners see an inactive effect whose
    /// scale has already been restored.
    /// </summary>
    public void OnRelease()
    {
        Deactivate();
        OnFXRelease?.Invoke(this);
    }
}

[Serializable]
public class CharacterFXList
{
    [Serializable]
    public class GroundType : SerializableDictionary<string, GroundFXList> { }

    public SerializableStringDictionary eventPrefabNames;
    /// <summary>
    /// Keys are the ground type names; the values are lists of prefab names for that ground.
    /// </summary>
    public GroundType groundTypes; // name of file instead of prefab itself to avoid reference to the prefab (e.g. mainly a memory thing)
    //Prefab names (not concidered as a type of ground)
    public List<string> customEvents;

    /// <summary>
    /// Makes sure the collections exist, then brings groundTypes into line with the manager's
    /// ground type list. It adds missing types, re-initializes each listed one and drops types the
    /// manager no longer lists.
    /// </summary>
    public void Init()
    {
        if (eventPrefabNames == null)
        {
            eventPrefabNames = new SerializableStringDictionary();
        }
        if (customEvents == null)
        {
            customEvents = new List<string>();
        }
        if (groundTypes == null)
        {
            groundTypes = new GroundType();
        }

        //add and init each in the list
        foreach (var t in CharacterFXManager.CharacterFXManagerRef.groundTypes)
        {
            if (!groundTypes.ContainsKey(t))
            {
                groundTypes[t] = new GroundFXList();
            }

            groundTypes[t].Init(false);
        }

        //remove from the list if not in the real list
        foreach (var t in groundTypes.Keys.Except(CharacterFXManager.CharacterFXManagerRef.groundTypes).ToList())
        {
            groundTypes.Remove(t);
        }
    }

    public string this[string e]
    {
        get
        {
            string result;

            // A missing event name gives an empty string instead of an exception.
            if (!eventPrefabNames.TryGetValue(e, out result))
            {
                result = "";
            }

            return result;
        }
    }

    public string this[string type, string e]
    {
        get
        {
            GroundFXList result = null;

            // An unknown ground type falls back to the "Default" entry; the event lookup is then
            // left to that GroundFXList.
            if (!groundTypes.TryGetValue(type, out result))
            {
                result = groundTypes["Default"];
            }


            return result[e];
        }
    }
}
