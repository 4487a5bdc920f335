/*
 * Base class for a controller's attacking part. It holds links to the fight collider, animation,
 * movement, uturn, paralysis behavior and attack-set groups, and leaves the attack flow itself to
 * subclasses through abstract members. Shared code picks attack sets by weapon flag or by type,
 * scales damage dealt by spawned players with the gameplay settings' multiplier, and finds the
 * attack behavior that an attack's data needs. LinkAllDependencies fills only empty links and
 * rebuilds the behavior list, and behaviors found later are appended on demand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class FightComponent : MagicBehavior
{
	public ASG_Group allAttackSetGroups;
	public FightCollider fightCol;
	public Animator fightAnimator;
	public ControllerAnimation animContr;
	public BaseControllerMovement move;
	public UturnHandler uturn;
	public AddParalisysBehavior addParalisys;

	public List<GenericAttackBehavior> allPossibleBehaviors = new List<GenericAttackBehavior>();

	public OnApplyDamageActionGroup OverrideOnApplyDamageGroup { get; set; }
	public OnApplyDamageActionGroup AdditionnalOnApplyDamageGroup { get; set; }
	public OnApplyDamageActionGroup AdditionnalOnKillGroup { get; set; }
	public List<GameAction> AdditionnalOnApplyDamageActions { get; set; } = new List<GameAction>();

	public Action OnAttackStart { get; set; }
	public bool NextAttackTriggeredByHold { get; set; }
	public float CoodownBeforeNextAttack { get; set; }

	public Action<DamageReceiver, FightCollider> OnAttackJustBeforeHitAction { get; set; }
	public Action<DamageReceiver, FightCollider> OnAttackHitAction { get; set; }

	// Status feedbacks already shown by this attacker
	public List<int> TemporaryStatusApplied { get; set; } = new List<int>();

	public abstract void PerformAttackWithWeapon(Flag weapon, bool heavy = false, bool interrupt = false);
	public abstract void ChooseAndPerformAttack(bool heavy);
	public abstract void NoFlipDuringDuration(Attack atk);
	public abstract bool UpdatePlayerAtkInput();
	public abstract void TimeoutCurrentAttacks();
	public abstract void PerformAttack(Attack currentAtk);
	public abstract int GetCurrentAttackSetType(bool heavy);
	public abstract void DuringAtkFixedUpdate();
	public abstract void DuringAtkUpdate();
	public abstract void OnAtkExit();
	public abstract Vector3 GetCenterOfController();
	public abstract Vector3 GetControllerTop();
	public abstract float GetCurrentDamage(Attack atk = null);

	/// <summary>
	/// Returns null without groups, the data for the weapon's unique flag when a weapon is given,
	/// and the default group otherwise.
	/// </summary>
	public AttackSetGroup GetAttackSetGroup(Flag weapon)
	{
		if (allAttackSetGroups == null)
		{
			return null;
		}
		if (weapon != null)
		{
			return allAttackSetGroups.allData.GetDataDependingOnUniqueFlag(weapon);
		}
		return allAttackSetGroups.allData.DefaultData;
	}

	public virtual void OnAttackJustBeforeHit(DamageReceiver receiver, FightCollider atkCol)
	{
		OnAttackJustBeforeHitAction?.Invoke(receiver, atkCol);
	}

	public virtual void OnAttackHit(DamageReceiver receiver, FightCollider atkCol)
	{
		OnAttackHitAction?.Invoke(receiver, atkCol);
	}

	/// <summary>
	/// Scales only when this controller belongs to a spawned player: damage 10 with a multiplier of
	/// 1.5 gives 15. Other controllers' damage is unchanged, and so is all damage when no gameplay
	/// settings are loaded.
	/// </summary>
	public virtual float GetDamageWithModificator(float damage, DamageReceiver receiver)
	{
		if (!GameplayHandler.Instance)
		{
			return damage;
		}
		for (int i = 0; i < PlayerSpawner.SpawnedPlayers.Count; i++)
		{
			if (PlayerSpawner.SpawnedPlayers[i] && PlayerSpawner.SpawnedPlayers[i].controller == controller)
			{
				return damage * GameplayHandler.Instance.playerDamageMultiplier;
			}
		}
		return damage;
	}

	public virtual Vector3 GetProjectileScale()
	{
		// Absolute values keep a flipped controller's negative scale from mirroring its
		// projectiles: (-1, 1, 1) gives (1, 1, 1).
		Vector3 scale = controller ? controller.transform.lossyScale : Vector3.one;
		return new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
	}

	public virtual void OnProjectileSpawned(ProjectileBehavior projectile)
	{
	}

	public virtual void StopThisAtk(Attack atk)
	{
		ClassicFightComponent classic = this as ClassicFightComponent;
		// A ClassicFightComponent exits only if the given attack is the one running; other
		// subclasses always exit.
		if (classic != null && (!classic.IsInAtk || classic.CurrentAtk != atk))
		{
			return;
		}
		OnAtkExit();
	}

	public AttackSet GetAttackSetOfType(int type)
	{
		if (allAttackSetGroups == null)
		{
			return null;
		}
		// Reads the group's current data, whereas GetAttackSetGroup without a weapon returns its
		// default data.
		return GetAttackSetOfType(allAttackSetGroups.allData.CurrentData, type);
	}

	public AttackSet GetAttackSetOfType(AttackSetGroup group, int type)
	{
		if (group == null)
		{
			return null;
		}
		AttackSet set;
		// TryGetValue leaves set null when the group has no set of that type.
		group.allAttackSetsData.TryGetValue(type, out set);
		return set;
	}

	public GenericAttackBehavior GetBehaviorDependingOnAttackData(AttackSubBehaviorData data)
	{
		for (int i = 0; i < allPossibleBehaviors.Count; i++)
		{
			// Requires an exact type match, so a subclass of the needed behavior is not found
			// here; null entries are skipped.
			if (allPossibleBehaviors[i] && allPossibleBehaviors[i].GetType() == data.neededBehavior)
			{
				return allPossibleBehaviors[i];
			}
		}
		// Behaviors added to the controller after the link
		GenericAttackBehavior added = controller ? controller.TryGetSpecificBehavior(data.neededBehavior) as GenericAttackBehavior : null;
		// A behavior found this way is cached, so the next lookup finds it in the list.
		if (added)
		{
			allPossibleBehaviors.Add(added);
		}
		return added;
	}

	protected override void LinkAllDependencies()
	{
		if (fightCol == null)
		{
			fightCol = controller.GetComponentInChildren<FightCollider>();
		}
		if (animContr == null)
		{
			animContr = controller.GetComponentInChildren<ControllerAnimation>();
		}
		if (move == null)
		{
			move = controller.GetComponentInChildren<BaseControllerMovement>();
		}
		if (uturn == null)
		{
			uturn = controller.GetComponentInChildren<UturnHandler>();
		}
		if (addParalisys == null)
		{
			addParalisys = controller.GetComponentInChildren<AddParalisysBehavior>();
		}
		// Clearing first keeps repeated links from adding duplicates.
		allPossibleBehaviors.Clear();
		allPossibleBehaviors.AddRange(controller.GetComponentsInChildren<GenericAttackBehavior>());
	}
}
