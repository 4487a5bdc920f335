/*
 * Asset holding an ordered list of clips with list-style access. AnimationOverrides_ASG_Data pairs
 * clip i with entry i of AnimationBaseList, so order matters.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "Magic/Art/Animation/Animation Override List", order = 1000)]
public class AnimationOverrideList : ScriptableObject
{
    [SerializeField]
    private List<AnimationClip> animationClipsToOverride = new List<AnimationClip>();

    public int Count => animationClipsToOverride.Count;

    public AnimationClip this[int index]
    {
        get => animationClipsToOverride[index];
        set => animationClipsToOverride[index] = value;
    }

    public void Add(AnimationClip item)
    {
        animationClipsToOverride.Add(item);
    }
}
