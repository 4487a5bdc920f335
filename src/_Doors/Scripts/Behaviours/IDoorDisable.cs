using Magic.RoomEditor;

// An object standing in a door: put away while the door is walled, back when it opens
public interface IDoorDisable
{
    void DisableInDoor(RoomData roomData, bool isSecret = false);
    void EnableInDoor(RoomData roomData);
}
