/*
 * Attack data carrying a bullet asset, tied to the ChangeNextProjectileToUse behavior and
 * identified by the fixed id 7.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class ChangeNextProjectileToUseData : AttackSubBehaviorData
{
    public MagicAsset bullet;

    public override int uniqueID
    {
        get { return 7; }
    }

    public override System.Type neededBehavior
    {
        get { return typeof(ChangeNextProjectileToUse); }
    }
}
