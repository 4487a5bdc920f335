/*
 * Writes a room's "space" value under the controller into an FMOD global parameter, checking once
 * per fixed update.
 */
using UnityEngine;

public class SetSpaceSoundFmodBehavior : MagicBehavior, IOnFixedUpdate
{
    [FMODUnity.ParamRef]
    public string spaceParameterName;

    public ControllerMovement move;
    public RoomChangeDetector roomChange;


    DebugUIDataStruc toDebugString = new DebugUIDataStruc();
    Vector2Int CachedPos;
    Vector2Int pos;

    protected override void LinkAllDependencies()
    {
        // Missing references are filled from the controller's children.
        if (move == null)
        {
            move = controller.GetComponentInChildren<ControllerMovement>();
        }
        if (roomChange == null)
        {
            roomChange = controller.GetComponentInChildren<RoomChangeDetector>();
        }
    }

    private void OnEnable()
    {
    }

    public void OnFixedUpdate()
    {
        pos = roomChange.myRoom.WorldToCell(move.GetControllerBottom());
        // The room is only queried when the cell changes; CachedPos starts at (0,0), so a start in
        // cell (0,0) is not looked up until the controller moves.
        if (pos != CachedPos)
        {
            var space = roomChange.myRoom.GetSpaceAtCoords(pos.x, pos.y);
            // Zero or negative space leaves the previous global value in place, though the debug
            // text still shows it.
            if(space > 0)
                MagicAudio.SetGlobalParameterValue(spaceParameterName, space);
            toDebugString.value = space + "";
            CachedPos = pos;            
        }
    }
}
