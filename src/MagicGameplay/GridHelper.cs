/*
 * Builds the grid cells of a straight line from A toward B by Bresenham-style error stepping. The
 * list holds A and each intermediate cell but not B, and it is empty when A equals B.
 */
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

public static class GridHelper
{
    public static List<Vector2Int> GetStraightPathOnGrid(Vector2Int A, Vector2Int B)
    {
        List<Vector2Int> results = new List<Vector2Int>((int)Vector2Int.Distance(A, B) + 1);
        // order here matters, we want to make sure repeatability when in the middle of the two tiles
        int dx = Mathf.Abs(B.x - A.x), sx = A.x < B.x ? 1 : -1;
        int dy = Mathf.Abs(B.y - A.y), sy = A.y < B.y ? 1 : -1;
        int err = (dx > dy ? dx : -dy) / 2;

        // When both tests pass, x and y step together, making a diagonal move.
        while (A.x != B.x || A.y != B.y)
        {
            results.Add(new Vector2Int(A.x, A.y));
            int e2 = err;
            if (e2 > -dx)
            {
                err -= dy;
                A.x += sx;
            }
            if (e2 < dy)
            {
                err += dx;
                A.y += sy;
            }
        }
        return results;
    }
}
