/*
 * Marker attribute with no data, placed on lists of generic event ids.
 */
using UnityEngine;
namespace Magic.Gameplay.GameRunEvents
{
    public class GenericGameRunEventAttribute : PropertyAttribute
    {
        public GenericGameRunEventAttribute() { }
    }
}
