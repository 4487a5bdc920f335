using UnityEngine;

namespace Magic.RoomEditor
{
    // A room of the level
    public class RoomData : MonoBehaviour
    {
    }
}
