/*
 * Holds a path as world-space points and answers progress queries along it by passing them to
 * MagicPath. Awake takes the points from an EdgeCollider2D when one is present. It converts them
 * to world space, removes the collider, and copies the points into the PolyLine2D in local space.
 * Otherwise it reads the PolyLine2D's existing world points. It then opens the line and applies
 * startActive. The component runs in edit mode, so this setup also happens in the editor.
 */
using System.Linq;
using UnityEngine;
using Sirenix.OdinInspector;
using Magic.Helpers;
using System;

[RequireComponent(typeof(Magic.Visual.PolyLine2D))]
[ExecuteInEditMode]
public class PlayerPath : MonoBehaviour
{
    public bool startActive = true;
    public Vector2[] pathPoints;
    /// <summary>
    /// Not serialized, so it is 0 unless a subclass sets it; GetTargetPosition reads this entry.
    /// </summary>
    [NonSerialized] protected int targetPlayerPathIndex;
    
    /// <summary>
    /// Virtual so subclasses can extend the setup.
    /// </summary>
    public virtual void Awake()
    {
        EdgeCollider2D edgeCollider = GetComponent<EdgeCollider2D>();
        Magic.Visual.PolyLine2D poly = Magic.Helpers.MagicGameObject.GetOrAddComponent<Magic.Visual.PolyLine2D>(gameObject);

        if (edgeCollider)
        {
            // Only the transform position is added, with no rotation or scale: a point (1,0) with
            // the object at (5,2) becomes (6,2).
            pathPoints = edgeCollider.points.Select(pt => pt + (Vector2)transform.position).ToArray();
            Magic.Helpers.MagicGameObject.Destroy(edgeCollider);

            // Subtracting the same offset gives back the collider's original local points for the
            // polyline.
            poly.SetPointsLocalSpace2D(pathPoints.Select(pt => pt - (Vector2)transform.position).ToArray());
        }
        else
        {
            pathPoints = poly.GetPointsWorldSpace2D();
        }

        poly.closed = false;

        gameObject.SetActive(startActive);
    }

    public UserControllableSimple WhoIsFarthest(System.Collections.Generic.List<UserControllableSimple> playerList)
    {
        return MagicPath.WhoIsFarthest(pathPoints, playerList);
    }

    public UserControllableSimple WhoIsFarthestAndClosest(System.Collections.Generic.List<UserControllableSimple> playerList)
    {
        return MagicPath.WhoIsFarthestAndClosest(pathPoints, playerList);
    }

    public bool IsFartherOnPath(Vector2 first, Vector2 second)
    {
        return Magic.Helpers.MagicPath.IsFartherOnPath(pathPoints, first, second);
    }

    public Vector2 ClosestPointBehind(Vector2 pointParam)
    {
        return Magic.Helpers.MagicPath.ClosestPointBehind(pathPoints, pointParam);
    }

    public int ClosestIndexBehind(Vector2 pointParam)
    {
        return Magic.Helpers.MagicPath.ClosestIndexBehind(pathPoints, pointParam);
    }

    public Vector2 GetTargetPosition()
    {
        // Throws if pathPoints is empty or the index is out of range.
        return pathPoints[targetPlayerPathIndex];
    }

    public void SortFarthest(System.Collections.Generic.List<UserControllableSimple> playerList)
    {
        // List.Sort is not stable, so players that compare equal may end in any order.
        playerList.Sort((UserControllableSimple one, UserControllableSimple two) => { return SortOnPath(one, two, pathPoints); });
    }

    static int SortOnPath(UserControllableSimple o1, UserControllableSimple o2, Vector2[] pathPoints)
    {
        // Returns 1 when IsFartherOnPath holds for o1 against o2, placing o1 after o2. If neither
        // direction holds, the result is 0.
        if (Magic.Helpers.MagicPath.IsFartherOnPath(pathPoints, o1.movementHandler.GetPosition(), o2.movementHandler.GetPosition()))
        {
            return 1;
        }

        if (Magic.Helpers.MagicPath.IsFartherOnPath(pathPoints, o2.movementHandler.GetPosition(), o1.movementHandler.GetPosition()))
        {
            return -1;
        }

        return 0;

    }
}
