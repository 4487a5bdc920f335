/*
 * Moves a projectile along an animation curve. Unless the current data's target type is
 * NormalMovement, each fixed step interpolates from basePos to targetPos over the curve's last key
 * time and adds the curve value as height. Past that time, it drifts sideways in its last
 * direction with decaying speed and falls. With NormalMovement, base movement runs and the curve
 * becomes an offset perpendicular to Direction. Flags pick the data set, and OnEnable and
 * DeflectProjectile restart progress from it.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProjectileBehaviourByCurve : OneDirectionMovementBehavior, IFlagable
{
    /// <summary>
    /// Per-flag data sets; SetThisFlags chooses which one CurrentData returns.
    /// </summary>
    [SerializeField] public CurveMoveCustomFlagToData allCurveData = new CurveMoveCustomFlagToData();

    /// <summary>
    /// Changed only by SetTarget, so if no branch there matches, it keeps its previous value.
    /// </summary>
    private Vector3 targetPos = new Vector3(0, 0, 0);
    private Vector3 basePos = new Vector3(0, 0, 0);
    bool addOffsetOnTargetLocal = false;
    float speedLocal = 1;
    float CurveMultiplicatorLocal = 1;
    Vector2 OffsetOntargetLocal = Vector2.zero;

    /// <summary>
    /// Sign of the last horizontal step during the curve phase, reused to push sideways during the
    /// fall.
    /// </summary>
    float dir = 0;

    /// <summary>
    /// Counts fixed steps; because it must exceed 3 and restarts at 0 then increments to 1,
    /// rotation refreshes every fourth step. OnEnable does not reset it.
    /// </summary>
    float rotationUpdateTimer = 3;

    /// <summary>
    /// Starts at 0.5 and shrinks by Time.deltaTime times speedLocal each fall step, clamped at 0.
    /// For example, speedLocal 5 and deltaTime 0.02 remove 0.1 per step, reaching 0 after five
    /// steps.
    /// </summary>
    float xDropCoef = 0.5f;

    public GameObject owner { get; set; }
    public AnimationCurve curveOverride { get; set; }

    [System.Serializable]
    public class CurveMoveCouple : FlagDataCouple<ProjectileBehaviourByCurveData> { }
    [System.Serializable]
    public class CurveMoveCustomFlagToData : FlagToDataList<ProjectileBehaviourByCurveData, CurveMoveCouple> { }

    public void OnEnable()
    {
        timeSinceUp = 0f;
        basePos = GetTransformPosition();
        Velocity = Vector3.zero;
        // Passing true makes SetDatas store the values; owner and the curve are left unchanged
        // here, and the curve is set on the next line.
        SetDatas(true, allCurveData.CurrentData.speed, allCurveData.CurrentData.curveMultiplicator, allCurveData.CurrentData.addOffsetOnTarget, allCurveData.CurrentData.offSet);
        xDropCoef = 0.5f;
        alreadyBeenDeflected = false;
        curveOverride = allCurveData.CurrentData.curveMove;

    }

    public override void DeflectProjectile()
    {
        if (alreadyBeenDeflected == false)
        {
            timeSinceUp = 0f;
            basePos = GetTransformPosition();
            Velocity = Vector3.zero;
            SetDatas(true, allCurveData.CurrentData.speed, allCurveData.CurrentData.curveMultiplicator, allCurveData.CurrentData.addOffsetOnTarget, allCurveData.CurrentData.offSet);
            xDropCoef = 0.5f;
            // Targets a horizontal distance equal to owner x minus current x, so the arc ends at
            // the owner's x at the current height. The owner must be set, and this runs once until
            // OnEnable clears the flag.
            SetTarget(ProjectileBehaviourByCurveData.TargetType.FixDistance, owner.transform.position.x - basePos.x);
            alreadyBeenDeflected = true;
        }
    }

    public override void OnFixedUpdate()
    {
        if (allCurveData.CurrentData.targetType != ProjectileBehaviourByCurveData.TargetType.NormalMovement)
        {
            // The last key's time is the curve duration, so the curve needs at least one key and a
            // positive last time. For example, duration 1 and timeSinceUp 0.5 place the projectile
            // halfway, raised by curve(0.5) times the multiplier.
            if (timeSinceUp <= curveOverride.keys[curveOverride.length - 1].time)
            {
                controller.transform.position = Vector3.Lerp(basePos, targetPos, timeSinceUp / curveOverride.keys[curveOverride.length - 1].time);
                // The height is added to a freshly interpolated position each step, so it does not
                // accumulate.
                controller.transform.position += new Vector3(0, curveOverride.Evaluate(timeSinceUp / curveOverride.keys[curveOverride.length - 1].time), 0) * CurveMultiplicatorLocal;
                dir = Mathf.Sign(controller.transform.position.x - lastPos.x);

            }
            else
            {
                // Fall movement is a fixed amount per step, not scaled by time: fallingXSpeed
                // times xDropCoef sideways and fallingYSpeed downward.
                controller.transform.position += new Vector3(xDropCoef * dir * allCurveData.CurrentData.fallingXSpeed, -1 * allCurveData.CurrentData.fallingYSpeed, 0);
                xDropCoef -= Time.deltaTime * speedLocal;
                if (xDropCoef < 0)
                {
                    xDropCoef = 0;
                }
            }
            if (rotationUpdateTimer > 3)
            {
                // Faces the displacement since lastPos, applied to both the controller and the
                // collider handler.
                SetRotation(Quaternion.Euler(0, 0, Magic.Helpers.MagicGeometry.AngleFromVector2((new Vector2(GetTransformPosition().x, GetTransformPosition().y) - lastPos).normalized)));
                controller.allCollidersHandler.transform.rotation = Quaternion.Euler(0, 0, Magic.Helpers.MagicGeometry.AngleFromVector2((new Vector2(GetTransformPosition().x, GetTransformPosition().y) - lastPos).normalized));
                rotationUpdateTimer = 0;
            }
            rotationUpdateTimer++;
        }
        else
        {
            base.OnFixedUpdate();
            // Adding 90 degrees to Direction's angle gives a perpendicular, then scaled by the
            // curve value, the multiplier and the speedXHandle value.
            Vector2 normedDirection = Magic.Helpers.MagicGeometry.Vector2FromAngle(Magic.Helpers.MagicGeometry.AngleFromVector2(Direction) + 90);
            normedDirection *= curveOverride.Evaluate(timeSinceUp / curveOverride.keys[curveOverride.length - 1].time);
            normedDirection *= CurveMultiplicatorLocal * allData.CurrentData.speedXHandle.GetValue(controller);
            AddMovement(normedDirection);
        }

        // speedLocal scales playback; 2 finishes the curve in half the time.
        timeSinceUp += Time.fixedDeltaTime * speedLocal;

    }

    public void SetTarget(ProjectileBehaviourByCurveData.TargetType targetType, float distance)
    {
        // Player needs a first player with a movement handler; otherwise only FixDistance sets a
        // target, offsetting x by distance from the current position.
        if (PlayerSpawner.GetFirstPlayer() && PlayerSpawner.GetFirstPlayer().movementHandler != null && targetType == ProjectileBehaviourByCurveData.TargetType.Player)
        {
            targetPos = PlayerSpawner.GetFirstPlayer().movementHandler.GetControllerCenter();
        }
        else if (targetType == ProjectileBehaviourByCurveData.TargetType.FixDistance)
        {
            targetPos = controller.transform.position + new Vector3(distance, 0);
        }

        if (addOffsetOnTargetLocal)
        {
            // Shifts the target x randomly between offSet.x and offSet.y; for example, (-1, 2)
            // moves it anywhere from 1 left to 2 right.
            targetPos = new Vector3(targetPos.x + UnityEngine.Random.Range(OffsetOntargetLocal.x, OffsetOntargetLocal.y), targetPos.y, targetPos.z);
        }
    }

    /// <summary>
    /// Does nothing when isSpecialInstance is false, and the offset is stored only when
    /// addOffsetOnTarget is true, so otherwise the old offset stays.
    /// </summary>
    public void SetDatas(bool isSpecialInstance, float speed, float curveMultiplicator, bool addOffsetOnTarget = false, Vector2 offSetOntarget = default, GameObject ownerGO = null, AnimationCurve newCurve = null)
    {
        if (isSpecialInstance)
        {
            speedLocal = speed;
            CurveMultiplicatorLocal = curveMultiplicator;
            addOffsetOnTargetLocal = addOffsetOnTarget;
            if (addOffsetOnTargetLocal)
            {
                OffsetOntargetLocal = offSetOntarget;
            }
            if (ownerGO != null)
            {
                owner = ownerGO;
            }
            if (newCurve != null)
            {
                curveOverride = newCurve;
            }
        }
    }

    public override void SetThisFlags(List<Flag> flags)
    {
        base.SetThisFlags(flags);
        // Base flags are applied first, then CurrentData is refreshed so later reads use the new
        // data set.
        ApplyCurrentData(flags);
    }

    void ApplyCurrentData(List<Flag> flags)
    {
        allCurveData.RefreshCurrentDataFromFlags(flags);
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }
}
