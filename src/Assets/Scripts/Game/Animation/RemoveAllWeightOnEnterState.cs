/*
 * On entering an animator state, clears the Spine track that the stored weapon track entry points
 * to and forgets that entry. The CustomAnimatorClassic is searched for under the animator,
 * including inactive children, and cached once found. Until a search succeeds, entering the state
 * does nothing.
 */
using Spine;
using UnityEngine;

public class RemoveAllWeightOnEnterState : StateMachineBehaviour
{

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if (!initialized)
		{
			
			animationHandle = animator.GetComponentInChildren<CustomAnimatorClassic>(true);
			if (animationHandle)
			{
				initialized = true;
			}
		
			
		}

		if (!initialized)
		{
			return;
		}
		
		
	
		// The track is cleared only when it is still within the AnimationState track list. The
		// stored entry is dropped below either way.
		if (animationHandle.weaponTrackEntry != null && animationHandle.skeletonAnim && animationHandle.skeletonAnim.AnimationState.Tracks.Count > animationHandle.weaponTrackEntry.TrackIndex)
		{
			
			animationHandle.skeletonAnim.AnimationState.Tracks.Items[animationHandle.weaponTrackEntry.TrackIndex].TimeScale = 1;
			animationHandle.skeletonAnim.AnimationState.ClearTrack(animationHandle.weaponTrackEntry.TrackIndex);
		
		
		}
		
		
		animationHandle.weaponTrackEntry = null;
	}
	

	 CustomAnimatorClassic animationHandle;
	 
	 bool initialized;
}
