/*
 * Static registry of collider lists per fight side (player, enemy, both). Register and UnRegister
 * keep the lists current. IgnoreMyType makes one collider skip physics contact with every
 * registered collider of its own side, except pairs involving the ground layer. ShouldIgnore
 * applies the same side rule to attacker/receiver pairs, with TouchBoth attackers never ignored.
 */
using Magic.Core;
using UnityEngine;
using System.Collections.Generic;
using System;

public static class FightColliderIgnoreManager
{
    public static List<ColTypeIgnoreList> allIgnoreType = new List<ColTypeIgnoreList>
        {
            new ColTypeIgnoreList{ type = ColType.Player},
            new ColTypeIgnoreList{ type = ColType.Enemy},
            new ColTypeIgnoreList{ type = ColType.TouchBoth}
        };


    public class ColTypeIgnoreList
    {
        public ColType type;
        public List<Collider2D> toIgnore = new List<Collider2D>();
    }

    public enum ColType
    {
        Player,
        Enemy,
        TouchBoth
    }

    public static System.Action OnNewDamageReceiver;

    /// <summary>
    /// Returns the registry's own list, so changing it changes the registry; an unknown type gets a
    /// new empty list.
    /// </summary>
    public static List<Collider2D> GetAllToIgnore(ColType type)
    {
        for (int i = 0; i < allIgnoreType.Count; i++)
        {
            if(allIgnoreType[i].type == type)
            {
                return allIgnoreType[i].toIgnore;
            }
        }
        return new List<Collider2D>();
    }

    /// <summary>
    /// TouchBoth colliders are never made to ignore anything, and a null collider is skipped.
    /// </summary>
    public static void IgnoreMyType(ColType type, Collider2D col, bool ignore = true)
    {
        if (col && type != ColType.TouchBoth)
        {
            List<Collider2D> othersTypeCol = GetAllToIgnore(type);
            for (int i = 0; i < othersTypeCol.Count; i++)
            {
                if(othersTypeCol[i].gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer() && col.gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer())
                {
                    Physics2D.IgnoreCollision(othersTypeCol[i], col, ignore);
                }
            }
        }
    }

    /// <summary>
    /// Same-side pairs are ignored, e.g. Enemy on Enemy gives true, while Player on Enemy or any
    /// TouchBoth attacker gives false.
    /// </summary>
    public static bool ShouldIgnore(ColType atk, ColType rcv)
    {
        if (atk == ColType.TouchBoth)
            return false;

        if (atk == rcv)
            return true;

        return false;

    }

    /// <summary>
    /// Duplicates are not checked, so registering twice adds the collider twice; listeners are
    /// notified after every registration.
    /// </summary>
    public static void Register(ColType type, Collider2D col)
    {
        for (int i = 0; i < allIgnoreType.Count; i++)
        {
            if(allIgnoreType[i].type == type)
            {
                allIgnoreType[i].toIgnore.Add(col);
                break;
            }
        }
        if(OnNewDamageReceiver != null)
        OnNewDamageReceiver();
    }

    /// <summary>
    /// Removes only the first matching entry from that type's list.
    /// </summary>
    public static void UnRegister(ColType type, Collider2D col)
    {
        for (int i = 0; i < allIgnoreType.Count; i++)
        {
            if (allIgnoreType[i].type == type)
            {
                allIgnoreType[i].toIgnore.Remove(col);
                return;
            }
        }
    }
}
