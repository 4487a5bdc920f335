/*
 * Spawns a randomly picked FX from `toSpawn` again and again while an updatable action runs, and
 * can return every spawned object to the pool when the action ends. GetParam builds the per-run
 * state once: a delay accumulator, the caller's controller and an object looked up by name.
 * PerformActionEveryFrame adds frame time to that accumulator and spawns once it reaches
 * `delayBetweenSpawns`. PerformActionAtEnd releases the objects. Those objects are kept in the
 * `instantiated` list on the action instance itself, so every run that uses this action shares one
 * list.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class SpawnFxAtRepetitionUpdatableAction : UpdatableGameAction
{
    public class SpawnFxAtRepetitionParams
    {
        public float currentDelay;
        public List<GameObject> spawned;
        public MagicCustomController controller;
        public GameObject toSpawnOn;
    }

    public List<MagicAsset> toSpawn;

    public float delayBetweenSpawns;
    public bool releaseAtEnd;
    /// <summary>
    /// Holds every FX spawned by any run of this action; it is emptied only at the end of a run,
    /// and only when `releaseAtEnd` is set.
    /// </summary>
    private List<GameObject> instantiated = new List<GameObject>();
    public bool spawnOnGameObject;
    public string gameObjectName;

    public override object GetParam(MonoBehaviour actionCaller)
    {
        SpawnFxAtRepetitionParams param = new SpawnFxAtRepetitionParams();
        MagicBehavior behaviour = actionCaller as MagicBehavior;

        if (behaviour != null)
        {
            param.controller = behaviour.controller;

            // The name lookup happens once, when the run begins, and only when the caller is a
            // MagicBehavior. If no object has that name, `toSpawnOn` stays null and spawning falls
            // back to the controller position.
            param.toSpawnOn = GameObject.Find(gameObjectName);
        }
        return param;
    }

    public override bool EveryFrame()
    {
        return true;
    }

    public override void PerformActionEveryFrame(object param, float remainingTime, float totalTime)
    {
        base.PerformActionEveryFrame(param, remainingTime, totalTime);

        SpawnFxAtRepetitionParams actionParam = param as SpawnFxAtRepetitionParams;

        if (actionParam != null)
        {
            // The accumulator starts at 0, so the first spawn waits for the full delay. The spawn
            // frame does not add time, so with a delay of 0.5 the spawns are about 0.5 seconds
            // plus one frame apart. With a delay of 0 or less, it spawns every frame.
            if (actionParam.currentDelay >= delayBetweenSpawns)
            {
                // The int overload of Random.Range excludes its upper bound, so the index is
                // uniform over 0..Count-1.
                MagicAsset toSpawn = this.toSpawn[UnityEngine.Random.Range(0, this.toSpawn.Count)];
                ControllerMovement movement = null;
                ControllerAnimation animation = null;

                if (actionParam.controller)
                {
                    actionParam.controller.TryGetSpecificBehavior(out movement);
                    actionParam.controller.TryGetSpecificBehavior(out animation);
                }

                // The named object is used when `spawnOnGameObject` is set or there is no
                // controller, but only if it was found. Otherwise the controller position is used.
                // If neither exists, nothing spawns, and the delay still resets.
                if ((spawnOnGameObject || actionParam.controller == null) && actionParam.toSpawnOn != null)
                {
                    this.instantiated.Add(FxSpawner.SpawnFx(toSpawn, actionParam.toSpawnOn.transform.position, default(Quaternion), true, movement, animation, Vector3.zero));
                }
                else if (actionParam.controller)
                {
                    this.instantiated.Add(FxSpawner.SpawnFx(toSpawn, actionParam.controller.transform.position, default(Quaternion), true, movement, animation, Vector3.zero));
                }

                // Resetting to 0 drops any time past the threshold, so lateness does not carry
                // over to the next spawn.
                actionParam.currentDelay = 0;
            }
            else
            {
                actionParam.currentDelay += Time.deltaTime;
            }
        }
    }

    public override void PerformActionAtEnd(object param, float totalTime)
    {
        base.PerformActionAtEnd(param, totalTime);

        if (releaseAtEnd)
        {
            for (int i = 0; i < this.instantiated.Count; i++)
            {
                PoolManager.Release(this.instantiated[i], false);
            }
            this.instantiated.Clear();
        }
    }
}
