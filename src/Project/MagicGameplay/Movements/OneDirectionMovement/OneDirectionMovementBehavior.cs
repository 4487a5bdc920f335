/*
 * Moves a controller along a set direction each physics step, scaling its speed by a time-based
 * curve and optionally turning it to face its velocity. Flags passed to SetThisFlags pick the
 * active OneDirectionMovementData, which sets the curve, duration, orientation and horizontal-only
 * rules, while the base movement data supplies the speed. Other code can change the direction
 * through IDirectionChanger, and the first deflection reverses travel. OnEnable resets
 * timeSinceUp, the deflection flag and the reverse multiplier, so a re-enabled object starts its
 * curve from zero.
 */
using System;
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Events;
using Magic.Generator;
using Magic.Helpers;
using Magic.Packages.MagicSound.Runtime.Sound;
using MagicAtbs;
using MagicAtbs.LightAtb;

public class OneDirectionMovementBehavior : BaseControllerMovement, IFlagable, IDirectionChanger
{
    [Serializable]
    public class Couple : FlagDataCouple<OneDirectionMovementData> { }

    [Serializable]
    public class CustomFlagToData : FlagToDataList<OneDirectionMovementData, Couple> {}

    public CustomFlagToData allOneDirData = new CustomFlagToData();

    /// <summary>
    /// Starts pointing right. OnFixedUpdate normalizes the vector, so only its angle affects
    /// movement.
    /// </summary>
    private Vector2 direction = Vector2.right;
    public Vector2 Direction
    {
        get => direction;
        set
        {
            var newDir = value;
            // With onlyLeftOrRight the vector is flattened onto the horizontal axis, keeping its
            // length and the sign of x: (3, 4) becomes (5, 0). Mathf.Sign returns 1 for zero, so
            // (0, -2) becomes (2, 0).
            if (allOneDirData.CurrentData.onlyLeftOrRight)
            {
                newDir = newDir.magnitude * (Vector2.right * Mathf.Sign(newDir.x));
            }
            direction = newDir;
        }
    }

    public bool alreadyBeenDeflected { get; set; }
    protected float timeSinceUp = 0;
    /// <summary>
    /// Multiplies each step's movement: 1 normally and -1 after DeflectProjectile.
    /// </summary>
    protected int reflectedDir = 1;

    public void OnEnable()
    {
        timeSinceUp = 0;
        alreadyBeenDeflected = false;
        reflectedDir = 1;
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
    }

    public override void OnFixedUpdate()
    {
        base.OnFixedUpdate();
        var ratio = GetHorizontalMoveRatio();
        // Each step pushes by the unit direction times the current speed, the curve ratio and the
        // deflection sign, so a ratio of 0 adds no movement.
        AddMovement(Direction.normalized * allData.CurrentData.speedXHandle.GetValue(controller) * ratio * reflectedDir);

        // Rotation follows velocity only while one component exceeds 1, so a nearly stopped body
        // keeps its last facing. The sprite and the collider root are both turned.
        if (allOneDirData.CurrentData.CalculateOrientation && (Mathf.Abs(Velocity.x) > 1 || Mathf.Abs(Velocity.y) > 1)) {
            SetRotation(Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(Velocity)));
            controller.allCollidersHandler.transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(Velocity));
        }
        
        timeSinceUp += Time.fixedDeltaTime;
    }

    public override void DeflectProjectile()
    {
        // Only the first deflection counts. Later calls leave the reversed direction as it is.
        if (alreadyBeenDeflected) return;
        
        reflectedDir = -1;
        alreadyBeenDeflected = true;
    }

    protected float GetHorizontalMoveRatio()
    {
        var ratio = 1f;
        float relativeSpeedRatio = 1;
        // A speed above the default shortens the effective duration so the range stays about the
        // same. For example, maxDuration 2 with speed 10 against a default of 5 gives a ratio of 2
        // and a 1 second curve. A zero default leaves the ratio at 1 instead of dividing by it.
        if (allData.DefaultData.speedXHandle.defaultValue != 0)
        {
            relativeSpeedRatio = allData.CurrentData.speedXHandle.GetValue(controller) / allData.DefaultData.speedXHandle.defaultValue;
        }

        // When a higher speed should also extend the range, the duration is not shortened.
        if (allData.CurrentData.increasingSpeedAlsoIncreasesRange)
        {
            relativeSpeedRatio = 1;
        }

        // A non-positive duration, such as the default -1, skips the curve and returns 1.
        if (allOneDirData.CurrentData.maxDuration / relativeSpeedRatio > 0)
        {
            switch (allOneDirData.CurrentData.endDurationMovement) 
            {
                // None plays the curve over the duration and then returns 0, which stops the added
                // movement.
                case OneDirectionMovementData.EndDurationMovement.None:
                    ratio = timeSinceUp <= allOneDirData.CurrentData.maxDuration / relativeSpeedRatio
                        ? allOneDirData.CurrentData.curveMove.Evaluate(timeSinceUp / (allOneDirData.CurrentData.maxDuration / relativeSpeedRatio))
                        : 0;
                    break;
                // KeepLastSpeed evaluates the curve past 1, so the result there depends on the
                // curve's post-wrap mode.
                case OneDirectionMovementData.EndDurationMovement.KeepLastSpeed:
                    ratio = allOneDirData.CurrentData.curveMove.Evaluate(timeSinceUp / (allOneDirData.CurrentData.maxDuration / relativeSpeedRatio));
                    break;
                // Loop restarts the curve each period: 2.5 periods evaluates at 0.5.
                case OneDirectionMovementData.EndDurationMovement.Loop:
                    ratio = allOneDirData.CurrentData.curveMove.Evaluate(timeSinceUp /
                            (allOneDirData.CurrentData.maxDuration / relativeSpeedRatio) % 1f);

                    break;
                // ReverseLoop plays the curve forward and then backward: 1.5 periods evaluates at
                // 0.5 and 1.75 at 0.25.
                case OneDirectionMovementData.EndDurationMovement.ReverseLoop:
                    ratio = allOneDirData.CurrentData.curveMove.Evaluate(
                        Mathf.PingPong(timeSinceUp /
                                       (allOneDirData.CurrentData.maxDuration / relativeSpeedRatio), 1f));
                    break;
            }
        }

        return ratio;
    }

    public override void SetThisFlags(List<Flag> flags)
    {
        base.SetThisFlags(flags);
        // The base call picks the speed data and this call picks the one-direction data.
        // OnFixedUpdate reads both.
        allOneDirData.RefreshCurrentDataFromFlags(flags);
    }

    public void ChangeDirection(Vector2 newDir)
    {
        Direction = newDir;
    }

    public Vector2 GetDirection()
    {
        return Direction;
    }
}
