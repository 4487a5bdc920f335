/*
 * Attaches a GridRendering to each room's grid renderer and refreshes the textures of the rooms
 * that GridManager reports as updated. Initialiaze builds the components and a map from room to
 * renderer. FixedUpdate then runs only while active is set, and it updates only those rooms whose
 * renderer is visible, so off-screen rooms keep their last texture.
 */
using Magic.NanoSystem;
using Magic.RoomEditor;
using System.Collections.Generic;
using UnityEngine;

public class GridRenderingManager : SingletonMagic<GridRenderingManager>
{
    public bool active;
    public float mul;
    public float bias;

    public List<RoomData> updatedRooms;
    Dictionary<RoomData, GridRendering> gridRenderings;

    public void Initialiaze()
    {
        gridRenderings = new Dictionary<RoomData, GridRendering>();

        updatedRooms = GridManager.singleton.UpdatedRooms;

        for (int i = 0; i < RoomHandler.roomList.Count; i++)
        {
            GridRendering newGridRenderer = RoomHandler.roomList[i].gridNanoRenderer.gameObject.AddComponent<GridRendering>();

            newGridRenderer.Initiliaze(RoomHandler.roomList[i]);

            gridRenderings.Add(RoomHandler.roomList[i], newGridRenderer);
        }
    }

    public void FixedUpdate()
    {
        if (!active) return;

        // Taken again on every FixedUpdate, so the list always comes straight from GridManager.
        updatedRooms = GridManager.singleton.UpdatedRooms;

        for (int i = 0; i < updatedRooms.Count; i++)
        {
            if (updatedRooms[i].gridNanoRenderer && updatedRooms[i].gridNanoRenderer.isVisible)
            {
                var grid = updatedRooms[i].gridNanoRenderer.GetComponent<GridRendering>();
                // grid was read before Initialiaze ran, so this room's texture first updates on a
                // later FixedUpdate, not on this one.
                if (grid == null)
                {
                    Initialiaze();
                }
                if (grid != null)
                {
                    grid.UpdateGridTexture();
                }
            }
        }
    }

    public void AddValue(Vector2 position, float value)
    {
        RoomData roomData = RoomHandler.GetRoomFromPosition(position, null);

        Vector2Int cellPos = roomData.WorldToCell(position);
    }
}
