/*
 * Each frame, Update lists the game objects overlapping the center zone and those overlapping the
 * exterior zone, and passes each list to a subclass method. Colliders left empty are taken from
 * the zone game objects on enable; a missing or disabled zone yields an empty list.
 * GetRatioCollider turns a point's place between the zones into a weight.
 */
using System.Collections.Generic;
using UnityEngine;

// Two nested zones: inside the center the effect is full, across the exterior it fades to nothing; subclasses apply it each frame
public abstract class DistanceInterpolate : MonoBehaviour
{
    public GameObject centerZoneGo;
    public GameObject exteriorZoneGo;
    public Collider2D centerCollider;
    public Collider2D exteriorCollider;
    public bool setExteriorZoneOnCenter;

    /// <summary>
    /// Shared by both queries. OverlapCollider fills at most 32 entries, so further overlaps are
    /// dropped that frame.
    /// </summary>
    private readonly Collider2D[] overlapBuffer = new Collider2D[32];
    /// <summary>
    /// Reused each frame, so a list a subclass keeps is overwritten on the next Interpolate.
    /// </summary>
    private readonly List<GameObject> centerObjects = new List<GameObject>();
    private readonly List<GameObject> exteriorObjects = new List<GameObject>();

    public virtual void OnEnable()
    {
        if (!centerCollider && centerZoneGo)
        {
            centerCollider = centerZoneGo.GetComponent<Collider2D>();
        }
        if (!exteriorCollider && exteriorZoneGo)
        {
            exteriorCollider = exteriorZoneGo.GetComponent<Collider2D>();
        }
    }

    public virtual void OnDisable()
    {
    }

    public void Update()
    {
        Interpolate();
    }

    public virtual void Interpolate()
    {
        DoSomethingWithCenterTriggerObjects(ObjectsIn(centerCollider, centerObjects));
        DoSomethingWithExteriorTriggerObjects(ObjectsIn(exteriorCollider, exteriorObjects));
    }

    protected virtual void ClearEffect()
    {
    }

    public abstract void DoSomethingWithCenterTriggerObjects(List<GameObject> centerObjects);

    public abstract void DoSomethingWithExteriorTriggerObjects(List<GameObject> exteriorObjects);

    private List<GameObject> ObjectsIn(Collider2D zone, List<GameObject> objects)
    {
        objects.Clear();
        if (zone && zone.enabled)
        {
            // An object with several overlapping colliders is listed once per collider.
            int count = zone.OverlapCollider(new ContactFilter2D(), overlapBuffer);
            for (int i = 0; i < count; i++)
            {
                objects.Add(overlapBuffer[i].gameObject);
            }
        }
        return objects;
    }

    // 1 on the center's edge, 0 on the exterior's edge
    public static float GetRatioCollider(Vector3 point, Collider2D center, Collider2D exterior)
    {
        float toCenter = Vector2.Distance(point, center.ClosestPoint(point));
        Bounds bounds = exterior.bounds;
        // Distance to the nearest side of the exterior's bounding box. A point at (3, 5) in bounds
        // 0..10 on both axes gets 3.
        float toExteriorEdge = Mathf.Min(Mathf.Min(point.x - bounds.min.x, bounds.max.x - point.x), Mathf.Min(point.y - bounds.min.y, bounds.max.y - point.y));
        // On or outside the box, the weight is 0.
        if (toExteriorEdge <= 0f)
        {
            return 0f;
        }
        // At 1 unit from the center and 3 from the box side, the weight is 3 / (1 + 3) = 0.75.
        // Inside the center, ClosestPoint returns the point itself, so the weight is 1.
        return toExteriorEdge / (toCenter + toExteriorEdge);
    }
}
