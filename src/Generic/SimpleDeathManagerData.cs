/*
 * Holds one flag-selected set of death settings for SimpleDeathManager: the actions to run, the
 * dead animation and state, disappear timing, and the odds and tuning for turning the body into a
 * physics corpse.
 */
using System;
using FightSystem;
using Rewired;
using Magic.Gameplay;
using Magic.StateMachine;
using UnityEngine;

public class SimpleDeathManagerData : GameData
{
    public bool checkIfInGoodStateMachineState;

    public OnHitAction[] toDoOnDeathHitActions;
    public GameAction[] toDoOnDeath;
    public GameAction[] toDoOnDisable;
    public GameAction[] toDoOnEnable;
    /// <summary>
    /// Both chances are compared against one roll in [0,1], with the shootable chance stacked on
    /// top of this one.
    /// </summary>
    public float chanceToBecomePhysicObject;
    public float chanceToBecomeShootablePhysicObject;
    public PhysicObjectData physicObjectData;

    public bool ShouldShowPhysicObjectVars =>
        chanceToBecomePhysicObject > 0 || chanceToBecomeShootablePhysicObject > 0;

    /// <summary>
    /// Scales both chances down when their sum exceeds 1: 0.6 and 0.8 sum to 1.4 and become about
    /// 0.43 and 0.57.
    /// </summary>
    void CheckChancesConsistancy()
    {
        var cpt = chanceToBecomePhysicObject + chanceToBecomeShootablePhysicObject;
        if (cpt > 1)
        {
            chanceToBecomePhysicObject /= cpt;
            chanceToBecomeShootablePhysicObject /= cpt;
        }
    }


    public bool disappearAtEnd = true;
    public float delayDisappear = 0.5f;
    public string animToPlay = "Death";
    [StateName] public string statemachineStateName = "Dead";
    public bool dieIfParentDies = true;


    [Serializable]
    public class PhysicObjectData
    {
        public OnHitAction[] toDoOnPhysicObjectDeathHitActions;
        public GameAction[] toDoOnPhysicObjectDeathActions;

        public PhysicsMaterial2D physicMat;
        public float newDrag = 1;
        /// <summary>
        /// Gravity modifier applied while the body is a physics corpse and removed on release.
        /// </summary>
        public float gravityRatio = 1.2f;
        public float removePhysicMatAfter = 1;

        public OnHitAction[] onReceiveDamageToAddIfShootableHitAction;
        public GameAction[] onReceiveDamageToAddIfShootable;
        public float lifeBeforeExplodeInShootable = 2;
        public OnHitAction[] toDoOnShootablePhysicObjectDeathHitActions;
        public GameAction[] toDoOnShootablePhysicObjectDeathActions;
    }
}
