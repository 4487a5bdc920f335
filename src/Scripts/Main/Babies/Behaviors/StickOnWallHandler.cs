/*
 * Abstract base for wall-sticking behaviors. Subclasses decide when sticking starts, what happens
 * each frame and physics step, how it exits and whether a wall jump is needed. The base owns the
 * flag-keyed StickOnWall_Data list, and SetThisFlags switches which entry is current.
 */
using System.Collections.Generic;
using Magic;
using UnityEngine;

public abstract class StickOnWallHandler : MagicBehavior, IFlagable
{
    public ControllerAnimation anim;
    
    public abstract bool StartStickOnWallIfNecessary();

    public abstract void UpdateStickOnWall();
    
    public abstract void FixedUpdateStickOnWall();

    public abstract void ExitStickOnWall();

    public abstract bool NeedWallJump();

    /// <summary>
    /// Subclasses set this; other code can only read it.
    /// </summary>
    public bool IsHandlingWall { get; protected set; }

    public float timeSinceInState;

    private void CreateNewData()
    {
        //Using this to crate new data in the project
        ScriptableCreator.CreateScriptable<StickOnWall_Data>();
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
    
    [System.Serializable]
    public class StickOnWallCouple : FlagDataCouple<StickOnWall_Data>
    {
        
    }

    [System.Serializable]
    public class StickOnWallFlagToData : FlagToDataList<StickOnWall_Data, StickOnWallCouple>
    {
        
    }

    public StickOnWallFlagToData allData = new StickOnWallFlagToData();

    protected override void LinkAllDependencies()
    {
        if (anim == null)
        {
            // Searches from the controller's root downward, so an animation component on another
            // branch of the hierarchy is still found.
            anim = controller.transform.root.GetComponentInChildren<ControllerAnimation>();
        }
    }
}
