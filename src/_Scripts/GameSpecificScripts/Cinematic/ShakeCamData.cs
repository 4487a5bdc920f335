/*
 * Strength of one shake: the directional kick, the torque kick, and the chaos weight, each limited
 * to 0..2000 in the inspector.
 */
using UnityEngine;

public class ShakeCamData : GameData
{
    [Range(0, 2000)]
    public float directionalStress;
    [Range(0, 2000)]
    public float torqueStress;
    [Range(0, 2000)]
    public float chaos = 500;
}
