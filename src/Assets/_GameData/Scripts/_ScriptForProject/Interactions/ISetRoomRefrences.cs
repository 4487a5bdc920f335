using Magic.RoomEditor;

// An object placed in a door, told which rooms and doors it stands between
public interface ISetRoomRefrences
{
    void SetRoomDataReferences(RoomData room, RoomData.DoorDataAndPrefab door);
    void SetOtherDoorReference(RoomData otherRoom, RoomData.DoorDataAndPrefab otherDoor);
}
