/*
 * After the base flip, re-mirrors an IK transform so its world x scale is positive again, and
 * mirrors its children's local x positions to match.
 */
using UnityEngine;

public class UturnIKHandler : UturnHandler {
    public Transform ikHandler;

    public override void FlipCharacter(bool force) {
        base.FlipCharacter(force);
        // Mathf.Sign returns 1 for zero, so this acts only when the world x scale is negative.
        if(Mathf.Sign(ikHandler.transform.lossyScale.x) <= 0) {
            var scale = ikHandler.transform.localScale;
            scale.x *= -1;
            ikHandler.transform.localScale = scale;

            foreach(Transform child in ikHandler) {
                var localPos = child.localPosition;
                localPos.x *= -1;
                child.localPosition = localPos;
            }
        }
    }



}
