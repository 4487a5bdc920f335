/*
 * Each late update, keeps a transform glued to a followed transform at an offset. The offset's x
 * flips when the followed object's sprite direction is negative. It then refreshes the attached
 * laser toward laserTarget or the moved transform. Following is started and stopped from outside;
 * it also ends on disable and when the followed object becomes inactive.
 */
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

public class TrailFollower : MagicBehavior, IOnUpdate, IOnDisable, IOnLateUpdate
{
    public Vector3 offset;
    public bool changeOffsetUturn;
    public GameObject[] toDisableWhenMoving;
    public bool moveTargetRot = true;
    public Transform toMove;
    public Transform laserTarget;
    public AdaptLaser adaptLaser;

    
    Transform toFollow;
    UturnHandler uturn;

    public void StartFollowing(Transform toFollow)
    {
        this.toFollow = toFollow;
        // The uturn handler is looked up once per StartFollowing; without one, the offset is never
        // flipped.
        uturn = toFollow.GetComponentInChildren<UturnHandler>();
    }
    public void StopFollowing()
    {
        toFollow = null;
        uturn = null;
    }

    public void OnUpdate()
    {
        
    }

    protected override void LinkAllDependencies()
    {
        if (adaptLaser == null)
        {
            adaptLaser = controller.GetComponentInChildren<AdaptLaser>();
        }

        
    }

    public void OnDisableBehavior()
    {
        StopFollowing();
    }

    public void OnLateUpdate()
    {
        if (toFollow)
        {
            // Following ends as soon as the followed object is inactive in the hierarchy.
            if(!toFollow.gameObject.activeInHierarchy)
            {
                StopFollowing();
                return;
            }
            Vector3 currentOffset = offset;
            if(changeOffsetUturn)
            {
                if (uturn)
                {
                    if(uturn.GetSpriteDirection() < 0)
                    {
                        // Mirrors only x: an offset of (0.5, 1, 0) becomes (-0.5, 1, 0) while the
                        // sprite direction is negative.
                        currentOffset.x *= -1;
                    }
                }
            }

            toMove.transform.position = toFollow.transform.position + currentOffset;
            // laserTarget takes precedence when assigned; otherwise the laser is adapted to
            // toMove.
            adaptLaser.UpdateLaser(laserTarget ? laserTarget : toMove, moveTargetRot);
        }
    }
}
