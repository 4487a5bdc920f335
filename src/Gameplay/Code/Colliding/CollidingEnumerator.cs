/*
 * Tracks which objects are touching this object's Collider2D, through trigger and/or collision
 * callbacks, after filtering by Unity tag, layer mask, player control and the owning
 * MagicCustomController's type and tags. Accepted objects go through AddCollider into
 * index-aligned lists: the tracked GameObject (the hit object's root when testRootObject is set),
 * the touching Collider2D and, when alsoGetMoveBehavior is set, its BaseControllerMovement. Exit
 * callbacks remove entries, and a per-frame coroutine started from AddCollider prunes stale ones.
 * An optional timed coroutine rebuilds the set from an overlap query, and listeners learn of
 * changes through the three events.
 */
using Magic.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// MyCol and the overlap query rely on the Collider2D that this attribute guarantees on the same
/// GameObject.
/// </summary>
[RequireComponent(typeof(Collider2D))]
public class CollidingEnumerator : MonoBehaviour
{
    /// <summary>
    /// Layer filter: an object passes when the bit for its layer is set, e.g. layer 8 needs the bit
    /// worth 256 (1 &lt;&lt; 8).
    /// </summary>
    public LayerMask mask;
    /// <summary>
    /// When set, only colliders whose Unity tag is in onlyTag are accepted; RemovePredicate applies
    /// the same test to the tracked object every frame.
    /// </summary>
    public bool tagMask;
    public string[] onlyTag;
    public bool forbiddenTagMask;
    public string[] forbiddenTags;
    /// <summary>
    /// Enables the collision callbacks; onTrigger does the same for the trigger callbacks and for
    /// ForceCheckColliders.
    /// </summary>
    public bool onCollision;
    /// <summary>
    /// Requires the checked object itself, not a parent, to carry a MagicCustomController whose
    /// UserControllable behavior reports player control.
    /// </summary>
    public bool needToBePlayerOrControlled = true;
    public bool onTrigger = true;
    /// <summary>
    /// Rejects colliders that are themselves triggers, in the trigger callbacks only.
    /// </summary>
    public bool shouldNotBeTrigger;
    public bool touchOnlyControllerType;
    /// <summary>
    /// Also fills ObjectsMovementBehaviors with one entry per tracked collider at the same index,
    /// possibly null.
    /// </summary>
    public bool alsoGetMoveBehavior;
    [RegisterControllerCategory]
    public string controllerTypeOnly;
    public bool touchOnlyControllerTag;
    [ControllerTags]
    public List<string> controllerTagsFilter = new List<string>();
    [ControllerTags]
    public List<string> controllerTagsForbiddenFilter = new List<string>();


    private Collider2D myCol;
    /// <summary>
    /// Lazily caches the Collider2D used by the touching test and by ForceCheckColliders.
    /// </summary>
    public Collider2D MyCol
    {
        get 
        {
            if(myCol == null)
            {
                myCol = GetComponent<Collider2D>();
            }
            return myCol; 
        }
    }
    /// <summary>
    /// Makes IsGoodControllerType read the controller on the root object instead of the nearest one
    /// among the parents.
    /// </summary>
    public bool testRootForControllerType;
    public bool forbiddenControllerTag;
    /// <summary>
    /// When set, the tracked GameObject is the root of the hit hierarchy, so once a root is
    /// tracked, further colliders of the same hierarchy are ignored on enter.
    /// </summary>
    public bool testRootObject = true;

    /// <summary>
    /// Seconds between forced re-checks; only OnEnable decides whether to start the timer, and zero
    /// or negative leaves it off.
    /// </summary>
    public float forceUpdateEvery = -1;

    private readonly List<GameObject> objectsColliding = new List<GameObject>();
    /// <summary>
    /// Removes destroyed or inactive objects in place before returning the internal list; the
    /// collider and movement lists are not touched.
    /// </summary>
    public List<GameObject> ObjectsColliding
    {
        get
        {
            for (int i = 0; i < objectsColliding.Count; i++)
            {
                if (objectsColliding[i] == null || !objectsColliding[i].activeInHierarchy)
                {
                    objectsColliding.RemoveAt(i);
                    i--;
                }
            }
            return objectsColliding;
        }
    }
    private readonly List<Collider2D> objectsCollidingCol = new List<Collider2D>();
    /// <summary>
    /// Drops colliders that are destroyed, inactive, disabled or no longer touching MyCol, routing
    /// each through OnTriggerExit2D first so the exit filters and event run.
    /// </summary>
    public List<Collider2D> ObjectsCollidingCol
    {
        get
        {
            for (int i = 0; i < objectsCollidingCol.Count; i++)
            {
                if (objectsCollidingCol[i] == null || !objectsCollidingCol[i].gameObject.activeInHierarchy || !objectsCollidingCol[i].enabled || !MyCol.IsTouching(objectsCollidingCol[i]))
                {
                    var removedCol = objectsCollidingCol[i];
                    OnTriggerExit2D(removedCol);
                    // OnTriggerExit2D may already have removed the entry and its movement
                    // behavior; only when the same collider still sits at i is it removed here,
                    // and i steps back either way.
                    if (i < objectsCollidingCol.Count && ReferenceEquals(objectsCollidingCol[i], removedCol))
                    {
                        objectsCollidingCol.RemoveAt(i);
                        if (alsoGetMoveBehavior && objectsMovementBehaviors.Count > i)
                        {
                            objectsMovementBehaviors.RemoveAt(i);
                        }
                    }
                    i--;
                }
            }
            return objectsCollidingCol;
        }
    }

    private readonly List<BaseControllerMovement> objectsMovementBehaviors = new List<BaseControllerMovement>();
    public List<BaseControllerMovement> ObjectsMovementBehaviors { get => objectsMovementBehaviors; }

    public event Action<GameObject, Collider2D> StartCollidingEvent;
    public event Action<GameObject> ExitCollidingEvent;
    public event Action<Collision2D> StartCollisionEvent;

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor, so new instances
    /// default to the Player layer.
    /// </summary>
    public void Reset()
    {
        mask = LayerMask.GetMask("Player");
    }

    private void OnDisable()
    {
        // Cleared because the pruning coroutine either stops with the object or ends once Clear
        // empties the list, so the next AddCollider can start a fresh one.
        checking = false;
        Clear();
    }

    private void OnEnable()
    {
        if (forceUpdateEvery > 0)
        {
            // The filter and five-slot buffer serve only ForceCheckColliders; OverlapCollider
            // reports at most as many colliders as the buffer holds.
            filter = new ContactFilter2D
            {
                useLayerMask = true,
                layerMask = mask,
            };
            colsForce = new Collider2D[5];

            StartCoroutine(UpdateForceCheck());
        }
    }

    private ContactFilter2D filter;
    private Collider2D[] colsForce;
    private IEnumerator UpdateForceCheck()
    {
        // Accumulates frame time until the interval passes, e.g. 0.5 s at 60 fps is about 30
        // frames, then re-checks and restarts the count; enabled is tested only between passes.
        var time = 0f;
        while (enabled)
        {
            while (time < forceUpdateEvery)
            {
                time += Time.deltaTime;
                yield return null;
            }
            ForceCheckColliders();
            time = 0;
        }
    }

    public void OnCollisionEnter2D(Collision2D col)
    {
        if (!onCollision)
            return;
        // Tag filters read the collider's own tag, not the root's.
        if (tagMask && !onlyTag.ContainsCustom(col.collider.tag))
        {
            return;
        }

        if (forbiddenTagMask && forbiddenTags.ContainsCustom(col.collider.tag))
        {
            return;
        }

        if (testRootObject)
        {
            var rootObj = col.transform.root.gameObject;
            // In root mode an already tracked root is ignored before any filter runs.
            if (!objectsColliding.ContainsCustom(rootObj))
            {
                if (needToBePlayerOrControlled && !IsPlayer(rootObj))
                {
                    return;
                }
                if (touchOnlyControllerType && !IsGoodControllerType(rootObj))
                {
                    return;
                }
                if (touchOnlyControllerTag && !HasGoodControllerTag(rootObj))
                {
                    return;
                }
                if (forbiddenControllerTag && !HasNotForbiddenControllerTag(rootObj))
                {
                    return;
                }
                // The layer test uses the root's layer; << binds tighter than &, so this is mask &
                // (1 << layer).
                if ((mask.value & 1 << rootObj.layer) != 0)
                {
                    AddCollider(rootObj, col.collider);
                    // StartCollisionEvent follows StartCollidingEvent, which AddCollider raises.
                    StartCollisionEvent?.Invoke(col);
                }
            }

        }
        else
        {
            // Without root mode all filters run on the collider's own GameObject before the
            // duplicate check.
            if (needToBePlayerOrControlled && !IsPlayer(col.collider.gameObject))
            {
                return;
            }
            if (touchOnlyControllerType && !IsGoodControllerType(col.collider.gameObject))
            {
                return;
            }
            if (touchOnlyControllerTag && !HasGoodControllerTag(col.collider.gameObject))
            {
                return;
            }
            if (forbiddenControllerTag && !HasNotForbiddenControllerTag(col.collider.gameObject))
            {
                return;
            }

            if (!objectsColliding.ContainsCustom(col.collider.gameObject) && (mask.value & 1 << col.collider.gameObject.layer) != 0)
            {
                AddCollider(col.collider.gameObject, col.collider);
                StartCollisionEvent?.Invoke(col);
            }
        }
    }

    public void OnCollisionExit2D(Collision2D col)
    {
        if (!onCollision)
            return;
        // No filters run on exit: whatever matches the tracked object or collider is removed.
        bool removed;
        if (testRootObject)
        {
            removed = objectsColliding.Remove(col.transform.root.gameObject);
        }
        else
        {
            removed = objectsColliding.Remove(col.collider.gameObject);
        }
        // The index is taken before removal so the movement behavior at the same position leaves
        // with its collider.
        var id = objectsCollidingCol.IndexOf(col.collider);
        objectsCollidingCol.Remove(col.collider);
        if (alsoGetMoveBehavior)
        {
            if (id != -1 && ObjectsMovementBehaviors.Count > id)
            {
                ObjectsMovementBehaviors.RemoveAt(id);
            }

        }
        // Fires only if a GameObject was actually removed, and passes the Collision2D's
        // gameObject, which may differ from the tracked root.
        if (removed)
        {
            ExitCollidingEvent?.Invoke(col.gameObject);
        }
    }

    public void OnTriggerEnter2D(Collider2D col)
    {
        if (!onTrigger)
            return;
        if (tagMask && !onlyTag.ContainsCustom(col.tag))
        {
            return;
        }

        if (forbiddenTagMask && forbiddenTags.ContainsCustom(col.tag))
        {
            return;
        }
        // Only the trigger path honours shouldNotBeTrigger.
        if (shouldNotBeTrigger)
        {
            if (col.isTrigger)
            {
                return;
            }
        }
        if (testRootObject)
        {
            var rootObj = col.transform.root.gameObject;
            if (!objectsColliding.ContainsCustom(rootObj))
            {
                if (needToBePlayerOrControlled && !IsPlayer(rootObj))
                {
                    return;
                }
                if (touchOnlyControllerType && !IsGoodControllerType(rootObj))
                {
                    return;
                }
                if (touchOnlyControllerTag && !HasGoodControllerTag(rootObj))
                {
                    return;
                }
                if (forbiddenControllerTag && !HasNotForbiddenControllerTag(rootObj))
                {
                    return;
                }
                if ((mask.value & 1 << rootObj.layer) != 0)
                {
                    AddCollider(rootObj, col);
                }
            }

        }
        else
        {
            // Here, unlike the collision path, the duplicate check runs before the filters.
            if (!objectsColliding.ContainsCustom(col.gameObject))
            {
                if (needToBePlayerOrControlled && !IsPlayer(col.gameObject))
                {
                    return;
                }
                if (touchOnlyControllerType && !IsGoodControllerType(col.gameObject))
                {
                    return;
                }
                if (touchOnlyControllerTag && !HasGoodControllerTag(col.gameObject))
                {
                    return;
                }
                if (forbiddenControllerTag && !HasNotForbiddenControllerTag(col.gameObject))
                {
                    return;
                }
                if ((mask.value & 1 << col.gameObject.layer) != 0)
                {
                    AddCollider(col.gameObject, col);
                }
            }
        }
    }

    public void OnTriggerExit2D(Collider2D col)
    {
        if (col == null)
            return;
        if (!onTrigger)
            return;
        if (tagMask && !onlyTag.ContainsCustom(col.tag))
        {
            return;
        }

        if (forbiddenTagMask && forbiddenTags.ContainsCustom(col.tag))
        {
            return;
        }

        if (shouldNotBeTrigger)
        {
            if (col.isTrigger)
            {
                return;
            }
        }

        // Exit repeats the enter filters on the same object, so only objects that could have been
        // added are removed.
        var colObj = testRootObject ? col.transform.root.gameObject : col.gameObject;
        if ((mask.value & 1 << colObj.layer) == 0 || (needToBePlayerOrControlled && !IsPlayer(colObj)) || (touchOnlyControllerType && !IsGoodControllerType(colObj)) || (touchOnlyControllerTag && !HasGoodControllerTag(colObj)))
        {
            return;
        }
        if (forbiddenControllerTag && !HasNotForbiddenControllerTag(colObj))
        {
            return;
        }
        if (testRootObject)
        {
            objectsColliding.Remove(colObj);
        }
        else
        {
            objectsColliding.Remove(colObj);
        }
        var id = objectsCollidingCol.IndexOf(col);
        objectsCollidingCol.Remove(col);

        if (alsoGetMoveBehavior)
        {
            if (id != -1 && ObjectsMovementBehaviors.Count > id)
            {
                ObjectsMovementBehaviors.RemoveAt(id);
            }

        }
        // Raised whenever the filters pass, whether or not the collider was tracked, with the
        // collider's own GameObject even in root mode.
        ExitCollidingEvent?.Invoke(col.gameObject);
    }

    /// <summary>
    /// Returns the internal list without the pruning done by ObjectsColliding.
    /// </summary>
    public List<GameObject> GetCollidersPositions()
    {
        return objectsColliding;
    }

    public void AddCollider(GameObject colliding, Collider2D col)
    {
        objectsColliding.AddUniqueList(colliding);
        // Goes through ObjectsCollidingCol, so stale colliders are pruned, with exit events,
        // before the new one is added.
        ObjectsCollidingCol.AddUniqueList(col);
        if (alsoGetMoveBehavior)
        {
            // Appended even when GetMoveFromGo returns null, keeping one entry per collider.
            ObjectsMovementBehaviors.Add(GetMoveFromGo(colliding));
        }
        StartCollidingEvent?.Invoke(colliding, col);

        // Only one pruning coroutine runs at a time, and Unity cannot start a coroutine on an
        // inactive object.
        if (!checking && gameObject.activeInHierarchy)
        {
            StartCoroutine(CheckObjectsColliding());
        }
    }

    public void RemoveCollider(GameObject colliding, Collider2D col)
    {
        // The event fires before removal, so handlers still see the entry in the lists.
        ExitCollidingEvent?.Invoke(colliding);

        var id = ObjectsCollidingCol.IndexOf(col);
        objectsColliding.Remove(colliding);
        ObjectsCollidingCol.Remove(col);
        if (alsoGetMoveBehavior)
        {
            if (id != -1 && ObjectsMovementBehaviors.Count > id)
            {
                ObjectsMovementBehaviors.RemoveAt(id);
            }

        }
    }

    public void Clear()
    {
        objectsColliding.Clear();
        ObjectsCollidingCol.Clear();
        // The movement list is only filled when alsoGetMoveBehavior is on, so it is only cleared
        // then.
        if (alsoGetMoveBehavior)
        {
            ObjectsMovementBehaviors.Clear();
        }
    }

    /// <summary>
    /// Finds the nearest MagicCustomController among the parents; null when there is none or it has
    /// no BaseControllerMovement.
    /// </summary>
    private BaseControllerMovement GetMoveFromGo(GameObject colliding)
    {
        var controller = colliding.GetComponentInParent<MagicCustomController>();
        if (controller)
        {
            if (controller.TryGetSpecificBehavior(out BaseControllerMovement specificBehavior))
            {
                return specificBehavior;
            }
        }
        return null;
    }

    private bool checking;
    /// <summary>
    /// Runs once per frame while anything is tracked, dropping entries that fail RemovePredicate
    /// from every list at the same index without raising exit events; it reads objectsCollidingCol
    /// at each index of objectsColliding and clears checking when the list empties.
    /// </summary>
    private IEnumerator CheckObjectsColliding()
    {
        checking = true;
        while (objectsColliding.Count > 0)
        {
            for (var i = 0; i < objectsColliding.Count; i++)
            {
                if (RemovePredicate(objectsColliding[i], objectsCollidingCol[i]))
                {
                    objectsColliding.RemoveAt(i);
                    objectsCollidingCol.RemoveAt(i);
                    if (alsoGetMoveBehavior && objectsMovementBehaviors.Count > i)
                    {
                        objectsMovementBehaviors.RemoveAt(i);
                    }
                    i--;
                }
            }
            yield return null;
        }
        checking = false;
        yield break;
    }

    /// <summary>
    /// An entry is stale when its object is gone or inactive, the tracked object's tag now fails
    /// the tag filters, or its collider has no attached Rigidbody2D.
    /// </summary>
    private bool RemovePredicate(GameObject item, Collider2D col)
    {
        if (item == null || !item.activeInHierarchy)
        {
            return true;
        }
        if (tagMask && !onlyTag.ContainsCustom(item.tag))
        {
            return true;
        }
        if ((forbiddenTagMask && forbiddenTags.ContainsCustom(item.tag)) || col.attachedRigidbody == null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Only obj's own components are searched, unlike the checks that look through the parents; no
    /// controller or no UserControllable means false.
    /// </summary>
    private bool IsPlayer(GameObject obj)
    {
        var controller = obj.GetComponent<MagicCustomController>();
        if (controller)
        {
            if (controller.TryGetSpecificBehavior(out UserControllable control))
            {
                return control.IsControlledByPlayer();
            }
        }
        return false;
    }

    /// <summary>
    /// Matches controllerTypeOnly by exact string equality; no controller found means false.
    /// </summary>
    private bool IsGoodControllerType(GameObject obj)
    {
        MagicCustomController controller = null;
        if (!testRootForControllerType)
        {
            controller = obj.GetComponentInParent<MagicCustomController>();
        }
        else
        {
            controller = obj.transform.root.GetComponent<MagicCustomController>();
        }

        if (controller)
        {
            return controller.controllerType == controllerTypeOnly;
        }
        return false;
    }

    /// <summary>
    /// True if the controller has any listed tag; an empty filter or no controller means false.
    /// </summary>
    private bool HasGoodControllerTag(GameObject obj)
    {
        var controller = obj.GetComponentInParent<MagicCustomController>();
        if (controller)
        {
            for (int i = 0; i < controllerTagsFilter.Count; i++)
            {
                if (controller.ContainsTag(controllerTagsFilter[i]))
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// False as soon as one forbidden tag is found; an empty list or no controller means true.
    /// </summary>
    private bool HasNotForbiddenControllerTag(GameObject obj)
    {
        var controller = obj.GetComponentInParent<MagicCustomController>();
        if (controller)
        {
            for (int i = 0; i < controllerTagsForbiddenFilter.Count; i++)
            {
                if (controller.ContainsTag(controllerTagsForbiddenFilter[i]))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Raw count without the pruning done by ObjectsColliding.
    /// </summary>
    public int GetCollidingObjectCount()
    {
        return objectsColliding.Count;
    }

    /// <summary>
    /// Rebuilds the tracked set: each tracked collider goes through the exit checks, then an
    /// overlap query with the layer filter from OnEnable feeds up to five colliders through the
    /// enter checks; both handlers return early unless onTrigger is set.
    /// </summary>
    public void ForceCheckColliders()
    {
        for (int i = 0; i < ObjectsCollidingCol.Count; i++)
        {
            if (ObjectsCollidingCol[i])
            {
                if (onTrigger)
                {
                    OnTriggerExit2D(ObjectsCollidingCol[i]);
                }
            }
        }
        var num = MyCol.OverlapCollider(filter, colsForce);
        for (int i = 0; i < num; i++)
        {
            if (colsForce[i])
            {
                OnTriggerEnter2D(colsForce[i]);
            }
        }
    }
}
