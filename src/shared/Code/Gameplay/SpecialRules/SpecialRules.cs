/*
 * A singleton holding the active special rules, at most one per RuleType, which IsRuleActive
 * checks before a rule is added. GetNewRuleWithType builds only ReverseGravitySpecialRule, so
 * enabling any other type does nothing. Every frame, Update calls OnUpdate on each active rule.
 * DisableRule and ClearRules call OnDisableRule before dropping a rule. All rules are cleared on
 * pause and when a level finishes loading, through EventManager listeners added in OnEnable and
 * removed in OnDisable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.DefaultNamespace.TeamManagement;
using Magic.Helpers;
using Magic.LevelManagement;
using Magic.NanoSystem;
using Magic.NanoSystem.GameActions.Core;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;

public class SpecialRules : SingletonNoEdit<SpecialRules>
{
    /// <summary>
    /// Each name has an explicit fixed integer value.
    /// </summary>
    public enum RuleType
    {
        AlwaysFlyMode = 0,
        BlockPlayersRule = 1,
        AbilitySet = 2,
        PlayerSubtype = 3,
        OverideAbility = 4,
        EnemiesPasivity = 5,
        CanSpawnInTheAir = 6,
        ReverseGravitySpecialRule = 7,
        AlwaysHideUISpecialRule = 8,
        AutoResetSpecialRule = 9,
        NoAnimSoundsSpecialRule = 10,
        OneShotSpecialRule = 11,
    }

    /// <summary>
    /// Rules in the order they were enabled; uniqueness is by the type field.
    /// </summary>
    private List<SpecialRule> currentRules = new List<SpecialRule>();

    [Serializable]
    public abstract class SpecialRule
    {
        public RuleType type;

        public abstract void OnApplyRule(SpecialRuleParameters parameters);

        public virtual void OnApplyRule(SpecialRuleParameters parameters, GameObject target)
        {
        }

        public abstract void OnUpdate();

        public abstract void OnDisableRule(SpecialRuleParameters parameter);
    }

    [Serializable]
    public class SpecialRuleParameters
    {
        [SerializeField] public bool[] boolValues;
        [SerializeField] public float[] floatValues;
        [SerializeField] public string[] stringValues;

        public SpecialRuleParameters()
        {
        }
    }

    public class SpecialRuleEditing
    {
        public virtual void OnGUIEditing(SpecialRuleParameters parameters)
        {
        }
    }

    private void OnEnable()
    {
        EventManager.AddListener(EventType.OnPause, ClearRules);
        EventManager.AddListener(EventType.OnLoadLevelEnd, ClearRules);
    }

    private void OnDisable()
    {
        EventManager.RemoveListener(EventType.OnPause, ClearRules);
        EventManager.RemoveListener(EventType.OnLoadLevelEnd, ClearRules);
    }

    // Update is called once per frame
    private void Update()
    {
        // Rules must not enable or disable rules from OnUpdate, since changing currentRules during
        // this foreach makes the List enumerator throw.
        foreach (SpecialRule rule in currentRules)
        {
            rule.OnUpdate();
        }
    }

    /// <summary>
    /// OnDisableRule gets null parameters here, so every implementation must accept null. Null
    /// entries are skipped.
    /// </summary>
    private void ClearRules(object obj = null)
    {
        foreach (SpecialRule rule in currentRules)
        {
            if (rule != null)
            {
                rule.OnDisableRule(null);
            }
        }

        currentRules.Clear();
    }

    /// <summary>
    /// Only ReverseGravitySpecialRule lookups are handled, matched by runtime class rather than the
    /// type field; every other type returns null.
    /// </summary>
    public SpecialRule GetRuleObject(RuleType type)
    {
        SpecialRule returnRule = null;
        for (int i = 0; i < currentRules.Count; i++)
        {
            switch (type)
            {
                case RuleType.ReverseGravitySpecialRule:
                    if (currentRules[i] is ReverseGravitySpecialRule)
                    {
                        return currentRules[i];
                    }

                    break;
            }
        }

        return returnRule;
    }

    /// <summary>
    /// The rule joins currentRules before OnApplyRule runs, so IsRuleActive already reports it
    /// during apply. A destroyed target counts as none under Unity's bool check.
    /// </summary>
    public void EnableNewRule(RuleType type, SpecialRuleParameters parameters, GameObject target = null)
    {
        if (!IsRuleActive(type))
        {
            SpecialRule ruleToAdd = GetNewRuleWithType(type);
            if (ruleToAdd == null)
            {
                return;
            }

            currentRules.Add(ruleToAdd);
            if (target)
            {
                ruleToAdd.OnApplyRule(parameters, target);
            }
            else
            {
                ruleToAdd.OnApplyRule(parameters);
            }
        }
    }

    /// <summary>
    /// Takes the first rule whose type matches and calls OnDisableRule before removing it. Does
    /// nothing when none matches.
    /// </summary>
    public void DisableRule(RuleType type, SpecialRuleParameters parameters)
    {
        SpecialRule rule = currentRules.Where(rule => rule.type == type).FirstOrDefault();
        if (rule != null)
        {
            rule.OnDisableRule(parameters);
            currentRules.Remove(rule);
        }
    }

    public bool IsRuleActive(RuleType type)
    {
        for (int i = 0; i < currentRules.Count; i++)
        {
            if (currentRules[i].type == type)
            {
                return true;
            }
        }

        return false;
    }

    private SpecialRule GetNewRuleWithType(RuleType type)
    {
        SpecialRule newRule = null;
        switch (type)
        {
            case RuleType.ReverseGravitySpecialRule:
                newRule = new ReverseGravitySpecialRule();
                newRule.type = RuleType.ReverseGravitySpecialRule;
                break;
        }

        return newRule;
    }

    public Type GetParameterEditingPerRuleType(RuleType type)
    {
        switch (type)
        {
        }

        return null;
    }

    public Type GetRemoveParameterEditingPerRuleType(RuleType type)
    {
        switch (type)
        {
        }

        return null;
    }
}
