/// <summary>
/// Base class of the behaviors that alter a jump while it is running
/// </summary>
public class JumpSubBehavior : GameData
{
    #region Public Variables
    public bool onlyActiveIfFlagisOn;
    public Flag neededFlagToBeActive;
    #endregion Public Variables

    #region Methods
    /// <summary>
    /// Active when not gated by a flag, or when the controller has the needed flag.
    /// </summary>
    public bool IsActive(MagicCustomController controller)
    {
        return !onlyActiveIfFlagisOn || controller.ContainsFlag(neededFlagToBeActive);
    }

    /// <summary>
    /// SimpleJump calls this each physics step, but only for active sub-behaviors. OnNotIsJumping
    /// is called on all of them.
    /// </summary>
    public virtual void UpdateJump(ClassicJumpHandler jumpH, SimpleJump simplej)
    {
    }

    public virtual void OnNotIsJumping(ClassicJumpHandler jumpH, SimpleJump simplej)
    {
    }
    #endregion Methods
}
