/*
 * Spawns a visual effect asset in response to several kinds of events: a plain caller, a
 * transform, a receiver and giver, a contact, or a damage hit. Each Action overload may skip
 * spawns outside the camera, chooses a caller transform and optional contact position, and calls
 * SpawnFX at once or after delay through RunAfter. SpawnFX picks the asset, computes the position,
 * asks FXLimitManager for permission, and spawns through the caller's FXEmitter or FxSpawner
 * before adjusting flip and rotation. The latest spawn is kept in instanciated, which every call
 * shares.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using UnityEngine.Serialization;

[CreateAssetMenu(menuName = "Magic/GameActions/Instantiate/SpawnFX", fileName = "SpawnFX")]
public class SpawnFxAction : OnApplyDamageAction
{
    public bool randomFx;
    public MagicAsset fxToSpawn;
    public MagicAsset[] fxListToSpawn;
    public float delay = 0f;
    /// <summary>
    /// When set, the spawned object takes the caller transform's rotation, position and lossy
    /// scale, and the position, flip and rotation steps are skipped.
    /// </summary>
    [FormerlySerializedAs("copyThisTransformToFX")] public bool copyTargetTransformToFX = false;

    /// <summary>
    /// When set, FxSpawner is used even if the caller's root has an FXEmitter.
    /// </summary>
    public bool ignoreFxEmitter = false;

    public enum SpawnPoint
    {
        collisionPoint,
        receiver,
        attacker
    }

    public enum ControllerSpawnPoint
    {
        ControllerPivot,
        GraphicsPivot
    }

    /// <summary>
    /// Read only by the damage overloads to choose the contact point, the receiver or the attacker
    /// as the anchor.
    /// </summary>
    public SpawnPoint spawnAt;
    
    public ControllerSpawnPoint spawnControllerPivot;
    
    /// <summary>
    /// Keeps the caller transform position plus offset instead of the controller pivot for
    /// MagicBehaviour callers.
    /// </summary>
    public bool ignoreControllerPosition;

    /// <summary>
    /// Added to the caller position and also passed unmodified to FxSpawner as offsetFromAction.
    /// </summary>
    public Vector3 offset;

    public bool setZToZero;
    
    public bool CopyRotationOfCaller = false;
    public bool useRootObjectRotation = false;
    public bool setRotationAsVelocityOfCaller = false;
    public float offsetRotation;

    public bool AdaptOrientationToCaller = false;
    public bool AdaptOrientationToPlayer = false;
    public bool InvertOrientation = false;
    /// <summary>
    /// Scales the offset's x by the caller's or player's x scale so the offset mirrors with facing.
    /// </summary>
    public bool adaptOffsetToOrientation = false;

    /// <summary>
    /// When set, a spawn is skipped if the anchor position is outside the player camera.
    /// </summary>
    public bool checkIfInCamera;
    
    [Tooltip("Use first player as caller transform")]
    public bool usePlayerAsCallerTransform = false;

    /// <summary>
    /// Hands the spawned pooled object to a ClassicFightComponent caller through AddAtkFx.
    /// </summary>
    public bool releaseOnAtkExit;
    
    /// <summary>
    /// Most recent spawn, or null when the last spawn attempt failed. It is overwritten by each
    /// spawn, so overlapping delayed spawns leave only the last one here.
    /// </summary>
    private GameObject instanciated;

    public GameObject Instanciated
    {
        get => instanciated;
        set => instanciated = value;
    }

    public override void Action(MonoBehaviour actionCaller)
    {
        if (ShouldNotSpawnBecauseOfCamera(actionCaller.transform))
        {
            return;
        }
        
        if (delay == 0f)
        {
            // No contact position is given, so ComputeSpawnPos derives the position from the
            // caller.
            SpawnFX(actionCaller.transform, false, actionCaller: actionCaller);
        }
        else
        {
            MagicUtility.RunAfter(() =>
            {
                SpawnFX(actionCaller.transform, false, actionCaller: actionCaller);
            }, delay);
        }
    }

    public override void Action(Transform actionCaller)
    {
        if (ShouldNotSpawnBecauseOfCamera(actionCaller))
        {
            return;
        }
        
        if (delay == 0f)
        {
            // No behaviour is passed, so the position stays at the transform position plus offset.
            SpawnFX(actionCaller, false);
        }
        else
        {
            MagicUtility.RunAfter(() =>
            {
                SpawnFX(actionCaller, false);
            }, delay);
        }
    }

    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        if (ShouldNotSpawnBecauseOfCamera(receiver.transform))
        {
            return;
        }
        
        if (delay == 0f)
        {
            // The immediate path re-enters the single-caller overload, which checks the camera
            // again; the delayed path calls SpawnFX directly. The giver is not used.
            Action(receiver);
        }
        else
        {
            MagicUtility.RunAfter(() =>
            {
                SpawnFX(receiver.transform, false, actionCaller: receiver);
            }, delay);
        }
    }

    public override void Action(MonoBehaviour receiver, ContactPoint2D collision2D)
    {
        if (ShouldNotSpawnBecauseOfCamera(receiver.transform))
        {
            return;
        }
        
        // A contact point exactly at the origin counts as missing and is replaced by the receiver
        // controller's position.
        Vector2 colPosition = collision2D.point == Vector2.zero ? (Vector2)(receiver as MagicBehavior).controller.Transform.position : collision2D.point;

        if (delay == 0f)
        {
            // With a contact position, the effect spawns at that point and the normal can drive
            // its rotation.
            SpawnFX(receiver.transform, true, colPosition, collision2D.normal, receiver);
        }
        else
        {
            MagicUtility.RunAfter(() =>
            {
                SpawnFX(receiver.transform, true, colPosition, collision2D.normal, receiver);
            }, delay);
        }
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        // Forwards the collision's own point as the contact point.
        Action(receiver, atkCpt, originalAttacker,collision2D,collision2D.point);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        // Stops when the chosen anchor object is missing; the collision-point mode has no such
        // check here.
        if ((spawnAt == SpawnPoint.receiver && receiver == null) ||
            (spawnAt == SpawnPoint.attacker && atkCpt == null))
        {
            return;
        }

        // The camera check uses the anchor controller's transform and is not applied in
        // collision-point mode.
        if ((spawnAt == SpawnPoint.receiver && receiver && ShouldNotSpawnBecauseOfCamera(receiver.controller.transform))
         || (spawnAt == SpawnPoint.attacker && atkCpt && ShouldNotSpawnBecauseOfCamera(atkCpt.controller.transform)))
        {
            return;
        }
        
        Vector2 colPosition = Vector2.zero;
        Vector2 normal = new Vector2();
        bool overrideRot = false;
        Quaternion newRot = new Quaternion();
        switch (spawnAt)
        {
            case SpawnPoint.collisionPoint:
                // A zero contact point falls back to the receiver controller's position; only this
                // mode keeps the normal for rotation.
                colPosition = contactPoint == Vector2.zero ? (Vector2)receiver.controller.Transform.position : contactPoint;
                    normal = collision2D.normal;
                    break;
                case SpawnPoint.receiver:
                    colPosition = GetControllerPivot(receiver.controller);
                    break;
                case SpawnPoint.attacker:
                    colPosition = GetControllerPivot(atkCpt.controller);
                    break;
            }

            // A rotation from the attacker's velocity is computed here and wins over every other
            // rotation rule in ChangeRotationOfSpawnedFx.
            if (setRotationAsVelocityOfCaller && atkCpt && atkCpt.move)
            {
                newRot = Quaternion.Euler(0,0,MagicGeometry.AngleFromVector2(atkCpt.move.Velocity)); 
                overrideRot = true;
            }

            // The receiver's transform is preferred as caller; without a receiver, the attack
            // component's transform is used.
            Transform spawnCallerTransform = receiver ? receiver.transform : atkCpt.transform;

            if (delay == 0f)
            {
                SpawnFX(spawnCallerTransform, true, colPosition, normal, receiver, newRot , overrideRot);
            }
            else
            {
                MagicUtility.RunAfter(() =>
                {
                    SpawnFX(spawnCallerTransform, true, colPosition, normal, receiver, newRot , overrideRot);
                }, delay);
            }
        }

        /// <summary>
        /// Direction-only calls spawn nothing.
        /// </summary>
        public override void Action(Vector2 direction)
        {
        }


        private void SpawnFX(Transform callerTransform, bool hasColPos, Vector2 colPosition = default,
            Vector2 normal = default,
            MonoBehaviour actionCaller = null, Quaternion overridedRotation = default, bool overrideRot = false)
        {
            Transform rootTransformOfCaller = null;

            // Swaps the caller for the first player only when at least one living player has
            // spawned; otherwise the given transform is kept.
            if (usePlayerAsCallerTransform && PlayerSpawner.AtLeastOneSpawnedAlivePlayer())
            {
                callerTransform = PlayerSpawner.GetFirstPlayer().transform;
            }

            // The nearest controller above the caller becomes the root for emitter lookup and
            // flipping; without one, the hierarchy root is used.
            MagicCustomController targetContr = callerTransform.GetComponentInParent<MagicCustomController>();
            rootTransformOfCaller = targetContr ? targetContr.transform : callerTransform.root;
        
            MagicAsset toSpawn = GetFXToSpawn();

            // No asset is chosen when randomFx is set with an empty list or when fxToSpawn is
            // unset; instanciated is then left unchanged.
            if (toSpawn == null)
                return;
        
            Vector3 tempOffset = offset;
            // Default position: a caller at (2, 1, 0) with offset (0, 0.5, 0) gives (2, 1.5, 0).
            Vector3 spawnPos = callerTransform.position + tempOffset;

            if (!copyTargetTransformToFX)
            {
                ComputeSpawnPos(callerTransform, hasColPos, colPosition, actionCaller, ref rootTransformOfCaller, ref tempOffset, ref spawnPos);
            }

            // A refusal returns before spawning, so instanciated still refers to the previous
            // spawn.
            if (!FXLimitManager.CanLaunchFx(toSpawn, targetContr))
                return;

            // Searched under the root, which ComputeSpawnPos may have replaced by a behaviour's
            // controller transform.
            FXEmitter fxEmitter = rootTransformOfCaller.GetComponentInChildren<FXEmitter>();
        
            if (!ignoreFxEmitter && fxEmitter)
            {
                SpawnUsingFxEmitter(toSpawn,targetContr, tempOffset, spawnPos, fxEmitter);
            }
            else
            {
                EffectiveSpawn(targetContr, toSpawn, spawnPos);
            }

            // A failed spawn leaves instanciated null, and no flip, rotation or registration
            // follows.
            if (instanciated == null)
                return;

            if (copyTargetTransformToFX)
            {
                instanciated.transform.rotation = callerTransform.rotation;
                instanciated.transform.position = callerTransform.position;
                instanciated.transform.localScale = callerTransform.lossyScale;
            }
            else
            {
                // Flip runs before rotation; the two touch scale and rotation separately.
                ChangeFlipOfSpawnedFx(rootTransformOfCaller);

                ChangeRotationOfSpawnedFx(hasColPos, normal, actionCaller, overridedRotation, overrideRot,
                    rootTransformOfCaller,targetContr);
            }

            if (releaseOnAtkExit)
            {
                if (actionCaller is ClassicFightComponent fightComp)
                {
                    fightComp.AddAtkFx(instanciated.GetComponent<PooledObject>());
                }
            }
        }

        /// <summary>
        /// Passes the controller's movement and animation behaviours, when present, to FxSpawner
        /// with identity rotation, then reports the spawn with the CharacterFX found among its
        /// children.
        /// </summary>
        private void EffectiveSpawn(MagicCustomController targetContr, MagicAsset toSpawn, Vector3 spawnPos)
        {
            ControllerMovement cm = null;
            ControllerAnimation ca = null;
            if (targetContr)
            {
                targetContr.TryGetSpecificBehavior(out cm);
                targetContr.TryGetSpecificBehavior(out ca);
            }
            
            instanciated = FxSpawner.SpawnFx(toSpawn, spawnPos, Quaternion.identity, ctrMov: cm, anim: ca, offsetFromAction: offset);

            if (instanciated != null)
            {
                FXLimitManager.OnFxSpawned(toSpawn, targetContr, instanciated.GetComponentInChildren<CharacterFX>());
            }
        }

        private void SpawnUsingFxEmitter(MagicAsset toSpawn, MagicCustomController controller, Vector3 tempOffset, Vector3 spawnPos, FXEmitter comp)
        {
            // The emitter gets tempOffset, which may already be mirrored, while FxSpawner gets the
            // raw offset.
            instanciated = comp.InstantiateFX(toSpawn, toSpawn.AssetName, tempOffset);

            if (instanciated == null)
                return;
            
            // Player-tagged emitters also receive the object through CleanAddFX.
            if (comp.controller.ContainsTag("Player"))
            {
                comp.CleanAddFX(instanciated);
            }

            FXEmitter fxComp = instanciated.GetComponentInChildren<FXEmitter>();
            CharacterFX characterFx = instanciated.GetComponent<CharacterFX>();
            
            //Not an FXEmitter
            if (fxComp == null && characterFx == null)
                return;
            
            //Is a FXEmitter
            instanciated.transform.position = spawnPos;

            // Only objects carrying an FXEmitter or CharacterFX are moved to spawnPos and counted;
            // characterFx can still be null when only an FXEmitter is found.
            FXLimitManager.OnFxSpawned(toSpawn, controller, characterFx);
        }

        private MagicAsset GetFXToSpawn()
        {
            if (randomFx)
            {
                if (fxListToSpawn == null || fxListToSpawn.Length == 0)
                    return null;
                // The integer Random.Range excludes its upper bound, so every index from 0 to
                // Length - 1 can be picked.
                return fxListToSpawn[Random.Range(0, fxListToSpawn.Length)];
            }
            else
            {
                return fxToSpawn;
            }
        }

        /// <summary>
        /// Releases only the latest spawn and clears the reference, so a second call does nothing.
        /// </summary>
        public void Release()
        {
            if (instanciated)
            {
                PoolManager.Release(instanciated.GetComponent<PooledObject>());
                instanciated = null;
            }
        }

        /// <summary>
        /// Copies the x scale of the first player or of the caller's root, multiplied by 1 or by -1
        /// when InvertOrientation is set. For example, a root x scale of -1 with inversion gives 1.
        /// The player takes precedence when AdaptOrientationToPlayer is set and any player has
        /// spawned. Nothing changes unless AdaptOrientationToCaller is set.
        /// </summary>
        private void ChangeFlipOfSpawnedFx(Transform rootTransformOfCaller)
        {
            
            if (AdaptOrientationToCaller)
            {
                int additionnalScale = 1;
                if (InvertOrientation)
                {
                    additionnalScale = -1;
                }

                if (AdaptOrientationToPlayer && PlayerSpawner.AtLeastOneSpawnedPlayer())
                {
                    instanciated.transform.localScale = new Vector3(
                    PlayerSpawner.GetFirstPlayer().controller.transform.localScale.x * additionnalScale, instanciated.transform.localScale.y,
                    instanciated.transform.localScale.z);
                    return;
                }
                
                instanciated.transform.localScale = new Vector3(
                    rootTransformOfCaller.localScale.x * additionnalScale, instanciated.transform.localScale.y,
                    instanciated.transform.localScale.z);
            }
        }

        /// <summary>
        /// Priority is: override rotation, then copying the root or caller rotation, then the
        /// controller's velocity, then the contact normal. The first rule that applies sets the
        /// rotation.
        /// </summary>
        private void ChangeRotationOfSpawnedFx(bool hasColPos, Vector2 normal, MonoBehaviour actionCaller,
            Quaternion overridedRotation, bool overrideRot, Transform rootTransformOfCaller, MagicCustomController targetContr)
        {
            if (overrideRot)
            {
                instanciated.transform.rotation = overridedRotation;
            }
            else if (CopyRotationOfCaller)
            {
                if (useRootObjectRotation)
                {
                    instanciated.transform.rotation = rootTransformOfCaller.rotation;
                }
                else if (actionCaller)
                {
                    instanciated.transform.rotation = actionCaller.transform.rotation;
                }
            }
            else if (setRotationAsVelocityOfCaller && targetContr)
            {
                BaseControllerMovement move = null;
                if (targetContr.TryGetSpecificBehavior(out move))
                {
                    instanciated.transform.rotation =  Quaternion.Euler(0,0,MagicGeometry.AngleFromVector2(move.Velocity));
                }
            }
            else if (hasColPos)
            {
                // A zero normal leaves the rotation the spawn already had.
                if (normal != default)
                {
                    instanciated.transform.rotation = Quaternion.Euler(0,0,MagicGeometry.AngleFromVector2(normal));
                }
            }
            
            // offsetRotation degrees around z are always added on top of whichever rule applied,
            // including the override.
            instanciated.transform.rotation *= Quaternion.Euler(0,0,offsetRotation);
        }

        /// <summary>
        /// Mirrors the offset's x by the caller scale and then by the player scale when enabled;
        /// both can apply, so offset x 2 with both scales at -1 ends at 2. It then picks the
        /// contact position, the action target, or the controller pivot plus the mirrored offset.
        /// </summary>
        private void ComputeSpawnPos(Transform callerTransform, bool hasColPos, Vector2 colPosition,
            MonoBehaviour actionCaller,
            ref Transform rootTransformOfCaller, ref Vector3 tempOffset, ref Vector3 spawnPos)
        {
            if (adaptOffsetToOrientation)
            {
                if (AdaptOrientationToCaller)
                {
                    tempOffset = new Vector3(tempOffset.x * callerTransform.localScale.x, tempOffset.y, tempOffset.z);
                }

                if (AdaptOrientationToPlayer && PlayerSpawner.AtLeastOneSpawnedPlayer())
                {
                    tempOffset = new Vector3(tempOffset.x * PlayerSpawner.GetFirstPlayer().controller.transform.localScale.x, tempOffset.y, tempOffset.z);
                }
            }
            
            if (hasColPos)
            {
                // A contact position replaces the offset sum, and its Vector2 conversion sets z to
                // 0.
                spawnPos = colPosition;
            }
            else if (actionCaller)
            {
                if (actionCaller is MagicBehavior comp)
                {
                    IGameActionTarget actionCallerTargetComponent;
                    if (comp.controller.TryGetSpecificInterface<IGameActionTarget>(out actionCallerTargetComponent))
                    {
                        // The action target's position is used as is, without any offset.
                        spawnPos = actionCallerTargetComponent.GetTarget().position;
                    }
                    else if(!ignoreControllerPosition)
                    {
                        // The offset's x is scaled again by the controller's x scale here.
                        spawnPos = GetControllerPivot(comp.controller) + new Vector3(
                            tempOffset.x * comp.controller.transform.localScale.x, tempOffset.y,
                            tempOffset.z);
                    }
                    
                    // The controller becomes the root for emitter lookup and flipping, whichever
                    // position branch ran.
                    rootTransformOfCaller = comp.controller.transform;
                }
            }

            if (setZToZero)
            {
                spawnPos.z = 0;
            }
        }

        /// <summary>
        /// Returns true only when camera checking is enabled and the position lies outside the
        /// player camera.
        /// </summary>
        private bool ShouldNotSpawnBecauseOfCamera(Transform t)
        {
            if (checkIfInCamera && SerializedSingletonMagic<ClassicPlayerCamera>.singleton.IsInCamera(t.position) == false)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// GraphicsPivot uses the current renderer object's position when there is one; every other
        /// case falls back to the controller Transform position.
        /// </summary>
        private Vector3 GetControllerPivot(MagicCustomController spawnController)
        {
            switch (spawnControllerPivot)
            {
                case ControllerSpawnPoint.ControllerPivot:
                    return spawnController.Transform.position;
                case ControllerSpawnPoint.GraphicsPivot:
                    ControllerAnimation ca;
                    if (spawnController.TryGetSpecificBehavior(out ca) && ca.GetCurrentRendererObject() != null)
                    {
                        return ca.GetCurrentRendererObject().transform.position;
                    }
                    break;
            }

            return spawnController.Transform.position;
        }
    }
