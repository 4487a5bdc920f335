/*
 * Holds the settings for one bounce profile. It covers whether bouncing is on, how the new
 * direction is picked, the push-back forces for ground and wall hits, the recheck and
 * destroy-protection timings, and the actions run on each rebound.
 */
using System.Collections.Generic;
using Magic;
using Magic.Belt;
using Sirenix.OdinInspector;
using UnityEngine;

public class ProjectileBounceOnGroundData : GameData
{
    public HandleBool active = new HandleBool(true, nameof(active), typeof(ProjectileBounceOnGroundData));
    public ProjectileBounceOnGround.ChangeDirectionType changeDirectionType;
    public float angleRangeRandom = 0;
    public bool useCurveOnGround = false;
    public bool sameCurveForXandY = true;
    /// <summary>
    /// Both default curves stay flat at 50 from time 0 to 1, and the time of their last key sets
    /// how long the curved ground push lasts.
    /// </summary>
    public AnimationCurve reverseForceCurveX = AnimationCurve.Linear(0, 50, 1, 50);
    public AnimationCurve reverseForceCurveY = AnimationCurve.Linear(0, 50, 1, 50);
    public float reverseForceConstant = 1000;
    public float reverseForceConstantY = 1000;
    public bool differentForceForWall;
    public float reverseForceConstantOnWallX = 1000;
    public float reverseForceConstantOnWallY = 1000;
    public bool applyEvenOnIgnoredCol = false;
    public bool combineDirectionAndNormal = false;
    public float checkAfterWhileIfStillColliding = 0.2f;
    public float ignoreDestroyProjAfterBounce = 0.02f;
    public List<GameAction> toDoOnRebound;
}
