/*
 * Tunable values for UturnHandler: the direct-flip and permission switches, the u-turn cooldown,
 * input thresholds, and the animation names played when a u-turn starts.
 */
using UnityEngine;

public class UturnHandlerData : GameData {
    public bool alwaysDirectFlip;
    public bool canPerformUturn = true;
    public float flipCD = 0.35f;
    public float minHorizontalChangeSide = 0.05f;

    public bool checkRunUturn = true;
    public float minInputValueRunUturn = 0.2f;
    public string idleToUturnAnim = "IdleToUturn";
    public string runToUturnAnim = "RunToUturn";
    public string walkToUturnAnim = "WalkToUturn";
    public string crouchToUturnAnim = "CrouchToUturn";
}
