/*
 * Per-flag settings of an OverlapRepulsorCollider, which OverlapRepulsorBehaviour reads when it
 * pushes a user-controlled controller out of it: a force curve over overlap depth, a one- or
 * two-way direction, a base force, and HandleBool switches for facing and attack blocking.
 */
using Magic;
using Magic.Types;
using UnityEngine;


public class OverlapRepulsorColliderData : GameData
{
    /// <summary>
    /// TwoDirection has the value 0, so it is the enum's default; OneDirection pushes along the
    /// repulser's facing, and TwoDirection pushes away from the repulser's center.
    /// </summary>
    public enum RepulseDirectionType { OneDirection = 1, TwoDirection = 0 }

    /// <summary>
    /// The curve is sampled from 0 at the edge of contact up to 1 at full overlap, when both
    /// centers line up.
    /// </summary>
    public AnimationCurve repulsionOverDistance;
    public RepulseDirectionType direction;

    public bool setAsTrigger = true;

    public float repulsionForce = 10f;

    public HandleBool repulseBackInsteadOfFront = new HandleBool(false, "Repulse Only In Front", typeof(OverlapRepulsorColliderData));
    public HandleBool blockDash = new HandleBool(false, "Block Dash", typeof(OverlapRepulsorColliderData));

    public HandleBool attacksBlockPlayer = new HandleBool(false, "attacksBlockPlayer", typeof(OverlapRepulsorColliderData));
    public HandleBool movingAttacksBlockPlayer = new HandleBool(false, "movingAttacksBlockPlayer", typeof(OverlapRepulsorColliderData));
    public HandleBool movingAttacksNeedActiveCollider = new HandleBool(true, "movingAttacksNeedActiveCollider", typeof(OverlapRepulsorColliderData));
}
