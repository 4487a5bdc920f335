/*
 * Base death handler for a controller: it links the health manager, raises OnDeath from
 * ReactToDeath, and in OnRelease gives the controller a new empty forced-flag list.
 */
using System;
using System.Collections;
using Magic;
using Magic.Packages.MagicLoading.Runtime.Loading;

public class DeathManager : MagicBehavior, IPooled
{
    public GenericControllerHealthManager healthManager;

    public Action<DeathManager> OnDeath { get; set; }

    public bool IsDead => healthManager.IsDead;

    protected override void LinkAllDependencies()
    {
        if (healthManager == null)
        {
            healthManager = controller.GetComponentInChildren<GenericControllerHealthManager>();
        }
    }

    public virtual void ReactToDeath()
    {
        try
        {
            // Subscriber exceptions are logged instead of thrown, so overrides that call this
            // first still run their own steps.
            OnDeath?.Invoke(this);
        }
        catch (Exception e)
        {
            Magic.Helpers.MagicDebug.DebugLogException(e, this);
        }
    }

    public IEnumerator OnPrePool()
    {
        yield return MagicSlicer.ReturnInstant;
    }

    public virtual void OnInstantiate()
    {
    }

    public virtual void OnRelease()
    {
        controller.ForceCurrentActiveFlags = new System.Collections.Generic.List<Flag>();
    }
}
