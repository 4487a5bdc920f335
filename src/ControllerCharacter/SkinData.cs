/*
 * Describes a skin's colors and material names, and keeps a static cache of skin materials keyed
 * by the skin name joined with a material name. GetSkin builds the key, calls LoadSkin on a miss,
 * then returns the cached material or null. Unload drops both of a skin's keys, and UnloadAll
 * empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Magic.Helpers;
using UnityEngine;
using UnityEngine.AddressableAssets;

[Serializable]
public class SkinData
{
    public string Name;
    public Color skinColor;
    public Color clothColor = Color.white;

    [Magic.Helpers.AssetBundle]
    public string skinMatBundleName;
    public string materialName;
    public string materialUIName;
}

public static class LoadedSkins
{

    public static Dictionary<string, Material> allData = new Dictionary<string, Material>();

    public static void LoadSkin(string skinMatBundleName, string materialName, string dictionnaryName)
    {

    }

    public static void Unload(SkinData toUnload)
    {
        if (toUnload != null)
        {
            // Keys are Name + "_" + material name: Name "Red" with materialName "Body" gives
            // "Red_Body". The UI material gets its own key.
            string curKey = toUnload.Name + "_" + toUnload.materialName;
            if (allData.ContainsKey(curKey))
            {
                allData.Remove(curKey);
            }

            curKey = toUnload.Name + "_" + toUnload.materialUIName;
            if (allData.ContainsKey(curKey))
            {
                allData.Remove(curKey);
            }
        }
    }

    public static Material GetSkin(SkinData skinData, bool uiMaterial = false)
    {
        if (skinData == null)
        {
            MagicDebug.DebugLogError("skinData null");
            return null;
        }

        // No bundle name means no skin material: this returns null without logging, unlike a null
        // skinData.
        if (string.IsNullOrEmpty(skinData.skinMatBundleName))
        {
            return null;
        }

        if (allData == null)
        {
            allData = new Dictionary<string, Material>();
        }

        try
        {
            string curKey = skinData.Name + "_" + (uiMaterial ? skinData.materialUIName : skinData.materialName);
            if (!allData.ContainsKey(curKey))
            {
                LoadSkin(skinData.skinMatBundleName, uiMaterial ? skinData.materialUIName : skinData.materialName, curKey);
            }

            // The key is checked again after LoadSkin, and null is returned if it is still absent.
            if (allData.ContainsKey(curKey))
            {
                return allData[curKey];
            }

            return null;
        }
        catch (Exception e)
        {
            MagicDebug.DebugLogError("Cannot find Skin " + skinData.Name);
            MagicDebug.DebugLogException(e);
        }

        return null;
    }

    public static void UnloadAll()
    {
        allData.Clear();
    }
}
