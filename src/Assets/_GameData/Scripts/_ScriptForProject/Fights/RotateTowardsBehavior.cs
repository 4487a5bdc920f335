/*
 * Replaces the followed input direction with a steady spin. It starts from the controller's
 * current facing, and each call turns the last direction by the configured speed. The spin sense,
 * clockwise or counter-clockwise, is picked at random once per enable.
 */
using Magic.Helpers;
using UnityEngine;

public class RotateTowardsBehavior : FollowInputRotationBehavior
{
    private float direction;
    private Vector2 lastDirection;
    bool init;

    public override void OnEnableBehavior()
    {
        base.OnEnableBehavior();
        // Cleared so the next GetInputDirection re-reads the current rotation and picks the spin
        // sense again.
        init = false;
    }
    void InitRot()
    {
        init = true;
        lastDirection = MagicGeometry.Vector2FromAngle(controller.transform.rotation.eulerAngles.z);
        direction = Random.value > 0.5f ? 1 : -1;
    }

    public override Vector2 GetInputDirection()
    {
        if(!init)
            InitRot();

        // Turns by speed once per call, with no deltaTime, so the spin rate depends on how often
        // the direction is polled.
        lastDirection = MagicGeometry.Vector2FromAngle(MagicGeometry.AngleFromVector2(lastDirection) + Mathf.Sign(direction) * followInputData.CurrentData.speed);
        return lastDirection;
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }
}
