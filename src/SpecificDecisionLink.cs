/*
 * Holds an Odin-serialized array of ISpecificDecision implementations. When a SpecificDecision is
 * chosen, it calls Do on the entry at the decision's index with its param. The Unity serialization
 * callbacks hand the object to Odin's UnitySerializationUtility, which stores what Unity cannot
 * serialize itself, such as the interface array, in serializationData.
 */
using UnityEngine;
using Sirenix.Serialization;

public class SpecificDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker, ISerializationCallbackReceiver, ISupportsPrefabSerialization
{
    [OdinSerialize]
    public ISpecificDecision[] allPossibleDecisions;

    [SerializeField, HideInInspector]
    private SerializationData serializationData;

    // Begin Odin Serialization Interface

    SerializationData ISupportsPrefabSerialization.SerializationData { get { return this.serializationData; } set { this.serializationData = value; } }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        UnitySerializationUtility.DeserializeUnityObject(this, ref this.serializationData);
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        UnitySerializationUtility.SerializeUnityObject(this, ref this.serializationData);
    }
    // End Odin Serialization Interface

    public override void Init(GenericCombatBehaviorHandler.GenericAttackDecision decision)
    {
        base.Init(decision);
    }

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);

        SpecificDecision action = decision as SpecificDecision;
        // index must lie within allPossibleDecisions and the decision must be a SpecificDecision,
        // or this line throws.
        allPossibleDecisions[action.index].Do(action.param);
    }

    protected override void LinkAllDependencies()
    {

    }
}
