/*
 * On every update, each object in toDisable is set active while the linked DeathManager reports
 * alive and inactive once dead; an unassigned DeathManager is looked up in the controller's
 * children.
 */
using UnityEngine;
using Magic.Projectile;

public class DisableIfDead : MagicBehavior, IOnUpdate
{
	public GameObject[] toDisable;
	public DeathManager death;

	public void OnUpdate()
	{
		EnableDisable(!death.IsDead);
	}

	private void EnableDisable(bool enable)
	{
		for (int i = 0; i < toDisable.Length; i++)
		{
			toDisable[i].SetActive(enable);
		}
	}

	protected override void LinkAllDependencies()
	{
		if (death == null)
			death = controller.GetComponentInChildren<DeathManager>();
	}
}
