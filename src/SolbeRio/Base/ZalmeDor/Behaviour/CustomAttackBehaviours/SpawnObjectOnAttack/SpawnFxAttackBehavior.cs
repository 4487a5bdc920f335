/*
 * Names the loadable asset that SpawnFxOnAttackBehavior spawns at attack start, under id 6.
 */
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using UnityEngine;
using MagicLoading;

public class SpawnFxAttackData : AttackSubBehaviorData
{
    public override int uniqueID => 6;
    public override Type neededBehavior => typeof(SpawnFxOnAttackBehavior);

    [Space()]
    public MagicAsset toLoad;

}
