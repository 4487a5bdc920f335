/*
 * Holds one public static list of sprites. GetAllPossibleIcons gives the names of its non-null
 * sprites. GetAllPossibleIconsAsset gives a copy of the list, nulls included.
 */
using System.Collections.Generic;
using UnityEngine;

// The icons that data can choose from
public static class IconHandler
{
    public static List<Sprite> allIcons = new List<Sprite>();

    public static List<string> GetAllPossibleIcons()
    {
        List<string> names = new List<string>();
        foreach (Sprite icon in allIcons)
        {
            if (icon != null)
            {
                names.Add(icon.name);
            }
        }
        return names;
    }

    public static List<Sprite> GetAllPossibleIconsAsset()
    {
        return new List<Sprite>(allIcons);
    }
}
