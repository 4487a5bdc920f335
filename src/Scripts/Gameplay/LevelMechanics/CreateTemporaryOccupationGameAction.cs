/*
 * A game action that registers a temporary grid occupation of the set type, size and duration at
 * the caller's controller position.
 */
using UnityEngine;

public class CreateTemporaryOccupationGameAction : GameAction
{
    public GridOccupationBehavior.Type occupationType;

    public Vector2 size = Vector2.one;
    public Vector2 offset;
    public float duration = -1f;

    public override void Action(MonoBehaviour actionCaller)
    {
        if (!(actionCaller is MagicBehavior))
            return;

        Vector3 pos = (actionCaller as MagicBehavior).controller.Transform.position;
        var room = Magic.RoomEditor.RoomHandler.GetRoomFromPosition(pos);
        if (room)
        {
            // The offset is multiplied by the room's tile size, so it is given in tiles; callers
            // outside any room do nothing.
            SingletonMagic<TemporaryGridOccupationManager>.singleton.Register((Vector2)pos + offset * room.tileSize, room, size, duration, occupationType);
        }
    }
}
