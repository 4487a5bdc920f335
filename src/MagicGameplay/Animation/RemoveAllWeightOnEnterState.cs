/*
 * Clears the Spine track of the stored weapon track entry and forgets that entry, on state enter,
 * on exit or on both, as the two flags choose.
 */
using Spine;
using UnityEngine;

public class RemoveAllWeightOnEnterOrExitState : StateMachineBehaviour
{
	/// <summary>
	/// Both flags may be set, in which case the track is cleared on entry and again on exit.
	/// </summary>
	public bool RemoveOnEnter;
	public bool RemoveOnExit;
	
	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(RemoveOnEnter)
		 removeAllWeight(animator, stateInfo, layerIndex);
		
	}
	

	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		
		if (RemoveOnExit)
			removeAllWeight(animator, stateInfo, layerIndex);
	}

	private void removeAllWeight(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		
		// The CustomAnimatorClassic lookup under the animator, including inactive children, runs
		// only on the first call, and its result is reused afterwards.
		if (!initialized)
		{
			
			animationHandle = animator.GetComponentInChildren<CustomAnimatorClassic>(true);
			initialized = true;
		}
		
		
	
		// Clears only when the entry's track index is still inside the AnimationState track list.
		if (animationHandle.weaponTrackEntry != null && animationHandle.skeletonAnim.AnimationState.Tracks.Count > animationHandle.weaponTrackEntry.TrackIndex)
		{
			
			animationHandle.skeletonAnim.AnimationState.Tracks.Items[animationHandle.weaponTrackEntry.TrackIndex].TimeScale = 1;
			animationHandle.skeletonAnim.AnimationState.ClearTrack(animationHandle.weaponTrackEntry.TrackIndex);
		
		
		}
		
		
		animationHandle.weaponTrackEntry = null;
	}

	

	 CustomAnimatorClassic animationHandle;
	 
	 bool initialized;
}
