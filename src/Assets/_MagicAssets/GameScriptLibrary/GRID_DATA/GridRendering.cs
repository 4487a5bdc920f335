/*
 * Turns a room's runtime float grid into a flow texture on the room's renderer material.
 * Initiliaze must run first, because it sizes the vector grids and the color buffer to the room's
 * map. UpdateGridTexture then works out, for each cell, a slope and a distance value and eases
 * them toward the values from the previous update. It uploads the result as a new texture under
 * the _Flow shader property.
 */
using Magic.NanoSystem;
using Magic.RoomEditor;
using UnityEngine;

using static Magic.NanoSystem.GridManager;

public class GridRendering : MonoBehaviour
{
    public RoomData myRoomData;
    /// <summary>
    /// Per-cell vectors for this update: x and y hold slopes, and z holds a closeness value.
    /// </summary>
    Grid<Vector3> currentVec3;
    Grid<Vector3> currentBlurVec3;
    /// <summary>
    /// Smoothed vectors from the previous update, which the next update eases away from.
    /// </summary>
    Grid<Vector3> lastVec3;
    /// <summary>
    /// Lerp weight toward the new values. With 0.05, each update moves only 5% of the way, so a
    /// jump from 0 to 1 reads 0.05 and then 0.0975.
    /// </summary>
    public float latency = 0.05f;
    private static readonly int MainTex = Shader.PropertyToID("_Flow");

    Color[] colorsGrid;

    public void Initiliaze(RoomData roomData)
    {
        myRoomData = roomData;

        currentVec3 = new Grid<Vector3>();
        currentVec3.Init(roomData.mapSize.x, roomData.mapSize.y, Vector3.zero);

        lastVec3 = new Grid<Vector3>();
        lastVec3.Init(roomData.mapSize.x, roomData.mapSize.y, Vector3.zero);

        currentBlurVec3 = new Grid<Vector3>();
        currentBlurVec3.Init(roomData.mapSize.x, roomData.mapSize.y, Vector3.zero);

        // One color per cell, laid out row by row to match SetPixels.
        colorsGrid = new Color[roomData.mapSize.x * roomData.mapSize.y];
    }

    /// <summary> Called each grid calc </summary>
    public void UpdateGridTexture()
    {
        GridRunTime currentGrid = GridManager.singleton.GetCurrentGrid(myRoomData);

        if (currentGrid == null) return;

        int counter = 0;
        // Looping y outside and x inside gives index = y * width + x, the same row order that
        // SetPixels fills.
        for (int y = 0; y < myRoomData.mapSize.y; y++)
        {
            for (int x = 0; x < myRoomData.mapSize.x; x++)
            {
                currentVec3.distanceToInterest[counter] = GetNormal(currentGrid.finalGrid, new Vector2Int(x, y));
                counter++;
            }
        }

        currentBlurVec3 = currentVec3;

        // Each lerp result is stored back into lastVec3, so the smoothing builds up across calls.
        for (int i = 0; i < currentBlurVec3.distanceToInterest.Length; i++)
        {
            currentBlurVec3.distanceToInterest[i] = Vector3.Lerp(lastVec3.distanceToInterest[i], currentBlurVec3.distanceToInterest[i], latency);
            colorsGrid[i] = new Color(currentBlurVec3.distanceToInterest[i].x, currentBlurVec3.distanceToInterest[i].y, currentBlurVec3.distanceToInterest[i].z, 1f);
            lastVec3.distanceToInterest[i] = currentBlurVec3.distanceToInterest[i];
        }

        // Destroys the texture from the previous call before making a new one, so textures don't
        // pile up with each update.
        DestroyImmediate(myRoomData.gridNanoRenderer.material.GetTexture(MainTex));
        // RGBAHalf keeps float channels, so negative slopes in x and y survive the upload.
        Texture2D texture = new Texture2D(myRoomData.mapSize.x, myRoomData.mapSize.y, TextureFormat.RGBAHalf, false);
        texture.SetPixels(colorsGrid);
        texture.Apply(false);
        myRoomData.gridNanoRenderer.material.SetTexture(MainTex, texture);
    }

    /// <summary> Get the normal of a given position on a grid </summary>
    private Vector3 GetNormal(Grid<float> grid, Vector2Int pos)
    {
        // Takes differences between opposite neighbours along each axis, and the clamp keeps each
        // slope in -1..1.
        float fA = grid.Get(pos.x - 1, pos.y);
        float fB = grid.Get(pos.x + 1, pos.y);
        float fC = grid.Get(pos.x, pos.y - 1);
        float fD = grid.Get(pos.x, pos.y + 1);
        float x = Mathf.Clamp(fA - fB, -1, 1);
        float y = Mathf.Clamp(fC - fD, -1, 1);
        float distToInterest = grid.Get(pos.x, pos.y);

        // z falls linearly with distance: 0 gives 1, 30 gives 0.7, and 100 or more gives 0.
        return new Vector3(x, y, Mathf.Min(distToInterest, 100) * -0.01f + 1);
    }

    /// <summary>
    /// Averages a cell with its four neighbours, each weighted 0.2.
    /// </summary>
    private Vector3 BlurIteration(Grid<Vector3> grid, Vector2Int pos)
    {
        Vector3 up = grid.Get(pos.x - 1, pos.y);
        Vector3 down = grid.Get(pos.x + 1, pos.y);
        Vector3 right = grid.Get(pos.x, pos.y - 1);
        Vector3 left = grid.Get(pos.x, pos.y + 1);
        Vector3 cur = grid.Get(pos.x, pos.y);

        return (up + down + right + left + cur) * 0.2f;
    }

    /// <summary>
    /// Overwrites the z of a stored smoothed value, which the next UpdateGridTexture lerps from.
    /// </summary>
    private void WriteValue(int index, float value)
    {
        lastVec3.distanceToInterest[index].z = value;
    }
}
