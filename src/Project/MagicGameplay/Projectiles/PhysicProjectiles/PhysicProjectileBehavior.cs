/*
 * Drives a physics projectile. On init it turns to face the shot direction and gives the linked
 * PhysicControllerMovement one push. With constantMove it then pushes again along a stored
 * direction every physics step. It also turns to follow its velocity. Other code can read and
 * replace the stored direction through IDirectionChanger.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using Magic.Helpers;

public class PhysicProjectileBehavior : ProjectileBehavior, IOnFixedUpdate, IDirectionChanger
{
    [System.Serializable]
    public class Couple : FlagDataCouple<PhysicProjectileData> { }

    [System.Serializable]
    public class FlagToData : FlagToDataList<PhysicProjectileData, Couple> { }
    
    public FlagToData allData = new FlagToData();
    public PhysicControllerMovement move;
    Vector2 Direction;

    public override void InitProjectile(FightComponent attacker, Vector2 direction, float dmg, Attack usedAtk,
        Flag weaponUsed)
    {
        base.InitProjectile(attacker, direction, dmg, usedAtk, weaponUsed);
        Direction = direction;
        controller.Transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(direction.normalized));
        CheckYScale(direction.normalized);
        // The push uses the raw direction vector, not a normalized one, times moveMultiplier and
        // the current speed.
        move.AddMovement(allData.CurrentData.moveMultiplier * Direction * move.allData.CurrentData.speedXHandle.GetValue(controller));
        if (allData.CurrentData.removeYDirDuringConstantMove)
        {
            // Only the stored constant-move direction is flattened to horizontal, keeping its
            // length. The initial push above already used the full direction.
            Direction = (Vector2.right * Mathf.Sign(Direction.x)) * Direction.magnitude;
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (move == null)
        {
            // Uses the first PhysicControllerMovement under the controller when none is assigned.
            move = controller.GetComponentInChildren<PhysicControllerMovement>();
        }
    }

    public void OnFixedUpdate()
    {
        if (allData.CurrentData.constantMove)
        {
            move.AddMovement(allData.CurrentData.constantMoveMultiplier * Direction * move.allData.CurrentData.speedXHandle.GetValue(controller));
        }
        
        // Facing follows velocity only while one axis exceeds 1, so a slow body keeps its last
        // rotation.
        if (Mathf.Abs(move.Velocity.x) > 1 || Mathf.Abs(move.Velocity.y) > 1) {
            move.SetRotation(Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(move.Velocity)));
            controller.allCollidersHandler.transform.rotation = Quaternion.Euler(0, 0, MagicGeometry.AngleFromVector2(move.Velocity));
        }
    }
    
    public Vector2 GetDirection()
    {
        return Direction;
    }

    public void ChangeDirection(Vector2 newDir)
    {
        Direction = newDir;
    }
}
