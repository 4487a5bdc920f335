/*
 * Serializable array of ability flags that ApplyAbilitySet reads by position.
 */
using UnityEngine;

[System.Serializable]
public class AbilitySetEdition<AbilitySet>
{
    [SerializeField]
    public bool[] allValues;
}
