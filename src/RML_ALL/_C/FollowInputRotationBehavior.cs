/*
 * Points a rotation handler along a direction built from input on each physics step, then places
 * it at a spawn point supplied by a ShootTargetManager. OnFixedUpdate reads horizontal and
 * vertical input and lets the target manager restrict its angle. It then optionally sets the
 * handler's local z rotation, and moves the handler to the spawn position when the direction is
 * nonzero. OnEnable and OnDisable both reset the handler's local rotation and position. Input and
 * targetM are assigned from outside; nothing happens while Input is null, and targetM must be set
 * whenever Input is.
 */
using System;
using System.Collections.Generic;
using Magic;
using Magic.Helpers;
using UnityEngine;

public class FollowInputRotationBehavior : BaseControllerMovement, IFlagable
{
    public GenericInputHandler Input { get; set; }

    public ShootTargetManager targetM { get; set; }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }

    public void OnEnable()
    {
        this.rotationHandler.localRotation = Quaternion.identity;
        this.rotationHandler.localPosition = Vector3.zero;
    }

    public void OnDisable()
    {
        this.rotationHandler.localRotation = Quaternion.identity;
        this.rotationHandler.localPosition = Vector3.zero;
    }

    public override void OnFixedUpdate()
    {
        base.OnFixedUpdate();
        bool hasInput = this.Input != null;
        if (hasInput)
        {
            Vector2 direction = this.GetInputDirection();
            direction = this.targetM.ApplyAngleRestrictions(direction);
            bool changeRot = this.followInputData.CurrentData.changeRot;
            if (changeRot)
            {
                float angle = MagicGeometry.AngleFromVector2(direction, true);
                // When the handler's world x scale is negative, the angle is mirrored: 30 becomes
                // 360 - 30 + 180 = 510, which Euler treats as 150; an angle of exactly zero is
                // left as is.
                bool flipped = angle != 0f && this.rotationHandler.lossyScale.x < 0f;
                if (flipped)
                {
                    angle = 360f - angle + 180f;
                }
                this.rotationHandler.localRotation = Quaternion.Euler(0f, 0f, angle);
            }
            // A zero direction leaves the handler at its last position.
            bool hasDirection = direction.sqrMagnitude > 0f;
            if (hasDirection)
            {
                this.rotationHandler.position = this.targetM.GetShootSpawnPos(direction, true, 0, true);
            }
        }
    }

    /// <summary>
    /// Virtual so subclasses can take the direction from another source; the vector is returned
    /// raw, not normalized.
    /// </summary>
    public virtual Vector2 GetInputDirection()
    {
        return new Vector2(this.Input.GenericData.Horizontal, this.Input.GenericData.Vertical);
    }

    public override void SetThisFlags(List<Flag> flags)
    {
        base.SetThisFlags(flags);
        this.followInputData.RefreshCurrentDataFromFlags(flags);
    }

    public FollowInputRotationBehavior.CustomFlagToData followInputData = new FollowInputRotationBehavior.CustomFlagToData();

    [Serializable]
    public class Couple : FlagDataCouple<FollowInputRotationData>
    {
    }

    [Serializable]
    public class CustomFlagToData : FlagToDataList<FollowInputRotationData, FollowInputRotationBehavior.Couple>
    {
    }
}
