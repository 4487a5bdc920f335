/*
 * When an attack set group is chosen, replaces clips in the controller's
 * AnimatorOverrideController. The replacement list is loaded through Addressables in a coroutine
 * that runs on the ControllerAnimation component. Entry i of the loaded list replaces whichever
 * controller clip has the same name as base clip i, chosen by weapon category. The callback runs
 * right away when there is no ControllerAnimation or no override controller, runs after the
 * overrides are applied on success, and does not run when loading fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

[Serializable]
public class AnimationOverrides_ASG_Data : AttackSetGroupAdditionalData
{
    public AssetReferenceAnimationOverrideList animationsToOverride;
    [Tooltip("Reset animator to default pose before change animation override.\nAvoid default value override.")]
    public bool resetToDefaultPose = true;
    public string defaultPoseName = "DefaultPose";

    public override void OnChoose(MagicCustomController controller)
    {
        // The short overload uses category -1, which selects the X base clips, and passes no
        // callback.
        OnChoose(controller, -1, null);
    }

    public override void OnChoose(MagicCustomController controller, int indexWeapon, Action onOverrideDone)
    {
        if (controller.TryGetSpecificBehavior(out ControllerAnimation controllerAnimation))
        {
            if (controllerAnimation.Animator.runtimeAnimatorController is AnimatorOverrideController overrideController)
            {
                controllerAnimation.StartCoroutine(LoadAnimationOverrideListAsync(controllerAnimation.Animator, animationsToOverride, overrideController, indexWeapon, onOverrideDone));
            }
            else
            {
                onOverrideDone?.Invoke();
            }
        }
        else
        {
            onOverrideDone?.Invoke();
        }
    }

    private IEnumerator LoadAnimationOverrideListAsync(Animator animator, AssetReferenceAnimationOverrideList animationOverrideAssetReference, AnimatorOverrideController animatorOverrideController, int weaponCategory, Action onOverrideDone)
    {
        AsyncOperationHandle<AnimationOverrideList> overrideListToLoad = Addressables.LoadAssetAsync<AnimationOverrideList>(animationOverrideAssetReference.RuntimeKey);

        yield return overrideListToLoad;

        if (overrideListToLoad.Status == AsyncOperationStatus.Succeeded)
        {
            AnimationOverrideList overrideList = overrideListToLoad.Result;
            List<KeyValuePair<AnimationClip, AnimationClip>> overrideAnimationsList = new List<KeyValuePair<AnimationClip, AnimationClip>>();
            AnimationClip[] allControllerAnimations = animatorOverrideController.runtimeAnimatorController.animationClips;

            for (int i = 0; i < overrideList.Count; i++)
            {
                AnimationClip clipToOverride = overrideList[i];
                AnimationClip currentClip = null;
                AnimationClip clipToOverrideBase;
                // Category 1 selects baseClipY, category 2 selects baseClipB, and any other value
                // selects baseClipX.
                switch (weaponCategory)
                {
                    case 1:
                        clipToOverrideBase = SingletonSerializedScriptableObject<AnimationBaseList>.Instance.listAnimations[i].baseClipY;
                        break;
                    case 2:
                        clipToOverrideBase = SingletonSerializedScriptableObject<AnimationBaseList>.Instance.listAnimations[i].baseClipB;
                        break;
                    default:
                        clipToOverrideBase = SingletonSerializedScriptableObject<AnimationBaseList>.Instance.listAnimations[i].baseClipX;
                        break;
                }


                // Matching is by clip name. When no name matches, the pair is added with a null
                // original.
                foreach (AnimationClip animationClip in allControllerAnimations)
                {
                    if (animationClip.name == clipToOverrideBase.name)
                    {
                        currentClip = animationClip;
                        break;
                    }
                }
                overrideAnimationsList.Add(new KeyValuePair<AnimationClip, AnimationClip>(currentClip, clipToOverride));
            }

            if (resetToDefaultPose)
            {
                // Cross-fading with 0 and updating by 0 puts the animator in the default pose
                // immediately, before the clips are swapped.
                animator.CrossFade(defaultPoseName, 0);
                animator.Update(0);
            }

            animatorOverrideController.ApplyOverrides(overrideAnimationsList);

            onOverrideDone?.Invoke();
        }
        else
        {
            // Load failure throws inside the coroutine, so onOverrideDone is not invoked.
            throw new Exception($"{nameof(AnimationOverrides_ASG_Data)} : Failed to load {overrideListToLoad.Result?.name} AssetReferenceAnimationOverrideList result");
        }
    }

    public override bool CanUse(MagicCustomController c)
    {
        return true;
    }

    public override void OnUse(MagicCustomController c)
    {
    }
}
