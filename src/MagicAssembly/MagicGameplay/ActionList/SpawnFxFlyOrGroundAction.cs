/*
 * Spawns one FX in reaction to a caller or to a damage event, choosing the ground or the fly asset
 * from the roaming handler the owning controller has. Each Action overload first runs the camera
 * check, then calls SpawnFX at once or after `delay` through MagicUtility.RunAfter. SpawnFX works
 * out a position from the collision point, a controller pivot, an IGameActionTarget or the caller
 * plus an offset. It creates the FX through an FXEmitter under the target or through FxSpawner,
 * then sets its x-scale sign and its rotation. The last spawned object is kept in `instanciated`,
 * which gates looping spawns and is what Release returns to the pool.
 */
using Magic.Helpers;
using Magic.Packages.MagicVisual.Runtime.Animations.ScriptableAnimationPose;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class SpawnFxFlyOrGroundAction : OnApplyDamageAction
{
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

    public MagicAsset fxToSpawnGround;
    public MagicAsset fxToSpawnFly;

    public bool looping;
    public float delay;
    public SpawnPoint spawnAt;
    public ControllerSpawnPoint spawnControllerPivot;
    public Vector3 offset;
    public bool setZToZero;

    [Tooltip("Ignore all FxEmitter under current controller")]
    public bool ignoreFxEmitter;
    public bool AdaptOrientationToCaller;
    public bool AdaptOrientationToPlayer;
    public bool InvertOrientation;
    public bool adaptOffsetToOrientation;
    public bool CopyRotationOfCaller;
    public bool useRootObjectRotation;
    public bool setRotationAsVelocityOfCaller;
    public float offsetRotation = 0;
    public bool checkIfInCamera;

    /// <summary>
    /// Holds the most recent FX. When `looping` is set, a non-null value stops new spawns until
    /// Release clears it.
    /// </summary>
    private GameObject instanciated;
    public GameObject Instanciated
    {
        get { return instanciated; }
        set { instanciated = value; }
    }

    /// <summary>
    /// No collision position is passed, so SpawnFX places the FX at the caller's IGameActionTarget,
    /// or at its controller position plus the mirrored offset.
    /// </summary>
    public override void Action(MonoBehaviour actionCaller)
    {
        if (ShouldNotSpawnBecauseOfCamera(actionCaller.transform))
            return;
        else
        {
            if (delay == 0)
                SpawnFX(actionCaller.transform, false, Vector2.zero, default, actionCaller);
            else
                MagicUtility.RunAfter(() =>
                {
                    SpawnFX(actionCaller.transform, false, Vector2.zero, default, actionCaller);
                }, delay, false);
        }
    }

    /// <summary>
    /// Without a MonoBehaviour caller, SpawnFX ends up at the transform position plus the raw
    /// `offset`.
    /// </summary>
    public override void Action(Transform actionCaller)
    {
        if (ShouldNotSpawnBecauseOfCamera(actionCaller))
            return;
        else
        {
            if (delay == 0)
                SpawnFX(actionCaller, false, Vector2.zero);
            else
                MagicUtility.RunAfter(() =>
                {
                    SpawnFX(actionCaller, false, Vector2.zero);
                }, delay, false);
        }
    }

    /// <summary>
    /// `giver` is ignored. The receiver is passed to the base class's single-caller Action, not to
    /// this class's override.
    /// </summary>
    public override void Action(MonoBehaviour receiver, MonoBehaviour giver)
    {
        if (ShouldNotSpawnBecauseOfCamera(receiver.transform))
            return;
        else
        {
            if (delay == 0)
                base.Action(receiver);
            else
                MagicUtility.RunAfter(() =>
                {
                    base.Action(receiver);
                }, delay, false);
        }
    }

    public override void Action(MonoBehaviour receiver, ContactPoint2D collision2D)
    {
        if (ShouldNotSpawnBecauseOfCamera(receiver.transform))
            return;
        else
        {
            // A zero contact point counts as having no contact. The position then comes from the
            // receiver's controller, which requires the receiver to be a MagicBehavior.
            Vector2 colPosition = collision2D.point == Vector2.zero ? (Vector2)(receiver as MagicBehavior).controller.Transform.position : collision2D.point;

            if (delay == 0)
                SpawnFX(receiver.transform, true, colPosition, collision2D.normal, receiver);
            else
                MagicUtility.RunAfter(() =>
                {
                    SpawnFX(receiver.transform, true, colPosition, collision2D.normal, receiver);
                }, delay, false);
        }
    }

    /// <summary>
    /// Uses the collision's own point as the contact point.
    /// </summary>
    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D)
    {
        Action(receiver, atkCpt, originalAttacker, collision2D, collision2D.point);
    }

    public override void Action(DamageReceiver receiver, FightComponent atkCpt, MagicCustomController originalAttacker, ContactPoint2D collision2D, Vector2 contactPoint)
    {
        if (receiver == null)
            return;
        else
        {
            if (ShouldNotSpawnBecauseOfCamera(receiver.transform))
                return;
            else
            {
                Vector2 colPosition = Vector2.zero;
                Vector2 normal = default;
                bool overrideRot = false;
                Quaternion newRot = default;

                // Only `collisionPoint` keeps the collision normal. This means the normal-based
                // rotation in SpawnFX can only apply in that mode.
                switch (spawnAt)
                {
                    case SpawnPoint.collisionPoint:
                        colPosition = contactPoint == Vector2.zero ? receiver.controller.Transform.position : contactPoint;
                        normal = collision2D.normal;
                        break;
                    case SpawnPoint.receiver:
                        colPosition = GetControllerPivot(receiver.controller);
                        break;
                    case SpawnPoint.attacker:
                        // Uses the controller of the attacking component, not `originalAttacker`.
                        colPosition = GetControllerPivot(atkCpt.controller);
                        break;
                }

                // The rotation is captured from the attacker's velocity at hit time. With a delay,
                // the FX uses that earlier direction, not the velocity at spawn time.
                if (setRotationAsVelocityOfCaller && atkCpt && atkCpt.move)
                {
                    newRot = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(atkCpt.move.Velocity, true));
                    overrideRot = true;
                }


                if (delay == 0)
                {
                    SpawnFX(receiver.transform, true, colPosition, normal, receiver, newRot, overrideRot);
                }
                else
                    MagicUtility.RunAfter(() =>
                    {
                        SpawnFX(receiver.transform, true, colPosition, normal, receiver, newRot, overrideRot);
                    }, delay, false);
            }
        }
    }

    /// <summary>
    /// Returns true only when `checkIfInCamera` is set and the position is outside the
    /// ClassicPlayerCamera view.
    /// </summary>
    bool ShouldNotSpawnBecauseOfCamera(Transform t)
    {
        if (checkIfInCamera && !SerializedSingletonMagic<ClassicPlayerCamera>.singleton.IsInCamera(t.position))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// GraphicsPivot uses the current renderer object's position. It falls back to the controller
    /// pivot when there is no ControllerAnimation or no current renderer.
    /// </summary>
    Vector3 GetControllerPivot(MagicCustomController spawnController)
    {
        switch (spawnControllerPivot)
        {
            case ControllerSpawnPoint.ControllerPivot:
                return spawnController.Transform.position;
            case ControllerSpawnPoint.GraphicsPivot:
                ControllerAnimation animCpt = null;

                if (spawnController.TryGetSpecificBehavior(out animCpt) && animCpt.GetCurrentRendererObject() != null)
                    return animCpt.GetCurrentRendererObject().transform.position;
                break;
        }

        return spawnController.Transform.position;
    }

    public override void Action(Vector2 direction)
    {

    }

    /// <summary>
    /// Does the spawn and then the orientation. `hasColPos` means `colPosition` replaces every
    /// other position rule. An explicit `overridedRotation` takes effect only when `overrideRot` is
    /// true.
    /// </summary>
    void SpawnFX(Transform t, bool hasColPos, Vector2 colPosition, Vector2 normal = default, MonoBehaviour actionCaller = null, Quaternion overridedRotation = default, bool overrideRot = false)
    {
        Transform target = null;
        MagicCustomController ownerController = t.GetComponentInParent<MagicCustomController>();
        // `target` is the owning controller's transform, or the hierarchy root when there is no
        // controller. It decides where the FXEmitter is searched for and whose scale the FX
        // mirrors.
        target = ownerController ? ownerController.transform : t.root;

        // This reduces to "not looping, or nothing spawned yet". When a looping FX already exists,
        // no new one is made, but the scale and rotation steps below still run on the existing
        // one.
        if (!looping || (looping && instanciated == null))
        {
            // A null owner controller makes GetFXToSpawn return null, so a caller outside any
            // controller spawns nothing.
            MagicAsset fxTospawn = GetFXToSpawn(ownerController);
            if (fxTospawn == null)
                return;

            Vector3 localOffset = offset;
            // The default position adds the raw `offset`. `localOffset` is only used on the
            // MagicBehavior path and the FXEmitter path.
            Vector3 spawnPos = t.position + offset;

            // Each flag multiplies the x of the offset by a scale x. If both are set, both apply:
            // an offset of (1,0,0) with caller scale -1 and player scale -1 gives (1,0,0).
            if (adaptOffsetToOrientation)
            {
                if (AdaptOrientationToCaller)
                {
                    localOffset = new Vector3(localOffset.x * t.localScale.x, localOffset.y, localOffset.z);
                }

                if (AdaptOrientationToPlayer)
                {
                    localOffset = new Vector3(localOffset.x * PlayerSpawner.GetFirstPlayer().controller.transform.localScale.x, localOffset.y, localOffset.z);
                }
            }

            if (hasColPos)
            {
                // A collision position gets no offset added, and its z becomes 0 through the
                // Vector2 to Vector3 conversion.
                spawnPos = colPosition;
            }
            else
            {
                if (actionCaller)
                {
                    MagicBehavior mBehavior = actionCaller as MagicBehavior;

                    if (mBehavior != null)
                    {
                        IGameActionTarget viruTargetCpt = null;

                        // An IGameActionTarget's position wins outright and ignores the offset.
                        // Otherwise the controller position is used, with `localOffset` x mirrored
                        // once more by the controller's scale x.
                        if (mBehavior.controller.TryGetSpecificInterface(out viruTargetCpt))
                        {
                            spawnPos = viruTargetCpt.GetTarget().position;
                        }
                        else
                            spawnPos = mBehavior.controller.transform.position + new Vector3(localOffset.x * mBehavior.controller.transform.localScale.x, localOffset.y, localOffset.z);

                        // From here on, the MagicBehavior's controller replaces the owner-or-root
                        // target, both for the FXEmitter lookup and for scale mirroring.
                        target = mBehavior.controller.transform;
                    }
                }
            }

            if (setZToZero)
                spawnPos.z = 0;

            // The FXEmitter is searched for anywhere under the target, including the target
            // itself.
            FXEmitter fxEmitter = target.GetComponentInChildren<FXEmitter>();

            if (!ignoreFxEmitter && fxEmitter)
            {
                // The emitter places the FX with `localOffset`. The computed position is forced
                // afterwards only when the spawned object itself holds an FXEmitter or a
                // CharacterFX.
                instanciated = fxEmitter.InstantiateFX(fxTospawn, fxTospawn.AssetName, localOffset);

                if (instanciated && (instanciated.GetComponentInChildren<FXEmitter>() != null || instanciated.GetComponent<CharacterFX>() != null))
                    instanciated.transform.position = spawnPos;
            }
            else
            {
                // Without an emitter, a CharacterFX under the target shifts the position by its
                // Offset and supplies the starting rotation. Without one, the rotation is
                // identity.
                CharacterFX targetChara = target.GetComponentInChildren<CharacterFX>();

                Quaternion fxRotation = Quaternion.identity;

                if (targetChara)
                {
                    spawnPos += targetChara.Offset;
                    fxRotation = targetChara.transform.rotation;
                }

                ControllerMovement cptMove = null;
                ControllerAnimation cptAnim = null;

                if (ownerController)
                {
                    ownerController.TryGetSpecificBehavior<ControllerMovement>(out cptMove);
                    ownerController.TryGetSpecificBehavior<ControllerAnimation>(out cptAnim);
                }

                // FxSpawner receives the raw `offset`, not `localOffset`.
                instanciated = FxSpawner.SpawnFx(fxTospawn, spawnPos, fxRotation, true, cptMove, cptAnim, offset);
            }
        }

        // Stops here when nothing was spawned, for example when the spawn returned null.
        if (!instanciated)
            return;

        // Only the sign of x-scale is copied from the target, or from the first player when there
        // is one. For example, a target scale x of -1 with InvertOrientation gives the FX a scale
        // x of 1.
        if (AdaptOrientationToCaller)
        {
            int sign = 1;

            if (InvertOrientation)
                sign = -1;

            if (AdaptOrientationToPlayer && PlayerSpawner.AtLeastOneSpawnedPlayer())
                instanciated.transform.localScale = new Vector3(PlayerSpawner.GetFirstPlayer().controller.transform.localScale.x * sign, instanciated.transform.localScale.y, instanciated.transform.localScale.z);
            else
                instanciated.transform.localScale = new Vector3(target.localScale.x * sign, instanciated.transform.localScale.y, instanciated.transform.localScale.z);
        }

        // Rotation priority runs from an explicit override, to copying the caller, to the owner's
        // velocity, to the collision normal. Only the first rule that applies is used.
        if (overrideRot)
        {
            instanciated.transform.rotation = overridedRotation;
        }
        else if (CopyRotationOfCaller)
        {
            // `useRootObjectRotation` takes the target's rotation, meaning the controller or the
            // root. Otherwise it takes the caller's rotation, or the transform's rotation when
            // there is no caller.
            if (useRootObjectRotation)
                instanciated.transform.rotation = target.rotation;
            else
                instanciated.transform.rotation = actionCaller ? actionCaller.transform.rotation : t.rotation;
        }
        else if (setRotationAsVelocityOfCaller && ownerController)
        {
            BaseControllerMovement cptMove = null;

            if (ownerController.TryGetSpecificBehavior<BaseControllerMovement>(out cptMove))
                instanciated.transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(cptMove.Velocity, true));
        }
        else if (hasColPos)
        {
            // A zero normal, as on non-collision paths, leaves the rotation as it is.
            if (normal != default)
                instanciated.transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(normal, true));
        }

        // `offsetRotation` is applied last, as an extra z turn on top of any rotation chosen
        // above. A value of 90 adds 90 degrees.
        if (instanciated)
            instanciated.transform.rotation *= Quaternion.Euler(0, 0, offsetRotation);
    }

    /// <summary>
    /// GroundRoamingHandler is checked first, so a controller with both handlers gets the ground
    /// FX. A controller with neither handler also gets the ground FX.
    /// </summary>
    MagicAsset GetFXToSpawn(MagicCustomController controller)
    {
        if (controller == null)
            return null;
        GroundRoamingHandler gH = null;
        if (controller.TryGetSpecificBehavior<GroundRoamingHandler>(out gH))
        {
            return fxToSpawnGround;
        }
        FlyRoamingHandler fH = null;
        if (controller.TryGetSpecificBehavior<FlyRoamingHandler>(out fH))
        {
            return fxToSpawnFly;
        }
        return fxToSpawnGround;
    }

    /// <summary>
    /// Returns the last FX to the pool and clears the reference, which lets a looping spawn create
    /// a new one.
    /// </summary>
    public void Release()
    {
        if (instanciated)
        {
            PoolManager.Release(instanciated.GetComponent<PooledObject>(), false, true);
            instanciated = null;
        }
    }
}
