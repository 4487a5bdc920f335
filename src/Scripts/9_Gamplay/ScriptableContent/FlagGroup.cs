/*
 * A GameData asset that holds nothing but a list of flags.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlagGroup : GameData
{
    public List<Flag> allFlags = new List<Flag>();
}
