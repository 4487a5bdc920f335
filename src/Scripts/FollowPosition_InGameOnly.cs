using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;

/// <summary>
/// Positioning happens in LateUpdate, after the target has moved during Update.
/// </summary>
public class FollowPosition_InGameOnly : MonoBehaviour, INeedTransform, INeedLinkFromSpawner
{
    public bool releaseIfNothingToFollow;
    public Transform followThis;              // The position that that object will follow
    public Transform moveThis;           // This object will move to match followThis's position. Will be this object if left empty
    // Position the object can't move on (is locked)
    public bool isXLocked;
    public bool isYLocked;
    public bool isZLocked;

    //Second method : only get the relative position and keep it fixed
    public bool isFollowingInRelativePosition;
    public Vector3 offset;               // Say you don't want the transform to be at the Exact same position as the followThis
    [Tooltip("Adapt offset to horizontal scala of followed target")]
    public bool adaptOffsetToHorizontalScale;
    
    public Vector3 globalOffset;

    public bool followRotation;

    public bool removeParentFromMoveThis;
    public bool setToOldParentIfDisabled;

    public VisibleChecker[] onlyIfVisible;
    /// <summary>
    /// A negative speed snaps to the target. Otherwise the object lerps by deltaTime * speed: speed
    /// 10 at 60 fps covers about a sixth of the remaining gap each frame. Lerp clamps t, so a value
    /// of 1 or more per frame also snaps.
    /// </summary>
    public float speed = -1f;
    

    private Transform lastParent;
    
    // Start is called before the first frame update
    public void Start()
    {
        if (!moveThis)
        {
            moveThis = transform;
        }

        if (isFollowingInRelativePosition)
        {
            offset = followThis.position - moveThis.position;
        }
    }

    public void OnEnable()
    {
        if (!moveThis)
        {
            moveThis = transform;
        }

        if (removeParentFromMoveThis)
        {
            lastParent = transform.parent;
            // Detaching means the old parent's movement no longer drags this object along.
            moveThis.parent = null;
        }
    }

    public void OnDisable()
    {
        if (setToOldParentIfDisabled)
        {
            moveThis.parent = lastParent;
        }
    }

    public void LateUpdate()
    {
        // A null array means the object never moves. An empty array means no visibility check at
        // all.
        if (onlyIfVisible == null) return;
        if (onlyIfVisible.Length != 0)
        {
            bool canMove = false;
            for (int i = 0; i < onlyIfVisible.Length; i++)
            {
                // Null entries are skipped, and a single visible checker is enough to allow
                // movement.
                if (onlyIfVisible[i] && onlyIfVisible[i].IsVisible)
                {
                    canMove = true;
                    break;
                }
            }
            
            if (!canMove) return;
        }
        
        if (!followThis || !followThis.gameObject.activeInHierarchy)
        {
            // An inactive target with setToOldParentIfDisabled only restores the parent and is
            // never released. A missing target goes on to the release check.
            if (followThis)
            {
                if (setToOldParentIfDisabled)
                {
                    moveThis.parent = lastParent;
                    return;
                }
            }
            
            if (releaseIfNothingToFollow)
            {
                PoolManager.Release(gameObject);
            }
            return;    
        }
        
        
        //The position the object must be in
        Vector3 fromPos = followThis.position;

        // The offset is expressed in the target's local axes. For example, offset (1,0,0) stays on
        // the target's right side as it turns.
        Vector3 relativeOffset = followThis.rotation * offset;
        if (adaptOffsetToHorizontalScale)
        {
            // A negative horizontal scale flips the side of the offset. For example, lossyScale.x
            // of -1 turns +1 into -1.
            relativeOffset.x *= followThis.lossyScale.x;
        }

        //The position of this object
        Vector3 newPos = new Vector3(
            isXLocked ? moveThis.position.x - globalOffset.x : fromPos.x + relativeOffset.x,
            isYLocked ? moveThis.position.y - globalOffset.y : fromPos.y + relativeOffset.y,
            isZLocked ? moveThis.position.z - globalOffset.z : fromPos.z + relativeOffset.z
        );

        if (speed < 0f)
        {
            moveThis.position = globalOffset + newPos;
        }
        else
        {
            moveThis.position = Vector3.Lerp(moveThis.position, globalOffset + newPos, Time.deltaTime * speed);
        }
        

        if (followRotation)
        {
            moveThis.rotation = followThis.rotation;
        }
    }

    void INeedTransform.SetNeededTransform(Transform t)
    {
        followThis = t;
    }

    void INeedTransform.SetOffset(Vector3 offset)
    {
        globalOffset = offset;
    }

    public void Link(GameObject target)
    {
        followThis = target.transform;
    }
}
