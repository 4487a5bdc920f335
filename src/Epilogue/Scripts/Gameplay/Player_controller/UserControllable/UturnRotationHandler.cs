/*
 * Turns the character by rotating it 180 degrees about Y instead of mirroring its scale. It keeps
 * the same permission checks, callback and reset as the base flip.
 */
using Magic.Helpers;
using UnityEngine;

public class UturnRotationHandler : UturnHandler
{
    public override float GetSpriteDirection()
    {
        // rotation.y is the quaternion's y component, which is 0 when unrotated, so only an
        // unrotated transform reports facing 1.
        if (controller.transform.rotation.y % 360f == 0)
        {
            return 1;
        }
        else
        {
            return -1;
        }
    }

    public override void FlipCharacter(bool force)
    {
        if (!allData.CurrentData.canPerformUturn)
            return;

        if (force || (CanFlipCharacter && NoCanFlipTime <= 0))
        {
            // The same component picks the target: an unrotated transform goes to 180 degrees,
            // anything else goes back to 0.
            controller.Transform.rotation = Quaternion.Euler(0, controller.Transform.rotation.y == 0 ? 180 : 0, 0);
            if (mov)
            {
                mov.rotationHandler.localRotation = Quaternion.Euler(0, 0, -mov.rotationHandler.localRotation.eulerAngles.z);
            }
            if (wallCheckController)
            {
                wallCheckController.RefreshWalls();
            }
            mov.RefreshPosScale();
        }

        if (OnUturnPerformed != null)
        {
            OnUturnPerformed();
        }
        ResetUturn();
    }
}
