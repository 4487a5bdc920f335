/*
 * While this updatable action runs, the player camera shows an extra volume profile in additional
 * slot 0. Launch blends it in over blendDuration, each frame CheckAdditionnalVolume re-applies the
 * same profile to that slot, and the end step resets slot 0 with the same blend time. GetParam
 * returns null, so no per-caller data reaches the frame and end steps.
 */
using UnityEngine;
using UnityEngine.Rendering;

[CreateAssetMenu(menuName = "Magic/GameActions/Feedback/PostProcessUpdatableAction", fileName = "PostProcessUpdatableAction")]
public class PostProcessUpdatableAction : UpdatableGameAction
{
	public VolumeProfile newProfile;

	public float blendDuration;

	public override object GetParam(MonoBehaviour actionCaller)
	{
		return null;
	}

	public override bool EveryFrame()
	{
		return true;
	}

	public override void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
	{
		SerializedSingletonMagic<ClassicPlayerCamera>.singleton.CheckAdditionnalVolume(newProfile, 0);
		base.PerformActionEveryFrame(param, remainingTime, totalTime);
	}

	public override DelayableManager.DelayableData Launch(MonoBehaviour actionCaller)
	{
		SerializedSingletonMagic<ClassicPlayerCamera>.singleton.ChangeAdditionnalVolume(newProfile, 0, blendDuration);
		return base.Launch(actionCaller);
	}

	public override void PerformActionAtEnd(object param, float totalTime)
	{
		base.PerformActionAtEnd(param, totalTime);
		// The reset runs after the base end step and blends out over the same duration used to
		// blend in.
		SerializedSingletonMagic<ClassicPlayerCamera>.singleton.ResetAdditionnalVolume(0, blendDuration);
	}
}
