/*
 * Runs a hold-to-climb skill that adds its flag set while the hold input is down and no jump runs,
 * keeps its state during a jump that does not need a wall jump, and otherwise removes the flags
 * and releases any wall grip. The jump and wall handlers are found under the controller when not
 * assigned.
 */
using UnityEngine;



public class ClimbSkillData : SkillData
{

}

public abstract class ClimbSkill : AddFlagSkill, IFlagable
{
    #region Public Variables

    public WallCheckController wallChecks;
    public ClassicJumpHandler jump;
    public StickOnWallHandler stickOnWallHandler;
    #endregion Public Variables

    #region Methods

    public override void UpdateSkill()
    {
        // Flags are added only on the inactive-to-active change, so holding does not add them
        // again every update.
        if (!jump.IsJumping && input.GetInputValue(this.SkillHoldInputID, DisabledType.none))
        {
            if (!isSkillActive)
            {
                controller.AddFlags(allData.CurrentData.toAdd);
            }
            isSkillActive = true;
        }
        else if (jump.IsJumping && !stickOnWallHandler.NeedWallJump())
        {
            //Attends que le saute soit finit
        }
        else
        {
            // This branch also covers a jump in progress when a wall jump is needed, which drops
            // the climb.
            if (isSkillActive)
            {
                controller.RemoveFlags(allData.CurrentData.toAdd);
            }
            isSkillActive = false;
            // Leaving the climb ends any wall stick still held.
            if (stickOnWallHandler.IsHandlingWall)
            {
                stickOnWallHandler.ExitStickOnWall();
            }
        }
    }

    protected override void LinkAllDependencies()
    {
        base.LinkAllDependencies();
        if (wallChecks == null)
        {
            wallChecks = controller.GetComponentInChildren<WallCheckController>();
        }
        if (jump == null)
        {
            jump = controller.GetComponentInChildren<ClassicJumpHandler>();
        }
        if (stickOnWallHandler == null)
        {
            stickOnWallHandler = controller.GetComponentInChildren<StickOnWallHandler>();
        }

    }
    #endregion Methods
}
