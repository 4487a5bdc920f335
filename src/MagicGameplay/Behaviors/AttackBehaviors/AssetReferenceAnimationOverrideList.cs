/*
 * Typed Addressables reference, so the field only accepts AnimationOverrideList assets.
 */
using System;
using UnityEngine.AddressableAssets;

[Serializable]
public class AssetReferenceAnimationOverrideList : AssetReferenceT<AnimationOverrideList>
{
    public AssetReferenceAnimationOverrideList(string guid) : base(guid)
    {
    }
}
