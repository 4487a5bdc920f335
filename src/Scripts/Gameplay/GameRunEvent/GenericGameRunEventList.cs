/*
 * Singleton asset holding one shared list of strings.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Magic.Gameplay.GameRunEvents
{
    public class GenericGameRunEventList : SingletonSerializedScriptableObject<GenericGameRunEventList> 
    {
        public List<string> all = new List<string>();
    }
}
