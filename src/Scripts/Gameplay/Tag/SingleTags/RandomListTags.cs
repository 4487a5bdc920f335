/*
 * A singleton asset that holds the names of random list tags, plus marker attributes for a single
 * tag and for a tag list.
 */
using System;
using System.Collections.Generic;
using Magic.Helpers;
using Magic.RuntimeScriptMachine;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

/// <summary>
/// Contains the list of allt he RandomList Tags that can be used
/// </summary>
[CreateAssetMenu(menuName = "Magic/Gameplay/Tags/" + nameof(RandomListTags))]
public class RandomListTags : SingletonScriptableObject<RandomListTags>
{
    public List<string> tagsList;

    /// <summary>
    /// Ignores a name already in the list, so this method never adds a second copy.
    /// </summary>
    public static void AddNewTag(string tagName)
    {
        if(Instance.tagsList.Contains(tagName))
        {
            return;
        }

        Instance.tagsList.Add(tagName);
    }
}
public class RandomListTagsAttribute : Attribute { public RandomListTagsAttribute() { } }
public class RandomListTagsListAttribute : Attribute { public RandomListTagsListAttribute() { } }
