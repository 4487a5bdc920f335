/*
 * Makes a controller trail the detected player like a delayed copy. Every DelayPerTarget seconds
 * it queues the player's position, offset sideways and vertically, as a target, and the follower
 * moves along quadratic curves through those targets, using them up two at a time. Each frame it
 * also stamps the player's facing, mesh, climb and crouch state with a future time and replays
 * that state on this follower when the time arrives, so pose and path share about the same lag.
 * All followers share a static list, and each one's index there widens its sideways offset and
 * lengthens its lag.
 */
using Magic.Helpers;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using Unity.Collections;
using UnityEngine;

/// <summary>
/// Also acts as a pooled object: OnInstantiate and OnRelease undo what InitBehavior does to
/// toDisableAtStart and toEnableAtStart.
/// </summary>
public class FollowPlayerBehavior : FollowPlayerWithInit, IFlagable, Magic.Packages.MagicLoading.Runtime.Loading.IPooled
{
    public BaseControllerMovement move;
    public ControllerAnimation anim;
    public PlayerDetectorBehavior playerD;
    public GameObject toDisableAtStart;
    public MonoBehaviour[] toEnableAtStart;
    public UturnHandler uturn;
    public MeshFilter meshFilter;

    /// <summary>
    /// Holds one FollowPlayerData per flag set; CurrentData, chosen by SetThisFlags, is read live
    /// every frame, so changing flags changes delays and offsets mid-follow.
    /// </summary>
    public CustomFlagToData allData = new CustomFlagToData();

    private ClassPool<PlayerTarget> PlayerTargetPool = new ClassPool<PlayerTarget>(5, false);
    /// <summary>
    /// Breadcrumb queue in order of creation; entries 0 and 1 are the control point and end point
    /// of the curve DoMove is walking.
    /// </summary>
    private List<PlayerTarget> currentPlayerTargets = new List<PlayerTarget>();
    public class PlayerTarget
    {
        public Vector2 pos;
        public float initialDelay;
        public float elapsedTime;
        /// <summary>
        /// Seconds spent on the segment that starts at this target; only the front entry's value is
        /// advanced and drives movement.
        /// </summary>
        public float timeSinceFollow;
    }
    private ClassPool<PlayerInfo> playerinfoPool = new ClassPool<PlayerInfo>(30, false);
    /// <summary>
    /// Player state snapshots, appended each frame and replayed by UseTargetInfo once their time is
    /// reached.
    /// </summary>
    private List<PlayerInfo> currentPlayerInfos = new List<PlayerInfo>();
    public class PlayerInfo
    {
        /// <summary>
        /// Time.time at which the snapshot is replayed, not when it was taken.
        /// </summary>
        public float time;
        /// <summary>
        /// True when the player faced left, meaning its sprite direction was below zero.
        /// </summary>
        public bool uturn;
        public Mesh mesh;
        public bool crouch;
        public bool climb;
        public int climbType;
    }
    private float timeLastAdd = 0;
    /// <summary>
    /// Start point of the current curve segment; DoMove resets it to the follower's position
    /// whenever a segment ends or fewer than three targets remain.
    /// </summary>
    private Vector2 lastPos = Vector2.negativeInfinity;

    /// <summary>
    /// Example: delayPerTarget 0.15 with a rolled ratio of 1.2 gives 0.18 s between breadcrumbs.
    /// </summary>
    public float DelayPerTarget { get { return allData.CurrentData.delayPerTarget * randomDelayRatio; } }
    private float randomXOffset;
    private float randomDelayRatio;

    /// <summary>
    /// Shared by all instances; an instance's index here scales its offset and target count, and
    /// shifts down whenever an earlier follower is disabled.
    /// </summary>
    private static List<FollowPlayerBehavior> currentlyFollowing = new List<FollowPlayerBehavior>() ;

    /// <summary>
    /// While false no breadcrumbs are added, so the follower runs out the queued path and then
    /// stops.
    /// </summary>
    public bool AddTargets { get; set; } = false;

    private bool isJumping = false;
    private bool isGrounded = false;
    private Vector2 lastMove = Vector2.zero;

    private Vector2 currentAlwaysMove = Vector2.zero;
    /// <summary>
    /// Only the sign of each component matters at first, because AddNewTarget overwrites the
    /// magnitude.
    /// </summary>
    private Vector2 lastCurrentAlwaysMoveChange = Vector2.one;

    /// <summary>
    /// Example with defaults: index 0 gives 3 and index 1 gives 3 + 2 = 5; an instance missing from
    /// the list gets IndexOf -1 and so 3 - 2 = 1.
    /// </summary>
    int CurrentTargetBehind => allData.CurrentData.targetBehindPlayerCpt + allData.CurrentData.targetBonusPerFollower * currentlyFollowing.IndexOf(this);

    [System.Serializable]
    public class Couple : FlagDataCouple<FollowPlayerData> { }
    [System.Serializable]
    public class CustomFlagToData : FlagToDataList<FollowPlayerData, Couple>
    {
    }

    /// <summary>
    /// Raised by RemoveFirstTarget when the queue becomes empty, not by ClearTargets or by the
    /// clears in Update and OnEnable.
    /// </summary>
    public System.Action<FollowPlayerBehavior> OnClearLastTarget { get; set; }

    /// <summary>
    /// Fills only references left unassigned in the inspector, searching the controller's children.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }

        if (playerD == null)
        {
            playerD = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        }

        if (anim == null)
        {
            anim = controller.GetComponentInChildren<ControllerAnimation>();

        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    /// <summary>
    /// Rolls per-instance randomness on each enable, with x as the minimum and y as the maximum, so
    /// the defaults give an offset between 0 and 1 and a delay ratio of exactly 1.
    /// </summary>
    private void OnEnable()
    {
        timeLastAdd = 0;
        currentPlayerTargets.Clear();

        randomXOffset = Random.Range(allData.CurrentData.minXDistFollow.x, allData.CurrentData.minXDistFollow.y);
        randomDelayRatio = Random.Range(allData.CurrentData.randomRatioDelay.x, allData.CurrentData.randomRatioDelay.y);


        // Detaches the controller so it moves in world space rather than with a former parent.
        controller.transform.SetParent(null);

        AddTargets = true;
        currentlyFollowing.AddUniqueList(this);

        if (allData.CurrentData.initOnEnable)
        {
            // Deferred through MagicUtility.RunAtEndOfFrame instead of running inside OnEnable.
            MagicUtility.RunAtEndOfFrame(InitBehavior);
        }
    }

    private void OnDisable()
    {
        // Later followers move up one index, which shortens their offset and lag from the next
        // frame on.
        currentlyFollowing.Remove(this);
    }

    public void Update()
    {
        // Losing the player or being inactive drops the whole path, which is rebuilt from scratch
        // on the next valid frame.
        if (!playerD.CurrentTargetMove || !gameObject.activeInHierarchy)
        {
            currentPlayerTargets.Clear();
            return;
        }

        if (currentPlayerTargets.Count <= 0 && AddTargets)
        {
            // Seeds a straight path from the follower to a point beside the player, so movement
            // starts at once instead of waiting for breadcrumbs.
            AddTargetsTowards(
                playerD.CurrentTargetMove.GetTransformPosition() + 
                Vector3.right * -playerD.CurrentTargetUturn.GetSpriteDirection() * randomXOffset * (1 + currentlyFollowing.IndexOf(this))
                );
        }

        timeLastAdd += Time.deltaTime;

        // The timer grows once per frame, so at most one breadcrumb is added per frame even when a
        // frame lasts several delays.
        if (AddTargets &&  timeLastAdd >= DelayPerTarget)
        {
            AddNewTarget();
        }

        if (currentPlayerTargets.Count > 0)
            DoMove();

        // Ages every target and draws debug rays: green for the front target, red for the rest.
        for (int i = 0; i < currentPlayerTargets.Count; i++)
        {
            PlayerTarget item = currentPlayerTargets[i];
            item.elapsedTime += Time.deltaTime;
            Debug.DrawRay(item.pos, Vector2.up * 3, i == 0 ? Color.green : Color.red, 0.01f);
        }

        AddTargetInfo();
        UseTargetInfo();
        SetAnimParams();
    }

    private void SetAnimParams()
    {
        if (allData.CurrentData.updateAnimParams)
        {
            // Horizontal is -1, 0 or 1 with a 0.025 dead zone, while desiredSpeedX turns the
            // per-frame step into units per second, e.g. a 0.05 step over 0.016 s gives about 3.1.
            anim.SetFloat(AnimToHashCode.horizontal, Mathf.Abs(lastMove.x) < 0.025f ? 0 : Mathf.Sign(lastMove.x));
            anim.SetFloat(AnimToHashCode.desiredSpeedX, Mathf.Abs(lastMove.x) / Time.deltaTime);


            // Jump fires on the frame the step turns upward from a grounded state; landing fires
            // only after a frame flagged as jumping, once vertical motion drops back under 0.025.
            if (isGrounded && !isJumping && lastMove.y > 0.025f)
            {
                anim.SetTriggerAndReset(AnimToHashCode.performJump, Time.deltaTime * 2f);
            }
            if (!isGrounded && isJumping && Mathf.Abs(lastMove.y) < 0.025f)
            {
                anim.SetTriggerAndReset(AnimToHashCode.landing, Time.deltaTime * 2f);
            }

            isGrounded = Mathf.Abs(lastMove.y) < 0.025f;
            isJumping = lastMove.y > 0.025f;

            anim.SetBool(AnimToHashCode.isGrounded, isGrounded);
            anim.SetBool(AnimToHashCode.isJumping, isJumping);
        }

        // When facing is not copied, the follower faces wherever it last moved and ignores
        // horizontal steps under 0.025.
        if (!allData.CurrentData.followUturn && Mathf.Abs(move.GetLastTransformMove().x) > 0.025f &&
                                Mathf.Sign(move.GetLastTransformMove().x) != uturn.GetSpriteDirection())
        {
            uturn.FlipCharacter(true);
        }
    }

    private void UseTargetInfo()
    {
        // Handles every due snapshot from the front and stops at the first one still in the
        // future.
        while (currentPlayerInfos.Count > 0 && Time.time >= currentPlayerInfos[0].time)
        {
            // deal with infos
            if (allData.CurrentData.followUturn)
                FollowSavedUturn();
            if (allData.CurrentData.copyMesh)
                meshFilter.mesh = currentPlayerInfos[0].mesh;
            if (allData.CurrentData.copyClimb)
            {
                anim.SetBool(AnimToHashCode.wallGrab, currentPlayerInfos[0].climb);
                anim.SetInt(AnimToHashCode.climbType, currentPlayerInfos[0].climbType);

                // Climbing poses need the matching facing, so facing is copied during climbs even
                // when followUturn is off.
                if (!allData.CurrentData.followUturn && currentPlayerInfos[0].climb)
                    FollowSavedUturn();
            }
            if (allData.CurrentData.copyCrouch)
                anim.SetBool(AnimToHashCode.crouch, currentPlayerInfos[0].crouch);

            playerinfoPool.PutBackAvailable(currentPlayerInfos[0]);
            currentPlayerInfos.RemoveAt(0);
        }
    }

    private void FollowSavedUturn()
    {
        // Flips only when the current facing (left if direction is below zero) differs from the
        // recorded one.
        if (uturn.GetSpriteDirection() < 0f != currentPlayerInfos[0].uturn)
        {
            uturn.FlipCharacter(true);
        }
    }

    private void AddTargetInfo()
    {
        PlayerInfo item = playerinfoPool.GetNextAvailable();

        // Example: 0.15 s per target times 3 targets behind schedules the snapshot 0.45 s ahead,
        // matching the lag of the path.
        item.time = Time.time + DelayPerTarget * CurrentTargetBehind;
        item.uturn = playerD.CurrentTargetUturn.GetSpriteDirection() < 0f;

        // The mesh is read from the player's first sub mesh filter, and only when one exists.
        if (allData.CurrentData.copyMesh &&
            playerD.CurrentTargetAnim.subMeshFilters.Length > 0)
            item.mesh = playerD.CurrentTargetAnim.subMeshFilters[0].mesh;
        if (allData.CurrentData.copyClimb)
        {
            item.climb = playerD.CurrentTargetAnim.GetBool(AnimToHashCode.wallGrab);
            item.climbType = playerD.CurrentTargetAnim.GetInt(AnimToHashCode.climbType);
        }
        if (allData.CurrentData.copyCrouch)
            item.crouch = playerD.CurrentTargetAnim.GetBool(AnimToHashCode.crouch);

        currentPlayerInfos.Add(item);
    }

    public void InitBehavior()
    {
        // Shows toDisableAtStart and disables the toEnableAtStart components, the reverse of
        // OnInstantiate and OnRelease.
        if (toDisableAtStart != null)
        {
            toDisableAtStart.SetActive(true);
        }
        foreach (MonoBehaviour mono in toEnableAtStart)
        {
            mono.enabled = false;
        }

        if (OnInitBehavior != null)
            OnInitBehavior();
    }

    /// <summary>
    /// Example with 5 targets: points at 0, 0.2, 0.4, 0.6 and 0.8 of the way to target, with delays
    /// of 0 to 4 times DelayPerTarget; the target itself is not included.
    /// </summary>
    public void AddTargetsTowards(Vector2 target)
    {
        lastPos = move.GetTransformPosition();
        for (int i = 0; i < CurrentTargetBehind; i++)
        {
            AddNewCustomTarget(Vector2.Lerp(move.GetTransformPosition(), target, (float)i / (float)CurrentTargetBehind), DelayPerTarget * i);
        }
    }

    /// <summary>
    /// Walks a quadratic curve from lastPos through target 0 toward target 1 over two delays, since
    /// those two breadcrumbs were laid one delay apart each.
    /// </summary>
    private void DoMove()
    {
        if (currentPlayerTargets.Count <= 0)
            return;

        move.CurrentMoveType = ControllerMovement.MoveType.TransformMove;
        move.SetBodyType(RigidbodyType2D.Kinematic);

        // With fewer than three targets there is no next segment to hand over to, so the follower
        // holds still and only re-anchors lastPos.
        if (currentPlayerTargets.Count >= 3)
        {
            float delayAsTime = DelayPerTarget * 2f;
            float t = Mathf.Min(currentPlayerTargets[0].timeSinceFollow / delayAsTime, 1f);
            // Example: a 0.15 delay gives a 0.3 s segment; after 0.33 s, t is 1 and 0.03 s is
            // carried into the next segment.
            float diff = Mathf.Max(0, currentPlayerTargets[0].timeSinceFollow - delayAsTime);

            Vector2 pos = GetPointInterpolation(lastPos, currentPlayerTargets[0].pos, currentPlayerTargets[1].pos, t);

            lastMove = pos - (Vector2)move.GetTransformPosition();
            move.MoveTowardsTarget(pos
                , -1f, -1f, 1f, true);

            currentPlayerTargets[0].timeSinceFollow += Time.deltaTime;

            // Finishing drops both used targets; starting from at least three, one or more remain,
            // so index 0 is valid below.
            if (t >= 0.99f)
            {
                RemoveFirstTarget();
                RemoveFirstTarget();

                if (t >= 0.99f)
                    currentPlayerTargets[0].timeSinceFollow = diff; // so it doesn't do a small jump at the end
                lastPos = move.GetTransformPosition();
                // Recurses so the follower starts the next segment in the same frame instead of
                // pausing for one.
                DoMove();
            }
        }
        else
        {
            lastPos = move.GetTransformPosition();
        }
    }

    // https://en.wikipedia.org/wiki/B%C3%A9zier_curve
    public static Vector3 GetPointInterpolation(Vector3 p0, Vector3 p1, Vector3 p2, float t)
    {
        // Clamped so no t can overshoot p0 or p2; at t 0.5 the result is 0.25 p0 + 0.5 p1 + 0.25
        // p2.
        t = Mathf.Clamp01(t);

        float oneMinusT = 1f - t;
        return
            oneMinusT * oneMinusT * p0 +
            2f * oneMinusT * t * p1 +
            t * t * p2;
    }

    private void RemoveFirstTarget()
    {
        PlayerTargetPool.PutBackAvailable(currentPlayerTargets[0]);
        currentPlayerTargets.RemoveAt(0);

        if (currentPlayerTargets.Count <= 0)
        {
            if (OnClearLastTarget != null)
                OnClearLastTarget(this);
        }
    }

    private void AddNewTarget()
    {
        // Keeps only the overflow past one delay, e.g. 0.17 with a 0.15 delay leaves 0.02, which
        // the new target also starts with as timeSinceFollow.
        timeLastAdd %= DelayPerTarget;
        var newTarget = PlayerTargetPool.GetNextAvailable();
        newTarget.elapsedTime = 0;
        newTarget.timeSinceFollow = timeLastAdd;
        newTarget.initialDelay = DelayPerTarget * CurrentTargetBehind;
        // With a direction of 1 the point sits to the player's left by randomXOffset times one
        // plus the follower's index, so followers spread out in a line.
        newTarget.pos = playerD.CurrentTargetMove.GetTransformPosition() 
                        + Vector3.right * -playerD.CurrentTargetUturn.GetSpriteDirection() * randomXOffset * (1 + currentlyFollowing.IndexOf(this))
                        + Vector3.up * allData.CurrentData.yOffset;

        // When the breadcrumb lands within minDistToDoAlwaysMove of the follower, a drifting
        // offset is added so the follower keeps moving instead of stopping near the player.
        if (allData.CurrentData.doAlwaysMove && (newTarget.pos - (Vector2)move.GetPosition()).sqrMagnitude < allData.CurrentData.minDistToDoAlwaysMove * allData.CurrentData.minDistToDoAlwaysMove)
        {
            // The step reverses once the drift reaches the max on an axis while still heading
            // outward, so with step 0.3 and max 3 the drift bounces between about -3 and 3.
            if (Mathf.Abs(currentAlwaysMove.x) >= allData.CurrentData.maxXAlwaysMove && Mathf.Sign(lastCurrentAlwaysMoveChange.x) == Mathf.Sign(currentAlwaysMove.x))
                lastCurrentAlwaysMoveChange.x *= -1f;
            if (Mathf.Abs(currentAlwaysMove.y) >= allData.CurrentData.maxYAlwaysMove && Mathf.Sign(lastCurrentAlwaysMoveChange.y) == Mathf.Sign(currentAlwaysMove.y))
                lastCurrentAlwaysMoveChange.y *= -1f;


            // A max of zero or less turns off drift on that axis.
            lastCurrentAlwaysMoveChange = new Vector2(
                allData.CurrentData.maxXAlwaysMove <= 0 ? 0 : Mathf.Sign(lastCurrentAlwaysMoveChange.x) * allData.CurrentData.alwaysMoveDistancePerNewTarget,
                allData.CurrentData.maxYAlwaysMove <= 0 ? 0 : Mathf.Sign(lastCurrentAlwaysMoveChange.y) * allData.CurrentData.alwaysMoveDistancePerNewTarget);

            currentAlwaysMove += lastCurrentAlwaysMoveChange;
            // currentAlwaysMove is never reset here, so the drift resumes where it stopped on the
            // next close breadcrumb.
            newTarget.pos += currentAlwaysMove;
        }

        currentPlayerTargets.Add(newTarget);
    }
    /// <summary>
    /// Resets the breadcrumb timer, so regular breadcrumbs resume one full delay later; yOffset is
    /// added here as well.
    /// </summary>
    public void AddNewCustomTarget(Vector2 overridePos, float overrideDelay)
    {
        timeLastAdd = 0;
        var newTarget = PlayerTargetPool.GetNextAvailable();
        newTarget.elapsedTime = 0;
        newTarget.timeSinceFollow = 0;
        newTarget.initialDelay = overrideDelay;
        newTarget.pos = overridePos + Vector2.up * allData.CurrentData.yOffset;
        currentPlayerTargets.Add(newTarget);
    }

    /// <summary>
    /// Empties the queue without raising OnClearLastTarget.
    /// </summary>
    public void ClearTargets()
    {
        currentPlayerTargets.Clear();
    }

    public IEnumerator OnPrePool()
    {
        yield break;
    }

    public void OnInstantiate()
    {
        // when instantiated, enable stuff if you disabled it before entering the pool
        if (toDisableAtStart != null)
        {
            toDisableAtStart.SetActive(false);
        }
        foreach (MonoBehaviour mono in toEnableAtStart)
        {
            mono.enabled = true;
        }
    }

    public void OnRelease()
    {
        // when releasing from the pool, enable stuff if you disabled it before entering the pool
        if (toDisableAtStart != null)
        {
            toDisableAtStart.SetActive(false);
        }
        foreach (MonoBehaviour mono in toEnableAtStart)
        {
            mono.enabled = true;
        }
    }
}

/// <summary>
/// Tuning for one flag set; offsets are in world units and delays in seconds.
/// </summary>
public class FollowPlayerData : GameData
{
    public int targetBehindPlayerCpt = 3;
    public float delayPerTarget = 0.15f;
    public float yOffset;

    /// <summary>
    /// Random ranges stored as x = minimum and y = maximum.
    /// </summary>
    public Vector2 minXDistFollow = Vector2.up;
    public Vector2 randomRatioDelay = Vector2.one;

    /// <summary>
    /// Extra trailing targets for each place in the follower list.
    /// </summary>
    public int targetBonusPerFollower = 2;
    public bool initOnEnable = true;

    public bool doAlwaysMove = true;
    public float minDistToDoAlwaysMove = 5;
    public float maxYAlwaysMove = 3;
    public float maxXAlwaysMove = 3;
    public float alwaysMoveDistancePerNewTarget = 0.3f;

    public bool followUturn = true;
    public bool copyMesh = false;
    public bool updateAnimParams = false;
    public bool copyCrouch = false;
    public bool copyClimb = false;
}
