/*
 * Runs a fighter's attacks from choice to cleanup. PerformAttackWithWeapon or
 * ChooseAndPerformAttack ends any running attack and picks an attack set. UseAtkSetAndPerformAtk
 * then takes the next choosable attack from it via GetNextAtkId, and PerformAttack starts its
 * animations, damage, sub-behaviors and zero-offset game actions. While IsInAtk is true, OnUpdate
 * and OnFixedUpdate drive the sub-behaviors and timed actions through DuringAtkUpdate and
 * DuringAtkFixedUpdate, and DuringAtkUpdate calls OnAtkExit once the timer passes the attack's
 * duration. The timer, the done-index lists and the start-of-attack flag snapshot are shared
 * across these calls and reset for each attack.
 */
using Magic.Helpers;
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using Magic.Packages.MagicLoading.Runtime.Loading;

[Interoperability(new Type[] { typeof(GroundControllerMovement) })]
public class ClassicFightComponent : FightComponent, IOnUpdate, IOnFixedUpdate, IFlagable, Magic.Packages.MagicLoading.Runtime.Loading.IConditionnalPool, IDuplicable
{
	private bool isInAtk = false;
	// Entering or leaving an attack through the setter resets timeSinceInAttack to 0, while
	// setting the same value again leaves the timer running.
	public virtual bool IsInAtk { get { return isInAtk; } set { if (isInAtk != value) timeSinceInAttack = 0; isInAtk = value; } }
	protected float timeSinceInAttack;

	// Extra seconds added to the attack's duration, both for the end-of-attack check and for
	// NoFlipDuringDuration; it is reset to 0 at each new attack.
	public float AtkDurationOffset { get; set; }

	protected Attack currentAtk;
	public Attack CurrentAtk => currentAtk;
	protected AttackSet currentAtkSet;
	// Snapshot of the controller's flags when the attack started. The update and exit passes test
	// sub-behaviors against it, so the set of running sub-behaviors stays the same even if the
	// flags change mid-attack.
	protected List<Flag> flagAtStartOfAttack = new List<Flag>();

	public bool FreezeAttack { get; set; }

	// Indices into allGameActions and allUpdatableGameActions that have already fired in the
	// current attack, so each timed action runs once; both lists are cleared in OnAtkExit.
	List<int> gameActionIndexDoneList = new List<int>();
	List<int> gameActionIndexDoneListUpdatable = new List<int>();
	// Handles of the updatable actions that were launched, ended through DelayableManager in
	// OnAtkExit.
	List<DelayableManager.DelayableData> updatableGameActionDataList = new List<DelayableManager.DelayableData>();

	// Cancel types that currently cannot interrupt the attack; ChangeCancelAttackState keeps at
	// most one entry per type.
	protected List<CancelType> cantInterruptByType = new List<CancelType>();

	// Pooled effects that are released when the attack exits.
	private List<PooledObject> attackFx = new List<PooledObject>();
	public void AddAtkFx(PooledObject fx) => attackFx.Add(fx);

	public enum CancelType { Low, Hard }

	public virtual bool CanBePooled => true;

	public override void PerformAttackWithWeapon(Flag weapon, bool heavy = false, bool interrupt = false)
	{
		// Falls back to the default group when no weapon is given.
		AttackSetGroup usedSet = allAttackSetGroups.allData.DefaultData;
		if (weapon != null)
		{
			usedSet = allAttackSetGroups.allData.GetDataDependingOnUniqueFlag(weapon);
		}
		// Exiting first lets the previous attack's sub-behaviors run their exit. Because IsInAtk
		// then goes from false to true, the timer restarts at 0.
		if (IsInAtk)
		{
			OnAtkExit();
		}
		IsInAtk = true;
		currentAtkSet = GetAttackSetOfType(usedSet, GetCurrentAttackSetType(heavy));
		UseAtkSetAndPerformAtk();
		LastUsedWeapon = weapon;
		OnAttackStart?.Invoke();
		
	}

	public Flag LastUsedWeapon { get; protected set; }

	public override void ChooseAndPerformAttack(bool heavy)
	{
		if (IsInAtk)
		{
			OnAtkExit();
		}
		IsInAtk = true;
		currentAtkSet = GetAttackSetOfType(GetCurrentAttackSetType(heavy));
		UseAtkSetAndPerformAtk();
		LastUsedWeapon = null;
	}

	public override void NoFlipDuringDuration(Attack atk)
	{
		if (uturn)
		{
			uturn.NoCanFlipTime = atk.allData.CurrentData.Duration(controller) + AtkDurationOffset;
		}
	}

	public override bool UpdatePlayerAtkInput()
	{
		return false;
	}

	public virtual void UseAtkSetAndPerformAtk()
	{
		if (currentAtkSet != null)
		{
			// Reset before choosing the next attack so that the offset and hold state of the
			// previous attack do not carry over.
			AtkDurationOffset = 0;
			NextAttackTriggeredByHold = false;
			// GetNextAtkId runs while currentAtk still points at the previous attack, which is
			// what lets it continue a combo from there when the set is unchanged.
			currentAtk = currentAtkSet.allAttacks[GetNextAtkId(currentAtkSet)];
			currentAtk.ChooseMe();

			PerformAttack(currentAtk);
		}
	}

	public override void TimeoutCurrentAttacks()
	{
		if (!IsInAtk || currentAtk == null)
			return;

		// Places the timer one second beyond the attack's override duration.
		timeSinceInAttack = currentAtk.allData.CurrentData.GetOverrideDuration(controller) + 1;
	}


	public bool CurrentAttackHasOneOfSubBehavior(Type t)
	{
		// Matches the exact runtime type only, not subclasses, and is false whenever no attack is
		// running.
		return IsInAtk && currentAtk.allData.CurrentData.allPossibleSubBehaviorData.AnyCustom(x => x.GetType() == t);
	}

	public override void PerformAttack(Attack currentAtk)
	{
		//Decide anim and anim speed
		if (currentAtk.allData.CurrentData.playAttackAnimation)
		{
			// The collision animation plays only when a fight animator with a controller exists
			// and the attack asks for it. The visual animation below plays regardless, at speed 1.
			if (fightAnimator && fightAnimator.runtimeAnimatorController)
			{
				if (currentAtk.allData.CurrentData.useColsAnimation)
				{
					fightAnimator.Play(currentAtk.allData.CurrentData.colsAnimationStateName, 0); //Fight animation
				}
			}
			if (currentAtk.allData.CurrentData.visualAnimationAnimatorParam != null)
			{
				for (int atk = 0; atk < currentAtk.allData.CurrentData.visualAnimationAnimatorParam.Length; atk++)
				{
					currentAtk.allData.CurrentData.visualAnimationAnimatorParam[atk].ChangeParameter(animContr);
				}
			}
			animContr.SetFloat(AnimToHashCode.attackSpeed, 1);
			animContr.PlayAnim(currentAtk.allData.CurrentData.visualAnimationStateName, currentAtk.allData.CurrentData.visualAnimationLayerIndex); //visual animation
		}

		if (fightCol) // Fight collider
		{
			// Damage is computed once, at attack start, from the attack's damage handle.
			fightCol.CurrentDamage = GetCurrentDamage(currentAtk);
			if (currentAtk.allData.CurrentData.type == Attack.AttackData.AttackType.Melee)
				fightCol.ResetToCheckCD();
		}

		// Set on hit actions
		if (currentAtk.allData.CurrentData.overrideOnApplyDamageGroup)
		{
			OverrideOnApplyDamageGroup = currentAtk.allData.CurrentData.overrideApplyDGroup;
		}

		// The additional groups are replaced at each attack, while the single actions are
		// appended; all of them are cleared in OnAtkExit.
		AdditionnalOnApplyDamageGroup = currentAtk.allData.CurrentData.actionsToAdd;
		AdditionnalOnKillGroup = currentAtk.allData.CurrentData.actionOnKillToAdd;
		AdditionnalOnApplyDamageActions.AddRange(currentAtk.allData.CurrentData.singleActionsToAdd);

		flagAtStartOfAttack.Clear();
		flagAtStartOfAttack.AddRange(controller.CurrentActiveFlags);

		//Start attacks
		foreach (AttackSubBehaviorData data in currentAtk.allData.CurrentData.allPossibleSubBehaviorData)
		{
			// Sub-behaviors are tested against the current flags here, which match the snapshot
			// that was just taken.
			if (data && data.CanBeChoosed(controller.CurrentActiveFlags))
			{
				GenericAttackBehavior behavior = null;
				// Each sub-behavior is wrapped in try/catch so that one failing start does not
				// stop the others. behavior is still null in the catch when the lookup did not
				// return one.
				try
				{
					behavior = GetBehaviorDependingOnAttackData(data);
					behavior.OnAtkStart(data, currentAtk);
				}
				catch (Exception e)
				{
					MagicDebug.DebugLogException(e, this);
					if (behavior == null)
					{
						MagicDebug.DebugLogError("[ATK]Error because unable to find attack behavior : " + data);
						MagicDebug.DebugLogError("[ATK]allPossibleBehaviors count : " + allPossibleBehaviors.Count);
					}
					else
					{
						MagicDebug.DebugLogError("[ATK]Error from : " + behavior);
					}
				}
			}
			else
			{
				if (data != null)
					MagicDebug.DebugLog($"[ATK]SubBehavior {data?.name} can't be choosed in Attack {currentAtk?.name} (Controller: {controller.name}");
			}
		}

		// Actions with a timeOffset of 0 fire immediately and are marked done, while later ones
		// wait for DuringAtkUpdate.
		for (int gA = 0; gA < currentAtk.allData.CurrentData.allGameActions.Length; gA++)
		{
			var gameActionWithTimeOffset = currentAtk.allData.CurrentData.allGameActions[gA];
			if (gameActionWithTimeOffset.assetReference != null && gameActionWithTimeOffset.timeOffset == 0)
			{
				gameActionWithTimeOffset.assetReference.Action(this);
				gameActionIndexDoneList.Add(gA);
			}
		}

		// Updatable actions are launched rather than run, and their handles are kept so that
		// OnAtkExit can end them.
		for (int gA = 0; gA < currentAtk.allData.CurrentData.allUpdatableGameActions.Length; gA++)
		{
			var gameActionWithTimeOffset = currentAtk.allData.CurrentData.allUpdatableGameActions[gA];
			if (gameActionWithTimeOffset.assetReference != null && gameActionWithTimeOffset.timeOffset == 0)
			{
				updatableGameActionDataList.Add(gameActionWithTimeOffset.assetReference.Launch(this));
				gameActionIndexDoneListUpdatable.Add(gA);
			}
		}
	}

	public virtual bool CanCancelAttack(CancelType interuptType)
	{
		if (cantInterruptByType.Contains(interuptType)) return false;
		return true;
	}

	/// <summary>
	/// Allow or not the player to interrupt the current attack.
	/// Attention, doing so will allow one or many different attack possibilities !
	/// </summary>
	/// <param name="canCancel">true if the player should be able to interrupt the attack</param>
	public virtual void ChangeCancelAttackState(CancelType interuptType, bool canCancel)
	{
		if (cantInterruptByType.Contains(interuptType))
		{
			if (canCancel)
			{
				cantInterruptByType.Remove(interuptType);
			}
		}
		else
		{
			if (!canCancel)
			{
				cantInterruptByType.Add(interuptType);
			}
		}
	}

	public virtual void ClearCancelAttackState()
	{
		cantInterruptByType.Clear();
	}

	public override int GetCurrentAttackSetType(bool heavy) => AttackSetTypeList.GetType("Normal");

	public virtual int GetNextAtkId(AttackSet set)
	{
		int nextAtkId = 0;

		// When the set is the one already in use, the search moves forward from the current attack
		// with wrap-around. For example, with three attacks, the current one at index 1 and only
		// attack 0 choosable, it tries 2, then 0, and returns 0. The current attack itself is
		// tried last, after a full wrap.
		if (currentAtkSet == set)
		{
			int count = 0;
			int indexOfCurrent = set.allAttacks.IndexOfCustom(currentAtk);
			while (count < set.allAttacks.Length)
			{
				indexOfCurrent = (indexOfCurrent + 1) % set.allAttacks.Length;
				count++;
				if (set.allAttacks[indexOfCurrent].CanBeChoosed(controller.CurrentActiveFlags))
				{
					nextAtkId = indexOfCurrent;
					break;
				}
			}
		}
		else
		{
			//Find first Attack int the set
			for (int i = 0; i < set.allAttacks.Length; i++)
			{
				if (set.allAttacks[i].CanBeChoosed(controller.CurrentActiveFlags))
				{
					return i;
				}
			}

		}
		// If no attack is choosable, both branches give 0.
		return nextAtkId;
	}

	public override void DuringAtkFixedUpdate()
	{
		for (int sAtkBId = 0; sAtkBId < currentAtk.allData.CurrentData.allPossibleSubBehaviorData.Length; sAtkBId++)
		{
			AttackSubBehaviorData data = currentAtk.allData.CurrentData.allPossibleSubBehaviorData[sAtkBId];
			if (data != null && data.CanBeChoosed(flagAtStartOfAttack))
			{
				try
				{
					GenericAttackBehavior bh = GetBehaviorDependingOnAttackData(data);
					// Each sub-behavior decides from its timing whether this time falls inside its
					// window; outside that window it gets the OutTiming call instead.
					if (bh.ShouldBeExecutedAtTime(data, timeSinceInAttack))
						bh.OnAtkFixedUpdate(timeSinceInAttack, currentAtk.allData.CurrentData.Duration(controller), data);
					else
						bh.OnAtkFixedUpdateOutTiming(timeSinceInAttack, currentAtk.allData.CurrentData.Duration(controller), data);
				}
				catch (Exception e)
				{
					MagicDebug.DebugLogException(e, this);
				}
			}
		}
	}

	public override void DuringAtkUpdate()
	{
		// With no current attack there is nothing to drive, so the attack is ended at once.
		if (currentAtk == null)
		{
			OnAtkExit();
			return;
		}

		for (int sAtkBId = 0; sAtkBId < currentAtk.allData.CurrentData.allPossibleSubBehaviorData.Length; sAtkBId++)
		{
			AttackSubBehaviorData data = currentAtk.allData.CurrentData.allPossibleSubBehaviorData[sAtkBId];
			if (data != null && data.CanBeChoosed(flagAtStartOfAttack))
			{
				try
				{
					GenericAttackBehavior bh = GetBehaviorDependingOnAttackData(data);
					if (bh.ShouldBeExecutedAtTime(data, timeSinceInAttack))
						bh.OnAtkUpdate(timeSinceInAttack, currentAtk.allData.CurrentData.Duration(controller), data);
					else
						bh.OnAtkUpdateOutTiming(timeSinceInAttack, currentAtk.allData.CurrentData.Duration(controller), data);
				}
				catch (Exception e)
				{
					MagicDebug.DebugLogException(e, this);
				}
			}
		}

		for (int gA = 0; gA < currentAtk.allData.CurrentData.allGameActions.Length; gA++)
		{
			var gameActionWithTimeOffset = currentAtk.allData.CurrentData.allGameActions[gA];
			// A timed action fires on the first frame whose timer has reached its offset, and the
			// done list keeps it from firing again.
			if (gameActionWithTimeOffset.assetReference != null && gameActionIndexDoneList.IndexOf(gA) < 0 && timeSinceInAttack >= gameActionWithTimeOffset.timeOffset)
			{
				gameActionWithTimeOffset.assetReference.Action(this);
				gameActionIndexDoneList.Add(gA);
			}
		}

		for (int gA = 0; gA < currentAtk.allData.CurrentData.allUpdatableGameActions.Length; gA++)
		{
			var gameActionWithTimeOffset = currentAtk.allData.CurrentData.allUpdatableGameActions[gA];
			if (gameActionWithTimeOffset.assetReference != null && gameActionIndexDoneListUpdatable.IndexOf(gA) < 0 && timeSinceInAttack >= gameActionWithTimeOffset.timeOffset)
			{
				updatableGameActionDataList.Add(gameActionWithTimeOffset.assetReference.Launch(this));
				gameActionIndexDoneListUpdatable.Add(gA);
			}
		}

		if (currentAtk.allData.CurrentData.scaleAnimDuration)
		{
			if (animContr.Animator
				&& animContr.Animator.GetCurrentAnimatorStateInfo(currentAtk.allData.CurrentData.visualAnimationLayerIndex).IsName(currentAtk.allData.CurrentData.visualAnimationStateName)
				&& currentAtk.allData.CurrentData.GetOverrideDuration(controller) > 0)
			{
				var clips = animContr.Animator.GetCurrentAnimatorClipInfo(currentAtk.allData.CurrentData.visualAnimationLayerIndex);
				if (clips.Length != 0)
				{
					// Scales playback so the clip fills the override duration: a 1.2 s clip with a
					// 0.6 s duration gives a speed of 2.
					float tAnimSpeed = (clips[0].clip.length / currentAtk.allData.CurrentData.GetOverrideDuration(controller));
					animContr.SetFloat(AnimToHashCode.attackSpeed, tAnimSpeed);
				}
			}
			else
			{
				// Outside the expected animation state, or without a positive duration, the speed
				// goes back to 1.
				animContr.SetFloat(AnimToHashCode.attackSpeed, 1);
			}
		}
		// The exit check uses the time from before this frame's increment. A 1 s attack with a 0
		// offset therefore ends on the first frame whose timer already exceeds 1.
		if (timeSinceInAttack > currentAtk.allData.CurrentData.Duration(controller) + AtkDurationOffset)
			OnAtkExit();

		// Frame time is added last, so the first update of an attack sees a timer of 0.
		timeSinceInAttack += Time.deltaTime;
	}

	public override void OnAtkExit()
	{
		// Clearing IsInAtk first means that a following IsInAtk = true restarts the timer.
		IsInAtk = false;
		if (currentAtk)
		{
			foreach (AttackSubBehaviorData data in currentAtk.allData.CurrentData.allPossibleSubBehaviorData)
			{
				// Exit callbacks use the start-of-attack flag snapshot, matching the sub-behaviors
				// that were updated during the attack.
				if (data && data.CanBeChoosed(flagAtStartOfAttack))
				{
					try
					{
						GenericAttackBehavior bh = GetBehaviorDependingOnAttackData(data);
						bh.OnAtkExit(data, LastUsedWeapon);
					}
					catch (Exception e)
					{
						MagicDebug.DebugLogException(e, this);
					}
				}
			}
		}

		// Ends every updatable action launched during this attack, then clears the per-attack
		// bookkeeping so the next attack starts fresh.
		foreach (DelayableManager.DelayableData data in updatableGameActionDataList)
		{
			DelayableManager.EndThis(data.id);
		}

		updatableGameActionDataList.Clear();

		gameActionIndexDoneList.Clear();
		gameActionIndexDoneListUpdatable.Clear();

		OverrideOnApplyDamageGroup = null;
		AdditionnalOnApplyDamageGroup = null;
		AdditionnalOnKillGroup = null;
		AdditionnalOnApplyDamageActions.Clear();

		if (currentAtk && fightAnimator
			&& currentAtk.allData.CurrentData.playAttackAnimation)
		{
			if (fightAnimator.gameObject.activeInHierarchy && fightAnimator.isActiveAndEnabled)
			{
				// The fight animator returns to the Empty state only while it is still playing
				// this attack's collision animation, so a newer animation is not cut.
				if (fightAnimator.GetCurrentAnimatorStateInfo(0).IsName(currentAtk.allData.CurrentData.colsAnimationStateName))
				{
					if (fightAnimator.GetCurrentAnimatorStateInfo(0).IsName(currentAtk.allData.CurrentData.colsAnimationStateName))
					{
						if (fightAnimator.runtimeAnimatorController)
						{
							fightAnimator.Play("Empty");
						}
					}
				}
			}
		}

		// Walks backwards so that RemoveAt does not shift entries not yet visited. Every entry is
		// removed, but only non-null, active ones are released to the pool.
		for (int i = attackFx.Count - 1; i >= 0; i--)
		{
			var fx = attackFx[i];
			if (fx != null && fx.gameObject.activeInHierarchy)
			{
				PoolManager.Release(fx, false, true);
			}
			attackFx.RemoveAt(i);
		}
	}

	public void OnUpdate()
	{
		// A frozen attack stops both the attack timer and the cooldown countdown.
		if (FreezeAttack) return;
		if (IsInAtk)
		{
			DuringAtkUpdate();
		}
		// Only positive values count down, so the cooldown can end slightly below 0 on its last
		// frame.
		if (CoodownBeforeNextAttack > 0) CoodownBeforeNextAttack -= Time.deltaTime;
	}

	public void OnFixedUpdate()
	{
		if (FreezeAttack) return;
		if (IsInAtk)
		{
			DuringAtkFixedUpdate();
		}
	}

	/// <summary>
	/// Set the activation state of the needed flags
	/// </summary>
	public virtual void SetThisFlags(List<Flag> flags)
	{
		if (allAttackSetGroups)
		{
			allAttackSetGroups.SetThisFlags(flags);
		}
	}


	public override Vector3 GetCenterOfController()
	{
		return move.GetControllerCenter();
	}

	public override Vector3 GetControllerTop()
	{
		return move.GetControllerTop(true);
	}

	public Bounds GetBounds()
	{
		return move.GetBounds();
	}

	public override float GetCurrentDamage(Attack atk = null)
	{
		// An explicit attack takes priority, then the running attack; with neither, a fixed 0.1 is
		// returned.
		if (atk)
		{
			if (atk) return atk.allData.CurrentData.damageHandle.GetValue(this.controller);
		}
		else if (currentAtk != null)
		{
			return currentAtk.allData.CurrentData.damageHandle.GetValue(this.controller);
		}

		return 0.1f;
	}

	protected override void LinkAllDependencies()
	{
		base.LinkAllDependencies();
	}
}
