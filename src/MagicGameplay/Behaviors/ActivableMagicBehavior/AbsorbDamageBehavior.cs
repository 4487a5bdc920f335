/*
 * Lets this controller take part of the damage aimed at other controllers that touch its colliding
 * enumerator. Enabling subscribes to that enumerator and to this controller's own death manager.
 * Each controller that enters is recorded, registered as protected on its DamageReceiver, and gets
 * the current data's updatable actions started through its DeathManager. Leaving, dying or
 * disabling undoes all of this. AbsorbDamage is given the damage being dealt and lowers
 * currentDamages by the share it takes, either from a fixed pool or as a percentage charged to
 * this controller's own health. Settings come from allData.CurrentData, which is chosen by flags.
 */
using UnityEngine;


using System;
using System.Collections.Generic;
using Magic.Helpers;


/// <summary>
/// Behavior used to absorb a certain amount of damage of its character and transfer it to another controller which already has a damage receiver.
/// All actions of the current data's absorb action group are executed on this receiver when damage is absorbed.
/// It also block damages from the controller to absorb.
/// 
/// </summary>
public class AbsorbDamageBehavior : ActivableMagicBehavior
{
    /// <summary>
    /// Its GameObject is on only while the behavior is enabled, and its enter and exit events
    /// decide which controllers are protected.
    /// </summary>
    public CollidingEnumerator collidingEnumerator;

    public DeathManager deathManager;

    public BaseControllerMovement move;

    public DamageReceiver damageReceiver;

    public FightComponent fightComponent;

    /// <summary>
    /// Holds one entry per enter event that found a controller. Entries are removed on exit, on
    /// that controller's death, or by UnregisterAll.
    /// </summary>
    private List<AbsorbedController> controllerToAbsorb = new List<AbsorbedController>();

    public ClassicHealthManager healthManager;

    [Serializable]
    public class AbsorbDamageDataCouple : FlagDataCouple<AbsorbDamageBehaviorData> { }

    /// Standard class to store different data with flags
    [Serializable]
    public class AbsorbDamageFlagToData : FlagToDataList<AbsorbDamageBehaviorData, AbsorbDamageDataCouple>
    {

    }

     public AbsorbDamageFlagToData allData = new AbsorbDamageFlagToData();

    /// <summary>
    /// Damage pool used only in FIX_VALUE mode. Each hit draws it down, and enabling resets it to
    /// 0, so it has to be set after enabling.
    /// </summary>
    public float FixedDamageToAbsorb { get; set; }

    public void AbsorbDamage(DamageReceiver dmgReceiver, float baseDamages, ref float currentDamages, FightComponent atkCpt, ContactPoint2D contact)
    {
        // While disabled, currentDamages is left untouched.
        if (!IsActive)
            return;

        float amountToAbsorb = 0;
        // Example: currentDamages 30 with a pool of 20 passes 10 on and empties the pool, while
        // currentDamages 5 with a pool of 20 passes 0 on and leaves 15. This mode neither checks
        // the receiver nor touches health.
        if (allData.CurrentData.absorbType == AbsorbDamageBehaviorData.EAbsorbType.FIX_VALUE)
        {
            amountToAbsorb = Mathf.Max(currentDamages - FixedDamageToAbsorb, 0);

            FixedDamageToAbsorb = Mathf.Max(FixedDamageToAbsorb - currentDamages, 0);

            currentDamages = amountToAbsorb;
            return;
        }
        else if(!ContainsReceiver(dmgReceiver))
            return;

        // Past this point the receiver is one registered through the enumerator. The share is a
        // percentage of baseDamages or of currentDamages.
        switch (allData.CurrentData.absorbType)
        {
            case AbsorbDamageBehaviorData.EAbsorbType.FROM_BASE_DAMAGES:
                amountToAbsorb = baseDamages * allData.CurrentData.absorbPercentage;
                break;
            case AbsorbDamageBehaviorData.EAbsorbType.FROM_CURRENT_DAMAGES:
                amountToAbsorb = currentDamages * allData.CurrentData.absorbPercentage;
                break;
            default:
                // An unhandled type logs an error and leaves the share at 0, so the rest still
                // runs but absorbs nothing.
                MagicDebug.DebugLogError("Can't absorb damage as the type specified is not handled.");
                break;
        }

        if (healthManager != null)
        {
            if (healthManager.IsDead)
            {
                MagicDebug.DebugLogError("Can't absorb damage if absorber is dead !", this);
                return;
            }

            // The share is capped at remaining life. Example: FROM_CURRENT_DAMAGES at 0.5 with
            // currentDamages 30 gives 15; with only 10 life left the share becomes 10 and
            // currentDamages drops to 20.
            amountToAbsorb = Mathf.Clamp(amountToAbsorb, 0, healthManager.CurrentLife);

            currentDamages = Mathf.Max(currentDamages - amountToAbsorb, 0);

            // The share damages this controller with the attacker's fight component, and this
            // controller's own receiver is told the amount.
            healthManager.ApplyDamage(amountToAbsorb, false, atkCpt);
            damageReceiver.AbsorbDamages(amountToAbsorb);

            // On-absorb actions run even when the share is 0.
            ExecuteOnHitActions(atkCpt, contact);

            // If the absorbed hit was lethal, this controller's receiver plays its death reaction
            // with the same contact and attacker.
            if (healthManager.IsDead)
            {
                damageReceiver.ReactToDeath(contact, atkCpt);
            }
        }
        else
            MagicDebug.DebugLogError("Can't absorb damage if there is no health manager on absorber !", this);
    }

    protected override void EnableBehavior(EnableParam param)
    {
        // Subscribing before the enumerator object is switched on means contacts it reports once
        // active reach OnEnterCollider.
        collidingEnumerator.StartCollidingEvent += OnEnterCollider;
        collidingEnumerator.ExitCollidingEvent += OnExitCollider;

        deathManager.OnDeath += OnMyDeath;

        // Entries from an earlier activation are dropped.
        controllerToAbsorb.Clear();

        collidingEnumerator.gameObject.SetActive(true);

        FixedDamageToAbsorb = 0;
    }

    protected override void DisableBehavior()
    {
        collidingEnumerator.StartCollidingEvent -= OnEnterCollider;
        collidingEnumerator.ExitCollidingEvent -= OnExitCollider;

        deathManager.OnDeath -= OnMyDeath;

        // Every protected controller is released (unregistered, death event unhooked, updatable
        // actions stopped) before the enumerator turns off.
        UnregisterAll();
        collidingEnumerator.gameObject.SetActive(false);

    }
    /// <summary>
    /// Execute all onHitAction linked to this specificData (subscribe to OnHit event on controller fight component)
    /// </summary>
    /// <param name="fightComponent">fight component possibly null</param>
    /// <param name="contactPoint">contactpoint</param>
    private void ExecuteOnHitActions(FightComponent fightComponent, ContactPoint2D contactPoint)
    {
        // With no on-absorb group, nothing runs.
        if (allData.CurrentData.onAbsorbDamageActionGroup != null)
        {
            Vector2 controllerCenter = move.GetControllerCenter();
            foreach (GameAction gameAction in allData.CurrentData.onAbsorbDamageActionGroup.AllActions)
            {
                if (gameAction is OnHitAction onHitAction)
                {
                    // With an attacker, the action gets this receiver, the attacker and its
                    // controller, the contact and this controller's center. Without one, it falls
                    // back to the shorter overload with this behavior as source.
                    if (fightComponent != null)
                        onHitAction.Action(damageReceiver, fightComponent, fightComponent.controller, contactPoint, controllerCenter);
                    else
                        onHitAction.Action(this, contactPoint);
                }
                else if (gameAction != null)
                {
                    // Actions that are not OnHitAction run with this behavior as source.
                    gameAction.Action(this);
                }
            }
        }
    }


    private void OnEnterCollider(GameObject obj, Collider2D collider)
    {

        // Contacts with this controller's own object are ignored, and RegisterAsAbsorberToReceiver
        // also ignores objects under this controller.
        if (obj == controller.gameObject)
            return;

        RegisterAsAbsorberToReceiver(obj, true);

    }

    private void OnExitCollider(GameObject obj)
    {
        if (obj == controller.gameObject)
            return;
        RegisterAsAbsorberToReceiver(obj, false);
    }

    private void OnMyDeath(DeathManager deathManager)
    {
        // This controller's own death switches the behavior off, which ends every protection.
        EnableBehavior(false, null);
    }

    private void OnAbsorbingControllerDeath(DeathManager deathManager)
    {
        if (IsActive)
        {
            // A tracked controller is released through the normal exit path.
            if (GetAbsorbedControllerFromController(deathManager.controller) != null)
            {
                RegisterAsAbsorberToReceiver(deathManager.controller.gameObject, false);
            }
            else
            {
                // For an untracked controller, a temporary entry holding only its death manager is
                // enough to unhook the event and stop its updatable actions.
                MagicDebug.DebugLogError("Should not happen anymore");
                AbsorbedController absorber = new AbsorbedController();
                absorber.deathManager = deathManager;
                deathManager.OnDeath -= OnAbsorbingControllerDeath;
                LaunchOrStopAction(false, absorber);
            }
        }
    }


    private void UnregisterAll()
    {
        // The count is read first because each pass removes the matched entry, so the next pass
        // handles whatever is now at index 0.
        int tmpCount = controllerToAbsorb.Count;
        for (int i = 0; i < tmpCount; i++)
        {
            if (controllerToAbsorb[0].damageReceiver != null)
                controllerToAbsorb[0].damageReceiver.RegisterAbsorber(this, false);
            RegisterAsAbsorberToReceiver(controllerToAbsorb[0].controller.gameObject, false);
        }
        // This drops anything the per-entry removal left behind.
        controllerToAbsorb.Clear();
    }


    private void RegisterAsAbsorberToReceiver(GameObject receiver, bool register)
    {
        // Null or destroyed objects are ignored.
        if (!receiver)
            return;
        try
        {
            // The collider may sit on a child object, so the controller is looked up through the
            // parent chain.
            MagicCustomController receiverController = receiver.GetComponentInParent<MagicCustomController>();
            if (receiverController == controller)
                return;

            if (receiverController != null)
            {
                AbsorbedController controllerAbsorbed = null;
                // Existing entries are not checked, so each enter adds one entry and each exit
                // removes the first entry for that controller.
                if (register)
                {
                    controllerAbsorbed = new AbsorbedController();
                    controllerAbsorbed.controller = receiverController;
                    // The receiver and death manager are each optional; a missing component leaves
                    // the entry's field null.
                    if (receiverController.TryGetSpecificBehavior(out controllerAbsorbed.damageReceiver))
                        controllerAbsorbed.damageReceiver.RegisterAbsorber(this, register);

                    if (receiverController.TryGetSpecificBehavior(out controllerAbsorbed.deathManager))
                    {
                        controllerAbsorbed.deathManager.OnDeath += OnAbsorbingControllerDeath;
                        // Updatable actions start only when a death manager was found, since it is
                        // the argument they receive.
                        LaunchOrStopAction(true, controllerAbsorbed);
                    }
                    controllerToAbsorb.Add(controllerAbsorbed);
                }
                else
                {
                    controllerAbsorbed = GetAbsorbedControllerFromController(receiverController);
                    if (controllerAbsorbed != null)
                    {
                        // Teardown mirrors registration: the death event is unhooked, the absorber
                        // is unregistered, actions are stopped and the entry is removed.
                        if (controllerAbsorbed.deathManager != null)
                            controllerAbsorbed.deathManager.OnDeath -= OnAbsorbingControllerDeath;
                        if (controllerAbsorbed.damageReceiver != null)
                            controllerAbsorbed.damageReceiver.RegisterAbsorber(this, register);
                        if (controllerAbsorbed.deathManager != null)
                            LaunchOrStopAction(false, controllerAbsorbed);
                        controllerToAbsorb.Remove(controllerAbsorbed);
                    }

                }
            }
        }
        catch (Exception e)
        {
            // Any exception during registration or removal is logged instead of reaching the
            // collision event.
            MagicDebug.DebugLogException(e);
        }
    }

    private void LaunchOrStopAction(bool launch, AbsorbedController absorbedController)
    {
        // Starts or stops the whole updatable group for the protected controller's death manager,
        // using whichever flag data is current at call time.
        if (launch)
            allData.CurrentData.updatableGameactionWhenBeingProtected.StartAll(absorbedController.deathManager);
        else
            allData.CurrentData.updatableGameactionWhenBeingProtected.StopAll(absorbedController.deathManager);
    }

    /// <summary>
    /// A linear search that returns the first entry for that controller, or null.
    /// </summary>
    private AbsorbedController GetAbsorbedControllerFromController(MagicCustomController controllerToSearch)
    {
        for (int i = 0; i < controllerToAbsorb.Count; i++)
        {
            if (controllerToAbsorb[i].controller == controllerToSearch)
            {
                return controllerToAbsorb[i];
            }
        }
        return null;
    }
    /// <summary>
    /// True when any entry holds this receiver.
    /// </summary>
    private bool ContainsReceiver(DamageReceiver receiver)
    {
        for (int i = 0; i < controllerToAbsorb.Count; i++)
        {
            if (controllerToAbsorb[i].damageReceiver == receiver)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Describes one protected controller; its receiver and death manager stay null when the
    /// controller has none.
    /// </summary>
    private class AbsorbedController
    {
        public DamageReceiver damageReceiver;

        public MagicCustomController controller;

        public DeathManager deathManager;
    }

    protected override void LinkAllDependencies()
    {
        // Only fields left empty are filled, each with the first matching component under this
        // controller's root.
        if (healthManager == null)
            healthManager = controller.transform.root.GetComponentInChildren<ClassicHealthManager>();
        if (deathManager == null)
            deathManager = controller.transform.root.GetComponentInChildren<DeathManager>();
        if (fightComponent == null)
            fightComponent = controller.transform.root.GetComponentInChildren<FightComponent>();
        if (damageReceiver == null)
            damageReceiver = controller.transform.root.GetComponentInChildren<DamageReceiver>();
        if (move == null)
            move = controller.transform.root.GetComponentInChildren<BaseControllerMovement>();



    }

}
