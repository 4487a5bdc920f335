/// <summary>
/// Applies an enable-or-disable-colliders decision. After the base linker's Choose, each collider
/// kind whose bit is set is switched to the decision's enable value. A value with both bits set
/// therefore switches the physics collider and the repulsor together.
/// </summary>
public class DeactivateCollidersDecisionLink : GenericCombatBehaviorHandler.GenericAttackDecisionLinker
{
    public BaseControllerMovement movement;
    public OverlapRepulsorCollider repulsorCollider;
    public OverlapRepulsorBehaviour repulsorBehavior;

    public override void Choose(GenericCombatBehaviorHandler.GenericAttackDecision decision, GenericCombatBehaviorHandler handler)
    {
        base.Choose(decision, handler);

        DeactivateCollidersDecision deactivateDecision = decision as DeactivateCollidersDecision;
        if (deactivateDecision.targetColliders.HasFlag(DeactivateCollidersDecision.EColliderType.Physic))
        {
            movement.EnablePhysicCollider(deactivateDecision.enable);
        }
        if (deactivateDecision.targetColliders.HasFlag(DeactivateCollidersDecision.EColliderType.Repulsor))
        {
            // The repulsor collider component is preferred; the repulsor behaviour is used only
            // when no such collider was found.
            if (repulsorCollider != null)
            {
                repulsorCollider.EnableCollider(deactivateDecision.enable);
            }
            else
            {
                repulsorBehavior.EnableRepulsorCollider(deactivateDecision.enable);
            }
        }

    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        // Searches start from the root of the controller's hierarchy, so components on sibling
        // objects are found too. A null controller leaves the reference null.
        if (movement == null)
            movement = controller?.transform.root.GetComponentInChildren<BaseControllerMovement>();
        if (repulsorCollider == null)
            repulsorCollider = controller?.transform.root.GetComponentInChildren<OverlapRepulsorCollider>();
        if (repulsorBehavior == null)
            repulsorBehavior = controller?.transform.root.GetComponentInChildren<OverlapRepulsorBehaviour>();
    }
}
