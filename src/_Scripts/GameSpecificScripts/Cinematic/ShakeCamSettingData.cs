/*
 * Tuning read by ShakeCam: spring and damping constants for position and rotation, the curve that
 * decays chaos, noise frequency and intensity, and optional limits on offset and angle.
 */
using UnityEngine;

public class ShakeCamSettingData : GameData
{
    public float springFrequency;
    public float springDamping;
    public float springTorqueFrequency;
    public float springTorqueDamping;

    public AnimationCurve chaosDampingIntensity;
        
    public bool useMaxTrauma;
    public float chaosFrequency = 25;
    public float chaosIntensity = 10;
    public float maxHorTrauma = 5;
    public float maxVertTrauma = 5;
    public float maxAngTrauma = 30;
}
