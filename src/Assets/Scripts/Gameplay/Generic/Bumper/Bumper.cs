/*
 * Pushes controllers that enter a trigger along a direction, for a limited time, distance or both,
 * using the data selected by the current flags. Entering registers a pooled BumperUser that holds
 * the controller's movement, pattern detector, direction and timers. Each fixed step then applies
 * force shaped by the data's curve until a limit or a roof contact ends the push. Removal returns
 * the user to the pool and clears the speed modifier and bumper flags on the movement; InitUser
 * first detaches a movement from any previous bumper.
 */
using Magic;
using UnityEngine;
using MagicAssets;
using System.Collections.Generic;
using Sirenix.OdinInspector;
 
public class Bumper : MagicBehavior, IFlagable, IOnEnable, IOnDisable, IOnFixedUpdate
{
    public FlagToData allData = new FlagToData();
    public TriggerListener listener;
    [System.Serializable] public class Couple : FlagDataCouple<BumperData> { }
    [System.Serializable] public class FlagToData : FlagToDataList<BumperData, Couple> { }
    /// <summary>
    /// Picks which BumperData applies from the given flags. Later pushes read allData.CurrentData
    /// on each step.
    /// </summary>
    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }
    protected override void LinkAllDependencies()
    { }
    private ClassPool<BumperUser> bumperUserPool = new ClassPool<BumperUser>(2, false);
    private List<BumperUser> currentUsers = new List<BumperUser>();
    public class BumperUser
    {
        public MagicCustomController target;
        public BaseControllerMovement move;
        public BaseControllerMovement.SpeedModifier speedMod;
        public PatternDetector patternDetector;
        /// <summary>
        /// Seconds since entry, advanced each fixed step and used for the time ratio and the time
        /// limit.
        /// </summary>
        public float timeSince;
        public Vector2 direction;
        /// <summary>
        /// Seconds spent with the head against a roof.
        /// </summary>
        public float onRoofTimer;
    }
    bool AlreadyContains(MagicCustomController c)
    {
        for (int i = 0; i < currentUsers.Count; i++)
        {
            if (currentUsers[i].target == c)
                return true;
        }
        return false;
    }
    int IndexContains(MagicCustomController c)
    {
        for (int i = 0; i < currentUsers.Count; i++)
        {
            if (currentUsers[i].target == c)
                return i;
        }
        return -1;
    }

    /// <summary>
    /// Controllers without both a movement and a pattern detector are ignored. A controller that
    /// enters again while still being pushed is removed and re-added, so its timers and direction
    /// restart from zero.
    /// </summary>
    private void OnTargetEnter(Collider2D col)
    {
        MagicCustomController c = col.GetComponentInParent<MagicCustomController>();
        if (c && !AlreadyContains(c))
        {
            BaseControllerMovement move = null;
            PatternDetector patternDetector = null;
            if (c.TryGetSpecificBehavior(out move) && c.TryGetSpecificBehavior(out patternDetector))
            {
                BumperUser newBuser = bumperUserPool.GetNextAvailable();
                InitUser(ref newBuser, move, patternDetector, c);
                currentUsers.Add(newBuser);
            }
        }else if (c)
        {
            int i = IndexContains(c);
            BumperUser oldBuser = currentUsers[i];
            RemoveUser(i);
            BumperUser newBuser = bumperUserPool.GetNextAvailable();
            InitUser(ref newBuser, oldBuser.move, oldBuser.patternDetector, c);
            currentUsers.Add(newBuser);
        }
    }
    public void InitUser(ref BumperUser newBuser, BaseControllerMovement move, PatternDetector patternDetector,  MagicCustomController contr)
    {
        newBuser.target = contr;
        newBuser.move = move;
        newBuser.timeSince = 0;
        if (allData.CurrentData.useCenterToPlayerDirection)
        {
            // Direction from the collider's centre to the controller's top. If the horizontal part
            // is under 0.2 it is snapped to ±1, and the vertical part is clamped to 0.05..1.
            // Example: (0.1, 2) becomes (1, 1), which is normalized later when the force is
            // applied.
            newBuser.direction = (Vector2)move.GetControllerTop(true) - (Vector2)listener.transform.position - listener.GetComponent<Collider2D>().offset;
            if (Mathf.Abs(newBuser.direction.x) < 0.2f)
                newBuser.direction.x = Mathf.Sign(newBuser.direction.x);
            newBuser.direction.y = Mathf.Clamp(newBuser.direction.y, 0.05f, 1);

        }
        else
        {
            newBuser.direction = allData.CurrentData.direction;
        }
        ClassicJumpHandler cjh = null;
        // A jump in progress is cancelled. The jump's current force, sampled at its elapsed ratio,
        // is scaled by the jump ratio and by -10 and added, pushing against the jump; then
        // IsJumping is cleared.
        if (contr.TryGetSpecificBehavior(out cjh) && cjh.IsJumping)
        {
            float rat = cjh.jumpDurationTimer.GetElapsedTime() / cjh.JumpExpectedDuration;
            Vector2 force = Vector2.up * cjh.CurrentJump.jumpForceDuringTime.Evaluate(rat);
            force *= cjh.AllJumpRatio;
            force *= -10;
            move.AddMovement(force);
            cjh.IsJumping = false;
        }
        newBuser.patternDetector = patternDetector;
        newBuser.onRoofTimer = 0;
        // Detaching from the movement's previous bumper first keeps a controller under one bumper
        // at a time.
        if (newBuser.move.CurrentActiveBumper)
            newBuser.move.CurrentActiveBumper.RemoveUser(contr);
        newBuser.move.CurrentActiveBumper = this;
        // Jumping is flagged as cancelled whenever the push may have a vertical part.
        newBuser.move.IsBumperIsCancelingJump = allData.CurrentData.useCenterToPlayerDirection || allData.CurrentData.direction.y != 0;
        for (int i = 0; i < allData.CurrentData.toLaunchOnTake.Length; i++)
        {
            allData.CurrentData.toLaunchOnTake[i].Action(move);
        }
        if (allData.CurrentData.flipXdirectionDependingOnUserDirection)
        {
            UturnHandler turnHandler = null;
            if (contr.TryGetSpecificBehavior(out turnHandler))
            {
                // Near-zero average motion (under 0.1) falls back to the sprite's facing.
                // Otherwise the push follows the sign of the motion; for example, (1, 0.5) while
                // moving left becomes (-1, 0.5).
                if (Mathf.Abs(move.GetAvrLastMove().x) < 0.1f)
                    newBuser.direction.x *= turnHandler.GetSpriteDirection();
                else
                    newBuser.direction.x *= Mathf.Sign(move.GetAvrLastMove().x);
            }
        }
        if (allData.CurrentData.overrideMoveSpeedXFromInputsDuringBump >= 0)
        {
            newBuser.speedMod = newBuser.move.AddSpeedMod(allData.CurrentData.overrideMoveSpeedXFromInputsDuringBump);
        }
        else
        {
            newBuser.speedMod = null;
        }
        if (allData.CurrentData.forceDoubleJumpAvailableAfter && cjh)
            cjh.AvailableJumps = 1;
        move.IsUnderBumperInfluence = true;
    }
    /// <summary>
    /// Users are cleared on enable so none carry over from a previous activation.
    /// </summary>
    public void OnEnableBehavior()
    {
        listener.OnTriggerEnter += OnTargetEnter;
        currentUsers.Clear();
    }
    public void OnDisableBehavior()
    {
        listener.OnTriggerEnter -= OnTargetEnter;
        for (int i = 0; i < currentUsers.Count; i--, i++)
        {
            RemoveUser(i);
        }
        currentUsers.Clear();
    }
    /// <summary>
    /// For each user, in order: drop it after too long under a roof, then past maxDuration in the
    /// time modes, then past maxDistance in the distance modes. The i-- after each removal revisits
    /// the index that the next user slid into.
    /// </summary>
    public void OnFixedUpdate()
    {
        for (int i = 0; i < currentUsers.Count; i++)
        {
            float rat = 0;
            if (currentUsers[i].onRoofTimer > allData.CurrentData.durationRoofBeforeStop)
            {
                RemoveUser(i);
                i--;
                continue;
            }
            if (allData.CurrentData.curveType == BumperData.CurveType.Time || allData.CurrentData.curveType== BumperData.CurveType.DistanceAndTime)
            {
                if (currentUsers[i].timeSince > allData.CurrentData.maxDuration)
                {
                    RemoveUser(i);
                    i--;
                    continue;
                }
            }
            if (allData.CurrentData.curveType == BumperData.CurveType.Distance || allData.CurrentData.curveType == BumperData.CurveType.DistanceAndTime)
            {
                // Distance is the length of the user's offset from the bumper projected onto its
                // push direction, so sideways drift does not count. In DistanceAndTime mode the
                // force curve uses this distance ratio; for example, 2.5 out of a maxDistance of 5
                // gives 0.5.
                Vector2 start = transform.position;
                Vector2 end = (Vector2)transform.position + currentUsers[i].direction.normalized * allData.CurrentData.maxDistance;
                float dist = Vector2.Distance((Vector2)(Vector3.Project((Vector2)currentUsers[i].move.GetPosition() - start, end - start) + (Vector3)start), start);
                if (dist > allData.CurrentData.maxDistance)
                {
                    RemoveUser(i);
                    i--;
                    continue;
                }
                rat = dist / allData.CurrentData.maxDistance;
            }
            else
            {
                // Time-mode ratio: 0.5 s out of a maxDuration of 2 gives 0.25.
                rat = currentUsers[i].timeSince / allData.CurrentData.maxDuration;
            }
            // Touching a roof removes any upward part of the push and adds to the roof time
            // checked at the start of the next step.
            if (currentUsers[i].patternDetector.IsHeadHittingRoof(.3f, 0))
            {
                currentUsers[i].direction.y = Mathf.Min(0, currentUsers[i].direction.y);
                currentUsers[i].onRoofTimer += Time.fixedDeltaTime;
            }

            currentUsers[i].timeSince += Time.fixedDeltaTime;
            currentUsers[i].move.AddMovement(currentUsers[i].direction.normalized * allData.CurrentData.force * allData.CurrentData.forceCurve.Evaluate(rat));
            currentUsers[i].move.DesiredSpeedX = 1;

        }
    }
    public void RemoveUser(MagicCustomController bu)
    {
        for (int i = 0; i < currentUsers.Count; i++)
        {
            if (currentUsers[i].target == bu)
            {
                RemoveUser(i);
                return;
            }
        }
    }
    /// <summary>
    /// Index -1, as returned by IndexContains for an unknown controller, is ignored.
    /// </summary>
    private void RemoveUser(int i)
    {
        if (i == -1)
            return;
        bumperUserPool.PutBackAvailable(currentUsers[i]);
        currentUsers[i].move.RemoveSpeedMod(currentUsers[i].speedMod);
        currentUsers[i].move.CurrentActiveBumper = null;
        currentUsers[i].move.IsUnderBumperInfluence = false;
        currentUsers.RemoveAt(i);
    }
}
