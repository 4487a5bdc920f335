/*
 * Captures the activation scale, then each Update lerps from zero toward it by speedScale, so 0.5
 * gives half size; deactivation restores the captured scale.
 */
using UnityEngine;
[System.Serializable]
public class FXOptionScaleWithSpeed:FXOptionDependOnSpeed{Vector3 normalScale;public override void OnActivation(ControllerMovement cntrlr){base.OnActivation(cntrlr);normalScale=FX.transform.localScale;}public override void OnDeactivation(){base.OnDeactivation();FX.transform.localScale=normalScale;}public override void Update(){base.Update();FX.transform.localScale=Vector3.Lerp(Vector3.zero,normalScale,speedScale);}}
