using UnityEngine;

namespace Magic.RoomEditor
{
    // The icon that an object shows on the map, shown while the component is enabled
    public class MapIconOwner : MonoBehaviour
    {
        public Sprite icon;

        public void Display()
        {
            enabled = true;
        }

        public void Hide()
        {
            enabled = false;
        }
    }
}
