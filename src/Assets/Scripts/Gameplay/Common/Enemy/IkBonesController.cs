/*
 * Aims a weapon at its target, either by moving a Spine IK bone or by rotating a transform. The
 * target manager supplies a direction, which is cached in lastShootDir, passed through the
 * manager's angle restrictions, and normalized. NewWeaponControlerPos flips it to match the
 * sprite's facing and turns it into a point 100 units out from a pivot;
 * UpdateLocalSkeletonAnimation then applies that point. When a skeleton is present, the work runs
 * from the skeleton's UpdateWorld event; otherwise it runs from Update. If the manager turns off
 * per-frame updates, the aim changes only through ForceUpdateShootDirection or
 * ReinitLastShootDirection.
 */
using Spine.Unity;
using Spine;
using Magic.Helpers;
using UnityEngine;

public class IkBonesController : MagicBehavior
{
    /// <summary>
    /// Chooses how the aim point is applied: Bones writes it as the IK bone's local position, and
    /// RotateTransform turns toRotate to face it.
    /// </summary>
    public enum BehaviorType
    {
        Bones,
        RotateTransform,
    }

    public BehaviorType behaviorType;
    public Transform toRotate;
    public BasicShootTargetManager targetManager;
    public UturnHandler uturnHandler;
    public SkeletonAnimation skeletonAnimation;
    public ControllerAnimation controllerAnimation;
    [Tooltip("Name of the bone use for the ik")]
    public string ikBoneName = "NoBones";
    [Tooltip("Name of the bone use for the ik")]
    public string ikPivotBoneName = "NoBones";
    public bool CanMove { get; set; } = true;

    /// <summary>
    /// Starts pointing right and keeps its old value whenever the target manager returns a zero
    /// direction.
    /// </summary>
    private Vector2 lastShootDir = Vector2.right;
    public Vector2 LastShootDir { get { return lastShootDir; } }
    /// <summary>
    /// OnEnable clears this once the UpdateWorld event drives DoUpdate, so Update does not run the
    /// aim a second time.
    /// </summary>
    bool doInUpdate = true;
    private Vector2 lastBonePos;
    Bone ikBone;
    Bone ikPivotBone;

    /// <summary>
    /// Fills only the references left empty, searching under the controller.
    /// </summary>
    protected override void LinkAllDependencies()
    {
        if (controllerAnimation == null)
            controllerAnimation = controller.transform.GetComponentInChildren<ControllerAnimation>();
        if (targetManager == null)
            targetManager = controller.transform.GetComponentInChildren<BasicShootTargetManager>();
        if (uturnHandler == null)
            uturnHandler = controller.transform.GetComponentInChildren<UturnHandler>();
        if (skeletonAnimation == null)
            skeletonAnimation = controller.transform.GetComponentInChildren<SkeletonAnimation>();
    }

    public void Start()
    {
        LoadWeaponControlerBones();
    }

    private void OnEnable()
    {
        if (skeletonAnimation)
        {
            skeletonAnimation.UpdateWorld += DoUpdate;
            doInUpdate = false;
        }
    }

    private void OnDisable()
    {
        if (skeletonAnimation)
        {
            skeletonAnimation.UpdateWorld -= DoUpdate;
        }
    }

    /// <summary>
    /// Needs the skeleton to exist, so it runs in Start. A name that is not in the skeleton leaves
    /// the field null.
    /// </summary>
    void LoadWeaponControlerBones()
    {
        if (skeletonAnimation != null && ikBoneName != "NoBones")
        {
            ikBone = skeletonAnimation.Skeleton.FindBone(ikBoneName);
        }

        if (skeletonAnimation != null && ikPivotBoneName != "NoBones")
        {
            ikPivotBone = skeletonAnimation.Skeleton.FindBone(ikPivotBoneName);
        }
    }

    /// <summary>
    /// Runs only while CanMove is set and the renderer type is Final. A zero aim point is treated
    /// as no result and left unapplied.
    /// </summary>
    void UpdateLocalSkeletonAnimation(bool forceTakeLast = false)
    {
        if (CanMove && controllerAnimation.CurrentRendType == ControllerAnimation.RendererType.Final)
        {
            Vector2 pos = NewWeaponControlerPos(forceTakeLast);
            if (pos != Vector2.zero)
            {
                if (behaviorType == BehaviorType.Bones && ikBone != null)
                {
                    ikBone.SetLocalPosition(pos);
                }
                else if(behaviorType == BehaviorType.RotateTransform && toRotate)
                {
                    // The angle runs from the x axis to the aim point, measured from toRotate's
                    // offset to the controller. For example, pos (100,100) with a zero offset
                    // gives 45 degrees about z.
                    Quaternion zRotation = Quaternion.FromToRotation(Vector2.right, pos - (Vector2)(toRotate.transform.position - controller.transform.position));

                    toRotate.localRotation = zRotation;
                }
            }
        }
    }

    /// <summary>
    /// Example with facing 1: dir (-1,0) points against the sprite, so if the manager allows it, x
    /// becomes 1; with a pivot of (0,2), posB is (100,2). With facing -1, posB.x becomes -100 and
    /// the last check flips it back. With a facing of 1 or -1, the result always has a non-negative
    /// x.
    /// </summary>
    private Vector2 NewWeaponControlerPos(bool forceTakeLast)
    {
        Vector2 dir = GetShootDirection(forceTakeLast);
        dir.Normalize();
        float spriteDirection = uturnHandler.GetSpriteDirection();
        if (Mathf.Sign(dir.x) != spriteDirection && targetManager.ShouldInverseXTargetForIkWhenUturn())
        {
            dir.x *= -1;
        }
        // Bones mode with a pivot bone uses that bone's local position. Otherwise the pivot is
        // toRotate's offset from the controller, or the controller's local position if toRotate is
        // not set.
        Vector3 pivotPos = behaviorType == BehaviorType.Bones &&  ikPivotBone != null ? (Vector3)ikPivotBone.GetLocalPosition() : toRotate ? toRotate.transform.position-controller.transform.position : controller.transform.localPosition;
        Vector2 posB;
        float multiplier = 100;
        posB = pivotPos + (Vector3)dir * multiplier;
        posB.x *= spriteDirection;
        if (Mathf.Sign(posB.x) * uturnHandler.GetSpriteDirection() != uturnHandler.GetSpriteDirection())
        {
            posB.x *= -1;
        }
        lastBonePos = posB;
        return posB;
    }

    private Vector2 DebugWorldPos()
    {
        Vector2 dir = GetShootDirection(false);
        dir.Normalize();
        Vector3 spawnPoint = controller.transform.position;
        Vector2 localPos = ikBone.GetLocalPosition();
        ikBone.LocalToWorld(localPos.x, localPos.y, out float wx, out float wy);
        float magn = (new Vector2(wx, wy) + new Vector2(spawnPoint.x, spawnPoint.y)).magnitude;
        Vector2 endPoint = new Vector2(spawnPoint.x, spawnPoint.y) + dir * (magn / 5f);
        endPoint.x *= uturnHandler.GetSpriteDirection();
        return endPoint;
    }

    public void Update()
    {
        if (doInUpdate)
            DoUpdate(null);
    }

    /// <summary>
    /// The skeleton argument is ignored. Nothing moves while time is paused or when the manager
    /// does not want per-frame updates.
    /// </summary>
    void DoUpdate(ISkeletonAnimation skel)
    {
        if (PauseManager.IsTimePaused)
            return;
        if (CanMove && targetManager.ShouldUpdateIkEachFrame())
        {
            UpdateLocalSkeletonAnimation();
        }
    }

    /// <summary>
    /// When the manager blocks IK, the cached direction is returned without restrictions.
    /// forceTakeLast skips polling the manager but still stores the restricted direction.
    /// </summary>
    public Vector2 GetShootDirection(bool forceTakeLast)
    {
        if (!targetManager.ShouldUpdateIK())
        {
            return LastShootDir;
        }
        if (!forceTakeLast)
        {
            Vector2 newDir = targetManager.GetWeaponDirection();
            if (newDir != Vector2.zero)
            {
                lastShootDir = newDir;
            }
        }
        lastShootDir = targetManager.ApplyAngleRestrictions(lastShootDir);
        return lastShootDir;
    }

    /// <summary>
    /// Re-aims immediately only when per-frame updates are off. Otherwise the next DoUpdate polls
    /// the manager, which replaces this direction unless it returns zero.
    /// </summary>
    public void ForceUpdateShootDirection(Vector2 direction, bool forceTakeLastDir = false)
    {
        lastShootDir = direction;
        UpdateSkeletonIfNotUpdatedInUpdate(forceTakeLastDir);
    }

    public void ReinitLastShootDirection()
    {
        lastShootDir = Vector2.right;
        UpdateSkeletonIfNotUpdatedInUpdate(false);
    }

    void UpdateSkeletonIfNotUpdatedInUpdate(bool forceTakeLastDir)
    {
        if (!targetManager.ShouldUpdateIkEachFrame())
        {
            UpdateLocalSkeletonAnimation(forceTakeLastDir);
        }
    }

    /// <summary>
    /// Sets a timer that calls AllowMovement after the given time; calling AllowMovement directly
    /// ends the freeze sooner.
    /// </summary>
    public void StopMovementForATime(float time)
    {
        CanMove = false;
        MagicUtility.RunAfter(AllowMovement, time, false, "");
    }

    public void AllowMovement()
    {
        CanMove = true;
    }
}
