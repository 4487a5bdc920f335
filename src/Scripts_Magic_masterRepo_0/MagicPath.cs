/*
 * Picks the player who is furthest along a polyline path. WhoIsFarthest compares players' raw
 * positions two at a time with IsFartherOnPath and keeps a running winner. WhoIsFarthestAndClosest
 * first projects each player onto the nearest point of the path, compares those projected points
 * the same way, and then maps the winning point back to a controller. Both return null for an
 * empty player list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using UnityEngine;


public static class MagicPath
{
    public static UserControllableSimple WhoIsFarthest(Vector2[] pathPoints, List<UserControllableSimple> playerList)
    {
        if (playerList.Count == 0)
        {
            return null;
        }

        // With a single player no comparison is needed, so the path is never consulted.
        if (playerList.Count == 1)
        {
            return playerList.FirstCustom();
        }

        int iterateIndicator;
        UserControllableSimple farthest;

        farthest = playerList[0];

        for (iterateIndicator = 1; iterateIndicator < playerList.Count; ++iterateIndicator)
        {
            // The running winner is replaced only when the helper reports the candidate as farther
            // than the current winner, so list order decides what happens when the helper returns
            // false for both orders.
            if (Magic.Helpers.MagicPath.IsFartherOnPath(pathPoints, playerList[iterateIndicator].movementHandler.GetPosition(), farthest.movementHandler.GetPosition()))
            {
                farthest = playerList[iterateIndicator];
            }
        }

        return farthest;
    }

    public static UserControllableSimple WhoIsFarthestAndClosest(Vector2[] pathPoints, List<UserControllableSimple> playerList)
    {
        if (playerList.Count == 0)
        {
            return null;
        }

        // An empty path gives no reference for projection, so the first player is returned.
        if (pathPoints.Count() <= 0)
        {
            return playerList.FirstOrDefault();
        }

        var positions = new List<Vector2>();

        foreach (var player in playerList)
        {
            // A one-point path has no segments, so every player projects onto that single point.
            if (pathPoints.Length < 2)
            {
                positions.Add(pathPoints[0]);
            }
            else
            {
                List<Vector2> segPoints = new List<Vector2>();
                // Takes the closest point on every segment and keeps the one nearest the player;
                // e.g. path (0,0),(10,0),(10,10) and player (12,5) give (10,0) and (10,5), and
                // (10,5) wins.
                for (int m_i = 0; m_i < pathPoints.Length - 1; m_i++)
                {
                    segPoints.Add(MagicGeometry.ClosestPointOnSegment(pathPoints[m_i], pathPoints[m_i + 1], player.movementHandler.GetPosition()));
                }

                int index = MagicGeometry.GetIndexOfClosestPoint2D(player.movementHandler.GetPosition(), segPoints);

                positions.Add(segPoints[index]);
            }
        }

        var farthest = positions[0];

        var iList = playerList.Count;
        for (int iterateIndicator = 1; iterateIndicator < iList; ++iterateIndicator)
        {
            if (Magic.Helpers.MagicPath.IsFartherOnPath(pathPoints, positions[iterateIndicator], farthest))
            {
                farthest = positions[iterateIndicator];
            }
        }

        // Only projected points were compared, so the winning point is turned back into a
        // controller by a nearest-controller lookup.
        return MagicGeometryHelper.GetClosestController(playerList, farthest);
    }

}
