/*
 * Stores an enemy's weighted attack decisions, a global cooldown between decisions and a list of
 * initial cooldowns, with a cached sum of the decision weights. RefreshTotalWeight must be called
 * after the list changes, because TotalWeight is only recomputed there. Two helpers tint
 * alternating list rows in the editor GUI.
 */
using Sirenix.Serialization;
using System.Collections.Generic;
using UnityEngine;

public class AttackDecisionList : SerializedGameData
{
    [Tooltip("Global Cooldown between two decisions.")]
    public float cooldownBetweenDecisions;
    [SerializeField]
    private float totalWeight;
    public float TotalWeight
    {
        get
        {
            return totalWeight;
        }
        protected set
        {
            totalWeight = value;
        }
    }

    public void RefreshTotalWeight()
    {
        TotalWeight = GetTotalWeightFromDecisionListList(possibleDecisions);
    }
    private float GetTotalWeightFromDecisionListList(List<GenericCombatBehaviorHandler.GenericAttackDecision> decisionsList)
    {
        float output = 0;
        for (int i = 0; i < decisionsList.Count; i++)
        {
            // Null slots are skipped, so weights 1, 3 and an empty slot give 4; an empty list
            // gives 0.
            if (decisionsList[i] != null)
                output += decisionsList[i].weight;
        }
        return output;
    }
    void BeginDrawListElement(int index)
    {
        // Even rows get one tint and odd rows another; EndDrawListElement resets to white so later
        // GUI is not tinted.
        GUI.backgroundColor = index % 2 == 0 ? new Color(0.431f, 1f, 0.101f) : new Color(0.992f, 0.458f, 1f);
    }

    void EndDrawListElement(int index)
    {
        GUI.backgroundColor = Color.white;
    }

    [Tooltip("Initial cooldowns add when we enable the controller.\nUse only Global & Category cooldown, local cooldown are to set in decision itself.")]
    public List< GenericCombatBehaviorHandler. GenericAttackDecision.CooldownData > initialCooldowns = new List<GenericCombatBehaviorHandler.GenericAttackDecision.CooldownData>();

    /// <summary>
    /// Marked for Odin's serializer, which handles this list of the abstract decision type.
    /// </summary>
    [OdinSerialize]
    public List<GenericCombatBehaviorHandler.GenericAttackDecision> possibleDecisions = new List<GenericCombatBehaviorHandler.GenericAttackDecision>();
}
