/*
 * Keeps the system save, which holds the option data, and the multi-slot game data save as static
 * objects for the whole program, reachable through their getters. SaveNormalSave gathers state
 * into the game save: it first asks each scene MonoBehaviour that implements ISaved to fill its
 * data, and only then calls OnBeforeSave on the slots.
 */
using System;
using System.Collections.Generic;
using Rewired;

// The game's saves kept in memory: the system save (options) and the game data save the managers fill
public static class SaveManager
{
    [Serializable]
    public class OptionData
    {
        public int resolutionW;
        public int resolutionH;
        public bool fullScreen = true;
        public bool vSync = true;
        public bool vibration = true;
        public float generalVolume = 1f;
        public float musicVolume = 1f;
        public float SFXVolume = 1f;
        public float voiceVolume = 1f;
        public string textLanguage = "";
        public string AudioLanguage = "";
        public List<(ControllerType, string)> bindings = new List<(ControllerType, string)>();
        public List<string> playerControllerID = new List<string>();
    }

    [Serializable]
    public class SystemSavedData
    {
        /// <summary>
        /// Private and reached only through GetOptionData, which returns this same object each
        /// time.
        /// </summary>
        private OptionData optionData = new OptionData();

        public OptionData GetOptionData => optionData;
    }

    private static SystemSavedData systemSavedData = new SystemSavedData();
    private static MultiSlotSavedData allSavedData = new MultiSlotSavedData();

    public static SystemSavedData GetSystemSavedData()
    {
        return systemSavedData;
    }

    public static MultiSlotSavedData GetAllSavedData()
    {
        return allSavedData;
    }

    // The managers of the scene write their state into the game data save
    public static void SaveNormalSave()
    {
        // FindObjectsOfType without arguments skips inactive objects, so a saver on an inactive
        // object fills nothing.
        foreach (UnityEngine.MonoBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>())
        {
            (behaviour as ISaved)?.FillDataToSave();
        }
        // Runs after every saver has filled its data, so the slots see the latest state.
        allSavedData.OnBeforeSave();
    }
}
