/*
 * Adds flags to the MagicCustomController found on or above a collider entering this 2D trigger.
 * Static uses the fixed flags list, and RandomList uses randomFlag.RandomFlags. The spawning,
 * reference and pooling interface members are fixed answers or empty bodies: nothing to spawn, an
 * ID that always reads 0, an empty reference list and category -1.
 */
using System.Collections;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Sirenix.Utilities;
using UnityEngine;

//script to unlock flag
public class UnlockFlagTrigger : MagicBehavior, IDynamicSpawner, IDynamicReferenceHolder, ICategoryAccessor, IPooled
{
    public enum FlagSelectionType
    {
        Static,
        RandomList
    }

    [Space]
    public FlagSelectionType flagSelectionType;
    
    //include flag to add to player
    public List<Flag> flags = new List<Flag>();
    public RandomFlagBehaviour randomFlag;
    
    
    #region dynamic spawning
    public List<MagicAsset> ToSpawn => null;
    public Object Holder => this;
    /// <summary>
    /// Setting the ID is ignored, and reads always give 0.
    /// </summary>
    public int ID { get { return 0; } set { } }
    public virtual List<MagicAsset> GetDynamicReferences()
    {
        return new List<MagicAsset>();
    }
    #endregion

    public virtual void Awake()
    {

    }
    
    public void OnTriggerEnter2D(Collider2D collision)
    {
        // Searches the collider's object and its parents; when no controller is found, UnlockFlags
        // does nothing.
        UnlockFlags(collision.GetComponentInParent<MagicCustomController>());
    }

    protected void UnlockFlags(MagicCustomController controller)
    {
        if (controller)
        {
            switch (flagSelectionType)
            {
                case FlagSelectionType.Static:
                    controller.AddFlags(flags);
                    
                    break;
                case FlagSelectionType.RandomList:
                    
                    // Needs randomFlag, which LinkAllDependencies looks up in the controller's
                    // children when it is not assigned.
                    controller.AddFlags(randomFlag.RandomFlags);

                    break;
            }
        }
    }
    
    
    #region pooled

    public IEnumerator OnPrePool()
    {
        // Nothing is prepared before pooling; the coroutine ends at once.
        yield break;
    }


    public virtual void OnInstantiate()
    {

    }

    public virtual void OnRelease()
    {
   
    }
    
    //obsolete
    public void OnSpawned(GameObject instance)
    {

    }


    #endregion

    #region dynamic placement management
    public void OnSpawned(GameObject instance, Magic.Packages.MagicLoading.Runtime.Loading.PooledObject pooledComponent, int index)//instance spawn
    {
        
    }

    public void SetIDAndRefresh(int newID)
    {

    }
    
    #endregion

    protected override void LinkAllDependencies()
    {
        if (randomFlag == null)
        {
            randomFlag = controller.GetComponentInChildren<RandomFlagBehaviour>();
        }
    }

    public int GetCategory()
    {
        return -1;    
    }
}
