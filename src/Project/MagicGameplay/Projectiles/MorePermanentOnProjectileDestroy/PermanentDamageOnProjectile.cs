/*
 * Holds a permanent damage amount, zero by default, and links no dependencies.
 */
using UnityEngine;
using Magic.Generator;

public class PermanentDamageOnProjectile : MagicBehavior
{
    public float PermanentDamageAmount { get; set; } = 0;

    protected override void LinkAllDependencies()
    {
        
    }
}
