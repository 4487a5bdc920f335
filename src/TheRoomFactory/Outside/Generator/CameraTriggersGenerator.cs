/*
 * Room generator whose Generate step does nothing.
 */
using Magic.RoomEditor;
using UnityEngine;

public class CameraTriggersGenerator : RoomGenerator
{
    public override void Generate(RoomData data, EditorRoomData roomData)
    {
    }
}
