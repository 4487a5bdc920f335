/// <summary>
/// Sets the projectile's movement can-move override to the value stored in the asset each time it
/// runs.
/// </summary>
public class OverrideMovementProjectileModifier : ProjectileModifier
{
	public OverrideMovementProjectileModifierData Data => base.Data as OverrideMovementProjectileModifierData;
	public OverrideMovementProjectileModifier(ProjectileBehavior behavior, ProjectileModifierData modifierData) : base(behavior, modifierData)
	{ }
	protected override void Execute(float deltaTime)
	{
		LinkedProjBehavior.controller.TryGetSpecificBehavior(out BaseControllerMovement moveToChange);
		// The result of TryGetSpecificBehavior is not checked, so the projectile needs a movement
		// behavior.
		moveToChange.SetCanMoveOverride(Data.overrideCanMove);
	}
}
