/*
 * Decision data for DeactivateCollidersDecisionLink: which colliders to switch and whether to
 * enable them.
 */
using UnityEngine;

[System.Serializable]
public class DeactivateCollidersDecision : GenericCombatBehaviorHandler.GenericAttackDecision<DeactivateCollidersDecisionLink>
{
    /// <summary>
    /// The bit values are 1 and 2, so 3 selects both kinds.
    /// </summary>
    [System.Flags]
    public enum EColliderType
    {
        Physic = 1 << 0,
        Repulsor = 1 << 1
    }

    public override string DescriptionPrefix => "Enable or disable specific colliders";
    public bool enable;
    public EColliderType targetColliders = EColliderType.Physic;
}
