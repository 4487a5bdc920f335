using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

/// <summary>
/// Determines what the entity is shooting at, the width of the angle at which the entity can shoot and the bullets it will throw
/// </summary>
public abstract class ShootTargetManager : MagicBehavior
{
	#region Properties

	/// <summary>
	/// Virtual so that subclasses can react when a direction is stored.
	/// </summary>
	public virtual Vector2 LastDir
	{
		get => lastDir;
		set
		{
			lastDir = value;
		}
	}

	/// <summary>
	/// Direction return on next GetNextDirection
	/// </summary>
	public Vector2 OverrideNextShootDir
	{
		get => overrideNextShootDir;
		set => overrideNextShootDir = value;
	}

	public MagicAsset bulletToShoot { get; set; }

	#endregion

	#region Fields

	protected Vector2 lastDir;
	private Vector2 overrideNextShootDir;

	#endregion

	#region Methods

	#region Abstract Methods

	/// <summary>
	/// Return the direction in which the shot will be fired
	/// </summary>
	public abstract Vector2 GetNextDirection(ProjectileAttackData data = null);

	/// <summary>
	/// Returned the initial position of the shot's trajectory
	/// </summary>
	public abstract Vector2 GetShootSpawnPos(Vector2 dir, bool useBounds = true, int indexProjSpawnPos = 0, bool resetDesiredSpeedX = true);

	/// <summary>
	/// Returned the initial position of the shot's trajectory with specified offset
	/// </summary>
	public abstract Vector2 GetShootSpawnPos(Vector2 dir, Vector2 offset, int indexProjSpawnPos = 0);

	/// <summary>
	/// Maintains the angle of shot within a certain range
	/// </summary>
	public abstract Vector2 ApplyAngleRestrictions(Vector2 dir);

	#endregion
	
	#region Virtual Methods

	/// <summary>
	/// Empty by default. Subclasses override what they support.
	/// </summary>
	public virtual void SetShootDirectionAndForce(Vector2 dir)
	{}

	public virtual void ResetOverrides()
	{}

	/// <summary>
	/// Fallback when a subclass has no IK direction: it faces right.
	/// </summary>
	public virtual Vector2 GetLastIKDirection()
	{
		return Vector2.right;
	}

	protected override void LinkAllDependencies()
	{
	}
	#endregion

	#endregion
}
