/*
 * Adds a gravity boost while the character is airborne, falling and holding vertical input below
 * the threshold, and removes it on landing, rising or releasing the input. With the default -0.8,
 * an input of -0.9 starts the boost and -0.5 ends it. A non-null gravMod marks the boost as
 * active, so at most one modifier is held at a time.
 */
using Magic.Core;
using Magic.Helpers;
using System.Collections.Generic;
using UnityEngine;

public class FastFallHandler : MagicBehavior, IFlagable,IOnUpdate, IOnEnable
{
    public GenericInputHandler input;
    public GenericGravityHandler grav;
    public BaseControllerMovement move;
    public FlagToData allData = new FlagToData();
    private GenericGravityHandler.GravityModifier gravMod;
    [System.Serializable]
    public class Couple : FlagDataCouple<FastFallData> { }

    [System.Serializable]
    public class FlagToData : FlagToDataList<FastFallData, Couple> { }

    protected override void LinkAllDependencies()
    {
        if (input == null)
        {
            input = base.controller.GetComponentInChildren<GenericInputHandler>();
        }
        if(grav == null)
        {
            grav = base.controller.GetComponentInChildren<GenericGravityHandler>();
        }
        if(this.move == null)
        {
            this.move = base.controller.GetComponentInChildren<BaseControllerMovement>();
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        this.allData.RefreshCurrentDataFromFlags(flags);
    }

    public void OnUpdate()
    {
        // Start and stop conditions are exact opposites, so the boost cannot be added and removed
        // in the same update.
        if (gravMod == null)
        {
            if (!this.move.GetIsGrounded() &&  move.Velocity.y < 0 && input.GenericData.Vertical < this.allData.CurrentData.yInputNeededToDo)
            {
                this.gravMod = this.grav.AddGravityModifier(this.allData.CurrentData.gravityBoostRatio);
            }
        }
        else if (move.GetIsGrounded() || move.Velocity.y >= 0 || input.GenericData.Vertical >= this.allData.CurrentData.yInputNeededToDo)
        {
            RemoveGravMod();
        }
    }

    /// <summary>
    /// Enabling drops any modifier left over from before, so the boost never persists across a
    /// disable.
    /// </summary>
    public void OnEnableBehavior()
    {
        if(this.gravMod != null)
        {
            RemoveGravMod();
        }   
    }

    private void RemoveGravMod()
    {
        this.grav.RemoveGravityModifier(this.gravMod);
        gravMod = null;
    }
}
