/*
 * Keeps, for each of four player slots, a list of clips to swap into that player's
 * AnimatorOverrideController, and can apply or revert those swaps. Callers register replacements
 * with AddPlayerOverrideAnimation. AppplyOverrideAnimForIndex then writes them in and remembers
 * the clip each one displaced, and UnAppplyOverrideAnimForIndex writes the remembered clips back.
 * ReinitOverrideAnimForPlayerIndex reverts and then forgets a slot's registrations, and it runs
 * for every slot when event 1 fires. Only the DragonGirl player type has a replacement slot, so
 * other types get null.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;



public class PlayerOverrideAnimationManager : SingletonNoEdit<PlayerOverrideAnimationManager>
{
    private const int MaxPlayers = 4;

    /// <summary>
    /// One overridden clip, matched by name, with its replacement and the clip it displaced, each
    /// kept in a single-element array.
    /// </summary>
    public class OverrideAnimationList
    {
        public AnimationClip animationName;
        public AnimationClip[] initialAnimation = new AnimationClip[1];
        public AnimationClip[] newAnimation = new AnimationClip[1];


        public OverrideAnimationList(AnimationClip original, List<AnimationClip> overrides)
        {
            animationName = original;
            SetNewAnim(overrides);
        }

        public void SetNewAnim(List<AnimationClip> overrides)
        {
            // Four clips are expected, but only the first is kept as the DragonGirl replacement. A
            // list of any other size leaves the current replacement unchanged.
            if (overrides.Count == 4)
            {
                newAnimation[0] = overrides[0];
            }
        }

        /// <summary>
        /// Any type other than DragonGirl gets null.
        /// </summary>
        public AnimationClip GetNewAnimationForPlayerType(PlayerPrefabType type)
        {
           
                if (type == PlayerPrefabType.DragonGirl)
                {
                    return newAnimation[0];
                }
            
            return null;

        }
        public AnimationClip GetInitialAnimationForPlayerType(PlayerPrefabType type)
        {

                if (type == PlayerPrefabType.DragonGirl)
                {
                    return initialAnimation[0];
                }
        

            return null;

        }

        public void SetInitialClip(AnimationClip initialClip, PlayerPrefabType playerType)
        {
            if (playerType == PlayerPrefabType.DragonGirl)
            {
                // Only the first displaced clip is kept. A second apply would see the replacement
                // already in place, and this check stops it from overwriting the original.
                if (initialAnimation[0] == null)
                {
                    initialAnimation[0] = initialClip;
                }
            }
        }
    }

    /// <summary>
    /// One list per slot, indexed by PlayerInput.id or by player index. The lists are created in
    /// Start, so calls made before Start find null.
    /// </summary>
    public List<OverrideAnimationList>[] overrideByPlayer = new List<OverrideAnimationList>[MaxPlayers];

    // Start is called before the first frame update
    void Start()
    {
        for (int i = 0; i < MaxPlayers; i++)
        {
            overrideByPlayer[i] = new List<OverrideAnimationList>();
        }
    }

    void OnEnable()
    {
        // Every slot is reverted and cleared whenever event 1 is raised while this object is
        // enabled.
        EventManager.AddListener(1, ReinitOverrideAnimForAllPlayer, false);
    }

    void OnDisable()
    {
        EventManager.RemoveListener(1, ReinitOverrideAnimForAllPlayer, false);
    }

    private void Clear()
    {
        for (int i = 0; i < MaxPlayers; i++)
        {
            overrideByPlayer[i].Clear();

        }
    }

    public void AddPlayerOverrideAnimation(UserControllableSimple controller, AnimationClip animationToOverride, List<AnimationClip> newAnims)
    {
        // Calls are ignored unless the controller is player-driven, the clip is set and exactly
        // four replacements are given.
        if (!controller.IsControlledByPlayer() || animationToOverride == null || newAnims == null || newAnims.Count != 4)
        {
            return;
        }

        int index = controller.PlayerInput.id;
        // Matching is by clip name, so a different clip asset with the same name updates the
        // existing entry instead of adding one.
        int listIndex = overrideByPlayer[index].FindIndex(a => a.animationName.name.Equals(animationToOverride.name));

        if (listIndex == -1)
        {
            overrideByPlayer[index].Add(new OverrideAnimationList(animationToOverride, newAnims));
        }
        else
        {
            overrideByPlayer[index][listIndex].SetNewAnim(newAnims);
        }

    }
    public void RemovePlayerOverrideAnimation(int playerIndex, AnimationClip animationToOverride)
    {
        // The controller is looked up by slot, but the list index below comes from its
        // PlayerInput.id.
        UserControllableSimple controller = PlayerHardwareHandler.hardwareController[playerIndex].spawnedPlayer;
        if (!controller.IsControlledByPlayer() || animationToOverride == null)
        {
            return;
        }

        int index = controller.PlayerInput.id;
        int listIndex = overrideByPlayer[index].FindIndex(a => a.animationName.name.Equals(animationToOverride.name));

        if (listIndex != -1)
        {
            overrideByPlayer[index].RemoveAt(listIndex);
        }

    }

    public void AppplyOverrideAnimForIndex(int playerIndex)
    {
        // With nothing registered, the controller is never looked up.
        if (overrideByPlayer[playerIndex].Count == 0)
        {
            return;
        }


        UserControllableSimple controller = PlayerHardwareHandler.hardwareController[playerIndex].spawnedPlayer;

        ControllerAnimation controllerAnimation;

        if (controller.controller.TryGetSpecificBehavior<ControllerAnimation>(out controllerAnimation))
        {
            PlayerPrefabType playerType = controller.GetPlayerPrefabType();

            AnimatorOverrideController currentAnimatorOverride = controllerAnimation.Animator.runtimeAnimatorController as AnimatorOverrideController;

            // Swaps only work when the animator runs an AnimatorOverrideController.
            if (currentAnimatorOverride == null)
            {
                return;
            }
            List<KeyValuePair<AnimationClip, AnimationClip>> currentList = new List<KeyValuePair<AnimationClip, AnimationClip>>();



            // Fills the list with (original, current override) pairs for the controller's clips.
            // Edits go into this copy and are written back in one ApplyOverrides call.
            currentAnimatorOverride.GetOverrides(currentList);

            foreach (OverrideAnimationList animToOverride in overrideByPlayer[playerIndex])
            {
                AnimationClip newClip = animToOverride.GetNewAnimationForPlayerType(playerType);
                if (newClip == null)
                {
                    // A missing replacement ends the whole method before ApplyOverrides, so no
                    // swap from this call is written. The revert loop below skips such entries
                    // instead.
                    return;
                }

                int listIndex = currentList.FindIndex(a => a.Key.name.Equals(animToOverride.animationName.name));
                if (listIndex != -1)
                {
                    // The clip in place before the swap is what revert will restore. A null value
                    // here is stored as nothing, so revert later skips this clip.
                    AnimationClip initialAnim = currentList[listIndex].Value;

                    currentList[listIndex] = new KeyValuePair<AnimationClip, AnimationClip>(currentList[listIndex].Key, newClip);
                    animToOverride.SetInitialClip(initialAnim, playerType);
                }
            }

            currentAnimatorOverride.ApplyOverrides(currentList);
            controllerAnimation.Animator.runtimeAnimatorController = currentAnimatorOverride;
        }
    }


    public void UnAppplyOverrideAnimForIndex(int playerIndex, AnimationClip specificanimation = null)
    {

        // Also returns when the slot has no hardware controller.
        if (overrideByPlayer[playerIndex].Count == 0 || PlayerHardwareHandler.hardwareController[playerIndex] == null)
        {
            return;
        }


        UserControllableSimple controller = PlayerHardwareHandler.hardwareController[playerIndex].spawnedPlayer;


        PlayerPrefabType playerType = controller.GetPlayerPrefabType();
        ControllerAnimation controllerAnimation;

        if (!controller.controller.TryGetSpecificBehavior<ControllerAnimation>(out controllerAnimation))
        {
            return;
        }

        AnimatorOverrideController currentAnimatorOverride = controllerAnimation.Animator.runtimeAnimatorController as AnimatorOverrideController;

        if (currentAnimatorOverride == null)
        {
            return;
        }
        List<KeyValuePair<AnimationClip, AnimationClip>> currentList = new List<KeyValuePair<AnimationClip, AnimationClip>>();



        currentAnimatorOverride.GetOverrides(currentList);

        foreach (OverrideAnimationList animToOverride in overrideByPlayer[playerIndex])
        {
            // With no specific clip, every entry is reverted. Otherwise only the entry holding
            // that exact clip reference is reverted, unlike the name matching used elsewhere.
            if (specificanimation == null || specificanimation == animToOverride.animationName)
            {
                
                AnimationClip newClip = animToOverride.GetInitialAnimationForPlayerType(playerType);
                if (newClip == null)
                {
                    continue;
                }

                int listIndex = currentList.FindIndex(a => a.Key.name.Equals(animToOverride.animationName.name));
                if (listIndex != -1)
                {
                    // The remembered clip is left in place after reverting, so a later apply keeps
                    // the same original.
                    currentList[listIndex] = new KeyValuePair<AnimationClip, AnimationClip>(currentList[listIndex].Key, newClip);
                    
                }
            }
        }

        currentAnimatorOverride.ApplyOverrides(currentList);
        controllerAnimation.Animator.runtimeAnimatorController = currentAnimatorOverride;
    }

    public void ReinitOverrideAnimForPlayerIndex(int playerIndex, AnimationClip specificanimation = null)
    {
        // Revert must run before the registrations are removed, because
        // UnAppplyOverrideAnimForIndex walks those lists to find what to restore.
        if (specificanimation == null)
        {
            UnAppplyOverrideAnimForIndex(playerIndex);
            overrideByPlayer[playerIndex].Clear();
        }
        else
        {
            UnAppplyOverrideAnimForIndex(playerIndex, specificanimation);
            RemovePlayerOverrideAnimation(playerIndex, specificanimation);
        }
    }

    /// <summary>
    /// Event callback. Its argument is ignored.
    /// </summary>
    void ReinitOverrideAnimForAllPlayer(object obj=null)
    {
        for (int i = 0; i < MaxPlayers; i++)
        {
           ReinitOverrideAnimForPlayerIndex(i);
        }
    }



}
