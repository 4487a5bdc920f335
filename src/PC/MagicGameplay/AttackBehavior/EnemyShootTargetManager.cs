/*
 * Picks shooting directions and aim points for an enemy, targeting the player currently held by
 * the player detector. The flag-selected data (set through SetThisFlags) decide which point on the
 * player to aim at, the weapon offset, and whether to aim at the player at all. A direction runs
 * from the bone pivot to that point and is normalized. When an IK controller is present, reading
 * or saving a direction pushes it into the IK so the arm follows. Save methods overwrite a single
 * last value, and the plural variants also append to a list, so an attack can capture several aims
 * and replay them by index.
 */
using UnityEngine;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Tuning that allData selects by the active flags; every read in the manager goes through
/// allData.CurrentData.
/// </summary>
public class EnemyShootTargetData : GameData
{ 
    /// <summary>
    /// The first three values read points from the target's movement controller, and the
    /// DamageReceiver values read points from its damage receiver collider.
    /// </summary>
    public enum PlayerTargetType
    {
        Center,
        Up,
        Down,
        DamageReceiverCenter,
        DamageReceiverUp,
        DamageReceiverDown
    }
    public Vector2 weaponPosOffset = Vector2.zero;
    public PlayerTargetType playerTargetType = PlayerTargetType.Center;
    public bool KeepLastPlayerAim = false;
    /// <summary>
    /// Only read by GetNextDirection, and only when there is no IK controller.
    /// </summary>
    public bool instantiateOnPlayerDirection = true;
}

public class EnemyShootTargetManager : BasicShootTargetManager, IFlagable, IDuplicable
{
    [System.Serializable]
    public class Couple : FlagDataCouple<EnemyShootTargetData>
    { }

    [System.Serializable]
    public class CustomFlagToData : FlagToDataList<EnemyShootTargetData, Couple>
    { }

    public CustomFlagToData allData = new CustomFlagToData();

    public UturnHandler uturn;
    public PlayerDetectorBehavior playerDetect;
    public IkBonesController ikBones;

    /// <summary>
    /// Defaults to (1,1), which is not normalized; ResetWeaponDir restores this same value.
    /// </summary>
    private Vector2 lastPlayerDirection = Vector2.one;
    /// <summary>
    /// Grows only through SaveDirectionsToNearestPlayer and is emptied only by the reset methods.
    /// </summary>
    private List<Vector2> lastestPlayerDirection = new List<Vector2>();

    private Vector2 lastPlayerPosition = Vector2.one;
    private List<Vector2> lastestPlayerPosition = new List<Vector2>();

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    public override Vector2 GetNextDirection(ProjectileAttackData data)
    {
        // The fallback aim follows the sprite facing, so a sprite direction of -1 gives (-1,0);
        // without a U-turn handler it is (1,0).
        Vector2 dir = (uturn) ? Vector2.right * uturn.GetSpriteDirection() : Vector2.right;

        // With IK, the last IK shoot direction wins over both the flag setting and the player
        // position, and it is pushed back into the IK so both stay in step.
        if(ikBones)
        {
            dir = ikBones.LastShootDir;
            ikBones.ForceUpdateShootDirection(dir);
            return dir;
        } 
        else
        {
            // Without IK, the enemy aims at the player only when the data allow it; otherwise it
            // keeps the facing direction.
            if (allData.CurrentData.instantiateOnPlayerDirection)
                dir = GetDirectionToNearestPlayer(false);
        }

        return dir;
    }

    public Vector2 GetDirectionToNearestPlayer(bool updateIk = true)
    {
        Vector2 dir = GetPlayerNormalizedDir();
        if (ikBones)
        {
            ikBones.ForceUpdateShootDirection(dir);
        }
        return dir;
    }

    public Vector2 GetPositionOfNearestPlayer()
    {
        // Unknown values fall through to Center, and every case assumes the detector currently
        // holds a target.
        switch (allData.CurrentData.playerTargetType)
        {
            default:
            case EnemyShootTargetData.PlayerTargetType.Center:
                return playerDetect.CurrentTargetMove.GetControllerCenter();

            case EnemyShootTargetData.PlayerTargetType.Up:
                return playerDetect.CurrentTargetMove.GetControllerTop();

            case EnemyShootTargetData.PlayerTargetType.Down:
                return playerDetect.CurrentTargetMove.GetControllerCenterBottom();

            case EnemyShootTargetData.PlayerTargetType.DamageReceiverCenter:
                return playerDetect.CurrentTargetDmgReceiver.GetColCenter();

            case EnemyShootTargetData.PlayerTargetType.DamageReceiverUp:
                return playerDetect.CurrentTargetDmgReceiver.GetColUp();

            case EnemyShootTargetData.PlayerTargetType.DamageReceiverDown:
                return playerDetect.CurrentTargetDmgReceiver.GetColDown();
        }

    }

    /// <summary>
    /// Overwrites only the single saved direction and leaves the list untouched.
    /// </summary>
    public void SaveDirectionToNearestPlayer()
    {
        lastPlayerDirection = GetPlayerNormalizedDir();
        if (ikBones)
        {
            ikBones.ForceUpdateShootDirection(lastPlayerDirection);
        }
    }

    /// <summary>
    /// Calling this N times stores N entries at indices 0 to N-1, in call order.
    /// </summary>
    public void SaveDirectionsToNearestPlayer()
    {
        lastPlayerDirection = GetPlayerNormalizedDir();
        lastestPlayerDirection.Add(lastPlayerDirection);
        if (ikBones)
        {
            ikBones.ForceUpdateShootDirection(lastPlayerDirection);
        }
    }

    public Vector2 GetLastSaveDirectionToNearestPlayer()
    {
        if (ikBones)
        {
            ikBones.ForceUpdateShootDirection(lastPlayerDirection);
        }
        return lastPlayerDirection;
    }

    /// <summary>
    /// A valid index returns its stored entry without touching the IK. Out of range, for example
    /// index 3 with 2 entries, it falls back to the single last direction and pushes that into the
    /// IK.
    /// </summary>
    public Vector2 GetLastSaveDirectionToNearestPlayer(int index)
    {
        if (index >= 0 && index < lastestPlayerDirection.Count)
            return lastestPlayerDirection[index];

        if (ikBones)
        {
            ikBones.ForceUpdateShootDirection(lastPlayerDirection);
        }

        return lastPlayerDirection;
    }

    public void SavePositionOfNearestPlayer()
    {
        lastPlayerPosition = GetPositionOfNearestPlayer();
    }

    public void SavePositionsOfNearestPlayer()
    {
        lastPlayerPosition = GetPositionOfNearestPlayer();
        lastestPlayerPosition.Add(lastPlayerPosition);
    }

    public Vector2 GetLastSavePositionOfNearestPlayer()
    {
        return lastPlayerPosition;
    }

    /// <summary>
    /// Uses the same out-of-range fallback as the direction overload, with no IK involved.
    /// </summary>
    public Vector2 GetLastSavePositionOfNearestPlayer(int index)
    {
        if (index >= 0 && index < lastestPlayerPosition.Count)
            return lastestPlayerPosition[index];
           
        return lastPlayerPosition;
    }

    /// <summary>
    /// Clears only the lists and keeps the single last values, so the index getters still fall back
    /// to them.
    /// </summary>
    public void ResetLastestPositionAndDirectionOfPlayer()
    {
        ResetLastestPositionOfPlayer();
        ResetLastestDirectionOfPlayer();
    }

    public void ResetLastestPositionOfPlayer()
    {
        lastestPlayerPosition.Clear();
    }

    public void ResetLastestDirectionOfPlayer()
    {
        lastestPlayerDirection.Clear();
    }

    /// <summary>
    /// If the target point equals the pivot, Unity's normalized returns the zero vector.
    /// </summary>
    public Vector2 GetPlayerNormalizedDir()
    {
        switch (allData.CurrentData.playerTargetType)
        {
            default:
            case EnemyShootTargetData.PlayerTargetType.Center:
                return ((playerDetect.CurrentTargetMove.GetControllerCenter() - GetBonePivotPos(true)).normalized);

            case EnemyShootTargetData.PlayerTargetType.Up:
                return (playerDetect.CurrentTargetMove.GetControllerTop() - GetBonePivotPos(true)).normalized;
               

            case EnemyShootTargetData.PlayerTargetType.Down:
                return (playerDetect.CurrentTargetMove.GetControllerCenterBottom() - GetBonePivotPos(true)).normalized;

            case EnemyShootTargetData.PlayerTargetType.DamageReceiverCenter:
                return (playerDetect.CurrentTargetDmgReceiver.GetColCenter() - GetBonePivotPos(true)).normalized;

            case EnemyShootTargetData.PlayerTargetType.DamageReceiverUp:
                return (playerDetect.CurrentTargetDmgReceiver.GetColUp() - GetBonePivotPos(true)).normalized;

            case EnemyShootTargetData.PlayerTargetType.DamageReceiverDown:
                return (playerDetect.CurrentTargetDmgReceiver.GetColDown() - GetBonePivotPos(true)).normalized;
        }
    }
    /// <summary>
    /// The flag-selected weapon offset is added to the base class's extra spawn offset.
    /// </summary>
    public override Vector2 GetShootOffset()
    {
        return allData.CurrentData.weaponPosOffset + AdditionnalSpawnOffset;
    }

    /// <summary>
    /// Only fills references left empty, searching the controller's children.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();

        if (uturn == false)
        {
            uturn = controller.transform.GetComponentInChildren<UturnHandler>();
        }

        if (playerDetect == null)
        {
            playerDetect = controller.transform.GetComponentInChildren<PlayerDetectorBehavior>();
        }

        if (move == false)
        {
            move = controller.transform.GetComponentInChildren<ControllerMovement>();
        }

        if (ikBones == false)
        {
            ikBones = controller.transform.GetComponentInChildren<IkBonesController>();
        }


    }

    /// <summary>
    /// Optionally zeroes the animator's desiredSpeedX, then passes true to the base for the last
    /// argument whatever the caller gave.
    /// </summary>
    public override Vector2 GetShootSpawnPos(Vector2 dir, bool useBounds = true, int spawnPosIndex = 0, bool resetDesiredSpeedX = true)
    {
        if (resetDesiredSpeedX)
        {
            controllerAnim?.SetFloat(AnimToHashCode.desiredSpeedX, 0);
        }

        return base.GetShootSpawnPos(dir, useBounds, spawnPosIndex, true);
    }

    /// <summary>
    /// No angle clamping; any direction passes unchanged.
    /// </summary>
    public override Vector2 ApplyAngleRestrictions(Vector2 dir)
    {
        return dir;    
    }

    public override Vector2 GetWeaponDirection()
    { 
        return Vector2.zero;
    }

    /// <summary>
    /// Restores the default (1,1) and also reinitialises the IK's stored shoot direction, which
    /// GetNextDirection reads through LastShootDir.
    /// </summary>
    public void ResetWeaponDir()
    {
        lastPlayerDirection = Vector2.one;
        if (ikBones)
        {
            ikBones.ForceUpdateShootDirection(lastPlayerDirection);
            ikBones.ReinitLastShootDirection();
        }   
    }

    /// <summary>
    /// Requests IK updates unconditionally.
    /// </summary>
    public override bool ShouldUpdateIK()
    {
        return true;
    }
}
