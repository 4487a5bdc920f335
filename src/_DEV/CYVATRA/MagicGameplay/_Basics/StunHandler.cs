/*
 * Manages an entity's stun and freeze states alongside its state machine. Hits from the
 * DamageReceiver are checked for stun-carrying attackers and passed to overridable hooks.
 * EnterStateStun, FixedUpdateStun and ExitStateStun drive the stun itself: a timer counts fixed
 * steps up to StunTime, clears the animator flag shortly before the end and then transitions to
 * exitStateName. Start and stop action lists from StunHandlerData run on entry and exit, and each
 * fixed update removes a configured flag when the entity is neither stunned nor dead.
 */
using System;
using Magic.StateMachine;
using UnityEngine;

public class StunHandler : MagicBehavior , IOnEnable, IOnFixedUpdate
{
	#region Properties
	
	/// <summary>
	/// Set true by EnterStateStun and false by ExitStateStun and on enable.
	/// </summary>
	public bool IsStun { get; protected set; }
	
	/// <summary>
	/// Set from outside; FixedUpdateStun clears it when the timer runs out, and while it is set,
	/// entry skips the animation and start actions.
	/// </summary>
	public bool WasStunned { get; set; }

	/// <summary>
	/// Total stun time determined by the state machine
	/// </summary>
	public float StunTime { get; set; }

	public bool IsFreeze { get; protected set; }

	public bool WasFrozen { get; set; }

	#endregion

	#region Fields

	public StateMachine Statemachine;
	public ControllerAnimation anim;
	public DamageReceiver reciver;
	public ClassicHealthManager healthManager;
	public DeathManager death;

	[HideInInspector] public StunHandlerData data;
	
	/// <summary>
	/// State the machine moves to once the stun timer passes StunTime.
	/// </summary>
	[StateName] public string exitStateName = "";
	
	/// <summary>
	/// To adjust based on the number of stun state receive on hit
	/// </summary>
	[HideInInspector] public float tempBonusShield = 0;
	
	/// <summary>
	/// Raised only when ApplyEffectiveStun starts a new stun, not when it restarts a running one.
	/// </summary>
	public Action<StunHandler> OnStuned;

	protected float timer = 0;

	/// <summary>
	/// Animator hashes of data's parameter and state names, computed once in Awake, so later
	/// changes to those names are not picked up.
	/// </summary>
	private int animParamIndex = default;
	private int animNameIndex = default;
	private bool stunExitLaunched = false;
	#endregion
	
	#region Methods
	private void Awake()
	{
		animParamIndex = Animator.StringToHash(data?.AnimParam);
		animNameIndex = Animator.StringToHash(data?.AnimName);
	}

	public void OnEnableBehavior()
	{
		reciver.OnReceiveHit += OnDamageReceive;
		IsStun = false;
	}

	public void OnDisable()
	{
		reciver.OnReceiveHit -= OnDamageReceive;
	}

	private void OnDamageReceive(FightCollider obj)
	{
		if (obj == null) 
			return;

		// An attacker with a nonzero AddStunBehavior takes priority; a StunOnProjectile counts
		// only when that is absent or zero. Either way, StunTime becomes the data's
		// stunTimeWhenBreak, or 0 without data.
		obj.controller.TryGetSpecificBehavior<AddStunBehavior>(out AddStunBehavior stunBehavior);

		if (stunBehavior != null && stunBehavior.stunDamage != 0)
		{
			GetStunHit(stunBehavior);
			StunTime = data != null ? data.stunTimeWhenBreak : 0;
			return;
		}
		
		if (obj.controller.TryGetSpecificBehavior<StunOnProjectile>(out var stunOnProjectile) && stunOnProjectile.stunAmount != 0)
		{
			GetStunHitOnProjectile(stunOnProjectile);
			StunTime = data != null ? data.stunTimeWhenBreak : 0;
			return;
		}
	}

	/// <summary>
	/// Force to apply effective stun even if entity already played one
	/// </summary>
	public virtual void ApplyEffectiveStun()
	{
		// Freeze blocks stun. A stun that is already running is restarted through ResetOnHit
		// instead of entering the state again.
		if (Statemachine.IsStateActive("Freeze"))
			return;
		
		if (!Statemachine.IsStateActive("Stun"))
		{
			Statemachine.TransitionTo("Stun");
			OnStuned?.Invoke(this);
		}
		else
			ResetOnHit();
	}
	
	/// <summary>
	/// gere l'acquisition de paralysie
	/// </summary>
	public virtual void GetParalisys(AddParalisysBehavior paralisysData, FightCollider fc)
	{}

	/// <summary>
	/// gere l'acquisition de dégâts de stun
	/// </summary>
	public virtual void GetStunHit(AddStunBehavior stunbehavior)
	{}

	/// <summary>
	/// gere l'acquisition de dégâts de stun
	/// </summary>
	public virtual void GetStunHitOnProjectile(StunOnProjectile stunbehavior)
	{}
	
	public virtual void StunEnded()
	{}

	
	/// <summary>
	/// To Adjust on specialization
	/// </summary>
	public virtual void IncreaseBonusShieldFromAttack(float amount)
	{}
	
	/// <summary>
	/// To Adjust on specialization
	/// </summary>
	public virtual void DecreaseBonusShieldFromAttack()
	{}

	/// <summary>
	/// Replays the start actions and the stun animation from frame 0 without resetting the timer.
	/// </summary>
	public void ResetOnHit()
	{
		BeginStunAction();
		anim.PlayAnim(animNameIndex, 0);
	}

	public void EnterStateStun()
	{
		// Animation and start actions are skipped when WasStunned is set or while frozen, but the
		// timer and flags below are reset in every case.
		if (!WasStunned && !IsFreeze)
		{
			anim.PlayAnim(animNameIndex, 0);
			anim.SetBool(animParamIndex, true);
			BeginStunAction();
		}
		
		timer = 0;
		IsStun = true;
		stunExitLaunched = false;
		
		// Stopped and then started, so a re-entry restarts the updatable actions.
		data?.updatableActions.StopAll(this);
		data?.updatableActions.StartAll(this);
	}

	public void EnterStateFreeze()
	{
		IsFreeze = true;
	}
	
	public void FixedUpdateStun()
	{
		// With data, the stun bool is cleared once the timer passes StunTime minus
		// stunExitAnimDuration (2 - 0.1 = 1.9 s). Without data, the lifted comparison with null is
		// false, so the flag is left for ExitStateStun.
		if (!stunExitLaunched && timer > StunTime - data?.stunExitAnimDuration)
		{
			anim.SetBool(animParamIndex, false);
			stunExitLaunched = true;
		}
		
		// Tested before the increment, so the transition happens on the first step where the
		// accumulated time exceeds StunTime; with StunTime 0, that is the second step.
		if (timer > StunTime)
		{
			WasStunned = false;
			Statemachine.TransitionTo(exitStateName);
		}
			
		timer += Time.fixedDeltaTime;
	}
	
	/// <summary>
	/// Any exception from the flag lookup or removal is caught, so the fixed update carries on.
	/// </summary>
	private void SecurityFlag()
	{
		try
		{
			if (data?.toRemoveIfNotStunAndNotDead != null && !IsStun && death && !death.IsDead)
			{
				if (controller.ContainsFlag(data?.toRemoveIfNotStunAndNotDead))
				{
					controller.RemoveFlag(data?.toRemoveIfNotStunAndNotDead);
				}
			}
		}
		catch
		{}
	}
	
	protected virtual void BeginStunAction()
	{
		// Without data the loop bound is null and the comparison is false, so nothing runs; null
		// entries are skipped.
		for (int j = 0; j < data?.allActionsAtStart.Length; j++)
		{
			if(data?.allActionsAtStart[j])
				data?.allActionsAtStart[j].Action(this);
		}
	}

	protected virtual void EndStunAction()
	{
		if (data == null)
		{
			return;
		}
		data?.updatableActions.StopAll(this);

		if (data?.allActionsOnStop != null)
		{
			for (int j = 0; j < data?.allActionsOnStop.Length; j++)
			{
				if (data?.allActionsOnStop[j])
					data?.allActionsOnStop[j].Action(this);
			}
		}
	}
	
	public void ExitStateStun()
	{
		// While frozen the stun bool is left set; ExitStateFreeze clears it.
		if (!IsFreeze)
		{
			anim.SetBool(animParamIndex, false);
		}
		timer = 0;
		
		// The subclass hook runs before the stop actions, and IsStun stays true until both have
		// run.
		StunEnded();
		EndStunAction();
		IsStun = false;

		if (WasStunned)
		{
			anim.Animator.speed = 1;
		}
	}

	public void ExitStateFreeze()
	{
		anim.SetBool(animParamIndex, false);
		timer = 0;
		IsFreeze = false;
		
		if (WasFrozen)
		{
			anim.Animator.speed = 1;
		}
	}

	#endregion


	/// <summary>
	/// Missing references are searched anywhere under the entity's root object, so this handler can
	/// sit on a child.
	/// </summary>
	protected override void LinkAllDependencies()
	{
		if (Statemachine == null)
		{
			Statemachine = transform.root.GetComponentInChildren<StateMachine>();
		}
		if (anim == null)
		{
			anim = transform.root.GetComponentInChildren<ControllerAnimation>();
		}
		if (reciver == null)
		{
			reciver = transform.root.GetComponentInChildren<DamageReceiver>();
		}
		if (healthManager == null)
		{
			healthManager = transform.root.GetComponentInChildren<ClassicHealthManager>();
		}
		if (death == null)
		{
			death = transform.root.GetComponentInChildren<DeathManager>();
		}
	}
	
	public virtual void OnFixedUpdate()
	{
		SecurityFlag();
	}
}
