/// <summary>
/// Projectile that gives stun on hit
/// </summary>
public class StunOnProjectile : MagicBehavior
{
	#region Fields
	/// <summary>
	/// Read by StunHandler when this controller hits. Zero means no stun.
	/// </summary>
	public float stunAmount = default;
	#endregion

	protected override void LinkAllDependencies()
	{
	}
}
