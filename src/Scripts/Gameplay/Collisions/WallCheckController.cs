/*
 * Abstract base for a controller's wall and cliff state, leaving the flags and RefreshWalls to
 * subclasses. OnStart caches whether the animator has wallBack and wallFront parameters, and
 * LinkAllDependencies searches under the root for an animator when none is assigned.
 */
using UnityEngine;

public abstract class WallCheckController : MagicBehavior, IOnStart
{
    public ControllerAnimation anim;
    protected bool hasWallBackAnim, hasWallFrontAnim;

    public abstract bool HasWallFront { get; set; }
    public abstract bool HasWallBack { get; set; }
    public abstract bool HasCliffFront { get; set; }
    public abstract bool HasCliffBack { get; set; }
    public abstract bool HasWallOrCliffFront { get; }
    public abstract float NoStickOnWall { get; set; }

    public abstract void RefreshWalls();
    public virtual bool ClimbSpecialCaseGood(bool front, bool checkUp = true, int mySize = 1)
    {
        return true;
    }

    public void OnStart()
    {
        if(this.anim)
        {
            this.hasWallBackAnim = this.anim.HasParameter(AnimToHashCode.wallBack);
            this.hasWallFrontAnim = this.anim.HasParameter(AnimToHashCode.wallFront);
        }
    }

    /// <summary>
    /// Counts NoStickOnWall down by frame time while it is positive, so it can end slightly below
    /// zero.
    /// </summary>
    protected void RefreshNoStickOnWall()
    {
        if (this.NoStickOnWall > 0f)
        {
            this.NoStickOnWall -= Time.deltaTime;
        }
    }

    protected override void LinkAllDependencies()
    {
        if(this.anim == null)
        {
            this.anim = this.transform.root.GetComponentInChildren<ControllerAnimation>();
        }
    }
}
