/*
 * Per-flag piercing settings. pierceCount starts at one and reEnableCollisionAfter at -1.
 */
using UnityEngine;

public class PiercingProjectileData : GameData
{
    public OnHitCollidersData.DestroyOnHitBehavior toPierce;
    public bool absolutePierce;
    public int pierceCount = 1;
    public float reEnableCollisionAfter = -1;
}
