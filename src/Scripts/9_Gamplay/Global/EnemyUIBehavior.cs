/*
 * Gives an enemy a life bar driven by its ClassicHealthManager, in one of two modes chosen by
 * allData.CurrentData. In over-head mode, a coroutine hosted on the UIModuleManager singleton
 * loads a UI module, and its ProgressBarUI is handed to the health manager. Damage or healing then
 * shows the bar for hideLifebarAfter seconds, while OnUpdate counts down, hides it, drops it on
 * death and reloads it when it is missing. In boss mode, a shared progress bar is borrowed from
 * GenericUIObjectsList on enable and given back on unlink. loadLifeBarRun also acts as the guard
 * that keeps a single load running, and teardown on disable waits one frame.
 */
using System.Collections;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.UI;
using UnityEngine;


public class EnemyUIBehavior:GenericUIBehavior, IOnEnable, IOnDisable, IOnUpdate
{

    /// <summary>
    /// Found among the controller's children when it is not assigned; most steps below skip their
    /// work while it is null.
    /// </summary>
    public ClassicHealthManager health;
    
    private Magic.UI.UIModule lifeBarModule;
    
    [System.Serializable]
    public class Couple:FlagDataCouple<EnemyUIData>{}

    [System.Serializable]
    public class CustomFlagToData:FlagToDataList<EnemyUIData, Couple>{}
    
    /// <summary>
    /// Settings are read through CurrentData where they are used, so a change of current data
    /// applies at the next check.
    /// </summary>
    public CustomFlagToData allData = new CustomFlagToData();

    protected override void LinkAllDependencies()
    {
        if (health == null)
        {
            health = controller.GetComponentInChildren<ClassicHealthManager>();
        }
    }

    public void OnEnableBehavior()
    {
        
        CheckLifeBar();
        if (allData.CurrentData.useBossLifeBar)
        {
            LinkLifeBar();
        }

    }

    public void OnEnable()
    {
        CheckLifeBar();
        if (allData.CurrentData.useBossLifeBar)
        {
            LinkLifeBar();
        }
    }

    //will check if we need to reload the life bar
    private void CheckLifeBar()
    {
        // Reloads only when life bars are on, a health manager exists and it holds no bar. A
        // pending load is stopped first, so only one coroutine can write lifeBarModule.
        if (allData.CurrentData.useLifeBar && health && health.LifeBar == null)
        {
            //is load bar is null, we reload again.
            if (loadLifeBarRun != null)
            {
                // StopCoroutine has to be called on the MonoBehaviour that started the coroutine,
                // which here is the manager singleton.
                SingletonNoEdit<UIModuleManager>.singleton.StopCoroutine(loadLifeBarRun);
                loadLifeBarRun = null;

            }

            // Because the manager hosts the coroutine, disabling this enemy does not halt it, so
            // UnlinkAll stops it explicitly.
            loadLifeBarRun = SingletonNoEdit<UIModuleManager>.singleton.StartCoroutine(OnLoadedLifeBar());
        }
    }
    
    private Coroutine loadLifeBarRun;
    
    
    
    /// <summary>
    /// Seconds left before the bar auto-hides; zero or below means no countdown is running.
    /// </summary>
    private float nextHideLB;
    private IEnumerator OnLoadedLifeBar()
    {
        // If the asset is not found, handle stays null and the yield waits one frame. Reading
        // InstantiatedModule then throws, the second catch logs it and loadLifeBarRun is cleared,
        // so OnUpdate starts a new attempt.
        UIModuleManager.InstantiateUIModuleHandle handle =null;

        // The work is split into two try blocks around the yield because C# does not allow yield
        // return inside a try that has a catch.
        try
        {
            //we get lifebarAsset
            MagicAsset lfebAsset =GenericUIObjectsList.GetAsset(allData.CurrentData.lifeBarAssetName);
            if(lfebAsset!=null)
                handle =new UIModuleManager.InstantiateUIModuleHandle(lfebAsset,transform,false);
            
        }catch(System.Exception e)
        {
            MagicDebug.DebugLogException(e);

            // Cleared before leaving so CheckLifeBar and OnUpdate see no load in progress.
            loadLifeBarRun = null;
            yield break;
        }
        

        yield return handle;

        try
        {

            //get result
            lifeBarModule = handle.InstantiatedModule;
            
            //link to enemy
            if (health && lifeBarModule)
            {

                lifeBarModule.transform.SetParent(transform);

                //get the progress bar
                ProgressBarUI progBar = lifeBarModule.GetComponentInChildren<ProgressBarUI>();

                
                // From here the health manager writes to this bar; it stays null if the module has
                // no ProgressBarUI.
                health.LifeBar = progBar;

                //get follow
                UIFollowWorldPosition follow = lifeBarModule.GetComponentInChildren<UIFollowWorldPosition>();
                if (follow)
                {
                    follow.objectToFollow = transform;
                    follow.offset = allData.CurrentData.lifeBarOffset;
                }

                //we subscribe to display the banner when damage touch the character
                health.OnReceiveDamage += DisplayLifebarForAWhile;
                health.OnReceiveHealing += DisplayLifebarForAWhile;

            }



        }catch(System.Exception e)
        {
            MagicDebug.DebugLogException(e);
        }

        // Reached after success or after a caught failure, freeing the guard for the next load.
        loadLifeBarRun = null;
        
        yield break;
    }
    
    /// <summary>
    /// Shows the bar if it is hidden and restarts the countdown. Example: with hideLifebarAfter
    /// 1.5, hits at 0 s and 1 s keep it shown until about 2.5 s.
    /// </summary>
    private void DisplayLifebarForAWhile()
    {
        if (lifeBarModule)
        {
            if (!lifeBarModule.IsDisplay)
            {
                //we display the banner
                lifeBarModule.DisplayUI();
            }
            
            nextHideLB = allData.CurrentData.hideLifebarAfter;
        }
    }

    public void OnDisableBehavior()
    {
     
        // Teardown runs one frame later through RunNextFrame, not during the disable call itself.
        MagicUtility.RunNextFrame(UnlinkAll);
    }

    private void OnDisable()
    {
        MagicUtility.RunNextFrame(UnlinkAll);
    }

    /// <summary>
    /// The bar is hidden, detached from this enemy and cleared from the health manager before it
    /// goes back to the pool, so nothing here keeps writing to a pooled bar.
    /// </summary>
    private void UnlinkAll()
    {
        //we detach life bar
        if (lifeBarModule)
        {
  
            lifeBarModule.HideUI();
        
            lifeBarModule.transform.SetParent(null);
            
            if (health) health.LifeBar = null;
            
            PoolManager.Release(lifeBarModule.gameObject);

            lifeBarModule = null;

        }

        // Stops a load still in flight so it cannot attach a bar after teardown; this is skipped
        // when no manager instance is present.
        if (loadLifeBarRun != null && SingletonNoEdit<UIModuleManager>.singletonNoGet)
        {
            SingletonNoEdit<UIModuleManager>.singleton.StopCoroutine(loadLifeBarRun);
            loadLifeBarRun = null;
        }
        
        if (allData.CurrentData.useBossLifeBar)
        {
            UnlinkLifeBar();
        }
        
        if (health)
        {
            // Removing a handler that was never added has no effect on a C# event, so this also
            // runs when no load finished.
            health.OnReceiveDamage -= DisplayLifebarForAWhile;
            health.OnReceiveHealing -= DisplayLifebarForAWhile;
        }
    }

    /// <summary>
    /// Runs only when over-head bars are on. Example: nextHideLB 1.5 at 60 fps drops by about
    /// 0.0167 per frame and hides the bar after about 90 frames.
    /// </summary>
    public void OnUpdate()
    {
        
        if (allData.CurrentData.useLifeBar)
        {


            if (lifeBarModule && nextHideLB > 0)
            {

                nextHideLB -= Time.deltaTime;
                if (nextHideLB <= 0)
                {
                    lifeBarModule.HideUI(false); //hide on the next update to avoid problem by conflicting with se
                }
            }

            // A dead enemy's bar is torn down at once, and the check below keeps it from being
            // reloaded.
            if (lifeBarModule && health && health.IsDead && health.LifeBar)
            {
                UnlinkAll();
            }

            
            
            // With no health manager the negated check is true, so a bar is still loaded, but the
            // coroutine skips linking it.
            if (lifeBarModule == null && loadLifeBarRun == null && !(health && health.IsDead))
            {
                
                loadLifeBarRun = SingletonNoEdit<UIModuleManager>.singleton.StartCoroutine(OnLoadedLifeBar());
            }

            
            
        }
        
    }
    /// <summary>
    /// Borrows a shared bar from GenericUIObjectsList only when the health manager has none,
    /// activates it, then calls InitLife with the bar in place.
    /// </summary>
    private void LinkLifeBar()
    {
        if (health)
        {
            if (health.LifeBar == null)
            {
                health.LifeBar =
                    SingletonSerializedScriptableObject<GenericUIObjectsList>.Instance.GetProgressBarUI(true);
            }

            if (health.LifeBar)
            {
                health.LifeBar.gameObject.SetActive(true);
            }
            
            health.InitLife();
        }
    }

    /// <summary>
    /// Deactivates the bar and hands it back through SetProgressBarUI with the same true argument
    /// used to borrow it, then clears the reference.
    /// </summary>
    private void UnlinkLifeBar()
    {
        if (health)
        {
            if (health.LifeBar)
            {
                health.LifeBar.gameObject.SetActive(false);
            }
            
            if (health.LifeBar)
            {
                SingletonSerializedScriptableObject<GenericUIObjectsList>.Instance.SetProgressBarUI(true
                    , health.LifeBar);
                health.LifeBar = null;
            }
        }
    }
}
