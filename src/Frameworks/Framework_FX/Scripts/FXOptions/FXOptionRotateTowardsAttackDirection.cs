/*
 * On activation, finds the controller's shoot-target and U-turn behaviors, then rotates the effect
 * so its right axis follows the last IK direction, reversed when the sprite faces negative.
 */
using UnityEngine;
[System.Serializable]
public class FXOptionRotateTowardsAttackDirection:CharacterFXOption{ShootTargetManager target;UturnHandler uturn;public override void OnActivation(ControllerMovement move){base.OnActivation(move);if(move){move.controller.TryGetSpecificBehavior(out target);move.controller.TryGetSpecificBehavior(out uturn);if(target){Vector2 dir=target.GetLastIKDirection();if(uturn&&uturn.GetSpriteDirection()<0)dir*=-1;FX.transform.rotation=Quaternion.FromToRotation(Vector2.right,dir);}}}}
