/*
 * Swaps the sprite shown by rend; nothing links rend automatically, so it must be assigned.
 */
using Magic.Helpers;
using UnityEngine;

public class WeaponAssetVisualChanger : MagicBehavior
{
    public SpriteRenderer rend;

    protected override void LinkAllDependencies()
    {
    }

    public void ChangeAsset(Sprite s)
    {
        rend.sprite = s;
    }
}
