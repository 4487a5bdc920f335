/*
 * Holds the front and back wall and cliff state of a character and mirrors the wall flags to its
 * animator. LinkAllDependencies wires the front and back WallCheck components back to this
 * controller and to the character's movement component. RefreshWalls asks those components to
 * recheck. Flag-selected WallCheckData is chosen through SetThisFlags, and every OnUpdate
 * refreshes NoStickOnWall.
 */
using Magic.Audio;
using Magic.Helpers;
using Magic.Visuals;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
public class ClassicWallCheckController : WallCheckController, IFlagable, IOnUpdate
{
    [System.Serializable]
    public class ClassicWallCheckCouple : FlagDataCouple<WallCheckData> { }

    [System.Serializable]
    public class ClassicWallCheckFlagToData : FlagToDataList<WallCheckData, ClassicWallCheckCouple> { }

    /// <summary>
    /// Maps flag sets to WallCheckData; SetThisFlags picks the current entry.
    /// </summary>
    public ClassicWallCheckFlagToData allData = new ClassicWallCheckFlagToData();

    public WallCheck frontWallCheckComp;
    public WallCheck backWallCheckComp;

    public override bool HasWallFront { get; set; }
    public override bool HasWallBack { get; set; }
    public override bool HasCliffFront { get; set; }
    public override bool HasCliffBack { get; set; }
    /// <summary>
    /// True when either a wall or a cliff lies ahead.
    /// </summary>
    public override bool HasWallOrCliffFront
    {
        get
        {
            return HasWallFront || HasCliffFront;
        }
    }

    public override float NoStickOnWall { get; set; }

    #region FLAG

    /// <summary>
    /// Creates a new WallCheckData scriptable object through ScriptableCreator.
    /// </summary>
    private void CreateNewData()
    {
        ScriptableCreator.CreateScriptable<WallCheckData>();
    }

    #region SET WALLS
    /// <summary>
    /// Each setter writes the state first and pushes it to the animator only when the matching
    /// animator parameter exists (hasWallFrontAnim or hasWallBackAnim).
    /// </summary>
    public void SetWallCurrentDirection()
    {
        HasWallFront = true;
        if (hasWallFrontAnim)
        {
            anim.Animator.SetBool(AnimToHashCode.wallFront, HasWallFront);
        }
    }
    public void UnsetWallCurrentDirection()
    {
        HasWallFront = false;
        if (hasWallFrontAnim)
        {
            anim.Animator.SetBool(AnimToHashCode.wallFront, HasWallFront);
        }
    }
    public void SetWallBackDirection()
    {
        HasWallBack = true;
        if (hasWallBackAnim)
        {
            anim.SetBool(AnimToHashCode.wallBack, HasWallBack);
        }
    }
    public void UnsetWallBackDirection()
    {
        HasWallBack = false;
        if (hasWallBackAnim)
        {
            anim.SetBool(AnimToHashCode.wallBack, HasWallBack);
        }
    }
    /// <summary>
    /// Pushes the current front value to the animator without changing it.
    /// </summary>
    public void RefreshWallFront()
    {
        if (hasWallFrontAnim)
        {
            anim.SetBool(AnimToHashCode.wallFront, HasWallFront);
        }
    }

    #endregion
    protected override void LinkAllDependencies()
    {
        // The base linking runs first, so anything it assigns is kept by the null checks below.
        base.LinkAllDependencies();
        if (frontWallCheckComp == null)
        {
            // Only the front check is looked up automatically, from the whole hierarchy under the
            // root. The back check must be assigned by hand.
            frontWallCheckComp = transform.root.GetComponentInChildren<WallCheck>();
        }

        if (anim == null)
        {
            anim = transform.root.GetComponentInChildren<ControllerAnimation>();
        }

        //not perfect as it can only have 1 of each for now, so
        //but slightly better than doing it for all
        if (frontWallCheckComp)
        {
            // Existing links are kept. Only empty ones point to this controller and to the first
            // ControllerMovement under the root.
            if (frontWallCheckComp.controllerWallcheck == null)
            {
                frontWallCheckComp.controllerWallcheck = this;
            }
            if (frontWallCheckComp.controllerMov == null)
            {
                frontWallCheckComp.controllerMov = transform.root.GetComponentInChildren<ControllerMovement>();

            }

        }

        if (backWallCheckComp)
        {
            if (backWallCheckComp.controllerWallcheck == null)
            {
                backWallCheckComp.controllerWallcheck = this;
            }
            if (backWallCheckComp.controllerMov == null)
            {
                backWallCheckComp.controllerMov = transform.root.GetComponentInChildren<ControllerMovement>();

            }
        }
    }

    public override void RefreshWalls()
    {
        if (backWallCheckComp)
        {
            // The back check is forced before the front one.
            backWallCheckComp.ForceCheck();
        }

        if (frontWallCheckComp)
        {
            frontWallCheckComp.ForceCheck();
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
    #endregion

    public void OnUpdate()
    {
        // Runs RefreshNoStickOnWall every update.
        RefreshNoStickOnWall();
    }
}
