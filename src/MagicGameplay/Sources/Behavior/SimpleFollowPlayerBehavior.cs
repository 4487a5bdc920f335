/*
 * Moves a controller toward the current target on each physics step. It keeps a flag-selected
 * offset that mirrors with the target's facing. It also spaces several followers apart along x by
 * their index in one static list shared by every instance. Enabling detaches the controller from
 * its parent and registers it in that list, and disabling removes it, so a follower's spacing slot
 * shifts when an earlier follower leaves. InitBehavior and the pool callbacks toggle the same
 * object and components in opposite directions. The data in use comes from flags passed to
 * SetThisFlags.
 */
using Magic;
using Magic.Helpers;
using Magic.Packages.MagicLoading.Runtime.Loading;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SimpleFollowPlayerBehavior : FollowPlayerWithInit, IFlagable, IPooled
{
    public CustomFlagToData allData = new CustomFlagToData();
    [Serializable]
    public class CustomFlagToData : FlagToDataList<SimpleFollowPlayerData, Couple> { }
    [Serializable]
    public class Couple : FlagDataCouple<SimpleFollowPlayerData> { }

    public BaseControllerMovement move;
    public ControllerAnimation anim;
    public PlayerDetectorBehavior playerD;
    public UturnHandler uturn;
    public GameObject toDisableAtStart;
    public MonoBehaviour[] toEnableAtStart; 

    /// <summary>
    /// Shared by every instance; a follower's index here sets how far its slot sits from the
    /// target, so order of enabling decides spacing.
    /// </summary>
    private static List<SimpleFollowPlayerBehavior> currentlyFollowing = new List<SimpleFollowPlayerBehavior>();
    /// <summary>
    /// Smoothed offset kept between physics steps, so that when the target flips facing the offset
    /// slides across instead of snapping.
    /// </summary>
    private Vector2 currentUturnOffset;
    protected override void LinkAllDependencies()
    {
        if(move == null)
        {
            move = controller.GetComponentInChildren<BaseControllerMovement>();
        }
        if(playerD == null)
        {
            playerD = controller.GetComponentInChildren<PlayerDetectorBehavior>();
        }
        if(anim == null)
        {
            anim = controller.GetComponentInChildren<ControllerAnimation>();
        }
        if(uturn == null)
        {
            uturn = controller.GetComponentInChildren<UturnHandler>();
        }
    }

    public void SetThisFlags(List<Flag> flags)
    {
        allData.RefreshCurrentDataFromFlags(flags);
    }

    private void OnEnable()
    {
        // After this the controller's transform no longer inherits movement from its former
        // parent.
        controller.transform.SetParent(null);
        MagicGameObject.AddUniqueList<List<SimpleFollowPlayerBehavior>, SimpleFollowPlayerBehavior>(currentlyFollowing, this);
        
        if(allData.CurrentData.initOnEnable)
        {
            // Initialization is deferred to the end of the frame through RunAtEndOfFrame rather
            // than run inside OnEnable.
            MagicUtility.RunAtEndOfFrame(InitBehavior);
        }
    }

    private void OnDisable()
    {
        currentlyFollowing.Remove(this);
    }
    public void FixedUpdate()
    {
        // Moves only while the detector has a movement target; with none, no velocity request is
        // made this step.
        if (playerD.CurrentTargetMove)
        {
            DoMove();
        }
    }
    public void InitBehavior()
    {
        // Activates toDisableAtStart and disables every toEnableAtStart entry, the reverse of
        // OnInstantiate and OnRelease; toEnableAtStart must not be null because its Length is
        // read.
        if (toDisableAtStart != null) toDisableAtStart.SetActive(true);
        for (int i = 0; i < toEnableAtStart.Length; i++)
        {
            toEnableAtStart[i].enabled = false;
        }
        OnInitBehavior?.Invoke();
    }
    private void DoMove()
    {
        Vector2 pos = playerD.CurrentTargetMove.GetControllerCenter();
        Vector2 target = pos;

        Vector2 offset = allData.CurrentData.offset;
        // Mirrors the offset by the target's facing: offset (1, 0.5) with sprite direction -1
        // becomes (-1, 0.5).
        offset.x *= playerD.CurrentTargetUturn.GetSpriteDirection();

        // With fixedDeltaTime 0.02 and uturnOffsetChangeSpeed 2, t is 0.04, so a jump of x from -1
        // to 1 gives -0.92 on the first step and keeps closing 4% of the gap each step.
        offset = Vector2.Lerp(currentUturnOffset, offset, Time.fixedDeltaTime * allData.CurrentData.uturnOffsetChangeSpeed);
        currentUturnOffset = offset;
        target += offset;

        // Spacing example: at index 2 with offsetPerFollower 1.5, the slot is 3 units further
        // along the target's facing; IndexOf returns -1 if this instance is not listed, giving
        // -1.5.
        target += Vector2.right * playerD.CurrentTargetUturn.GetSpriteDirection() * (currentlyFollowing.IndexOf(this) * allData.CurrentData.offsetPerFollower);

        Vector2 targetMove = target - (Vector2)move.GetTransformPosition();

        // Example: with zoneXNoMove 2 and target center x 10, no move is requested while x stays
        // in [8, 12], unless targetMove.y exceeds 2; only an upward gap is tested.
        if (allData.CurrentData.zoneXNoMove > 0) // SI IL Y'A UNE ZONE X NON ON BOUGE PAS
        {
            Vector2 targetMoveRange = new Vector2(pos.x - allData.CurrentData.zoneXNoMove, pos.x + allData.CurrentData.zoneXNoMove);
            if (move.GetPosition().x < targetMoveRange.x || move.GetPosition().x > targetMoveRange.y || targetMove.y > allData.CurrentData.zoneXNoMove)
            {
                EffectiveMove(target);
            }
        }
        else EffectiveMove(target);

        // Faces the slot when its x gap is above 0.1; once nearly there, it faces the target's
        // center instead, so a follower resting in its slot still looks at the target.
        if (allData.CurrentData.checkUturn)
        {
            if (Mathf.Abs(targetMove.x) > 0.1f)
            {
                uturn.MeshDirectionChoose(targetMove.x, 0, 0, false, false);
            }
            else uturn.MeshDirectionChoose(pos.x - move.GetTransformPosition().x, 0, 0, false, false);
        }
    }
    private void EffectiveMove(Vector2 target)
    {
        move.LerpTowardsTargetVelocity(target, -1, -1);
    }
   
    /// <summary>
    /// Nothing to prepare before pooling; the coroutine ends at once.
    /// </summary>
    public IEnumerator OnPrePool()
    {
        yield break;
    }

    public void OnInstantiate()
    {
        // Puts the object back in its pooled state: toDisableAtStart inactive and every
        // toEnableAtStart component enabled.
        if (toDisableAtStart != null) toDisableAtStart.SetActive(false);
        for (int i = 0; i < toEnableAtStart.Length; i++)
        {
            toEnableAtStart[i].enabled = true;
        }
    }

    public void OnRelease()
    {
        // Same reset as OnInstantiate, so a released follower returns to the pooled state.
        if (toDisableAtStart != null) toDisableAtStart.SetActive(false);
        for (int i = 0; i < toEnableAtStart.Length; i++)
        {
            toEnableAtStart[i].enabled = true;
        }
    }
}
