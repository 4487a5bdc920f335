/*
 * A singleton asset that holds the names of controller tags, plus marker attributes for fields
 * holding one tag or a list of tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Magic.Helpers;
using Magic.RuntimeScriptMachine;
using UnityEngine;
using UnityEngine.Events;
using Object = UnityEngine.Object;

/// <summary>
/// Contains the list of all the Controllers Tag that can be used
/// </summary>
[CreateAssetMenu(menuName = "Magic/Gameplay/Tags/" + nameof(ControllerTags))]
public class ControllerTags : SingletonScriptableObject<ControllerTags>
{
    public List<string> tagsList;

    /// <summary>
    /// Appends tagName only when it is not already listed, so repeated calls leave the list
    /// unchanged.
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
public class ControllerTagsAttribute : Attribute
{
    public ControllerTagsAttribute()
    {

    }
}
public class ControllerTagsListAttribute : Attribute
{
    public ControllerTagsListAttribute()
    {

    }
}
