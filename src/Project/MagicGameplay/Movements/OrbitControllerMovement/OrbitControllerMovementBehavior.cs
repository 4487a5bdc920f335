/*
 * Places a controller on a circle around a followed movement controller each physics step, or
 * holds it at a fixed offset, by moving it there with InstantMoveTo. InitRotate should run after
 * the followed controller is set, so the starting angle matches where the object already sits.
 * OrbitControllerProjectileBehavior does this when a projectile is initialized. When nothing is
 * assigned, the first alive spawned player is followed. With no such player, positions are taken
 * around the world origin.
 */
using System;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using Magic.Generator;
using Magic.Helpers;
using Magic.Packages.MagicSound.Runtime.Sound;
using MagicAtbs;
using MagicAtbs.LightAtb;

public class OrbitControllerMovementBehavior : BaseControllerMovement
{
    private ControllerMovement controllerMovementToFollow;

    [Serializable]
    public class Couple : FlagDataCouple<OrbitControllerMovementData> { }

    [Serializable]
    public class CustomFlagToData : FlagToDataList<OrbitControllerMovementData, Couple> { }

    public CustomFlagToData allRotateAroundData = new CustomFlagToData();

    /// <summary>
    /// Current orbit angle in radians, advanced by radToRotateOnFixedUpdate each step.
    /// </summary>
    private float angle;

    /// <summary>
    /// Unit vector from the followed point to this controller, captured in InitRotate. It is the
    /// fixed offset direction in NotMoving mode.
    /// </summary>
    private Vector2 projToPlayerVector;

    public void InitRotate()
    {
        var controllerPos = GetControllerPosition();
        projToPlayerVector = controller.transform.position - controllerPos;
        projToPlayerVector.Normalize();
        if (allRotateAroundData.CurrentData.direction !=
            OrbitControllerMovementData.RotateAroundDirection.NotMoving)
        {
            // Converts the offset's angle from degrees to radians, so the orbit continues from the
            // current position instead of jumping.
            angle = 0.017453292f * MagicGeometry.AngleFromVector2(projToPlayerVector);
        }
    }

    public override void OnFixedUpdate()
    {
        base.OnFixedUpdate();

        var newPos = Vector3.zero;
        if (allRotateAroundData.CurrentData.direction !=
            OrbitControllerMovementData.RotateAroundDirection.NotMoving)
        {
            // Clockwize maps to -1 and Anticlockwize to +1, because with the cos/sin placement
            // below a growing angle turns anticlockwise.
            var dirModifier = (int) allRotateAroundData.CurrentData.direction == 0 ? -1 : 1;
            angle += dirModifier * allRotateAroundData.CurrentData.radToRotateOnFixedUpdate;
            // The position is the center plus distanceToPlayer along the angle. A distance of 2 at
            // angle 0 puts the object two units right of the center.
            newPos.x = GetControllerPosition().x +
                       allRotateAroundData.CurrentData.distanceToPlayer * Mathf.Cos(angle);
            newPos.y = GetControllerPosition().y +
                       allRotateAroundData.CurrentData.distanceToPlayer * Mathf.Sin(angle);
        }
        else
        {
            // NotMoving keeps the initial offset direction, so the object tracks the center
            // without circling it.
            newPos = GetControllerPosition();
            newPos += (Vector3) projToPlayerVector * allRotateAroundData.CurrentData.distanceToPlayer;
        }

        InstantMoveTo(newPos);

        if (allRotateAroundData.CurrentData.rotateProjectile)
        {
            // Faces along the orbit angle in degrees, plus offsetAngle.
            float rotAngle = angle * Mathf.Rad2Deg + allRotateAroundData.CurrentData.offsetAngle;
            SetRotation(rotAngle);
        }
    }

    public void SetControllerToFollow(ControllerMovement controllerToFollow)
    {
        controllerMovementToFollow = controllerToFollow;
    }

    private Vector3 GetControllerPosition()
    {
        // Falls back to the first player whenever no controller is set yet.
        SetControllerMovementToFollow();
        if (controllerMovementToFollow != null)
        {
            OrbitControllerMovementData.RotateAroundPart followedPart =
                allRotateAroundData.CurrentData.center;

            if (followedPart != OrbitControllerMovementData.RotateAroundPart.ControllerPosition &&
                followedPart == OrbitControllerMovementData.RotateAroundPart.Center)
            {
                // Center uses the followed controller's center point. ControllerPosition uses its
                // transform position.
                return controllerMovementToFollow.GetControllerCenter();
            }
            else
            {
                return controllerMovementToFollow.transform.position;
            }
        }

        return Vector3.zero;
    }

    private void SetControllerMovementToFollow()
    {
        if (controllerMovementToFollow == null)
        {
            if (PlayerSpawner.AtLeastOneSpawnedAlivePlayer())
            {
                controllerMovementToFollow = PlayerSpawner.GetFirstPlayer().movementHandler;
            }
        }
    }
}
