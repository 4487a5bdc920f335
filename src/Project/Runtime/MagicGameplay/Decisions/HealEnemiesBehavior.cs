/*
 * Heals nearby characters of a configured controller category through a circular trigger.
 * Characters entering the trigger are recorded and subscribed to their damage event. Any damage,
 * or entering already hurt, queues every hurt character in the zone as a pooled entry. Each fixed
 * step, queued entries wait a delay, then start the game actions and a link FX, and receive a heal
 * at a fixed interval until they are at full life or dead. Leaving the zone or disabling the
 * behaviour unsubscribes, runs the stop actions and releases the FX. Stepping happens in
 * OnFixedUpdate only when autoRunDuringOtherStates is set; otherwise something else has to call
 * HealingFixedUpdate.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.StateMachine;
using Rewired.Data.Mapping;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEditor;
using UnityEngine;


public class HealEnemiesBehavior : MagicBehavior, IOnEnable, IOnDisable, InteruptableStateOption, IOnFixedUpdate
{
	/// <summary>
	/// Every setting is read through allData.CurrentData when used, and none of it is cached in
	/// this class.
	/// </summary>
	public CustomFlagToData allData = new CustomFlagToData();

	public CircleCollider2D healingArea;

	public Transform startLinkTransform;

	public StateMachine stateMachine;

	/// <summary>
	/// Each entry here has AllyTookDamage subscribed, so anything removed from this list must also
	/// be unsubscribed.
	/// </summary>
	private List<ClassicHealthManager> listAlliesInZone = new List<ClassicHealthManager>(); // Liste d'alliés qui peuvent recevoir des soins

	/// <summary>
	/// Only the hurt subset of the zone list, with no health manager twice. Entries come from
	/// alliesToHealPool and go back to it in RemoveAlly.
	/// </summary>
	private List<AlliesToHeal> listAlliesToHeal = new List<AlliesToHeal>(); // Liste d'alliés

	private float timeStartHeal = -1;

	ClassPool<AlliesToHeal> alliesToHealPool = new ClassPool<AlliesToHeal>(10);

	private MagicTimer timer; // Timer avant l'activation du soin

	protected override void LinkAllDependencies()
	{
		if (stateMachine == null)
		{
			stateMachine = controller.GetComponentInChildren<StateMachine>();
		}
	}

	public void OnEnableBehavior() // Startup
	{
		timer = MagicTimer.Init(this, allData.CurrentData.timeBetweenHeal, false, timer); // Initialisation du timing de soin
		// The radius is applied only on enable, so a later change to the current data takes effect
		// at the next enable.
		healingArea.radius = allData.CurrentData.radius; // Initialisation de la zone de soin
	}


	void OnTriggerEnter2D(Collider2D collision) // Un ennemie deviens un allier
	{
		// Uses the root object, so a hit on any child collider of a character resolves to that
		// character's controller.
		MagicCustomController ennemieController = collision.transform.root.gameObject.GetComponent<MagicCustomController>();

		// The healer's own controller is excluded, so it never heals itself even when its category
		// matches.
		if (ennemieController != null && ennemieController.controllerType == allData.CurrentData.type && !ennemieController.Equals(controller))
		{
			ClassicHealthManager	healthController = ennemieController.GetComponentInChildren<ClassicHealthManager>();
			healthController.OnReceiveDamage += AllyTookDamage;
			listAlliesInZone.Add(healthController);

			// AllyTookDamage rescans the whole zone, so a character that enters already hurt is
			// queued at once.
			if (healthController.LifeRatio < 1)
			{
				AllyTookDamage(); // l'allier déjà dans laire peut deviens une cible a soigner
			}
		}
	}

	void OnTriggerExit2D(Collider2D collision) // Un allier n'en est plus un
	{
		MagicCustomController ennemieController = collision.transform.root.gameObject.GetComponent<MagicCustomController>();

		if (ennemieController != null && ennemieController.controllerType == allData.CurrentData.type)
		{
			ClassicHealthManager healthController = ennemieController.GetComponentInChildren<ClassicHealthManager>();
			healthController.OnReceiveDamage -= AllyTookDamage;
			listAlliesInZone.Remove(healthController);
			// Besides leaving the zone list, a character that is being healed gets its stop
			// actions and its FX released.
			RemoveAlly(healthController);
		}
	}
	

	/// <summary>
	/// With fixedDeltaTime 0.02 and both delayBeforeStartHealing and timeBetweenHeal at 0.2, an
	/// entry waits about 10 steps. On the next step it starts its actions and is healed at once,
	/// then again about every 10 steps, with float accumulation able to add a step.
	/// </summary>
	public void HealingFixedUpdate()
	{
		for (int i = 0; i < listAlliesToHeal.Count; ++i)
		{

			if (listAlliesToHeal[i].healthManager.LifeRatio >= 1 || listAlliesToHeal[i].healthManager.IsDead) // l'allier n'en est plus un
			{
				RemoveAlly(i);
				// RemoveAlly shifts the later entries down, so i is stepped back to revisit the
				// entry that moved into this slot.
				--i;
				continue;
			}
			// No heal and no game action happen while the delay is still counting.
			if (listAlliesToHeal[i].delay < allData.CurrentData.delayBeforeStartHealing) // Delay avant le début des soins
			{
				listAlliesToHeal[i].delay += Time.fixedDeltaTime;
				continue;
			}

			// The game actions and the fluid FX start once per entry, on the first step after its
			// delay.
			if (listAlliesToHeal[i].hasGameActionStarted == false)
			{
				StartGameAction(listAlliesToHeal[i]);
			}

			if (listAlliesToHeal[i].hitTime >= allData.CurrentData.timeBetweenHeal) // soigne l'allier si il subit des soin depuis "allData.CurrentData.timeBetweenHeal"
			{
				listAlliesToHeal[i].healthManager.AddHealth(allData.CurrentData.amoutHeal, false, controller);
				listAlliesToHeal[i].hitTime = 0;
			}

			// The counter advances after the check, including on the heal step, so the next heal
			// comes a full interval later.
			listAlliesToHeal[i].hitTime += Time.fixedDeltaTime;
		}
	}

	/// <summary>
	/// Runs in this order: the fluid FX, the one-shot healer actions, the one-shot enemy actions,
	/// then the ongoing groups for the healed character and for the healer.
	/// </summary>
	void StartGameAction(AlliesToHeal ally)
	{
		// Create and link fluide between two characters
		CreateLinkFluid(ally);

		// Start Game Action
		for (int i = 0; i < allData.CurrentData.toDoOnStartHealHealer.Length; ++i)
		{
			allData.CurrentData.toDoOnStartHealHealer[i].Action(this);
		}

		for (int i = 0; i < allData.CurrentData.toDoOnStartHealEnemy.Length; ++i)
		{
			allData.CurrentData.toDoOnStartHealEnemy[i].Action(ally.healthManager);
		}

		allData.CurrentData.toDoOnEnnemiesBeingHealed.StartAll(ally.healthManager);
		// The healer group is started once per entry but stopped in RemoveAlly only when the last
		// entry leaves.
		allData.CurrentData.toDoOnHealerHealing.StartAll(this);


		ally.hasGameActionStarted = true;
	}

	/// <summary>
	/// The damaged character is not identified, so every zone member is rescanned. The life check
	/// and alreadyContains keep each one queued at most once.
	/// </summary>
	void AllyTookDamage() // perdre de la vie ( alias être soigné )
	{
		for (int i = 0; i < listAlliesInZone.Count; ++i)
		{
			if (listAlliesInZone[i].LifeRatio < 1 && !alreadyContains(listAlliesInZone[i]))
			{
				AlliesToHeal newAlly = alliesToHealPool.GetNextAvailable();
				newAlly.healthManager = listAlliesInZone[i];
				newAlly.move = null;
				// The movement component, when one is found, is handed to the FX so it can follow
				// the moving character.
				listAlliesInZone[i].controller.TryGetSpecificBehavior<BaseControllerMovement>(out newAlly.move);
				newAlly.hitTime = allData.CurrentData.timeBetweenHeal; // déclanche un premier soin immédiatement
				newAlly.delay = 0;
				newAlly.hasGameActionStarted = false;
				// This hook runs at queue time, while the fluid FX waits until StartGameAction
				// after the delay.
				CreateLink(newAlly);
				listAlliesToHeal.Add(newAlly);
			}
		}
	}

	/// <summary>
	/// Does nothing in this class. RemoveLink still releases linkInstancePoolComp, whatever an
	/// override puts there.
	/// </summary>
	protected virtual void CreateLink(AlliesToHeal ally)
	{

	}
	protected virtual void CreateLinkFluid(AlliesToHeal ally)
	{
		(GameObject, PooledObject) tupleInstance = PoolManager.Instantiate(allData.CurrentData.lerpFX);
		// When the pool gives back no object, the FX fields keep their current values.
		if (tupleInstance.Item1)
		{
			ally.fxInstancePoolComp = tupleInstance.Item2;
			ally.fxInstance = tupleInstance.Item1;

			var lerpBetweenTransfrom = tupleInstance.Item1.GetComponent<LerpFXBetweenTwoTransform>();
			if (lerpBetweenTransfrom)
			{
				lerpBetweenTransfrom.startTransform = startLinkTransform;
				lerpBetweenTransfrom.move = ally.move;
				lerpBetweenTransfrom.targetTransform = ally.healthManager.transform;
			}
		}
	}

	protected virtual void RemoveLink(AlliesToHeal ally)
	{
		PoolManager.Release(ally.fxInstancePoolComp);
		PoolManager.Release(ally.linkInstancePoolComp);
		// The references are cleared so a recycled pooled entry carries no FX from its previous
		// character.
		ally.fxInstancePoolComp = null;
		ally.fxInstance = null;
		ally.linkInstancePoolComp = null;
		ally.linkInstance = null;
	}

	/// <summary>
	/// A linear search by Equals over the heal list.
	/// </summary>
	bool alreadyContains(ClassicHealthManager healthManager) // recherche je risque pas de le rajouter 
	{
		for (int i = 0; i < listAlliesToHeal.Count; ++i)
		{
			if (healthManager.Equals(listAlliesToHeal[i].healthManager))
			{
				return true;
			}
		}
		return false;
	}

	void RemoveAlly(int i)
	{
		// -1 is treated as no entry, and the call does nothing.
		if (i == -1)
		{
			return;
		}

		// The entry goes back to the pool first but is still read below until the RemoveAt at the
		// end.
		alliesToHealPool.PutBackAvailable(listAlliesToHeal[i]);

		allData.CurrentData.toDoOnEnnemiesBeingHealed.StopAll(listAlliesToHeal[i].healthManager);
		// A count of one or less means this is the last entry, so the healer's ongoing group stops
		// only when nobody is left to heal.
		if (listAlliesToHeal.Count <= 1)
		{
			allData.CurrentData.toDoOnHealerHealing.StopAll(this);
		}
		RemoveLink(listAlliesToHeal[i]);

		for (int j = 0; j < allData.CurrentData.toDoOnStoptHealHealer.Length; ++j)
		{
			allData.CurrentData.toDoOnStoptHealHealer[j].Action(this);
		}


		for (int j = 0; j < allData.CurrentData.toDoOnStoptHealEnemy.Length; ++j)
		{
			allData.CurrentData.toDoOnStoptHealEnemy[j].Action(listAlliesToHeal[i].healthManager);
		}
		listAlliesToHeal.RemoveAt(i);
	}

	/// <summary>
	/// Only the first match is removed. The checks in AllyTookDamage keep health managers unique,
	/// so there is at most one.
	/// </summary>
	void RemoveAlly(ClassicHealthManager healthManager) // remove un allier par comparaison
	{
		for (int i = 0; i < listAlliesToHeal.Count; ++i)
		{
			if (listAlliesToHeal[i].healthManager.Equals(healthManager))
			{
				RemoveAlly(i);
				return;
			}
		}
	}

	public void OnDisable()
	{
		OnDisableBehavior();
	}

	public void OnDisableBehavior()
	{
		for (int i = 0; i < listAlliesInZone.Count; ++i)
		{
			// Unsubscribing first stops a disabled healer from queueing heals when zone members
			// take damage.
			listAlliesInZone[i].OnReceiveDamage -= AllyTookDamage;
		}
		listAlliesInZone.Clear();

		while (listAlliesToHeal.Count > 0)
		{
			// Removing through RemoveAlly runs the stop actions and releases the FX for each
			// entry, which a plain Clear would skip.
			RemoveAlly(0);
		}
		listAlliesToHeal.Clear();
	}

	public virtual string GetNextStateName()
	{
		// Throws on every call unless a subclass overrides it.
		throw new NotSupportedException();
	}

	public bool NeedToBeInterupted()
	{
		// True while any entry is queued, including entries still in their start delay.
		return listAlliesToHeal.Count > 0;

	}

	public void OnFixedUpdate()
	{
		if (allData.CurrentData.autoRunDuringOtherStates)
		{
			HealingFixedUpdate();
		}
	}

	/// <summary>
	/// Per-character heal state. hitTime counts time since the last heal and delay counts time
	/// waited before healing starts.
	/// </summary>
	protected class AlliesToHeal
	{
		public ClassicHealthManager healthManager;
		public BaseControllerMovement move;
		public float hitTime;

		public GameObject linkInstance;
		public PooledObject linkInstancePoolComp;

		public GameObject fxInstance;
		public PooledObject fxInstancePoolComp;

		public UpdatableGameActionGroup actionGroup;

		public float delay;

		public bool hasGameActionStarted;
	}
	[System.Serializable]
	public class Couple : FlagDataCouple<HealEnemiesBehaviorData> { }
	[System.Serializable]
	public class CustomFlagToData : FlagToDataList<HealEnemiesBehaviorData, Couple>
	{ }

}
public class HealEnemiesBehaviorData : GameData
{
	public bool autoRunDuringOtherStates = false;

	public MagicAsset linkerPrefab;

	public MagicAsset lerpFX;

	[Header("Healer Game action")]
	[Space]
	public GameAction[] toDoOnStartHealHealer;
	public GameAction[] toDoOnStoptHealHealer;
	public UpdatableGameActionGroup toDoOnHealerHealing;

	[Header("Enemies Game action")]
	public GameAction[] toDoOnStartHealEnemy;
	public GameAction[] toDoOnStoptHealEnemy;
	public UpdatableGameActionGroup toDoOnEnnemiesBeingHealed;
	public float timeBetweenHeal = 0.2f; // chronos entre deux soins
	public float amoutHeal = 1; // qte de soins
	public float delayBeforeStartHealing = 0.2f; // délais entre l'appel de la fonction et le début du soin (visuelle de soin)
	/// <summary>
	/// Copied to healingArea's radius in OnEnableBehavior.
	/// </summary>
	public float radius = 15f;
	public string healAnim = "";
	[RegisterControllerCategory]
	public string type = "Enemy";
}
