/*
 * Slides this transform within its XY plane toward a target point. The target is center when no
 * player is detected. When a player is detected, it is the point at distance from center toward
 * the player's controller center.
 */
using MagicGameplay;
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class EyeMoveBehavior : MagicBehavior, IOnUpdate
{
    [Serializable]
    public class Couple : FlagDataCouple<EyeMoveData> { }
    [Serializable]
    public class FlagToData : FlagToDataList<EyeMoveData, Couple> { }

    public FlagToData allData = new FlagToData();

    public PlayerDetectorBehavior playerD;

    public Transform center;

    private Vector2 currentTarget;

    protected override void LinkAllDependencies()
    {
        if (playerD == null)
        {
            playerD = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        }
    }

    public void OnUpdate()
    {
        if(isActiveAndEnabled)
        {
            GetCurrentTarget();
            // Each frame covers the fraction deltaTime × speed of the remaining gap, for example
            // 0.02 × 2 = 4%. Lerp clamps this fraction at 1.
            var moveToWard =  Vector2.Lerp(transform.position, currentTarget, Time.deltaTime * allData.CurrentData.speed);
            Vector3 normalizedMoveToWard = moveToWard;
            // The Vector2 step drops z, so the current depth is restored.
            normalizedMoveToWard.z = transform.position.z;
            transform.position = normalizedMoveToWard;
        }else
        {
            currentTarget = center.position;
        }
        
    }
    private void GetCurrentTarget()
    {
        if (playerD.HasPlayerNearby())
        {
            // For example, center (0,0), player at (3,4) and distance 1 give the target (0.6,0.8).
            currentTarget = center.position + (playerD.CurrentTargetMove.GetControllerCenter() - center.position).normalized * allData.CurrentData.distance;
        }else
        {
            currentTarget = center.position;
        }
       
    }
}
