/*
 * Spawns the configured asset through the pool at the controller's position with no rotation; does
 * nothing when unset.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class SpawnGPE_PDA : PlayerDataAction
{
    public MagicAsset toSpawn;
    public override void Apply(MagicCustomController controller)
    {
        if (toSpawn != null)
        {
            PoolManager.InstantiateAtPos(toSpawn, controller.transform.position, Quaternion.identity);
        }
    }
}
