/*
 * Settings for a fight collider: damage and collider types, damage overrides, cooldowns (global,
 * per enemy and per tag), which controller types it touches and at what ratio, raycast checks and
 * ignored tags, and action groups for damage and kills.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FightColliderData : GameData
{
    [DamageType]
    public int damageType;
    public FightColliderIgnoreManager.ColType colliderType;
    public bool allowOverrideColliderType;

    public bool overrideDamageFromFightComponent;
    public float overridedDamageValue;
    public bool onlyApplyEffect;
    public bool canTouchMyOwner;

    public float cooldownOnSameEnemy;
    public float globalCooldown;
    public CooldownPerTag[] cooldownPerTag;

    public bool onlyTouchSpecificControllerType;
    public string controllerTypeToTouch = "None";
    public DamageRatioPerControllerType[] damageRatioPerControllerTypes;

    public bool checkColliderBetween;
    public bool checkOneWay;
    public LayerMask raycastMask;
    public List<string> ignoredTags = new List<string>();

    public OnApplyDamageActionGroup onApplyDamageActionGroup;
    public OnApplyDamageActionGroup onKillActionGroup;

    [Serializable]
    public class CooldownPerTag
    {
        public string tag;
        public float time;
    }

    [Serializable]
    public class DamageRatioPerControllerType
    {
        public string controllerType;
        /// <summary>
        /// Each new entry starts at a ratio of 1.
        /// </summary>
        public float ratio = 1;
    }
}
