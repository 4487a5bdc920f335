/*
 * A timed variant of the trail-collider spawn. GetParam spawns and binds the trail when the action
 * starts, and PerformActionAtEnd uses the returned parameters to stop the follower when it
 * finishes. Unlike the one-shot action, it spawns only when the caller's controller has a fight
 * component. It hands that component to the fight collider even if the collider already had one.
 */
using UnityEngine;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class SpawnTrailColliderUpdatableAction : UpdatableGameAction
{
    public MagicAsset toSpawn;
    /// <summary>
    /// Per-run state passed from GetParam to PerformActionAtEnd; trailFollower stays null if
    /// nothing was spawned or the spawn had no follower.
    /// </summary>
    public class SpawnTrailLocalParams
    {
        public TrailFollower trailFollower;
    }

    public override object GetParam(MonoBehaviour actionCaller)
    {
        // Returned even when nothing is spawned, so the end step still gets this type and just
        // finds no follower.
        SpawnTrailLocalParams res = new SpawnTrailLocalParams();
        if (actionCaller is MagicBehavior b)
        {
            if(b.controller.TryGetSpecificBehavior<FightComponent>(out FightComponent f))
            {
                var spawn = Magic.Packages.MagicLoading.Runtime.Loading.PoolManager.InstantiateAtPos(toSpawn, f.controller.transform.position);
                if (spawn.Item1)
                {
                    MagicCustomController m = spawn.Item1.GetComponent<MagicCustomController>();
                    if (m)
                    {
                        if (m.TryGetSpecificBehavior<FightCollider>(out FightCollider fightCollider))
                        {
                            fightCollider.ChangeFightComponent(f);
                        }

                        if (m.TryGetSpecificBehavior<TrailFollower>(out TrailFollower follower))
                        {
                            follower.StartFollowing(b.controller.transform);
                            res.trailFollower = follower;
                        }
                    }
                }
            }
        }
        return res;
    }
    public override bool EveryFrame()
    {
        return false;
    }


    public override void PerformActionAtEnd(object param, float totalTime)
    {
        base.PerformActionAtEnd(param, totalTime);

        if(param is SpawnTrailLocalParams localparams)
        {
            if(localparams.trailFollower)
            {
                // Only ends the following; the spawned object itself is not released here.
                localparams.trailFollower.StopFollowing();
            }
        }
    }
}
