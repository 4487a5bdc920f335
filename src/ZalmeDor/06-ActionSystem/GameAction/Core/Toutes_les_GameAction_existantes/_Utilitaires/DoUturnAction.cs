/*
 * Turns a character to face a direction, where +1 is right and -1 is left. The direction is
 * computed from turnType when Action runs, then applied at once or after delay seconds.
 * EffectiveDoUturn flips the UturnHandler when its sprite direction differs. It also,
 * independently, negates the x scale of the controller transform when its sign differs.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[Serializable]
/// <summary>
/// Retourne un personnage
/// Peut gérer les personnages à 2 sprites
/// </summary>
public class DoUturnAction : GameAction
{
    public enum UTurnType
    {
        Flip, Right, Left,
        TowardPlayer
    }

    public UTurnType turnType;
    public float delay = 0f;
    

    public override void Action(MonoBehaviour actionCaller)
    {
        if(!(actionCaller is MagicBehavior))
            return;

        MagicBehavior beh = actionCaller as MagicBehavior;
        UturnHandler uturn = null;
        beh.controller.TryGetSpecificBehavior<UturnHandler>(out uturn);
        // The direction is taken before any delay, so TowardPlayer uses the player's position at
        // call time.
        var dir = GetDirection(uturn, beh);  
        if(delay == 0)
        {
            EffectiveDoUturn(uturn, beh, dir);
        }
        else
        {
            MagicUtility.RunAfter(() => 
            {
                EffectiveDoUturn(uturn, beh, dir);
            }, delay);
        }
    }


    private void EffectiveDoUturn(UturnHandler uturn, MagicBehavior beh, float direction)
    {
        if(uturn && uturn.GetSpriteDirection() != direction)
        {
            uturn.FlipCharacter(true);
        }
        // Mathf.Sign returns 1 for 0, so a zero x scale counts as facing right.
        if(beh && (Mathf.Sign(beh.controller.transform.localScale.x) != direction))
        {
            Vector3 scale = beh.controller.transform.localScale;
            scale.x *= -1;
            beh.controller.transform.localScale = scale;
        }
    }

    private float GetDirection(UturnHandler uturn, MagicBehavior beh)
    {
        float dir = 0;
        switch(turnType)
        {
            case UTurnType.Flip:
                // Flip negates the current facing. It reads the sprite direction when a
                // UturnHandler exists and the raw x scale otherwise.
                dir = ((uturn) ? uturn.GetSpriteDirection() : beh.controller.transform.localScale.x) * -1;
                break;
            case UTurnType.Right:
                dir = 1;
                break;
            case UTurnType.Left:
                dir = -1;
                break;
            case UTurnType.TowardPlayer:
                UserControllableSimple player = PlayerSpawner.GetFirstPlayer();
                if(player)
                {
                    // The sign of the x difference: a player to the right gives 1, to the left
                    // gives -1, and the same x gives 1.
                    dir = Mathf.Sign(player.transform.position.x - (uturn ? uturn.transform : beh.controller.transform).position.x);
                }
                else
                {
                    // Without a player the current facing is kept, so the sprite direction check
                    // finds nothing to flip.
                    dir = uturn ? uturn.GetSpriteDirection() : beh.controller.transform.localScale.x;
                }
                break;
        }
        return dir;
    }
    
};
