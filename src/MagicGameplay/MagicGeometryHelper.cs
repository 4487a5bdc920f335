/*
 * Static helpers that locate player controllers in 2D. They average on-camera players into a focus
 * point, find the nearest one, filter PVP targets, sort or pick by distance on one side of a
 * point, and find the leftmost, rightmost, lowest and highest entries. Distances are compared as
 * squared magnitudes, which keep the same ordering as true distances without square roots.
 */
using Magic.Helpers;
using Magic.Helpers.JsonExtension;
using System.Collections.Generic;
using UnityEngine;

public static class MagicGeometryHelper
{
    /// <summary>
    /// Averages the positions of players the camera currently sees, skipping those in the GodMode
    /// state unless alsoGodMode is set. Example: on-camera players at (0,0,0) and (4,2,0) give
    /// (2,1,0).
    /// </summary>
    public static Vector3 GetCenterOfPlayers(bool alsoDeadPlayers = false, bool alsoGodMode = true)
    {
        List<UserControllableSimple> players = alsoDeadPlayers ? PlayerSpawner.SpawnedPlayersAndDeadPlayers : PlayerSpawner.SpawnedPlayers;
        Vector3 center = Vector3.zero;
        Vector2 cameraPos = SerializedSingletonMagic<ClassicPlayerCamera>.singleton.GetCameraCompPosition();
        int count = 0;
        for (int i = 0; i < players.Count; i++)
        {
            if (alsoGodMode || !players[i].Statemachine.IsStateActive("GodMode"))
            {
                if (SerializedSingletonMagic<ClassicPlayerCamera>.singleton.IsInCamera(players[i].movementHandler.GetPosition()))
                {
                    count++;
                    center += players[i].movementHandler.GetPosition();
                }
            }
        }
        if (count > 0)
        {
            center /= count;
        }
        else if (players.Count > 0)
        {
            // No player on camera: falls back to the visible player nearest the camera position,
            // or to the camera position itself; both go through Vector2, so z becomes 0.
            UserControllableSimple closest = GetClosestController(players, cameraPos);
            center = (Vector3)(closest != null ? (Vector2)closest.movementHandler.GetPosition() : cameraPos);
        }
        else
        {
            // No players at all: the camera position is used.
            center = (Vector3)cameraPos;
        }

        return center;
    }
    /// <summary>
    /// Extension that tests whether the collider contains the player center; GodMode players always
    /// count here because alsoGodMode keeps its default.
    /// </summary>
    public static bool OverlapCenterOfPlayers(this Collider2D me, bool alsoDeadPlayers = false)
    {
        return me.OverlapPoint(GetCenterOfPlayers(alsoDeadPlayers));
    }
    /// <summary>
    /// Sorts the caller's list in place by squared distance to position, nearest first; a null or
    /// empty list is left untouched.
    /// </summary>
    public static void SortControllersClosest(ref List<UserControllableSimple> arrayToSort, Vector2 position)
    {
        if (arrayToSort != null && arrayToSort.Count > 0)
            arrayToSort.Sort(delegate (UserControllableSimple a, UserControllableSimple b)
            {
                return Vector2.SqrMagnitude((Vector2)a.movementHandler.GetPosition() - position).CompareTo(Vector2.SqrMagnitude((Vector2)b.movementHandler.GetPosition() - position));
            });
    }
    /// <summary>
    /// Linear scan that skips null and Invisible controllers. It returns null when none qualifies,
    /// and on equal distances keeps the earlier entry because the test is strict.
    /// </summary>
    public static UserControllableSimple GetClosestController(List<UserControllableSimple> controllerList, Vector2 position)
    {
        float minDistSqr = float.MaxValue;
        UserControllableSimple toReturn = null;
        for (int i = 0; i < controllerList.Count; i++)
        {
            if (controllerList[i] == null)
            {
                continue;
            }
            if (controllerList[i].Invisible)
            {
                continue;
            }
            float magSqr = Vector2.SqrMagnitude((Vector2)controllerList[i].movementHandler.GetPosition() - position);
            if (magSqr < minDistSqr)
            {
                toReturn = controllerList[i];
                minDistSqr = magSqr;
            }
        }
        return toReturn;
    }
    /// <summary>
    /// Like GetClosestController, but excludes myController itself and any controller it cannot hit
    /// in PVP; returns null if no target remains.
    /// </summary>
    public static UserControllableSimple GetClosestControllerPVP(List<UserControllableSimple> controllerList, Vector2 position, UserControllableSimple myController)
    {
        float minDistSqr = float.MaxValue;
        UserControllableSimple toReturn = null;
        foreach (var controller in controllerList)
        {
            if (controller == myController)
            {
                continue;
            }
            if (!myController.CanPVPHitThisController(controller))
            {
                continue;
            }
            float magSqr = Vector2.SqrMagnitude((Vector2)controller.movementHandler.GetPosition() - position);
            if (magSqr < minDistSqr)
            {
                toReturn = controller;
                minDistSqr = magSqr;
            }
        }
        return toReturn;
    }
    /// <summary>
    /// Builds a new list of every controller other than myController that it can hit in PVP, in
    /// input order.
    /// </summary>
    public static List<UserControllableSimple> GetAllEnemyControllersPVP(List<UserControllableSimple> controllerList, UserControllableSimple myController)
    {
        List<UserControllableSimple> toReturn = new List<UserControllableSimple>();
        foreach (var controller in controllerList)
        {
            if (controller == myController)
            {
                continue;
            }
            if (!myController.CanPVPHitThisController(controller))
            {
                continue;
            }
            toReturn.Add(controller);
        }
        return toReturn;
    }
    /// <summary>
    /// Returns a new list of controllers on the dir side of position, nearest first, and leaves the
    /// input unchanged. dir is compared with Mathf.Sign, which returns only 1 or -1 and gives 1 for
    /// zero, so a controller at exactly position.x counts as dir = 1.
    /// </summary>
    public static List<ControllerMovement> SortControllersClosestAndInGoodDirection(List<ControllerMovement> arrayToSort, Vector2 position, float dir)
    {
        List<ControllerMovement> toReturn = new List<ControllerMovement>();
        if (arrayToSort != null && arrayToSort.Count > 0)
        {
            for (int i = 0; i < arrayToSort.Count; i++)
            {
                toReturn.Add(arrayToSort[i]);
            }
            toReturn.RemoveAll((contr) => Mathf.Sign(contr.GetPosition().x - position.x) != dir);
            toReturn.Sort(delegate (ControllerMovement a, ControllerMovement b)
            {
                return Vector2.SqrMagnitude((Vector2)a.GetPosition() - position).CompareTo(Vector2.SqrMagnitude((Vector2)b.GetPosition() - position));
            });

        }
        return toReturn;
    }
    /// <summary>
    /// Same side filter without allocating: returns the index of the nearest controller on the dir
    /// side, or -1 if there is none. index stays equal to i because it is advanced before any
    /// continue.
    /// </summary>
    public static int GetControllerIndexClosestAndInGoodDirection(List<ControllerMovement> arrayToSort, Vector2 position, float dir)
    {
        int indexToReturn = -1;
        int index = -1;
        float minMagnitude = float.MaxValue;
        for (int i = 0; i < arrayToSort.Count; i++)
        {
            index++;
            if (arrayToSort[i] == null)
            {
                continue;
            }
            Vector2 GotheirPosition = arrayToSort[i].GetPosition();
            if (Mathf.Sign(GotheirPosition.x - position.x) != dir)
                continue;
            float magSqr = Vector2.SqrMagnitude(GotheirPosition - position);
            if (magSqr < minMagnitude)
            {
                minMagnitude = magSqr;
                indexToReturn = index;
            }
        }
        return indexToReturn;
    }
    /// <summary>
    /// In-place sort by horizontal distance only, ignoring y.
    /// </summary>
    public static void SortControllersClosestOnlyX(ref List<ControllerMovement> arrayToSort, float positionX)
    {
        if (arrayToSort.Count > 0) //Don't know if it's useful but just in case
            arrayToSort.Sort(delegate (ControllerMovement a, ControllerMovement b)
            {
                return Mathf.Abs(a.GetPosition().x - positionX).CompareTo(Mathf.Abs(b.GetPosition().x - positionX));
            });
    }
    /// <summary>
    /// Leaves both refs unchanged for an empty list and sets both to 0 for a single entry; on ties
    /// the first index is kept. Example: x values [3, -1, 5] give minXIndex 1 and maxXIndex 2.
    /// </summary>
    public static void GetMinAndMaxXindex(List<UserControllableSimple> arrayToSort, ref int minXIndex, ref int maxXIndex)
    {
        int count = arrayToSort.Count;
        if (count <= 0)
            return;
        if (count <= 1)
        {
            minXIndex = 0; maxXIndex = 0;
            return;
        }
        int indexMin = 0;
        int indexMax = 0;
        float minX = float.MaxValue;
        float maxX = float.MinValue;
        for (int i = 0; i < count; i++)
        {
            float x = arrayToSort[i].movementHandler.GetPosition().x;
            if (x < minX)
            {
                minX = x;
                indexMin = i;
            }
            if (x > maxX)
            {
                maxX = x;
                indexMax = i;
            }
        }
        minXIndex = indexMin;
        maxXIndex = indexMax;
    }
    /// <summary>
    /// Vertical counterpart of GetMinAndMaxXindex, with the same empty, single-entry and tie rules.
    /// </summary>
    public static void GetMinAndMaxYindex(List<UserControllableSimple> arrayToSort, ref int minYIndex, ref int maxYIndex)
    {
        int count = arrayToSort.Count;
        if (count <= 0)
            return;
        if (count <= 1)
        {
            minYIndex = 0; maxYIndex = 0;
            return;
        }
        int indexMin = 0;
        int indexMax = 0;
        float minY = float.MaxValue;
        float maxY = float.MinValue;
        for (int i = 0; i < count; i++)
        {
            float y = arrayToSort[i].movementHandler.GetPosition().y;
            if (y < minY)
            {
                minY = y;
                indexMin = i;
            }
            if (y > maxY)
            {
                maxY = y;
                indexMax = i;
            }
        }
        minYIndex = indexMin;
        maxYIndex = indexMax;
    }
    /// <summary>
    /// In-place sort by vertical distance only, ignoring x.
    /// </summary>
    public static void SortControllersClosestOnlyY(ref List<ControllerMovement> arrayToSort, float positionY)
    {
        if (arrayToSort.Count > 0) //Don't know if it's useful but just in case
            arrayToSort.Sort(delegate (ControllerMovement a, ControllerMovement b)
            {
                return Mathf.Abs(a.GetPosition().y - positionY).CompareTo(Mathf.Abs(b.GetPosition().y - positionY));
            });
    }
}
