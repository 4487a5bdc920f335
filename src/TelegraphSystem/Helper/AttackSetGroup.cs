/*
 * Data asset that groups several attack sets by integer key, together with shop, tile, sound bank
 * and add-on data, and answers stat queries. Flag assignment and Refresh fan out to every set, and
 * Refresh also copies the in-game name, description and icon onto the buyable item. The damage,
 * range and cooldown queries walk each attack's current data, and damage is scaled by the global
 * player damage multiplier. GetDPS divides the highest damage by the cooldown total.
 */
using Magic.Gameplay;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System.Collections.Generic;
using UnityEngine;

public class AttackSetGroup : SerializedGameData, IIconHandler, IFlagable
{
    /// <summary>
    /// The "first set" queries take whichever set the dictionary enumerates first, which is not
    /// guaranteed to be the smallest key.
    /// </summary>
    public Dictionary<int, AttackSet> allAttackSetsData = new Dictionary<int, AttackSet>();
    [Space]
    public FlagInGameDescription inGameDescription;
    [FMODUnity.BankRef]
    public string soundBank;
    public AttackSetGroupAdditionalData[] additionnalData;

    public string editorDisplayName;

    public string category;

    public string IconPath => "";

    public BuyableItem buyable;

    public Magic.RoomEditor.MagicTileGpe tile;

    public List<string> GetAllPossibleIcons()
    {
        return IconHandler.GetAllPossibleIcons();
    }

    public List<Sprite> GetAllPossibleIconsAsset()
    {
        return IconHandler.GetAllPossibleIconsAsset();
    }

    public Sprite LoadIcon()
    {
        return null;
    }

    public void SetThisFlags(List<Flag> flags)
    {
        foreach (AttackSet set in allAttackSetsData.Values)
        {
            set.SetThisFlags(flags);
        }
    }

    public void Refresh()
    {
        foreach (AttackSet set in allAttackSetsData.Values)
        {
            set.Refresh();
        }

        if (buyable)
        {
            buyable.descriptionTerm = inGameDescription.inGameDescription;
            buyable.nameTerm = inGameDescription.inGameName;
            buyable.icon = inGameDescription.inGameIcon;
        }
    }

    public float GetDamage(MagicCustomController controller, bool searchAllAtk = true)
    {
        // With searchAllAtk, the result is the highest damage of any attack in any set; otherwise
        // it is the first attack of the first enumerated set. Example: attacks dealing 10 and 25
        // with a multiplier of 1.5 give 37.5. Damage starts at 0, so an empty group returns 0.
        float damage = 0;
        foreach(AttackSet set in allAttackSetsData.Values)
        {
            if (searchAllAtk)
            {
                for (int i = 0; i < set.allAttacks.Length; i++)
                {
                    float val = set.allAttacks[i].allData.CurrentData.damageHandle.GetValue(controller);
                    if (val > damage)
                    {
                        damage = val;
                    }
                }
            }
            else
            {
                // Index 0 is read directly, so the first set must hold at least one attack.
                damage = set.allAttacks[0].allData.CurrentData.damageHandle.GetValue(controller);
                break;
            }

        }
        return damage * GameplayHandler.Instance.playerDamageMultiplier;
    }

	public float GetFirstHitDamage(MagicCustomController controller, List<GlobalDataModifier> excludeModifiers)
	{
		// Reads the first set the dictionary enumerates. When the dictionary is empty, Current is
		// null and damage stays 0.
		var first = allAttackSetsData.Values.GetEnumerator();
		first.MoveNext();

		float damage = 0;
		if (first.Current != null)
		{
			damage = first.Current.allAttacks[0].allData.CurrentData.damageHandle.GetValueWithoutSpecificModifiers(controller, excludeModifiers);
        }
		return damage * GameplayHandler.Instance.playerDamageMultiplier;
	}

	public float GetDefaultDamage(MagicCustomController controller, bool searchAllAtk = true)
    {
        // Uses the same selection as GetDamage but reads each handle's raw defaultValue instead of
        // a controller-evaluated value.
        float damage = 0;
        foreach (AttackSet set in allAttackSetsData.Values)
        {
            if (searchAllAtk)
            {
                for (int i = 0; i < set.allAttacks.Length; i++)
                {
                    float val = set.allAttacks[i].allData.CurrentData.damageHandle.defaultValue;
                    if (val > damage)
                    {
                        damage = val;
                    }
                }
            }
            else
            {
                damage = set.allAttacks[0].allData.CurrentData.damageHandle.defaultValue;
                break;
            }
        }
        return damage * GameplayHandler.Instance.playerDamageMultiplier;
    }

    public List<string> GetDamageTags(bool searchSpecificAttack = false, int attackSetIndex = 0, int attackIndex = 0)
    {
        // In specific mode, this returns the tags of the attack at attackIndex in the set keyed
        // attackSetIndex, or null when either is absent. Otherwise the first enumerated set's
        // first attack supplies the tags.
        foreach (var item in allAttackSetsData)
        {
            if (searchSpecificAttack && item.Key == attackSetIndex)
            {
                // Matching i against attackIndex acts as a bounds check: an out-of-range index
                // finds nothing, and the search goes on through the remaining sets.
                for (int i = 0; i < item.Value.allAttacks.Length; i++)
                {
                    if (i == attackIndex)
                    {
                        return item.Value.allAttacks[i].allData.CurrentData.damageHandle.variableTags;
                    }
                }
            }
            else if (!searchSpecificAttack)
            {
                return item.Value.allAttacks[0].allData.CurrentData.damageHandle.variableTags;
            }
        }
        return null;
    }

    public float GetRange()
    {
        // Range comes only from ChangeNextProjectileToUseData sub-behaviors. Each referenced
        // bullet is taken from the pool, measured and released, and the largest range wins; the
        // result is 0 when there are none.
        float maxRange = 0;
        foreach (AttackSet set in allAttackSetsData.Values)
        {
            for (int i = 0; i < set.allAttacks.Length; i++)
            {
                foreach (AttackSubBehaviorData sub in set.allAttacks[i].allData.CurrentData.allPossibleSubBehaviorData)
                {
                    if (sub is ChangeNextProjectileToUseData c)
                    {
                        var proj = PoolManager.Instantiate(c.bullet);
                        float range = 0;

                        var fightC = proj.obj.GetComponentInChildren<FightCollider>();
                        var laserC = proj.obj.GetComponentInChildren<AdaptLaser>();

                        // A projectile with no fight collider, or whose collider overrides damage
                        // to 0 or less, counts as range 0.
                        if (fightC != null && (!fightC.allData.CurrentData.overrideDamageFromFightComponent || fightC.allData.CurrentData.overridedDamageValue > 0))
                        {
                            if (laserC != null)
                            {
                                range = laserC.allData.CurrentData.maxDistance;
                            }
                            else
                            {
                                var destroy = proj.obj.GetComponentInChildren<ProjectileDestroyBehavior>();
                                var move = proj.obj.GetComponentInChildren<ControllerMovement>();

                                // Random settings use the upper bound (y) of their range, so the
                                // largest possible range is reported.
                                float maxDistance = destroy.allData.CurrentData.useRandomDestroyDistance ? destroy.allData.CurrentData.randomDestroyDistance.y : destroy.allData.CurrentData.destroyDistance;
                                float time = destroy.allData.CurrentData.useRandomTimeBeforeDestroy ? destroy.allData.CurrentData.randomTimeBeforeDestroy.y : destroy.allData.CurrentData.timeBeforeDestroy;
                                float speedX = move.allData.CurrentData.speedXHandle != null ? move.allData.CurrentData.speedXHandle.GetValue(move.controller) : 0;
                                // Range is speed times lifetime, capped by the destroy distance;
                                // with no lifetime, the destroy distance alone counts. Example:
                                // speed 10, time 0.5 and distance 3 give min(5, 3) = 3, while time
                                // 0 with distance 3 gives 3.
                                if (time > 0)
                                {
                                    range = speedX * time;
                                }
                                if (maxDistance > 0)
                                {
                                    range = time > 0 ? Mathf.Min(range, maxDistance) : maxDistance;
                                }
                            }
                        }

                        if (range > maxRange)
                        {
                            maxRange = range;
                        }
                        PoolManager.Release(proj.pooled, false, true);
                    }
                }
            }
        }
        return maxRange;
    }

    public float GetCooldown(MagicCustomController controller)
    {
        // returnValue holds the longest single attack duration, and returnValue2 sums every
        // CooldownHoldAttackData cooldown across all attacks. Example: durations of 0.8 and 1.2
        // with one hold cooldown of 2 give 3.2.
        float returnValue = 0;
        float returnValue2 = 0;

        foreach (AttackSet set in allAttackSetsData.Values)
        {
            for (int i = 0; i < set.allAttacks.Length; i++)
            {
                float timeSeconds = set.allAttacks[i].allData.CurrentData.Duration(controller);

                foreach (AttackSubBehaviorData sub in set.allAttacks[i].allData.CurrentData.allPossibleSubBehaviorData)
                {
					if (sub is CooldownHoldAttackData c)
					{
						returnValue2 += c.cooldownHandle.GetValue(controller);
					}
				}

                if (timeSeconds > returnValue)
                {
                    returnValue = timeSeconds;
                }
            }
        }

        return returnValue + returnValue2;
    }

    public float GetDPS(MagicCustomController _controller)
    {
        // Uses GetDamage with searchAllAtk on, so this is the best hit over the cooldown total.
        // Example: 37.5 / 3.2 ≈ 11.7.
        return GetDamage(_controller) / GetCooldown(_controller);
    }

    public bool ShowAssetOverviewList { get; set; }
}
