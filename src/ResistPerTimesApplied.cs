/*
 * Serializable int-to-float dictionary; StatusResistBehaviour reads resist percentages from it,
 * keyed by its proc count.
 */
using Magic.Helpers;
using UnityEngine;

[System.Serializable]
public class ResistPerTimesApplied : UnitySerializedDictionary<int, float>
{
    
}
