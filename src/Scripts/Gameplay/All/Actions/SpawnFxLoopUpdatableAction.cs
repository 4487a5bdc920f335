/*
 * Spawns a looping effect when the updatable action starts and returns it to the pool when the
 * action ends. GetParam resolves the caller's controller and spawns toSpawn at the chosen anchor
 * plus offset. It packs the controller, the instance and its PooledObject into a
 * SpawnFxLoopLocalParams, which the action framework hands back to PerformActionAtEnd. At the end
 * the instance is released at once. With StopActionBeforeRelease set, its visual effects and
 * nested action lists are stopped first, and release waits delayBeforeActualRelease seconds.
 */
using Magic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using CYVATRA;
using UnityEngine;
using UnityEngine.VFX;

public class SpawnFxLoopUpdatableAction : UpdatableGameAction
{
    public MagicAsset toSpawn;
    public SpawnPosition spawnPosition;
    public Vector3 offset;

    /// <summary>
    /// When false, the end of the action releases the instance immediately and the delay below is
    /// unused.
    /// </summary>
    public bool StopActionBeforeRelease = false;
    public float delayBeforeActualRelease = 0f;
    
    public override object GetParam(MonoBehaviour actionCaller)
    {
        SpawnFxLoopLocalParams par = new SpawnFxLoopLocalParams();
        
        MagicCustomController controllerCaller = null;
            
        // A MagicBehavior gives its owning controller, and a controller caller is used directly.
        // Any other caller leaves par with no controller or instance.
        if (actionCaller as MagicBehavior != null)
        {
            controllerCaller = (actionCaller as MagicBehavior).controller;
        }
        else if (actionCaller as MagicCustomController != null)
        {
            controllerCaller = actionCaller as MagicCustomController;
        }

        if (controllerCaller != null)
        {
            par.controller = controllerCaller;
            
            ControllerMovement cptMove = null;
            ControllerAnimation cptAnim = null;
            // Either lookup may fail and leave its component null; SpawnFx receives it as is.
            par.controller.TryGetSpecificBehavior(out cptMove);
            par.controller.TryGetSpecificBehavior(out cptAnim);
        
            par.instance = FxSpawner.SpawnFx(toSpawn, GetSpawnPosition(par, cptMove), default(Quaternion), true, cptMove, cptAnim, offset);
            // The PooledObject may sit on a child; if none is found, Release falls back to the
            // instance itself.
            par.pooledObject = par.instance.GetComponentInChildren<PooledObject>();
        }
        
        return par;
    }

    public override bool EveryFrame()
    {
        return false;
    }

    /// <summary>
    /// The Transform case and the fallback work without move, but the three Controller cases need a
    /// ControllerMovement on the controller.
    /// </summary>
    private Vector3 GetSpawnPosition(SpawnFxLoopLocalParams par, ControllerMovement move)
    {
        switch (spawnPosition)
        {
            case SpawnPosition.Transform: return par.controller.transform.position;
            case SpawnPosition.ControllerCenter: return move.GetControllerCenter();
            case SpawnPosition.ControllerTop: return move.GetControllerTop();
            case SpawnPosition.ControllerBottom: return move.GetControllerBottom();
        }

        // Reached only for enum values outside the four listed.
        return par.controller.transform.position;
    }

    public override void PerformActionAtEnd(object param, float totalTime)
    {
        base.PerformActionAtEnd(param, totalTime);

        // Only params built by GetParam are handled; anything else is ignored.
        SpawnFxLoopLocalParams p = param as SpawnFxLoopLocalParams;
        if (p != null)
        {
            if (StopActionBeforeRelease)
            {
                VisualEffect[] visuals = p.instance.GetComponentsInChildren<VisualEffect>();
                for (int i = 0; i < visuals.Length; i++)
                {
                    if (visuals[i] != null)
                    {
                        visuals[i].Stop();
                    }
                    else
                    {
                        p.Release();
                    }
                }
                
                // Nested action lists on the effect are forced to stop, so their own looping work
                // ends along with the effect.
                TriggerActionListAll[] allActions = p.instance.GetComponentsInChildren<TriggerActionListAll>();

                for (int i = 0; i < allActions.Length; i++)
                {
                    allActions[i].UpdatableGameAction.ForceStopAll();
                }
                
                // Release is deferred, so the instance stays in the scene for
                // delayBeforeActualRelease seconds after its effects stop.
                MagicUtility.RunAfter(() =>
                {
                    p.Release();
                }, delayBeforeActualRelease);
            } 
            else
                p.Release();
        }
    }

    /// <summary>
    /// A fresh instance is created by each GetParam call, so each launch has its own spawned object
    /// to release.
    /// </summary>
    public class SpawnFxLoopLocalParams
    {
        public MagicCustomController controller;
        public GameObject instance;
        public PooledObject pooledObject;

        /// <summary>
        /// Prefers the PooledObject found under the instance, else releases the instance
        /// GameObject.
        /// </summary>
        public void Release()
        {
            if (pooledObject != null)
            {
                PoolManager.Release(pooledObject);
            }
            else
            {
                PoolManager.Release(instance);
            }
        }
    }
    
    public enum SpawnPosition
    {
        Transform,
        ControllerCenter,
        ControllerTop,
        ControllerBottom,
    }
}
