/*
 * Per-flag physics projectile settings: multipliers for the first and constant pushes, whether to
 * keep pushing, and whether that push stays horizontal.
 */
using Sirenix.Serialization;
using Sirenix.OdinInspector;
using UnityEngine;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class PhysicProjectileData : GameData
{
    public bool constantMove;
    public float moveMultiplier = 100f;
    public float constantMoveMultiplier = 100f;
    public bool removeYDirDuringConstantMove = true;
}
