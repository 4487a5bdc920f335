/*
 * A game action that spawns a pooled trail collider at the caller's controller position and binds
 * it to the caller. Its fight collider takes the caller's fight component if it has none yet, and
 * its trail follower starts tracking the caller's transform. Callers that are not a MagicBehavior
 * are ignored.
 */
using UnityEngine;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;

public class SpawnTrailColliderAction : GameAction
{
    public MagicAsset toSpawn;
    public override void Action(MonoBehaviour actionCaller)
    {
        if(actionCaller is MagicBehavior b)
        {
            var spawn = Magic.Packages.MagicLoading.Runtime.Loading.PoolManager.InstantiateAtPos(toSpawn, b.controller.transform.position);
            // Item1 is the spawned object; if the spawn fails, it is null and nothing else
            // happens.
            if(spawn.Item1)
            {
                MagicCustomController m = spawn.Item1.GetComponent<MagicCustomController>();
                if (m)
                {
                    // A collider that already has a fight component keeps it.
                    if (m.TryGetSpecificBehavior<FightCollider>(out FightCollider fightCollider) && !fightCollider.CurrentFightComponent)
                    {
                        if (b.controller.TryGetSpecificBehavior<FightComponent>(out FightComponent f))
                        {
                            fightCollider.ChangeFightComponent(f);
                        }
                    }

                    if(m.TryGetSpecificBehavior<TrailFollower>(out TrailFollower follower))
                    {
                        follower.StartFollowing(b.controller.transform);
                    }
                }
            }
        }
    }
}
