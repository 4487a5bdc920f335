/*
 * Each update checks whether the input chosen by the current data is still held. Once it is not,
 * the projectile goes back to its pool and any attack recorded on its ProjectileBehavior is
 * stopped. Fight and Input are used without null checks, so both must be set before updates start.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using Rewired;
using Sirenix.OdinInspector;
using UnityEngine;

public class ProjectileDestroyWhenNoInput : MagicBehavior,IOnUpdate
{
	[System.Serializable]
	public class ProjectileDestroyWhenNoInputCouple : FlagDataCouple<ProjectileDestroyWhenNoInputData>
	{
	}

	[System.Serializable]
	public class ProjectileDestroyWhenNoInputFlagToData : FlagToDataList<ProjectileDestroyWhenNoInputData, ProjectileDestroyWhenNoInputCouple>
	{
	}

	//Referenced
	public ProjectileDestroyWhenNoInputFlagToData allData = new ProjectileDestroyWhenNoInputFlagToData();
	public ProjectileBehavior projBeha;

	//Modules
	public FightComponent Fight
	{
		get; set;
	}
	public GenericInputHandler Input
	{
		get; set;
	}
	protected override void LinkAllDependencies()
	{
		if(projBeha == null)
		{
			projBeha = controller.GetComponentInChildren<ProjectileBehavior>();
		}
	}
	
	public void DestroyObject()
	{
		PoolManager.Release(controller.pooled, false, true);
	}    

	public void OnUpdate()
	{
		// With Hold, the projectile lives only while that input stays pressed.
		if(!Input.IsRewiredActionConditionRespected(allData.CurrentData.GetInput(), null, InputBehaviorType.Hold))
		{
			DestroyObject();
			if(projBeha.UsedAtk != null)
			{
				Fight.StopThisAtk(projBeha.UsedAtk);
			}
		}
	}
}

public abstract class ProjectileDestroyWhenNoInputData : GameData
{
	public float timeBeforeDestroy = 0.1f;
	/// <summary>
	/// Subclasses supply the input number that OnUpdate passes to the hold check.
	/// </summary>
	public abstract int GetInput();
}
