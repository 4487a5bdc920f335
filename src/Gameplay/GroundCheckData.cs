/*
 * Configuration for ground detection: a ground layer mask, slope limits and update timing, plus a
 * list of actions that OnGround runs with the calling GroundCheck.
 */
using UnityEngine;

public class GroundCheckData : GameData
{
    public LayerMask groundLayer;
    public float maxSlopeAngle = 60f;
    public float updateEvery = 0.25f;
    public bool cheapUpdate = false;
    public float overrideMaxSlopeAngle = -1f;
    public bool fromTransformUp = true;
    public bool needJumpInputToGoThroughOneWay = true;
    public GameAction[] allGroundedActions;

    public void LayersGUI()
    {
        // A zero mask means no layer was chosen, so the mask falls back to the single layer named
        // "Ground".
        if (groundLayer.value == 0)
            groundLayer = new LayerMask()
            {
                value = 1 << LayerMask.NameToLayer("Ground")
            };
    }

    public void OnGround(GroundCheck groundCheck)
    {
        if (allGroundedActions == null)
            return;
        for (int i = 0; i < allGroundedActions.Length; i++)
            if (allGroundedActions[i])
                allGroundedActions[i].Action(groundCheck);
    }
}
