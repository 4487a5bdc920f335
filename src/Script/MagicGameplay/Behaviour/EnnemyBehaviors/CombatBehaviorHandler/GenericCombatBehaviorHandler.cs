/*
 * Drives an enemy's attack choice: serializable decision objects describe the conditions, flags,
 * cooldowns, priority and weight of each attack. Their runtime state lives per linker component,
 * in the decision's dictionary keyed by that linker. The handler builds linkers in
 * LinkAllDependencies and binds the active flag-selected list to them in InitDecisions. OnUpdate
 * ticks the timers, and CheckPossibleDecision picks among decisions of the lowest priority number
 * by weighted random. Cooldowns are staged: Add* methods fill pending amounts, and
 * EffectiveAddCooldown moves them into the running timers, so a choice's cooldown starts only when
 * the next check commits it.
 */
using Magic.Gameplay.Information;
using Magic.Helpers;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Holds the global, per-category and sub-decision timers shared by every decision of the active
/// list, plus the queue of forced decisions.
/// </summary>
public class GenericCombatBehaviorHandler : MagicBehavior, IFlagable, ISerializationCallbackReceiver, ISupportsPrefabSerialization, IOnDisable, IOnUpdate
{
	#region Class
	[Serializable]
	public abstract class GenericAttackDecision
	{
		[Serializable]
		public sealed class CooldownData
		{
			/// <summary>
			/// Local feeds this decision's pending timer for the linker that chose it, Global feeds
			/// the handler's pending global cooldown, and Category feeds the handler's pending
			/// timer for the category string.
			/// </summary>
			public enum CoolDownType
			{
				Local,
				Global,
				Category
			}

			public CoolDownType type = CoolDownType.Local;
			/// <summary>
			/// x and y are the bounds of a UnityEngine.Random.Range roll made each time the
			/// cooldown is applied; the default rolls exactly 0.5.
			/// </summary>
			public Vector2 cooldown = new Vector2(.5f, .5f);
			public string category = "";
		}

		/// <summary>
		/// Runtime state of one decision for one linker; decisionsData is parallel to the
		/// decision's conditions list by index.
		/// </summary>
		protected class BehaviourDecisionsTempData
		{
			public List<GenericCombatDecisionConditionData.ConditionTempData> decisionsData = new List<GenericCombatDecisionConditionData.ConditionTempData>();
			public float currentCooldown = 0;
			/// <summary>
			/// coolDownTimer is the running local cooldown that blocks CanBeDoneNow while positive;
			/// coolDownToAdd holds pending time until EffectiveAddDecisionCooldown commits it.
			/// </summary>
			public float coolDownTimer = 0;
			public float coolDownToAdd = 0;

			/// <summary>
			/// Aligns decisionsData with conditions by index, keeping an existing entry when its
			/// type already matches and allocating a fresh one otherwise, so condition state
			/// survives repeated Init calls.
			/// </summary>
			public void Init(GenericAttackDecision genericAttackDecision)
			{
				// Allocate missing data
				for (int i = 0; i < genericAttackDecision.conditions.Count; i++)
				{
					if (i < decisionsData.Count)
					{
						// A mismatch happens when the condition at this index was replaced by one
						// needing a different temp type; the old state is discarded.
						if (decisionsData[i]?.GetType() != genericAttackDecision.conditions[i]?.TempDataType)
						{
							object obj = Activator.CreateInstance(genericAttackDecision.conditions[i].TempDataType);

							if (obj is GenericCombatDecisionConditionData.ConditionTempData)
							{
								decisionsData[i] = obj as GenericCombatDecisionConditionData.ConditionTempData;
							}
							else
							{
								decisionsData[i] = null;
							}
						}
					}
					else if (genericAttackDecision != null && genericAttackDecision.conditions[i] != null && genericAttackDecision.conditions[i].TempDataType != null)
					{
						object obj = Activator.CreateInstance(genericAttackDecision.conditions[i].TempDataType);

						if (obj is GenericCombatDecisionConditionData.ConditionTempData)
						{
							decisionsData.Add(obj as GenericCombatDecisionConditionData.ConditionTempData);
						}
						else
						{
							decisionsData.Add(null);
						}
					}
					else
					{
						decisionsData.Add(null);
					}
				}
			}

			/// <summary>
			/// Out-of-range indices yield null rather than throwing, e.g. for conditions appended
			/// after Init ran.
			/// </summary>
			public GenericCombatDecisionConditionData.ConditionTempData GetTempData(int decisionIndex)
			{
				if (decisionIndex >= decisionsData.Count)
				{
					return null;
				}

				return decisionsData[decisionIndex];
			}
		}

		#region Variables
		[Space]
		public float initialCooldown = 0;
		public string description = "";

		public string category = "";

		public bool onlyActiveIfFlagIsOn = false;
		public Flag neededFlagToBeActive;
		public bool disableIfHasFlag = false;
		public Flag disablingFlag;

		public bool lightInspectorDisplay = false;

		[Space]
		public List<GenericCombatDecisionConditionData> conditions = new List<GenericCombatDecisionConditionData>();

		[Space]
		public List<CooldownData> cooldowns = new List<CooldownData>();

		/// <summary>
		/// Smaller numbers win: CheckPossibleDecision keeps only the doable decisions sharing the
		/// lowest priority value, then uses weight to roll among them.
		/// </summary>
		public int priority = 3;
		public float weight = 1f;

		protected Dictionary<GenericAttackDecisionLinker, BehaviourDecisionsTempData> decitionDataTemp = new Dictionary<GenericAttackDecisionLinker, BehaviourDecisionsTempData>();
		#endregion

		#region Abstract
		public abstract string DescriptionPrefix
		{
			get;
		}

		public abstract GenericAttackDecisionLinker TryAddBehavior(GenericCombatBehaviorHandler handler);
		public abstract GenericAttackDecisionLinker GetLinker(List<GenericAttackDecisionLinker> linkerList);
		#endregion

		#region Get
		public string MyDescription
		{
			// With prefix "Melee", description "slash", priority 3 and weight 1 this gives "Melee
			// : slash" followed by padding and "(P:3 W:1)"; lightInspectorDisplay drops the
			// priority part.
			get { return DescriptionPrefix + (string.IsNullOrEmpty(description) ? "" : " : " + description) + (lightInspectorDisplay ? "" : "           (P:" + priority + " W:" + weight + ")"); }
		}
		#endregion

		#region Cooldown
		/// <summary>
		/// Creates the entry on first use, so every per-linker method works even for a linker that
		/// was never passed to Init.
		/// </summary>
		private BehaviourDecisionsTempData GetTempValues(GenericAttackDecisionLinker linker)
		{
			BehaviourDecisionsTempData decisionTempData;

			if (!decitionDataTemp.TryGetValue(linker, out decisionTempData))
			{
				decisionTempData = new BehaviourDecisionsTempData();
				decitionDataTemp.Add(linker, decisionTempData);
			}

			return decisionTempData;
		}
		#endregion

		#region Init
		/// <summary>
		/// Temp data must be initialised before the conditions so each condition receives its own
		/// slot; missing flags are only logged, and IsActive is still used with them.
		/// </summary>
		public void Init(GenericAttackDecisionLinker linker)
		{
			if (decitionDataTemp == null)
			{
				decitionDataTemp = new Dictionary<GenericAttackDecisionLinker, BehaviourDecisionsTempData>();
			}

			BehaviourDecisionsTempData tempData = GetTempValues(linker);
			tempData.Init(this);

			for (int i = 0; i < conditions.Count; i++)
			{
				conditions[i]?.Init(tempData.GetTempData(i), linker.controller);
			}

			if (onlyActiveIfFlagIsOn && neededFlagToBeActive == null)
			{
				MagicDebug.DebugLogError("[DECISION]Generic Attack has null flag in neededFlagToBeActive. Controller: " + linker.controller.name, linker);
			}

			if (disableIfHasFlag && disablingFlag == null)
			{
				MagicDebug.DebugLogError("[DECISION]Generic Attack has null flag in disablingFlag. Controller: " + linker.controller.name, linker);
			}
		}

		/// <summary>
		/// The disabling flag is checked first, and the needed flag only when that passes; with
		/// neither option set the decision is always active.
		/// </summary>
		public bool IsActive(MagicCustomController controller)
		{
			bool result = true;

			if (disableIfHasFlag)
			{
				result = !controller.ContainsFlag(disablingFlag);
			}

			if (result && onlyActiveIfFlagIsOn)
			{
				result = controller.ContainsFlag(neededFlagToBeActive);
			}

			return result;
		}
		#endregion

		#region Methods
		/// <summary>
		/// Blocked while the local timer is positive or the flags make it inactive; otherwise every
		/// condition must pass, so a null condition blocks it and an empty list allows it.
		/// </summary>
		public bool CanBeDoneNow(GenericAttackDecisionLinker linker, MagicCustomController target)
		{
			BehaviourDecisionsTempData tempData = GetTempValues(linker);

			if (tempData.coolDownTimer > 0 || !IsActive(linker.controller))
			{
				return false;
			}

			for (int i = 0; i < conditions.Count; i++)
			{
				if (conditions[i] == null || !conditions[i].CanBeDoneNow(tempData.GetTempData(i), target))
				{
					return false;
				}
			}

			return true;
		}

		public void UpdateCoolDown(GenericAttackDecisionLinker linker)
		{
			BehaviourDecisionsTempData tempData = GetTempValues(linker);

			// Clamping to zero keeps the timer exactly 0 once expired, which the > 0 checks rely
			// on.
			if (tempData.coolDownTimer > 0)
			{
				tempData.coolDownTimer -= Time.deltaTime;
			}

			if (tempData.coolDownTimer < 0)
			{
				tempData.coolDownTimer = 0;
			}
		}

		public float GetDecisionCooldown(GenericAttackDecisionLinker linker)
		{
			return GetTempValues(linker).coolDownTimer;
		}

		/// <summary>
		/// Only accumulates into coolDownToAdd; it does not block the decision until
		/// EffectiveAddDecisionCooldown runs.
		/// </summary>
		public void AddDecisionCooldown(GenericAttackDecisionLinker linker, float cooldownToAdd)
		{
			GetTempValues(linker).coolDownToAdd += cooldownToAdd;
		}

		public void EffectiveAddDecisionCooldown(GenericAttackDecisionLinker linker)
		{
			BehaviourDecisionsTempData genericValues = GetTempValues(linker);

			genericValues.coolDownTimer += genericValues.coolDownToAdd;
			genericValues.coolDownToAdd = 0;
		}

		public void ReinitDecisionCooldown(GenericAttackDecisionLinker linker)
		{
			BehaviourDecisionsTempData genericValues = GetTempValues(linker);

			genericValues.coolDownTimer = 0;
			genericValues.coolDownToAdd = 0;
		}

		/// <summary>
		/// Unlike CanBeDoneNow, this ignores the local timer and the flags and asks only the
		/// conditions.
		/// </summary>
		public bool CouldBeDoneInFuture(GenericAttackDecisionLinker linker, MagicCustomController target)
		{
			BehaviourDecisionsTempData tempData = GetTempValues(linker);

			for (int i = 0; i < conditions.Count; i++)
			{
				if (conditions[i] == null || !conditions[i].CouldBeDoneInFuture(tempData.GetTempData(i), target))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Notifies each condition with its slot, then rolls each cooldown entry separately; Local
		/// time goes to pending, so it starts only at the next commit.
		/// </summary>
		public void Choose(GenericAttackDecisionLinker linker, GenericCombatBehaviorHandler handler)
		{
			BehaviourDecisionsTempData tempData = GetTempValues(linker);

			for (int i = 0; i < conditions.Count; i++)
			{
				conditions[i].Choose(tempData.GetTempData(i));
			}

			if (cooldowns != null)
			{
				for (int i = 0; i < cooldowns.Count; i++)
				{
					switch (cooldowns[i].type)
					{
						case CooldownData.CoolDownType.Local:
							tempData.coolDownToAdd += UnityEngine.Random.Range(cooldowns[i].cooldown.x, cooldowns[i].cooldown.y);
							break;

						case CooldownData.CoolDownType.Global:
							handler.AddGlobalCooldown(UnityEngine.Random.Range(cooldowns[i].cooldown.x, cooldowns[i].cooldown.y));
							break;

						case CooldownData.CoolDownType.Category:
							handler.AddCategoryCooldown(UnityEngine.Random.Range(cooldowns[i].cooldown.x, cooldowns[i].cooldown.y), cooldowns[i].category);
							break;
					}
				}
			}
		}
		#endregion
	}

	[Serializable]
	public abstract class GenericAttackDecision<T> : GenericAttackDecision where T : GenericAttackDecisionLinker
	{
		public System.Type LinkerType
		{
			get { return typeof(T); }
		}

		public override GenericAttackDecisionLinker TryAddBehavior(GenericCombatBehaviorHandler handler)
		{
			// Gets or adds a component of exactly LinkerType on the handler's GameObject, so
			// decisions sharing T share one linker and are told apart by their own dictionaries.
			return MagicGameObject.GetOrAddComponentExactType(handler.gameObject, LinkerType) as T;
		}

		/// <summary>
		/// Returns the first entry that is a T, including subclasses of T, so the order of
		/// allLinker decides which one is used when several match.
		/// </summary>
		public override GenericAttackDecisionLinker GetLinker(List<GenericAttackDecisionLinker> linkerList)
		{
			for (int i = 0; i < linkerList.Count; i++)
			{
				if (linkerList[i] is T)
				{
					return linkerList[i];
				}
			}

			return null;
		}
	}

	/// <summary>
	/// Every method forwards to the decision and passes this, which the decision uses as the key
	/// for its per-linker runtime state.
	/// </summary>
	public abstract class GenericAttackDecisionLinker : MagicBehavior, IOnDestroy
	{
		public virtual void Init(GenericAttackDecision decision)
		{
			decision.Init(this);
		}

		public virtual void Choose(GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
		{
			decision.Choose(this, handler);
		}

		#region Methods
		public bool CanBeDoneNow(GenericAttackDecision decision, MagicCustomController target)
		{
			return decision.CanBeDoneNow(this, target);
		}

		public void UpdateDecisionCooldown(GenericAttackDecision decision)
		{
			decision.UpdateCoolDown(this);
		}

		public float GetDecisionCooldown(GenericAttackDecision decision)
		{
			return decision.GetDecisionCooldown(this);
		}

		public void AddDecisionCooldown(GenericAttackDecision decision, float cooldownToAdd)
		{
			decision.AddDecisionCooldown(this, cooldownToAdd);
		}

		public void EffectiveAddDecisionCooldown(GenericAttackDecision decision)
		{
			decision.EffectiveAddDecisionCooldown(this);
		}

		public void ReinitDecisionCooldown(GenericAttackDecision decision)
		{
			decision.ReinitDecisionCooldown(this);
		}

		public bool CouldBeDoneInFuture(GenericAttackDecision decision, MagicCustomController target)
		{
			return decision.CouldBeDoneInFuture(this, target);
		}
		#endregion

		protected override void LinkAllDependencies()
		{
		}

		public void OnDestroyBehavior()
		{
		}
	}

	/// <summary>
	/// Used both for running category timers and for pending category amounts.
	/// </summary>
	public class CooldownCategoryPair
	{
		public string category;
		public float timer;
	}
	#endregion

	#region Other
	/// <summary>
	/// Maps flag sets to decision lists; CurrentData is the list selected by the last flag refresh
	/// and may be null.
	/// </summary>
	public DecisionListFlagToData allDecisions = new DecisionListFlagToData();

	private string debugText = "";

	/// <summary>
	/// Set to 2 when a check starts and to 0 when a decision is chosen; OnUpdate lowers it by one
	/// per call.
	/// </summary>
	private short IsTakingDecision { get; set; } = 0;

	public PlayerDetectorBehavior playerDetector;

	[NonSerialized]
	public bool displayDebug = false;

	#region Decisions
	[SerializeField]
	[HideInInspector]
	protected List<GenericAttackDecisionLinker> allLinker = new List<GenericAttackDecisionLinker>();

	/// <summary>
	/// Filled by InitDecisions; decisions missing here are skipped by the update, cooldown and
	/// choice code.
	/// </summary>
	protected Dictionary<GenericAttackDecision, GenericAttackDecisionLinker> decisionToLinkDict = new Dictionary<GenericAttackDecision, GenericAttackDecisionLinker>();
	#endregion

	#region Cooldown
	protected List<CooldownCategoryPair> categoryCooldownTimer = new List<CooldownCategoryPair>();
	/// <summary>
	/// Pending category time, moved into categoryCooldownTimer by EffectiveAddCooldown.
	/// </summary>
	protected List<CooldownCategoryPair> categoryCooldownToAdd = new List<CooldownCategoryPair>();

	/// <summary>
	/// Applied directly without staging; while positive, CheckPossibleDecision returns before doing
	/// anything else.
	/// </summary>
	protected float subDecisionCooldownTimer = 0;
	protected float globalCooldownTimer = 0;
	protected float globalCooldownToAdd = 0;
	#endregion

	#region ForcedDecisions
	/// <summary>
	/// FIFO; one entry is dequeued per check and chosen without cooldown or condition checks.
	/// </summary>
	protected Queue<GenericAttackDecision> forcedDecisions = new Queue<GenericAttackDecision>();
	#endregion

	#region Debug variable
	protected GenericAttackDecision lastDecision;
	#endregion
	#endregion

	#region Serialization
	[Serializable]
	public class DecisionListCouple : FlagDataCouple<AttackDecisionList>
	{

	}

	[Serializable]
	public class DecisionListFlagToData : FlagToDataList<AttackDecisionList, DecisionListCouple>
	{

	}

	[SerializeField]
	[HideInInspector]
	private SerializationData serializationData;

	SerializationData ISupportsPrefabSerialization.SerializationData
	{
		get { return serializationData; }
		set { serializationData = value; }
	}

	/// <summary>
	/// Restores the Odin-serialized fields from serializationData after Unity deserializes the
	/// object.
	/// </summary>
	void ISerializationCallbackReceiver.OnAfterDeserialize()
	{
		UnitySerializationUtility.DeserializeUnityObject(this, ref serializationData, null);
	}

	/// <summary>
	/// Writes the Odin-serialized fields into serializationData before Unity serializes the object.
	/// </summary>
	void ISerializationCallbackReceiver.OnBeforeSerialize()
	{
		UnitySerializationUtility.SerializeUnityObject(this, ref serializationData, false, null);
	}

	/// <summary>
	/// Walks the lists for every possible flag combination so that a linker exists for any list the
	/// flags may later select, then selects the list for an empty flag set.
	/// </summary>
	protected override void LinkAllDependencies()
	{
		List<AttackDecisionList> decisionLists = allDecisions.GetAllPossibleData();

		allLinker.Clear();

		for (int i = 0; i < decisionLists.Count; i++)
		{
			if (decisionLists[i] != null && decisionLists[i].possibleDecisions != null)
			{
				for (int j = 0; j < decisionLists[i].possibleDecisions.Count; j++)
				{
					AddLinkForDecision(decisionLists[i].possibleDecisions[j]);
				}
			}
		}

		allDecisions.RefreshCurrentDataFromFlags(new List<Flag>());

		if (playerDetector == null)
		{
			playerDetector = controller.GetComponentInChildren<PlayerDetectorBehavior>();
		}
	}

	/// <summary>
	/// Recurses into MultiDecisions sub-decisions; a linker shared by several decisions is listed
	/// once.
	/// </summary>
	private void AddLinkForDecision(GenericAttackDecision decision)
	{
		GenericAttackDecisionLinker linker = decision.TryAddBehavior(this);

		if (linker && !allLinker.Contains(linker))
		{
			allLinker.Add(linker);
		}

		if (decision is MultiDecisions)
		{
			MultiDecisions multiDecision = decision as MultiDecisions;

			for (int i = 0; i < multiDecision.subDecisions.Count; i++)
			{
				AddLinkForDecision(multiDecision.subDecisions[i]);
			}
		}
	}
	#endregion

	#region Decision methods
	/// <summary>
	/// The cast throws InvalidCastException if the component found or added is not a
	/// GenericAttackBehavior.
	/// </summary>
	private void TryAddNeededBehavior(Type typeToAdd)
	{
		GenericAttackBehavior behavior = (GenericAttackBehavior)MagicGameObject.GetOrAddComponentExactType(gameObject, typeToAdd);
	}

	/// <summary>
	/// Committing right after binding lets initial cooldowns already staged take effect before the
	/// first check.
	/// </summary>
	public virtual void InitCombatBehaviour()
	{
		InitDecisions();

		// In case of max cooldown start
		EffectiveAddCooldown();
	}

	/// <summary>
	/// Rebinds from scratch on each call; the per-linker runtime state in each decision is kept, so
	/// timers survive a flag change.
	/// </summary>
	protected void InitDecisions()
	{
		if (allDecisions.CurrentData == null)
		{
			return;
		}

		decisionToLinkDict.Clear();

		for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
		{
			InitDecision(allDecisions.CurrentData.possibleDecisions[i]);
		}

		// Queued forced decisions may lie outside the current list and need their own binding.
		foreach (GenericAttackDecision item in forcedDecisions)
		{
			InitDecision(item);
		}
	}

	/// <summary>
	/// The ContainsKey guard avoids repeated Init calls and stops the recursion when sub-decisions
	/// are shared; a decision with no matching linker stays unmapped.
	/// </summary>
	public void InitDecision(GenericAttackDecision decision)
	{
		if (decisionToLinkDict.ContainsKey(decision))
		{
			return;
		}

		GenericAttackDecisionLinker genericAttack = decision.GetLinker(allLinker);

		if (genericAttack == null)
		{
			return;
		}

		decisionToLinkDict[decision] = genericAttack;

		genericAttack.Init(decision);

		if (decision is MultiDecisions)
		{
			MultiDecisions multiDecision = decision as MultiDecisions;

			for (int i = 0; i < multiDecision.subDecisions.Count; i++)
			{
				InitDecision(multiDecision.subDecisions[i]);
			}
		}
	}

	/// <summary>
	/// Order of gates: sub-decision cooldown, then the forced queue, then committing pending
	/// cooldowns, then the global cooldown, and only then the weighted pick.
	/// </summary>
	public void CheckPossibleDecision(MagicCustomController target)
	{
		IsTakingDecision = 2;

		if (allDecisions.CurrentData == null)
		{
			return;
		}

		if (UpdateSubDecisionCooldown())
		{
			return;
		}

		if (forcedDecisions.Count > 0)
		{
			GenericAttackDecision forcedDecision = forcedDecisions.Dequeue();

			// Passing false means a forced decision adds no between-decision global cooldown; an
			// unmapped one is simply dropped, since it was already dequeued.
			ChooseDecision(forcedDecision, false);
			return;
		}

		EffectiveAddCooldown();

		// An exact comparison works because UpdateCooldown clamps the timer to 0.
		if (globalCooldownTimer != 0)
		{
			return;
		}

		List<int> possibleDecision = new List<int>();
		float weightTotal = 0;
		// Holds the smallest priority number accepted so far; it starts at int.MaxValue so the
		// first doable decision is always accepted.
		int maxPriority = int.MaxValue;

		for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
		{
			GenericAttackDecisionLinker genericAttack = null;
			bool found = decisionToLinkDict.TryGetValue(allDecisions.CurrentData.possibleDecisions[i], out genericAttack);

			// The category cooldown is checked here, and the local cooldown and the flags inside
			// CanBeDoneNow.
			if (genericAttack != null && CooldownDecisionIsDone(allDecisions.CurrentData.possibleDecisions[i]))
			{
				if (genericAttack.CanBeDoneNow(allDecisions.CurrentData.possibleDecisions[i], target))
				{
					if (allDecisions.CurrentData.possibleDecisions[i].priority <= maxPriority)
					{
						// A strictly smaller priority number discards the candidates collected so
						// far.
						if (allDecisions.CurrentData.possibleDecisions[i].priority < maxPriority)
						{
							possibleDecision.Clear();
						}

						possibleDecision.Add(i);
						weightTotal += allDecisions.CurrentData.possibleDecisions[i].weight;
						maxPriority = allDecisions.CurrentData.possibleDecisions[i].priority;
					}
				}
			}
		}

		if (possibleDecision.Count > 0)
		{
			// With candidate weights 1 and 3 and a total of 4, a roll of 2.5 passes the running
			// sum 1 and stops at 4, choosing the second candidate.
			float value = UnityEngine.Random.Range(0.0f, weightTotal);
			float summedWeight = 0;
			bool choosed = false;

			for (int i = 0; i < possibleDecision.Count; i++)
			{
				summedWeight += allDecisions.CurrentData.possibleDecisions[possibleDecision[i]].weight;

				if (value <= summedWeight)
				{
					if (!ChooseDecision(allDecisions.CurrentData.possibleDecisions[possibleDecision[i]], true))
					{
						break;
					}
					else
					{
						choosed = true;
						break;
					}
				}
			}

			// If no running sum reached the roll, or the pick failed, the first candidate is
			// chosen instead.
			if (!choosed)
			{
				ChooseDecision(allDecisions.CurrentData.possibleDecisions[possibleDecision[0]], true);
			}
		}
	}

	/// <summary>
	/// Returns false only when the decision has no linker in decisionToLinkDict; on success it
	/// records it as lastDecision and clears IsTakingDecision.
	/// </summary>
	public bool ChooseDecision(GenericAttackDecision decision, bool addGlobalCooldown = true)
	{
		GenericAttackDecisionLinker genericAttack = null;
		bool found = decisionToLinkDict.TryGetValue(decision, out genericAttack);

		if (!found)
		{
			return false;
		}

		genericAttack.Choose(decision, this);

		if (addGlobalCooldown)
		{
			// The list's between-decision cooldown is only staged here and is committed at the
			// start of the next regular check.
			AddGlobalCooldown(allDecisions.CurrentData.cooldownBetweenDecisions);
		}

		lastDecision = decision;
		IsTakingDecision = 0;
		return true;
	}
	#endregion

	#region Other
	/// <summary>
	/// Changing flags may select another list, so the decisions are rebound right away.
	/// </summary>
	public virtual void SetThisFlags(List<Flag> flags)
	{
		allDecisions.RefreshCurrentDataFromFlags(flags);
		InitDecisions();
	}

	/// <summary>
	/// The staged initial cooldowns apply at the next commit; per-decision ones reach only
	/// decisions already in decisionToLinkDict.
	/// </summary>
	public void OnEnable()
	{
		// Every time a monster is enabled, we reinit cooldown
		InitInitialCooldown();
	}

	/// <summary>
	/// Timers are zeroed and any queued forced decisions are discarded.
	/// </summary>
	public void OnDisableBehavior()
	{
		// Every time a monster is disable, we reinit cooldown
		ReinitCooldown();

		CleanForcedDecisions();
	}

	/// <summary>
	/// Ticks the global and category timers and the local timers of the decisions in the current
	/// list; decisions outside that list keep their timers unchanged.
	/// </summary>
	private void UpdateCooldown()
	{
		if (globalCooldownTimer > 0)
		{
			globalCooldownTimer -= Time.deltaTime;
		}
		if (globalCooldownTimer < 0)
		{
			globalCooldownTimer = 0;
		}

		for (int i = 0; i < categoryCooldownTimer.Count; i++)
		{
			if (categoryCooldownTimer[i].timer > 0)
			{
				categoryCooldownTimer[i].timer -= Time.deltaTime;
			}
			if (categoryCooldownTimer[i].timer < 0)
			{
				categoryCooldownTimer[i].timer = 0;
			}
		}

		for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
		{
			GenericAttackDecisionLinker genericAttack = null;
			bool found = decisionToLinkDict.TryGetValue(allDecisions.CurrentData.possibleDecisions[i], out genericAttack);

			if (genericAttack != null)
			{
				genericAttack.UpdateDecisionCooldown(allDecisions.CurrentData.possibleDecisions[i]);
			}
		}

		if (displayDebug)
		{
			debugText = "--- Last decision ---\n" + lastDecision?.MyDescription;

			debugText += "\n\n--- Decision Cooldown --- " +
				"\nGlobal : " + globalCooldownTimer;

			debugText += "\n\nCategory :";
			for (int i = 0; i < categoryCooldownTimer.Count; i++)
			{
				debugText += "\n - " + categoryCooldownTimer[i].category + " : " + categoryCooldownTimer[i].timer;
			}


			debugText += "\n\nLocalDecision :";
			for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
			{
				GenericAttackDecisionLinker genericAttack = null;
				bool found = decisionToLinkDict.TryGetValue(allDecisions.CurrentData.possibleDecisions[i], out genericAttack);

				if (genericAttack != null)
				{
					debugText += "\n - ID_" + i.ToString() + " : " + allDecisions.CurrentData.possibleDecisions[i].description + " : " + genericAttack.GetDecisionCooldown(allDecisions.CurrentData.possibleDecisions[i]);
				}
			}
		}
	}

	/// <summary>
	/// Counts down only when called, i.e. once per CheckPossibleDecision, and reports true while
	/// time remains, e.g. 0.3 minus a 0.016 delta leaves 0.284 and returns true.
	/// </summary>
	public bool UpdateSubDecisionCooldown()
	{
		subDecisionCooldownTimer -= Time.deltaTime;

		if (subDecisionCooldownTimer <= 0)
		{
			subDecisionCooldownTimer = 0;
			return false;
		}

		return true;
	}

	/// <summary>
	/// Null decisions fail; an empty category always passes; a category that has never had a timer
	/// passes; otherwise it passes when its timer has reached 0.
	/// </summary>
	protected bool CooldownDecisionIsDone(GenericAttackDecision decision)
	{
		if (decision == null)
		{
			return false;
		}

		if (decision.category == null || decision.category == string.Empty)
		{
			return true;
		}

		bool found = false;

		for (int i = 0; i < categoryCooldownTimer.Count; i++)
		{
			if (categoryCooldownTimer[i].category == decision.category)
			{
				found = true;

				if (categoryCooldownTimer[i].timer == 0)
				{
					return true;
				}
			}
		}

		return !found;
	}

	/// <summary>
	/// Category entries are kept but zeroed, so their names remain listed in the debug text.
	/// </summary>
	public void ReinitCooldown()
	{
		globalCooldownTimer = 0;
		globalCooldownToAdd = 0;

		for (int i = 0; i < categoryCooldownTimer.Count; i++)
		{
			categoryCooldownTimer[i].timer = 0;
		}
		for (int i = 0; i < categoryCooldownToAdd.Count; i++)
		{
			categoryCooldownToAdd[i].timer = 0;
		}

		if (allDecisions != null && allDecisions.CurrentData)
		{
			for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
			{
				GenericAttackDecisionLinker genericAttack = null;
				bool found = decisionToLinkDict.TryGetValue(allDecisions.CurrentData.possibleDecisions[i], out genericAttack);

				if (genericAttack != null)
				{
					genericAttack.ReinitDecisionCooldown(allDecisions.CurrentData.possibleDecisions[i]);
				}
			}
		}
	}

	/// <summary>
	/// Only Global and Category entries of initialCooldowns are handled here; each decision's own
	/// initialCooldown is staged into its pending local time.
	/// </summary>
	public void InitInitialCooldown()
	{
		if (allDecisions != null && allDecisions.CurrentData)
		{
			for (int i = 0; i < allDecisions.CurrentData.initialCooldowns.Count; i++)
			{
				switch (allDecisions.CurrentData.initialCooldowns[i].type)
				{
					case GenericAttackDecision.CooldownData.CoolDownType.Global:
						AddGlobalCooldown(UnityEngine.Random.Range(allDecisions.CurrentData.initialCooldowns[i].cooldown.x, allDecisions.CurrentData.initialCooldowns[i].cooldown.y));
						break;
					case GenericAttackDecision.CooldownData.CoolDownType.Category:
						AddCategoryCooldown(UnityEngine.Random.Range(allDecisions.CurrentData.initialCooldowns[i].cooldown.x, allDecisions.CurrentData.initialCooldowns[i].cooldown.y), allDecisions.CurrentData.initialCooldowns[i].category);
						break;
				}
			}

			for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
			{
				GenericAttackDecisionLinker genericAttack = null;
				bool found = decisionToLinkDict.TryGetValue(allDecisions.CurrentData.possibleDecisions[i], out genericAttack);

				if (genericAttack != null)
				{
					genericAttack.AddDecisionCooldown(allDecisions.CurrentData.possibleDecisions[i], allDecisions.CurrentData.possibleDecisions[i].initialCooldown);
				}
			}
		}
	}

	public void AddGlobalCooldown(float cooldown)
	{
		globalCooldownToAdd += cooldown;
	}

	/// <summary>
	/// Unlike the other Add methods this is not staged and blocks checks immediately.
	/// </summary>
	public void AddSubDecisionCooldown(float cooldown)
	{
		subDecisionCooldownTimer += cooldown;
	}

	public void AddCategoryCooldown(float cooldown, string category)
	{
		AddCategoryCooldownToSpecificList(ref categoryCooldownToAdd, cooldown, category);
	}

	/// <summary>
	/// Merges by category name, so each list holds one entry per category, e.g. adding 0.5 to an
	/// existing "melee" at 1 gives 1.5, while a new name appends an entry.
	/// </summary>
	private void AddCategoryCooldownToSpecificList(ref List<CooldownCategoryPair> cooldownList, float cooldown, string category)
	{
		for (int i = 0; i < cooldownList.Count; i++)
		{
			if (cooldownList[i].category == category)
			{
				cooldownList[i].timer += cooldown;
				return;
			}
		}

		cooldownList.Add(new CooldownCategoryPair() { category = category, timer = cooldown });
	}

	/// <summary>
	/// Does nothing while forced decisions are queued, so cooldowns from forced choices accumulate
	/// until the queue empties; pending entries are zeroed rather than removed.
	/// </summary>
	public void EffectiveAddCooldown()
	{
		if (forcedDecisions.Count > 0)
		{
			return;
		}

		globalCooldownTimer += globalCooldownToAdd;
		globalCooldownToAdd = 0;

		for (int i = 0; i < categoryCooldownToAdd.Count; i++)
		{
			AddCategoryCooldownToSpecificList(ref categoryCooldownTimer, categoryCooldownToAdd[i].timer, categoryCooldownToAdd[i].category);
			categoryCooldownToAdd[i].timer = 0;
		}

		if (allDecisions != null && allDecisions.CurrentData)
		{
			for (int i = 0; i < allDecisions.CurrentData.possibleDecisions.Count; i++)
			{
				GenericAttackDecisionLinker genericAttack = null;
				bool found = decisionToLinkDict.TryGetValue(allDecisions.CurrentData.possibleDecisions[i], out genericAttack);

				if (genericAttack != null)
				{
					genericAttack.EffectiveAddDecisionCooldown(allDecisions.CurrentData.possibleDecisions[i]);
				}
			}
		}
	}

	public void AddForcedDecisions(GenericAttackDecision decisionsToAdd)
	{
		// A queued decision is chosen only if it is in decisionToLinkDict when dequeued, which
		// InitDecisions does for decisions queued before it runs.
		forcedDecisions.Enqueue(decisionsToAdd);
	}

	public void AddForcedDecisions(List<GenericAttackDecision> decisionsToAdd)
	{
		for (int i = 0; i < decisionsToAdd.Count; i++)
		{
			forcedDecisions.Enqueue(decisionsToAdd[i]);
		}
	}

	public void CleanForcedDecisions()
	{
		forcedDecisions.Clear();
	}

	/// <summary>
	/// The base handler always answers false; the method is virtual.
	/// </summary>
	public virtual bool AtLeastOnePossibleAtk(MagicCustomController target)
	{
		return false;
	}

	public void OnUpdate()
	{
		// Without a current list nothing ticks, so all timers stay frozen.
		if (allDecisions.CurrentData == null)
		{
			return;
		}

		UpdateCooldown();

		if (IsTakingDecision > 0)
		{
			IsTakingDecision--;
		}
	}
	#endregion
}
