/*
 * Decides whether an attack hurts a controller and how much. OnTouch first runs CanApplyDamage,
 * which filters by damage-type mask and collider type and, on rejection, makes Physics2D ignore
 * the attack's colliders. It then scales the damage by controller-type ratio, damage-type ratio,
 * the attacker's modificator, local modifiers, status hooks and absorbers before passing it to the
 * health manager. After that it runs the death or hit actions chosen by the active flags, the
 * per-collider reactions and the OnReceiveHit callback. Invincibility is a list of pooled
 * InvincibleSource entries ticked in Update. OnEnable and OnDisable register and unregister the
 * colliders with FightColliderIgnoreManager under CurrentColliderType.
 */
using UnityEngine;
using Magic.EngineMaths;
using Flags.Generic;
using Magic.Helpers;
using MovementSystem.Engine;
using Status.Custom;
using Magic.StateMachine;
using MagicLib.Engine;
using UnityEngine.VFX;
using Magic.Gameplay.GameRunEvents;
using System.Collections;
using System.Collections.Generic;
using System;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.OdinInspector;

public class DamageReceiver : MagicBehavior, IFlagable, IOnEnable, IOnDisable, IPooled, IDuplicable
{
    /// <summary>
    /// Action groups picked by the active flags through SetThisFlags; OnTouch runs them on hits
    /// that do not kill.
    /// </summary>
    public DamageReceiverFlagToData allToDoOnReceiveDamage = new DamageReceiverFlagToData();
    /// <summary>
    /// Action groups picked by the same flags; ReactToDeath runs them.
    /// </summary>
    public DamageReceiverDeathFlagToData allToDoOnDeath = new DamageReceiverDeathFlagToData();
    //C'est la layer sur laquelle ce Collider va changer ses "IgnoreCollision"
    [SerializeField] FightColliderIgnoreManager.ColType colliderType = FightColliderIgnoreManager.ColType.Enemy;
    //Pour éviter de sortir de la map à cause d'une desactivation trop rapide
    public float desactivateAfterDelay = 0.1f;
    //Tout les damage absorber possible, qui sont fixe et affecte ce receiver peut importe son etat
    public List<AbsorbDamageBehavior> fixedDamageAbsorbers = new List<AbsorbDamageBehavior>();
    /// <summary>
    /// Run by OnBlock with this receiver as argument.
    /// </summary>
    public List<GameAction> onDamageBlockActions = new List<GameAction>();
    /// <summary>
    /// Event sent to each entry of VFXToDisable by DeactivateVFX.
    /// </summary>
    public string disableVFXEventName = "OnStop";
    /// <summary>
    /// When false, OnEnable and OnDisable leave FightColliderIgnoreManager untouched.
    /// </summary>
    public bool registerFightColliderIgnoreManager = true;
    /// <summary>
    /// Bit mask matched against the attack's damage type in CanApplyDamage; whether a match admits
    /// or rejects the hit depends on maskType.
    /// </summary>
    [DamageType]
    public int damageTypeMask = DamageTypeList.None;

    //Used for boss to detect lethal hit which should be set to false directly
    public bool desactivateColliderOnDeath;
    /// <summary>
    /// Read only by DeactivateVFX, which runs on the hit that kills.
    /// </summary>
    public bool desactivateVFXOnDeath;
    public VisualEffect[] VFXToDisable;

    //Detect incoming hit
    List<Collider2D> allHits = new List<Collider2D>();
    /// <summary>
    /// How damageTypeMask is used: None skips the type check, OnlyWhenType accepts only overlapping
    /// types, IgnoreType rejects them.
    /// </summary>
    public DamageTypeMaskType maskType;

    /// <summary>
    /// The references below are filled by LinkAllDependencies only when left null in the inspector.
    /// </summary>
    [BoxGroup("Receiver")]
    [ColorFoldout("green", "green")]
    [ReadOnly]
    public ClassicHealthManager healthManager;
    [ReadOnly]
    public Collider2D receiveDamageCol;
    /// <summary>
    /// Extra colliders handled together with receiveDamageCol when enabling, registering and
    /// ignoring collisions.
    /// </summary>
    [ReadOnly]
    public Collider2D[] additionnalReceiveDamageCol;
    [ReadOnly]
    public EjectionManager ejectionManager;
    [ReadOnly]
    public ControllerMovement move;
    [ReadOnly]
    public ControllerAnimation anim;
    [ReadOnly]
    public StatusBehavior statuManager;
    [ReadOnly]
    public StateMachine stateMachine;

    /// <summary>
    /// Per-type multipliers; only the first entry whose type equals the attack's damageType is
    /// applied.
    /// </summary>
    [BoxGroup("Receiver")]
    [ReadOnly]
    public DamageRatioPerDamageTypeData damageRatioPerDamageTypes;
    /// <summary>
    /// Filled at runtime through RegisterAbsorber and run before fixedDamageAbsorbers in
    /// ComputeAbsorbDamages.
    /// </summary>
    private List<AbsorbDamageBehavior> damageAbsorbers = new List<AbsorbDamageBehavior>();

    /// <summary>
    /// Deactivated by ReactToDeath; every entry is dereferenced, so the array and its entries must
    /// be set.
    /// </summary>
    [BoxGroup("Receiver")]
    [ReadOnly]
    public GameObject[] ToDesactivateOnDeath;
    /// <summary>
    /// Seconds after OnEnableBehavior during which Blocked reports true, unless the receiver is
    /// captured.
    /// </summary>
    [BoxGroup("Receiver")]
    public float invincibleTimeOnEnableTime;
    /// <summary>
    /// Lets ResetIgnoreUnWanted undo the collision ignores that IgnoreUnWanted set.
    /// </summary>
    [BoxGroup("Receiver")]
    [InfoBox("Needed for adaptative arrow to avoid being ejected multiple time")]
    public bool saveAllHits;
    /// <summary>
    /// Set by OnTouch once CanApplyDamage has passed, even when the hit does no damage.
    /// </summary>
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public FightCollider lastFightCollider { get; private set; }
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public FightCollider LastBlockCollider { get; private set; }
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public ContactPoint2D lastContact { get; private set; }
    /// <summary>
    /// False while any invincible source is active, whether timed or unlimited.
    /// </summary>
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public bool CanReceiveDamage => invincibleSources.Count == 0;
    /// <summary>
    /// A captured receiver is treated as hittable by Blocked despite invincibility.
    /// </summary>
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public bool IsCaptured => stateMachine != null ? stateMachine.IsStateActive("Captured") : false;
    /// <summary>
    /// Starts as colliderType in OnEnable or CheckInit; CanApplyDamage compares the attack's type
    /// against it.
    /// </summary>
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public FightColliderIgnoreManager.ColType CurrentColliderType { get; private set; }
    /// <summary>
    /// Absolute Time.time at which the on-enable invincibility window ends.
    /// </summary>
    private float initialInvincibleTime;

    /// <summary>
    /// Multipliers applied in sequence; [0.5, 2] leaves 10 damage at 10, and [0.5, 0.5] turns it
    /// into 2.5. Cleared in OnEnableBehavior.
    /// </summary>
    private List<float> currentDamageModifiers = new List<float>();
    public Action<FightCollider> OnReceiveHit { get; set; }
    /// <summary>
    /// Recycles InvincibleSource objects; entries go back to it through
    /// RemoveInvincibleSource(InvincibleSource).
    /// </summary>
    private ClassPool<InvincibleSource> invincibleSourcesPool = new ClassPool<InvincibleSource>(5);
    private List<InvincibleSource> invincibleSources = new List<InvincibleSource>(5);
    /// <summary>
    /// Set from the health manager's LastDamageTaken in OnTouch, from AbsorbDamages, or to -1 by
    /// the parameterless ReactToDeath.
    /// </summary>
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public float LastReceivedDamage { get; private set; }
    [BoxGroup("Receiver"), Sirenix.OdinInspector.ReadOnly]
    public int LastReceivedDamageType { get; private set; }
    /// <summary>
    /// When true, Blocked ignores the dead state.
    /// </summary>
    [BoxGroup("Receiver"),Sirenix.OdinInspector.ReadOnly]
    public bool CanReceiveDamageAfterDeath { get; set; }

    /// <summary>
    /// Extra reaction run by ReactToSpecificCollider when the flag is active, the hit collider
    /// matches and the cooldown has passed.
    /// </summary>
    [Serializable]
    public class ColliderReactionCouple
    {
        [SpaceArea]
        public Flag neededFlag;
        public Collider2D targetCollider;
        public GameAction[] specificReactions;
        /// <summary>
        /// Holds the Time.time of the last firing; 0 means it never fired, so the cooldown is
        /// skipped.
        /// </summary>
        public float TimeSinceLastReaction { get; set; }
        public HandleFloat timeBetweenReactions = new HandleFloat("timeBetweenReactions", typeof(ColliderReactionCouple));
    }

    [Space]
    public ColliderReactionCouple[] specificColliderReactions;
    private bool isEnabled;

    /// <summary>
    /// Damage multiplier for one damage type, read per controller through HandleFloat.
    /// </summary>
    [Serializable]
    public class DamageRatioPerDamageType
    {
        [DamageType]
        public int damageType;
        //sa valeur peut monter dynamiquement via des effets external ou status
        public HandleFloat ratio = new HandleFloat(1f, "ratioDamage", typeof(DamageRatioPerDamageType));
    }

    /// <summary>
    /// Concrete non-generic subclasses give the serializer a fixed type for the flag-to-data lists.
    /// </summary>
    [Serializable]
    public class DamageReceiverCouple : FlagDataCouple<OnReceiveDamageActionGroup>
    {
    }

    [Serializable]
    public class DamageReceiverFlagToData : FlagToDataList<OnReceiveDamageActionGroup, DamageReceiverCouple>
    {
    }

    [Serializable]
    public class DamageReceiverDeathCouple : FlagDataCouple<OnReceiveDamageActionGroup>
    {
    }

    [Serializable]
    public class DamageReceiverDeathFlagToData : FlagToDataList<OnReceiveDamageActionGroup, DamageReceiverDeathCouple>
    {
    }

    /// <summary>
    /// Read by the switch in CanApplyDamage; None applies no type filtering.
    /// </summary>
    public enum DamageTypeMaskType
    {
        None,
        OnlyWhenType,
        IgnoreType,
    }

    /// <summary>
    /// Creates a new OnReceiveDamageActionGroup asset through ScriptableCreator.
    /// </summary>
    private void CreateNewData()
    {
        ScriptableCreator.CreateScriptable<OnReceiveDamageActionGroup>();
    }

    /// <summary>
    /// healthManager is searched from the root of the controller's hierarchy, receiveDamageCol
    /// under this object (itself included), and the rest under the controller.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (healthManager == null)
        {
            healthManager = controller.transform.root.GetComponentInChildren<ClassicHealthManager>();
        }

        if (receiveDamageCol == null)
        {
            receiveDamageCol = transform.GetComponentInChildren<Collider2D>();
        }

        if (ejectionManager == null)
        {
            ejectionManager = controller.GetComponentInChildren<EjectionManager>();
        }

        if (move == null)
        {
            move = controller.GetComponentInChildren<ControllerMovement>();
        }

        if (anim == null)
        {
            anim = controller.GetComponentInChildren<ControllerAnimation>();
        }

        if (statuManager == null)
        {
            statuManager = controller.GetComponentInChildren<StatusBehavior>();
        }

        if (stateMachine == null)
        {
            stateMachine = controller.GetComponentInChildren<StateMachine>();
        }
    }

    /// <summary>
    /// Records the value only; health is not changed here.
    /// </summary>
    public void AbsorbDamages(float absorbedDamages)
    {
        LastReceivedDamage = absorbedDamages;
    }

    /// <summary>
    /// Before the first OnEnable, copies the serialized collider type so CanApplyDamage already
    /// compares against it.
    /// </summary>
    public void CheckInit()
    {
        if (!isEnabled)
        {
            CurrentColliderType = colliderType;
        }
    }

    /// <summary>
    /// With register true the absorber is added once; with false every call removes one occurrence.
    /// </summary>
    public void RegisterAbsorber(AbsorbDamageBehavior absorber, bool register)
    {
        if (register && !damageAbsorbers.Contains(absorber))
        {
            damageAbsorbers.Add(absorber);
        }
        else if(!register)
        {
            damageAbsorbers.Remove(absorber);
        }
    }

    /// <summary>
    /// True when dead and CanReceiveDamageAfterDeath is false, or when invincible or still inside
    /// the enable window while not captured. A captured receiver with an invincible source
    /// therefore gives false on the second clause.
    /// </summary>
    public virtual bool Blocked()
    {
        return ((!CanReceiveDamageAfterDeath && healthManager && healthManager.IsDead)
            || ((!CanReceiveDamage || Time.time < initialInvincibleTime) && !IsCaptured));
    }

    /// <summary>
    /// Returns whether the receiver is dead after the hit, and also when it was already dead. A
    /// null atkCol skips the CanApplyDamage check. The three try blocks log their exceptions, so a
    /// failure in one stage still lets the later stages run.
    /// </summary>
    public virtual bool OnTouch(FightCollider atkCol, float baseDamage, ContactPoint2D contact, FightComponent fc, FightColliderData data, bool canApplySelf = false, bool ignoreArmor = false, bool ignoreStatus = false)
    {
        if (atkCol && !CanApplyDamage(atkCol, data, canApplySelf))
        {
            return false;
        }

        StatusBehavior attackerStatus = null;
        // The attacker's status comes from the fight component's controller and, failing that,
        // from the collider's controller.
        atkCol?.CurrentFightComponent?.controller.TryGetSpecificBehavior(ref attackerStatus);
        if (!attackerStatus && atkCol != null)
            atkCol.controller.TryGetSpecificBehavior(ref attackerStatus);
        float finalDamage = baseDamage;
        try {
            fc?.OnAttackJustBeforeHit(this, atkCol);

            lastContact = contact;
            lastFightCollider = atkCol;

            // Both ratios multiply, so 10 damage with a controller ratio of 1.5 and a type ratio
            // of 0.5 becomes 7.5.
            ApplyDamageRatioDependingOnController(data, ref finalDamage);
            ApplyDamageRatioByDamageType(data, ref finalDamage);
            if (!ignoreStatus) {
                attackerStatus?.OnHitOtherController(
                    fightComp: fc,
                    receiver: this,
                    contact: contact,
                    fightCollider: atkCol
                );
            }
        }
        catch(Exception e) {
            MagicDebug.DebugLogException(e, this);
        }

        // Captured once, so a health manager destroyed during the hit does not change which
        // branches run.
        bool healthManagerExist = healthManager;
        bool wasDeadBeforeCalcs = false;

        try {
            if (data)
            {
                LastReceivedDamageType = data.damageType;
            }

            if (fc)
            {
                finalDamage = fc.GetDamageWithModificator(finalDamage, this);
            }

            // Local modifiers apply after the attacker's modificator, and status hooks can then
            // change the result by ref.
            finalDamage = ApplyDamageModifiers(finalDamage);

            if (!ignoreStatus) {
                statuManager?.OnReceiveHit(
                    fightComp: fc,
                    receiver: this,
                    contact: contact,
                    finalDamage: ref finalDamage
                );
            }

            // Each absorber gets the amount from before absorption while reducing finalDamage in
            // turn.
            var finalDamageBase = finalDamage;
            ComputeAbsorbDamages(finalDamageBase, ref finalDamage, fc, contact);

            if (healthManagerExist)
            {
                // A receiver already dead takes no damage and skips the death reaction;
                // LastReceivedDamage keeps its old value.
                wasDeadBeforeCalcs = healthManager.IsDead;
                if (!wasDeadBeforeCalcs)
                {
                    healthManager.ApplyDamage(finalDamage, ignoreArmor, atkCol != null ? atkCol : (object)fc);
                    // The amount the health manager actually took, which can differ from
                    // finalDamage; it is what the attacker's after-hit hook receives.
                    LastReceivedDamage = healthManager.LastDamageTaken;
                }
            }

            if (!ignoreStatus) {
                attackerStatus?.OnAfterHitOtherController(
                    fightComp: fc,
                    receiver: this,
                    contact: contact,
                    finalDamage: LastReceivedDamage,
                    fightCollider: atkCol
                );
                statuManager?.OnAfterReceiveHit(
                    fightComp: fc,
                    receiver: this,
                    contact: contact,
                    finalDamage: ref finalDamage
                );
            }
        }
        catch (Exception e) {
            MagicDebug.DebugLogException(e, this);
        }

        try
        {
            //We don't want to react again if we have already been killed
            if (!wasDeadBeforeCalcs)
            {
                // Runs only on the hit that turns the receiver from alive to dead.
                if (healthManagerExist && healthManager.IsDead)
                {
                    // With last-will active, death actions wait for the last-will timer.
                    if (healthManager.allData.CurrentData.lastWillEffectHandle.GetValue(controller))
                    {
                        MagicUtility.RunAfter(() => {
                            ReactToDeath(contact, fc);
                        }, healthManager.allData.CurrentData.lastWillTimerHandle.GetValue(controller));
                    }
                    else
                    {
                        ReactToDeath(contact, fc);
                    }

                    if (desactivateColliderOnDeath)
                    {
                        // The controller is checked when the delay ends, so a controller already
                        // inactive by then leaves this object as it is.
                        MagicUtility.RunAfter(() =>
                        {
                            if (controller.gameObject.activeInHierarchy) {
                                gameObject.SetActive(false);
                            }
                        }, desactivateAfterDelay);
                    }

                    DeactivateVFX();
                }
                else
                {
                    // Non-lethal hit: the flag-chosen actions get the attack collider, its
                    // controller and the contact.
                    allToDoOnReceiveDamage?.CurrentData.AllActions?.Execute(atkCol, this, fc, atkCol != null ? atkCol.controller : null, contact, lastFightCollider, this);
                }
            }

            // Per-collider reactions and the callback run on every accepted hit, even on an
            // already dead receiver.
            if (specificColliderReactions != null && specificColliderReactions.Length > 0)
            {
                ReactToSpecificCollider();
            }

            ReceiveHitCallBack(atkCol);
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogException(e, this);
        }
        return healthManagerExist && healthManager.IsDead;
    }

    /// <summary>
    /// Replays the damage pipeline without a contact, absorbers or health change, for predicting a
    /// hit; status uses its simulate hook and the attacker's status is not involved.
    /// </summary>
    public float GetFinalDamage(FightColliderData fightColliderData, FightComponent attackerFightComp, float baseDamage)
    {
        float finalDamage = baseDamage;

        ApplyDamageRatioDependingOnController(fightColliderData, ref finalDamage);
        ApplyDamageRatioByDamageType(fightColliderData, ref finalDamage);

        if (attackerFightComp)
        {
            finalDamage = attackerFightComp.GetDamageWithModificator(finalDamage, this);
        }

        finalDamage = ApplyDamageModifiers(finalDamage);
        statuManager?.OnSimulateReceiveHit(
            fightComp: attackerFightComp,
            receiver: this,
            contact: new ContactPoint2D(),
            finalDamage: ref finalDamage
        );

        return finalDamage;
    }

    /// <summary>
    /// Uses the first entry whose controllerType equals this controller's; with no match the damage
    /// is unchanged.
    /// </summary>
    private void ApplyDamageRatioDependingOnController(FightColliderData data, ref float finalDamage)
    {
        if (data == null || data.damageRatioPerControllerTypes == null)
        {
            return;
        }

        for (int i = 0; i < data.damageRatioPerControllerTypes.Length; i++)
        {
            if (data.damageRatioPerControllerTypes[i] != null && data.damageRatioPerControllerTypes[i].controllerType == controller.controllerType)
            {
                finalDamage = finalDamage * data.damageRatioPerControllerTypes[i].ratio;
                return;
            }
        }
    }

    /// <summary>
    /// Matches on data.damageType, not on the collider's override type used by CanApplyDamage.
    /// </summary>
    private void ApplyDamageRatioByDamageType(FightColliderData data, ref float finalDamage)
    {
        if (data == null || damageRatioPerDamageTypes == null)
        {
            return;
        }

        for (int i = 0; i < damageRatioPerDamageTypes.damageRatioPerDamageTypes.Length; i++)
        {
            if (damageRatioPerDamageTypes.damageRatioPerDamageTypes[i] != null && damageRatioPerDamageTypes.damageRatioPerDamageTypes[i].damageType == data.damageType)
            {
                finalDamage = finalDamage * damageRatioPerDamageTypes.damageRatioPerDamageTypes[i].ratio.GetValue(controller);
                return;
            }
        }
    }

    /// <summary>
    /// Runtime absorbers run before fixed ones; null entries are skipped.
    /// </summary>
    public void ComputeAbsorbDamages(float finalDamageBase, ref float finalDamage, FightComponent fightComp, ContactPoint2D contact)
    {
        for (int i = 0; i < damageAbsorbers.Count; i++)
        {
            damageAbsorbers[i]?.AbsorbDamage(this, finalDamageBase, ref finalDamage, fightComp, contact);
        }
        foreach (var absorber in fixedDamageAbsorbers)
        {
            absorber?.AbsorbDamage(this, finalDamageBase, ref finalDamage, fightComp, contact);
        }
    }

    /// <summary>
    /// Sends disableVFXEventName to each non-null effect when desactivateVFXOnDeath is set.
    /// </summary>
    void DeactivateVFX()
    {
        if (desactivateVFXOnDeath && VFXToDisable != null)
        {
            for (int i = 0; i < VFXToDisable.Length; i++)
            {
                VFXToDisable[i]?.SendEvent(disableVFXEventName);
            }
        }
    }

    /// <summary>
    /// An empty list returns the damage unchanged.
    /// </summary>
    private float ApplyDamageModifiers(float finalDamage)
    {
        for (int i = 0; i < currentDamageModifiers.Count; i++)
        {
            finalDamage *= currentDamageModifiers[i];
        }
        return finalDamage;
    }

    /// <summary>
    /// Without onlyIfNotExisting, duplicates stack: adding 0.5 twice quarters the damage.
    /// </summary>
    public void AddDamageModifier(float ratio, bool onlyIfNotExisting = false)
    {
        if (onlyIfNotExisting)
        {
            MagicGameObject.AddUniqueList(currentDamageModifiers, ratio);
        }
        else
        {
            currentDamageModifiers.Add(ratio);
        }
    }

    /// <summary>
    /// Matches by exact float equality; all removes every copy and otherwise only one is removed.
    /// </summary>
    public void RemoveDamageModifier(float ratio, bool all = false)
    {
        if (all)
        {
            while (currentDamageModifiers.Contains(ratio))
            {
                currentDamageModifiers.Remove(ratio);
            }
        }
        else
        {
            currentDamageModifiers.Remove(ratio);
        }
    }

    /// <summary>
    /// For a reaction last fired at 10.0 with a 2-second interval, a hit at 11.5 or at exactly 12.0
    /// is skipped and a hit at 12.1 fires.
    /// </summary>
    private void ReactToSpecificCollider()
    {
        for (int i = 0; i < specificColliderReactions.Length; i++)
        {
            if (specificColliderReactions[i].neededFlag != null && !specificColliderReactions[i].neededFlag.ExistInList(controller.CurrentActiveFlags))
            {
                continue;
            }

            if (specificColliderReactions[i].targetCollider != null)
            {
                if (lastContact.collider != specificColliderReactions[i].targetCollider)
                {
                    continue;
                }
            }

            if (specificColliderReactions[i].TimeSinceLastReaction != 0)
            {
                if (Time.time <= specificColliderReactions[i].TimeSinceLastReaction + specificColliderReactions[i].timeBetweenReactions.GetValue(controller))
                {
                    continue;
                }
            }

            // The timestamp is stored before the actions run.
            specificColliderReactions[i].TimeSinceLastReaction = Time.time;
            for (int j = 0; j < specificColliderReactions[i].specificReactions.Length; j++)
            {
                specificColliderReactions[i].specificReactions[j].Action(this);
            }
        }
    }

    /// <summary>
    /// Null entries among the extra colliders are skipped.
    /// </summary>
    public void EnableDamageReceivers(bool enable)
    {
        receiveDamageCol.enabled = enable;
        for (int i = 0; i < additionnalReceiveDamageCol.Length; i++)
        {
            if (additionnalReceiveDamageCol[i])
            {
                additionnalReceiveDamageCol[i].enabled = enable;
            }
        }
    }

    /// <summary>
    /// Death not caused by a hit: -1 marks that no damage amount applies, and there is no contact
    /// or attacker.
    /// </summary>
    public void ReactToDeath()
    {
        LastReceivedDamage = -1;
        ReactToDeath(new ContactPoint2D(), null);
    }

    public void ReactToDeath(ContactPoint2D contact, FightComponent fc)
    {
        //­Desactive tout ce qu'il ne faut pas voir
        for (int i = 0; i < ToDesactivateOnDeath.Length; i++)
        {
            ToDesactivateOnDeath[i].SetActive(false);
        }

        // Death actions receive no attack collider; the attacker's controller comes from fc when
        // given.
        allToDoOnDeath?.CurrentData.AllActions?.Execute(null, this, fc, fc != null ? fc.controller : null, contact, lastFightCollider, this);
    }

    public void ReceiveHitCallBack(FightCollider atkCol)
    {
        this.OnReceiveHit?.Invoke(atkCol);
    }

    /// <summary>
    /// canApplySelf here is when we want to receive damage directly instead of going through the collider system
    /// </summary>
    /// <param name="atkCol"></param>
    /// <param name="dmg"></param>
    /// <param name="data"></param>
    /// <param name="canApplySelf">is when we want to apply damage without being in a different layer</param>
    /// <returns></returns>
    public bool CanApplyDamage(FightCollider atkCol, FightColliderData data, bool canApplySelf = false)
    {
        //When hit collider is destroyed we must ignore the attack
        if (atkCol != null && !atkCol.CanApplyDamage)
        {
            return false;
        }

        // The collider's override type wins; otherwise data supplies the type, so data must be set
        // in that case.
        var atkColType = (atkCol != null && atkCol.OverrideDamageTypeEnable) ? atkCol.OverrideDamageType : data.damageType;
        switch (maskType)
        {
            case DamageTypeMaskType.OnlyWhenType:
                // Mask 0b0110 against attack type 0b1000 shares no bit, so the hit is rejected;
                // All on either side always passes.
                if (damageTypeMask != DamageTypeList.All && atkColType != DamageTypeList.All && (damageTypeMask & atkColType) == 0)
                {
                    IgnoreUnWanted(atkCol);
                    return false;
                }
                break;
            case DamageTypeMaskType.IgnoreType:
                // None on either side never rejects; an All attack is always rejected, otherwise
                // any shared bit rejects.
                if (damageTypeMask != DamageTypeList.None && atkColType != DamageTypeList.None)
                {
                    if (atkColType == DamageTypeList.All || ((damageTypeMask & atkColType) != 0))
                    {
                        IgnoreUnWanted(atkCol);
                        return false;
                    }
                }
                break;
            default:
                break;
        }

        // An attack on the same collider type as this receiver, such as enemy against enemy, is
        // rejected unless it is TouchBoth or canApplySelf is set.
        if (atkCol != null && atkCol.CurrentColType != FightColliderIgnoreManager.ColType.TouchBoth && atkCol.CurrentColType == CurrentColliderType && !canApplySelf)
        {
            IgnoreUnWanted(atkCol);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Turns off physics contact between each attack collider and every receiver collider so the
    /// rejected attack stops touching; pairs with a ground-layer collider are left alone.
    /// </summary>
    private void IgnoreUnWanted(FightCollider atkCol)
    {
        for (int i = 0; i < atkCol.atkCols.Count; i++)
        {
            if (atkCol.atkCols[i].gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer() && receiveDamageCol.gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer())
            {
                Physics2D.IgnoreCollision(atkCol.atkCols[i], receiveDamageCol, true);
            }

            if (saveAllHits)
            {
                // Recorded even when the ground layer skipped the ignore, so ResetIgnoreUnWanted
                // may re-enable pairs that were never ignored.
                allHits.Add(atkCol.atkCols[i]);
            }

            for (int j = 0; j < additionnalReceiveDamageCol.Length; j++)
            {
                if (atkCol.atkCols[i].gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer() && additionnalReceiveDamageCol[j].gameObject.layer != SingletonScriptableObject<GameplayHandler>.Instance.GetGroundLayer())
                {
                    Physics2D.IgnoreCollision(atkCol.atkCols[i], additionnalReceiveDamageCol[j], true);
                }
            }
        }
    }

    /// <summary>
    /// Restores collisions for every recorded collider still alive, then forgets them.
    /// </summary>
    public void ResetIgnoreUnWanted()
    {
        for (int i = 0; i < allHits.Count; i++)
        {
            if (allHits[i] != null)
            {
                Physics2D.IgnoreCollision(allHits[i], receiveDamageCol, false);
                for (int j = 0; j < additionnalReceiveDamageCol.Length; j++)
                {
                    Physics2D.IgnoreCollision(allHits[i], additionnalReceiveDamageCol[j], false);
                }
            }
        }
        allHits.Clear();
    }

    /// <summary>
    /// Picks the current action group of both lists from the given flags.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allToDoOnReceiveDamage.RefreshCurrentDataFromFlags(flags);
        allToDoOnDeath.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Prefers the movement component's center and falls back to the controller's position.
    /// </summary>
    public Vector3 GetCenterOfController()
    {
        if (move)
        {
            return move.GetControllerCenter();
        }
        return controller.Transform.position;
    }

    /// <summary>
    /// Top middle of the collider bounds: center (0, 1) with extents.y 0.5 gives (0, 1.5).
    /// </summary>
    public Vector3 GetColUp()
    {
        Bounds bounds = receiveDamageCol.bounds;

        return bounds.center + Vector3.up * bounds.extents.y;
    }

    public Vector3 GetColCenter()
    {
        return receiveDamageCol.bounds.center;
    }

    /// <summary>
    /// Uses the controller's position, not the collider bounds.
    /// </summary>
    public Vector3 GetColDown()
    {
        return controller.Transform.position;
    }

    /// <summary>
    /// Only the stored type changes; the manager registration keeps the type used in OnEnable until
    /// OnDisable.
    /// </summary>
    public void ChangeColliderType(FightColliderIgnoreManager.ColType colType)
    {
        CurrentColliderType = colType;
    }

    /// <summary>
    /// Starts the enable invincibility window and drops all damage modifiers.
    /// </summary>
    public void OnEnableBehavior()
    {
        initialInvincibleTime = Time.time + invincibleTimeOnEnableTime;
        currentDamageModifiers.Clear();
    }

    public void OnDisableBehavior()
    {

    }

    /// <summary>
    /// Resets the type to the serialized colliderType, dropping any ChangeColliderType change, then
    /// registers the colliders.
    /// </summary>
    public void OnEnable()
    {
        isEnabled = true;
        CurrentColliderType = colliderType;
        if (registerFightColliderIgnoreManager)
        {
            if (receiveDamageCol)
            {
                FightColliderIgnoreManager.Register(CurrentColliderType, receiveDamageCol);
            }
            for (int i = 0; i < additionnalReceiveDamageCol.Length; i++)
            {
                if (additionnalReceiveDamageCol[i])
                {
                    FightColliderIgnoreManager.Register(CurrentColliderType, additionnalReceiveDamageCol[i]);
                }
            }
        }

        allHits.Clear();
        // The fallback lookup runs after registration, so a collider found here is not registered
        // in this call.
        if (receiveDamageCol == null)
        {
            receiveDamageCol = transform.GetComponent<Collider2D>();
        }
    }

    /// <summary>
    /// Unregisters under CurrentColliderType as it is at this moment, then drops recorded hits and
    /// every invincible source.
    /// </summary>
    public void OnDisable()
    {
        if (registerFightColliderIgnoreManager)
        {
            if (receiveDamageCol)
            {
                FightColliderIgnoreManager.UnRegister(CurrentColliderType, receiveDamageCol);
            }
            for (int i = 0; i < additionnalReceiveDamageCol.Length; i++)
            {
                if (additionnalReceiveDamageCol[i])
                {
                    FightColliderIgnoreManager.UnRegister(CurrentColliderType, additionnalReceiveDamageCol[i]);
                }
            }
        }

        allHits.Clear();
        invincibleSources.Clear();

        isEnabled = false;
    }

    /// <summary>
    /// Iterates backwards because an expiring source removes itself from the list during its
    /// Update.
    /// </summary>
    void Update()
    {
        // Invincibility timers and flashing stop while the run manager reports that status should
        // not update.
        if (!SingletonNoEdit<GameRunManager>.singleton.ShouldUpdateStatus())
        {
            return;
        }

        for (int i = invincibleSources.Count - 1; i >= 0; i--)
        {
            invincibleSources[i].Update(Time.deltaTime);
        }
    }

    /// <summary>
    /// Stores the blocked collider before the block actions run, so they can read it.
    /// </summary>
    public void OnBlock(FightCollider incomingCollider)
    {
        LastBlockCollider = incomingCollider;
        this.onDamageBlockActions?.Execute(this);
    }

    /// <summary>
    /// Every call adds a new entry, even for a source already present.
    /// </summary>
    public void AddInvincibleSource(object source, bool isUnlimited, bool shouldFlash, float time = 0, float flashInterval = 0)
    {
        var invicibleSource = invincibleSourcesPool.GetNextAvailable();
        invicibleSource.Setup(this, source, isUnlimited, shouldFlash, time, flashInterval);
        invincibleSources.Add(invicibleSource);
    }

    /// <summary>
    /// Removes only the last entry matching both source and isUnlimited.
    /// </summary>
    public void RemoveInvincibleSource(object source, bool isUnlimited)
    {
        for (int i = invincibleSources.Count - 1; i >= 0; i--)
        {
            var invincibleSource = invincibleSources[i];
            if (invincibleSource.source == source && invincibleSource.isUnlimited == isUnlimited)
            {
                RemoveInvincibleSource(invincibleSource);
                return;
            }
        }
    }

    /// <summary>
    /// Does nothing for an entry not in the list; a flashing one turns the renderer back on so it
    /// does not stay hidden, then returns to the pool.
    /// </summary>
    public void RemoveInvincibleSource(InvincibleSource source)
    {
        if(invincibleSources.Remove(source))
        {
            if (source.shouldFlash)
            {
                ControllerAnimation flashAnimation = null;
                controller.TryGetSpecificBehavior(ref flashAnimation);
                var rendererObject = flashAnimation != null ? flashAnimation.GetCurrentRendererObject() : null;
                if (rendererObject)
                {
                    rendererObject.SetActive(true);
                }
            }
            invincibleSourcesPool.PutBackAvailable(source);
        }
    }

    /// <summary>
    /// One reason for invincibility; timed entries remove themselves once their time runs out.
    /// </summary>
    public class InvincibleSource
    {
        public object source;
        public bool isUnlimited;
        public float totalTime;
        public bool shouldFlash;
        public float flashInterval;
        public DamageReceiver associatedReceiver;
        float elapsedTime;
        float flashTime;
        ControllerAnimation animation;

        /// <summary>
        /// elapsedTime restarts but flashTime keeps its value from earlier use of the pooled
        /// object.
        /// </summary>
        public void Setup(DamageReceiver receiver, object source, bool isUnlimited, bool shouldFlash, float time = 0, float flashInterval = 0)
        {
            this.source = source;
            this.isUnlimited = isUnlimited;
            this.shouldFlash = shouldFlash;
            this.totalTime = time;
            this.flashInterval = flashInterval;
            associatedReceiver = receiver;
            elapsedTime = 0;
            if (shouldFlash && receiver != null)
            {
                receiver.controller.TryGetSpecificBehavior(ref animation);
            }
        }

        /// <summary>
        /// time is the frame delta; a 0.5-second source removes itself once the summed deltas reach
        /// 0.5.
        /// </summary>
        public void Update(float time)
        {
            UpdateFlash(time);

            if (isUnlimited)
            {
                return;
            }

            elapsedTime += time;
            if (elapsedTime >= totalTime)
            {
                associatedReceiver.RemoveInvincibleSource(this);
            }
        }

        /// <summary>
        /// If Flash returns early, flashTime keeps growing.
        /// </summary>
        private void UpdateFlash(float time)
        {
            flashTime += time;
            if (flashTime >= flashInterval)
            {
                Flash();
            }
        }

        /// <summary>
        /// Toggles the current renderer object on each interval, so it blinks at twice the
        /// interval.
        /// </summary>
        void Flash()
        {
            if (!shouldFlash || animation == null)
            {
                return;
            }
            flashTime = 0;
            var rendererObject = animation.GetCurrentRendererObject();
            if (rendererObject)
            {
                rendererObject.SetActive(!rendererObject.activeSelf);
            }
        }
    }

    /// <summary>
    /// Nothing to prepare before pooling; the loader goes on at once.
    /// </summary>
    public IEnumerator OnPrePool()
    {
        yield return MagicSlicer.ReturnInstant;
    }

    public void OnInstantiate()
    {
    }

    /// <summary>
    /// Turns back on an object that the death delay may have deactivated.
    /// </summary>
    public void OnRelease()
    {
        if (desactivateColliderOnDeath && !gameObject.activeSelf)
        {
            gameObject.SetActive(true);
        }
    }

}
