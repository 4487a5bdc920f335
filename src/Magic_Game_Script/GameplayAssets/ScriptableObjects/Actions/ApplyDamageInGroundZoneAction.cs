/*
 * Damages every receiver whose collider lies in a box on the ground around the caller. The box is
 * clipped on each side by the nearest wall or cliff that the PatternDetector finds. It is built
 * from the controller's bottom point and the radius and height handles, and each root object is
 * hit at most once per call. Damage comes from a handle whose default is reset to fightData's
 * override value on each call. Nothing happens unless the caller's controller has an UturnHandler,
 * PatternDetector, ControllerMovement and FightComponent.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ApplyDamageInGroundZoneAction : ApplyDamageInZoneAction
{
    public HandleFloat radiusHandle = new HandleFloat("Radius", typeof(ApplyDamageInGroundZoneAction));
    public HandleFloat heightHandle = new HandleFloat("Height", typeof(ApplyDamageInGroundZoneAction));

    /// <summary>
    /// Private, reachable through getActualDmg; its defaultValue is overwritten from
    /// fightData.overridedDamageValue at the start of each Action.
    /// </summary>
    HandleFloat actualDmg = new HandleFloat("CrushAttackDamage", typeof(ApplyDamageInGroundZoneAction));

    public HandleFloat getActualDmg()
    {
        return actualDmg;
    }

    /// <summary>
    /// Holds at most 32 overlapping colliders per query; OverlapAreaNonAlloc drops any beyond that.
    /// </summary>
    Collider2D[] buffer = new Collider2D[32];

    override public void Action(MonoBehaviour actionCaller)
    {
        if (!(actionCaller is MagicBehavior))
            return;

        UturnHandler uturnHandler = null;
        PatternDetector patternDetector = null;
        ControllerMovement controllerMovement = null;
        FightComponent fightCpt = null;

        actualDmg.defaultValue = fightData.overridedDamageValue;

        MagicBehavior behavior = actionCaller as MagicBehavior;
        if (behavior.controller.TryGetSpecificBehavior(out uturnHandler) &&
           behavior.controller.TryGetSpecificBehavior(out patternDetector) &&
            behavior.controller.TryGetSpecificBehavior(out controllerMovement) &&
            behavior.controller.TryGetSpecificBehavior(out fightCpt))
        {
            float direction = uturnHandler.GetSpriteDirection();

            float radius = radiusHandle.GetValue(behavior.controller);
            float height = heightHandle.GetValue(behavior.controller);

            float remainingLeft = radius;
            float remainingRight = radius;

            Vector2 wallCheckPoint = Vector2.zero;
            // The probe distance is the radius truncated to an int plus one, e.g. radius 3.7
            // probes 4 units.
            bool wallOrCliffInFront = patternDetector.HasWallOrCliffInFront((int)radius + 1, out wallCheckPoint,true);
            if (wallOrCliffInFront)
            {
                // The front reach shrinks to the horizontal distance from the bottom point to the
                // hit, e.g. radius 5 with a wall 2 units ahead gives 2; a hit farther than the
                // radius leaves it unchanged.
                var length = Mathf.Abs(wallCheckPoint.x - controllerMovement.GetControllerBottom().x);
                if (length < remainingLeft)
                    remainingLeft = length;
            }
            wallCheckPoint = Vector2.zero;
            if (patternDetector.HasWallOrCliffInBack((int)radius + 1, out wallCheckPoint, true))
            {
                var length = Mathf.Abs(wallCheckPoint.x - controllerMovement.GetControllerBottom().x);
                if (length < remainingRight)
                    remainingRight = length;
            }


            // With a positive sprite direction the front reach (remainingLeft) extends toward +x
            // and the back reach toward -x. Otherwise they swap, so the front reach always lies on
            // the side the sprite faces.
            Vector2 topLeft = new Vector2(controllerMovement.GetControllerBottom().x - (direction > 0 ? remainingRight : remainingLeft), controllerMovement.GetControllerBottom().y + height);
            Vector2 topRight = new Vector2(controllerMovement.GetControllerBottom().x + (direction > 0 ? remainingLeft : remainingRight), controllerMovement.GetControllerBottom().y + height);
            Vector2 botLeft = new Vector2(controllerMovement.GetControllerBottom().x - (direction > 0 ? remainingRight : remainingLeft), controllerMovement.GetControllerBottom().y - .5f);
            Vector2 botRight = new Vector2(controllerMovement.GetControllerBottom().x + (direction > 0 ? remainingLeft : remainingRight), controllerMovement.GetControllerBottom().y - .5f);

            float w = (topRight.x - topLeft.x);
            // The rect starts half a unit below the bottom and spans only height upward. Its top
            // is therefore bottom + height - 0.5, e.g. bottom y 0 and height 2 cover y from -0.5
            // to 1.5.
            Rect checkRect = new Rect(botLeft.x, botLeft.y, w, height);
            Rect colliderRect = Rect.zero;
            // Only colliders on the "Receiver" layer are gathered.
            int count = Physics2D.OverlapAreaNonAlloc(new Vector2(checkRect.xMin, checkRect.yMin), new Vector2(checkRect.xMax, checkRect.yMax), buffer, (1 << LayerMask.NameToLayer("Receiver")));

            List<GameObject> doneAttack = new List<GameObject>();
            for (int i = 0; i < count; i++)
            {
                if (buffer[i] == null)
                    continue;
                colliderRect = new Rect(buffer[i].bounds.min, buffer[i].bounds.size);
                // The bounds re-check and the list of root objects keep a target with several
                // receiver colliders from being damaged more than once per call.
                if (checkRect.Overlaps(colliderRect) && !doneAttack.Contains(buffer[i].transform.root.gameObject))
                {
                    ApplyDamage( fightCpt,fightCpt.fightCol, buffer[i], actualDmg.GetValue(behavior.controller));
                    doneAttack.Add(buffer[i].transform.root.gameObject);
                }
            }
        }
    }
}
