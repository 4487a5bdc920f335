/*
 * Tracks the one-way platforms the controller should currently pass through. OnCollisionEnter2D
 * adds a ground-layer effector platform when the controller is not fully above it or already
 * inside it, and ForceIgnore adds one with a minimum duration. While a platform is listed,
 * collision with the controller's physics colliders is disabled. FixedUpdate drops destroyed
 * entries and restores collision once the controller neither touches nor overlaps the platform and
 * the minimum time has run out. CancelIgnore restores it at once.
 */
using UnityEngine;
using System.Collections.Generic;
using Magic.Helpers;

public class OneWayColliderHandler : MagicBehavior
{
    /// <summary>
    /// One ignored platform: its collider, its last contact point, and the remaining minimum ignore
    /// time in seconds.
    /// </summary>
    public class ColliderAndPosition
    {
        public Collider2D col;
        public Vector2 pos;
        public float minTime;
    }

    public ControllerMovement controllerMovement;
    public GroundCheck groundCheck;
    [Tooltip("Vertical offset to detect if the controller has beyound the platform")]
    public float detectionOffset = 0.5f;
    public List<ColliderAndPosition> allPlatforms = new List<ColliderAndPosition>();

    /// <summary>
    /// Reused buffers avoid allocation. GetContacts fills at most 10 contacts and OverlapCollider
    /// at most 5 results.
    /// </summary>
    private ContactPoint2D[] contacts = new ContactPoint2D[10];
    private Collider2D[] colWith = new Collider2D[5];

    protected override void LinkAllDependencies()
    {
        if (controllerMovement == null)
        {
            controllerMovement = controller.transform.root.GetComponentInChildren<ControllerMovement>();
        }
        if (groundCheck == null)
        {
            groundCheck = controller.transform.root.GetComponentInChildren<GroundCheck>();
        }
    }

    public bool ContainsCol(Collider2D col)
    {
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            if (allPlatforms[i].col == col)
                return true;
        }
        return false;
    }

    public ColliderAndPosition GetColliderAndPosition(Collider2D col)
    {
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            if (allPlatforms[i].col == col)
                return allPlatforms[i];
        }
        return null;
    }

    public void ForceIgnore(Collider2D col, float minTime)
    {
        // Matches by game object. An existing entry only has its minTime replaced.
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            if (allPlatforms[i].col.gameObject == col.gameObject)
            {
                allPlatforms[i].minTime = minTime;
                return;
            }
        }

        // Colliders without an effector are neither ignored nor recorded.
        if (col.usedByEffector)
        {
            controllerMovement.physicColComps.IgnoreCollisionBetweenColliders(col, true);
            ColliderAndPosition pair = new ColliderAndPosition();
            pair.col = col;
            pair.pos = col.GetCenter();
            pair.minTime = minTime;
            allPlatforms.Add(pair);
        }
    }

    public bool IsIgnoringSome()
    {
        return allPlatforms.Count > 0;
    }

    public void CancelIgnore(Collider2D col)
    {
        // A listed platform is removed, and its collision is restored if it uses an effector.
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            if (allPlatforms[i].col.gameObject == col.gameObject)
            {
                allPlatforms[i].minTime = 0;
                if (col.usedByEffector)
                    controllerMovement.physicColComps.IgnoreCollisionBetweenColliders(col, false);
                allPlatforms.RemoveAt(i);
                return;
            }
        }
        // An unlisted effector collider still has its collision restored.
        if (col.usedByEffector)
            controllerMovement.physicColComps.IgnoreCollisionBetweenColliders(col, false);
    }

    public void OnCollisionEnter2D(Collision2D col)
    {
        // Layer 8 gives bit 256. If that bit is not set in the ground mask, the contact is
        // ignored.
        if ((1 << col.collider.gameObject.layer & (int)groundCheck.allData.CurrentData.groundLayer) == 0)
        {
            return;
        }
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            if (allPlatforms[i].col.gameObject == col.gameObject)
                return;
        }
        if (col.collider.usedByEffector)
        {
            PlatformEffector2D effector = col.collider.GetComponent<PlatformEffector2D>();
            Vector2 effectPos;
            // Tries the non-allocating query first and falls back to the allocating contacts array
            // when it reports none.
            int conta = col.GetContacts(contacts);
            ContactPoint2D[] memory = contacts;
            if (conta == 0)
            {
                memory = col.contacts;
                conta = memory.Length;
            }
            if (conta > 0)
            {
                // Prefers a contact that involves one of the controller's rigidbodies, otherwise
                // the first contact.
                effectPos = memory[0].point;
                for (int i = 0; i < conta; i++)
                {
                    if (controllerMovement.HasRigidbody(memory[i].rigidbody))
                    {
                        effectPos = memory[i].point;
                        break;
                    }
                }
                if (effector)
                {
                    // Ignores the platform when the controller approaches from below or from the
                    // side, or is already inside it. New entries keep minTime 0, so they expire as
                    // soon as contact ends.
                    if (!AllCollidersAboveIt(controllerMovement, col.collider, effectPos, effector.rotationalOffset) || AllInside(controllerMovement, col.collider, effectPos, effector.rotationalOffset))
                    {
                        controllerMovement.physicColComps.IgnoreCollisionBetweenColliders(col.collider, true);
                        ColliderAndPosition pair = new ColliderAndPosition();
                        pair.col = col.collider;
                        pair.pos = effectPos;
                        allPlatforms.Add(pair);
                    }
                }
            }
        }
    }

    public static bool AllCollidersAboveIt(ControllerMovement mov, Collider2D col, Vector2 toTest, float effectorRotOffset = 0)
    {
        // Up is the platform's up, rotated by the effector offset, with the rotation mirrored when
        // the x scale is negative.
        Vector2 upDir = col.transform.up;
        if (effectorRotOffset != 0)
        {
            upDir = upDir.Rotate(effectorRotOffset * Mathf.Sign(col.transform.lossyScale.x));
        }
        bool ret = false;
        for (int i = 0; i < mov.physicColComps.Length; i++)
        {
            // With up (0, 1), a contact at y 2 and a center at y 1.5, the dot product is -0.5, so
            // the result is false. A center inside the platform also gives false.
            if (Vector2.Dot(upDir, (Vector2)mov.physicColComps[i].bounds.center - toTest) < 0f || col.OverlapPoint(mov.physicColComps[i].bounds.center))
            {
                ret = true;
                break;
            }
        }
        return !ret;
    }

    /// <summary>
    /// Tests a point at each collider's center x, detectionOffset above its bottom. The result is
    /// true only if every such point lies inside the platform.
    /// </summary>
    public bool AllInside(ControllerMovement mov, Collider2D col, Vector2 toTest, float effectorRotOffset = 0)
    {
        bool ret = true;
        for (int i = 0; i < mov.physicColComps.Length; i++)
        {
            Vector3 pos = mov.physicColComps[i].bounds.center;
            pos.y = mov.physicColComps[i].bounds.min.y + detectionOffset;
            if (!col.OverlapPoint(pos))
            {
                ret = false;
                break;
            }
        }
        return ret;
    }

    public void FixedUpdate()
    {
        for (int i = 0; i < allPlatforms.Count; i++)
        {
            // Destroyed colliders compare equal to null. The index steps back so the next entry is
            // not skipped.
            if (allPlatforms[i].col == null)
            {
                allPlatforms.RemoveAt(i);
                i--;
                continue;
            }

            bool touching = false;
            for (int j = 0; j < controllerMovement.physicColComps.Length; j++)
            {
                for (int k = 0; k < colWith.Length; k++)
                {
                    // Clearing the buffer stops stale results from an earlier query from counting
                    // as an overlap.
                    colWith[k] = null;
                }
                ContactFilter2D filter = new ContactFilter2D();
                filter.useLayerMask = true;
                // Limits the overlap query to the layer of the controller collider being tested.
                filter.layerMask = 1 << controllerMovement.physicColComps[j].gameObject.layer;
                allPlatforms[i].col.OverlapCollider(filter, colWith);
                // Either a physics contact or a geometric overlap keeps the platform ignored.
                if (allPlatforms[i].col.IsTouching(controllerMovement.physicColComps[j]) || colWith.ContainsCustom(controllerMovement.physicColComps[j]))
                {
                    touching = true;
                    break;
                }
            }
            if (allPlatforms[i].col.usedByEffector)
            {
                int conta = allPlatforms[i].col.GetContacts(contacts);
                for (int j = 0; j < conta; j++)
                {
                    if (controllerMovement.HasRigidbody(contacts[j].rigidbody) || controllerMovement.HasRigidbody(contacts[j].otherRigidbody))
                    {
                        // Stores the latest contact point with the controller.
                        allPlatforms[i].pos = contacts[j].point;
                        break;
                    }
                }
            }
            if (allPlatforms[i].minTime > 0f)
            {
                allPlatforms[i].minTime -= Time.fixedDeltaTime;
            }
            // Collision is restored only after contact has ended and the minimum time has run out;
            // the index steps back after removal.
            if (!touching && allPlatforms[i].minTime <= 0f)
            {
                controllerMovement.physicColComps.IgnoreCollisionBetweenColliders(allPlatforms[i].col, false);
                allPlatforms.RemoveAt(i);
                i--;
            }
        }
    }
}
