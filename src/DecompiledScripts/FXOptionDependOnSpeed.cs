/*
 * Each Update sets speedScale to speed over speedThreshold, capped at 1; speed 3 with threshold 6
 * gives 0.5.
 */
using UnityEngine;

public class FXOptionDependOnSpeed : CharacterFXOption
{
    public float speedThreshold;

    protected float speedScale;

    public override void OnActivation(ControllerMovement move)
    {
        base.OnActivation(move);
    }

    public override void Update()
    {
        if (ContrMov != null)
        {
            float value = ContrMov.Velocity.magnitude;
            speedScale = Mathf.Min(1f, value / speedThreshold);
        }
    }
}
