/*
 * Exposes a settable initialization callback and links no dependencies.
 */
using System;
using UnityEngine;

public class FollowPlayerWithInit : MagicBehavior
{
    public Action OnInitBehavior { get; set; }

    protected override void LinkAllDependencies()
    {
    }
}
