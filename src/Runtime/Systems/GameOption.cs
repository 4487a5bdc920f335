/*
 * Reads and writes the player's option settings held in the system save data, and pushes them to
 * Unity, Rewired, the localization manager and the audio VCAs. LoadAllOptions applies everything
 * from the save, in this order: vsync, resolution, volumes, text language, then control bindings.
 * The Set and Save methods change only the in-memory option data, except SetNewLanguage and
 * SetNewAudioLanguage, which also write the save right away. SaveControlMapping keeps each
 * player's keyboard assignment separately, in PlayerPrefs.
 */
using System.Collections.Generic;
using System.Linq;
using Rewired;
using I2.Loc;
using UnityEngine;
using Magic.Globals;
using Magic.GlobalSettings;
using Magic.Helpers;
using CYVATRA.Sound;
using Magic.Loading;
using Magic;

public static class GameOption
{
    public enum ControlType
    {
        JoypadAndKeyboard,
        OnlyJoypad,
        OnlyKeyboard
    }

    public enum AudioLanguage
    {
        English, Chinese
    }

    public static AudioLanguage audioLanguage;

    /// <summary>
    /// Updates only the stored resolution; SetNewResolution is what changes the screen.
    /// </summary>
    public static void SaveResolution(int newResW, int newResH, bool fullScreen)
    {
        SaveManager.GetSystemSavedData().GetOptionData.resolutionW = newResW;
        SaveManager.GetSystemSavedData().GetOptionData.resolutionH = newResH;
        SaveManager.GetSystemSavedData().GetOptionData.fullScreen = fullScreen;
    }

    public static void SaveVSync(bool vSync)
    {
        SaveManager.GetSystemSavedData().GetOptionData.vSync = vSync;
    }

    /// <summary>
    /// Saved maps all come from player 0 and are re-added to player 0, each with controller id 0.
    /// </summary>
    public static void LoadBindingsFromSave()
    {
        List<(ControllerType, string)> controllerType = SaveManager.GetSystemSavedData().GetOptionData.bindings;
        if (controllerType != null && controllerType.Count > 0)
        {
            foreach (var bind in controllerType)
            {
                ReInput.players.GetPlayer(0).controllers.maps.AddMapFromXml(bind.Item1, 0, bind.Item2);
            }
        }

        // Entry i holds the device GUID string of player i's first joystick, or an empty string if
        // that player had none. An empty entry never matches a GUID, so that player keeps its
        // current joysticks.
        List<string> controllerIDs = SaveManager.GetSystemSavedData().GetOptionData.playerControllerID;
        try
        {
            if (controllerIDs != null && controllerIDs.Count > 0)
            {
                for (int i = 0; i < controllerIDs.Count; i++)
                {
                    if (ReInput.players.GetPlayer(i) != null)
                    {
                        for (int j = 0; j < ReInput.controllers.joystickCount; j++)
                        {
                            // On a match, all of the player's joysticks are removed first, so the
                            // saved device becomes its only one. The true argument also takes that
                            // device away from any other player holding it.
                            if (ReInput.controllers.Joysticks[j].deviceInstanceGuid.ToString() == controllerIDs[i])
                            {
                                while (ReInput.players.GetPlayer(i).controllers.joystickCount > 0)
                                {
                                    ReInput.players.GetPlayer(i).controllers.RemoveController(ReInput.players.GetPlayer(i).controllers.Joysticks[0]);
                                }
                                ReInput.players.GetPlayer(i).controllers.AddController(ReInput.controllers.Joysticks[j], true);
                                break;
                            }
                        }
                    }
                }
            }
        }
        catch (System.Exception exc)
        {
            // A failure while reassigning skips the remaining players, but the maps added above
            // stay in place.
            MagicDebug.DebugLogException(exc);
        }
    }

    public static void SetBindingsInSave()
    {
        // true limits the save data to user-assignable maps. Each map is stored as its controller
        // type plus its XML, the form that AddMapFromXml reads back.
        var playerData = ReInput.players.GetPlayer(0).GetSaveData(true);
        List<(ControllerType, string)> controllerMapSaveDatas = new List<(ControllerType, string)>();
        foreach (var map in playerData.AllControllerMapSaveData)
        {
            controllerMapSaveDatas.Add((map.controllerType, map.map.ToXmlString()));
        }
        SaveManager.GetSystemSavedData().GetOptionData.bindings = controllerMapSaveDatas;
        // The list is rebuilt with one entry per player, in player order, so its index lines up
        // with the player index used when loading.
        SaveManager.GetSystemSavedData().GetOptionData.playerControllerID = new List<string>();
        for (int i = 0; i < ReInput.players.playerCount; i++)
        {
            string idString = "";
            if (ReInput.players.GetPlayer(i) != null && ReInput.players.GetPlayer(i).controllers.joystickCount > 0)
            {
                idString = ReInput.players.GetPlayer(i).controllers.Joysticks[0].deviceInstanceGuid.ToString();
            }
            SaveManager.GetSystemSavedData().GetOptionData.playerControllerID.Add(idString);
        }
    }

    public static void SaveVibration(bool vibration)
    {
        SaveManager.GetSystemSavedData().GetOptionData.vibration = vibration;
    }

    public static void LoadAllOptions()
    {
        SetVSync(SaveManager.GetSystemSavedData().GetOptionData.vSync);
        int width = SaveManager.GetSystemSavedData().GetOptionData.resolutionW;
        int height = SaveManager.GetSystemSavedData().GetOptionData.resolutionH;
        // A stored size of 0 in either dimension means no resolution has been chosen yet, so the
        // display's current size is kept unless it has to be capped.
        if (width != 0 && height != 0)
        {
            Screen.SetResolution(width, height, SaveManager.GetSystemSavedData().GetOptionData.fullScreen);
        }
        else if (GlobalGameSettings.Instance.limitResolution)
        {
            // Capping picks the listed resolution with the largest pixel count strictly below
            // maxResolutionValue. For example, with a cap of 2,100,000 and a 2560x1440 display
            // (3,686,400), 1920x1080 (2,073,600) beats 1280x720 (921,600). If nothing qualifies,
            // bestRes stays the current resolution.
            if (Screen.currentResolution.width * Screen.currentResolution.height > GlobalGameSettings.Instance.maxResolutionValue)
            {
                float maxPossibleResValue = 0;
                Resolution bestRes = Screen.currentResolution;
                for (int i = 0; i < Screen.resolutions.Length; i++)
                {
                    if (Screen.resolutions[i].width * Screen.resolutions[i].height < GlobalGameSettings.Instance.maxResolutionValue
                        && maxPossibleResValue < Screen.resolutions[i].width * Screen.resolutions[i].height)
                    {
                        maxPossibleResValue = Screen.resolutions[i].width * Screen.resolutions[i].height;
                        bestRes = Screen.resolutions[i];
                    }
                }
                // SetNewResolution also stores the choice, so the next load takes the saved-size
                // branch.
                SetNewResolution(bestRes.width, bestRes.height, SaveManager.GetSystemSavedData().GetOptionData.fullScreen);
            }
        }

        // Volumes and language are applied after the display settings, and bindings come last.
        InitVolumesToSaveValues();

        if (!string.IsNullOrEmpty(SaveManager.GetSystemSavedData().GetOptionData.textLanguage))
        {
            LocalizationManager.CurrentLanguage = SaveManager.GetSystemSavedData().GetOptionData.textLanguage;
        }

        LoadBindingsFromSave();
    }

    public static void SetNewResolution(int width, int height, bool fullscreen)
    {
        Screen.SetResolution(width, height, fullscreen);
        SaveResolution(width, height, fullscreen);
    }

    public static void SetVSync(bool vSync)
    {
        // 1 syncs to every vertical blank and 0 turns vsync off; the choice is also stored.
        QualitySettings.vSyncCount = vSync ? 1 : 0;
        SaveVSync(vSync);
    }

    public static Resolution[] GetAllPosibleResolutions()
    {
        var resolutionsList = Screen.resolutions;
        // When capping applies and the options may not list every resolution, entries whose pixel
        // count exceeds the cap are dropped. An entry exactly equal to the cap stays listed,
        // although LoadAllOptions would not pick it.
        if (GlobalGameSettings.Instance.limitResolution && !GlobalGameSettings.Instance.stillAllowAllResInOptions)
        {
            for (int i = 0; i < resolutionsList.Length; i++)
            {
                if (resolutionsList[i].width * resolutionsList[i].height > GlobalGameSettings.Instance.maxResolutionValue)
                {
                    List<Resolution> resolutions = resolutionsList.ToList<Resolution>();
                    resolutions.RemoveAt(i);
                    resolutionsList = resolutions.ToArray();
                    // Step back so that the element shifted into slot i is checked too.
                    i--;
                }
            }
        }
        return resolutionsList;
    }

    public static float GetGeneralVolume() => SaveManager.GetSystemSavedData().GetOptionData.generalVolume;

    public static bool GetVibration() => SaveManager.GetSystemSavedData().GetOptionData.vibration;

    public static float GetMusicVolume() => SaveManager.GetSystemSavedData().GetOptionData.musicVolume;

    public static float GetSFXVolume() => SaveManager.GetSystemSavedData().GetOptionData.SFXVolume;

    public static float GetVoiceVolume() => SaveManager.GetSystemSavedData().GetOptionData.voiceVolume;

    /// <summary>
    /// Each volume setter stores the value and applies it at once to its named VCA;
    /// InitVolumesToSaveValues pushes all four stored values the same way.
    /// </summary>
    public static void SetNewGeneralVolume(float newVolume)
    {
        SaveManager.GetSystemSavedData().GetOptionData.generalVolume = newVolume;
        MagicAudio.SetVCA("vca_master", newVolume);
    }

    public static void SetNewMusicVolume(float newVolume)
    {
        SaveManager.GetSystemSavedData().GetOptionData.musicVolume = newVolume;
        MagicAudio.SetVCA("vca_music", newVolume);
    }

    public static void SetNewSFXVolume(float newVolume)
    {
        SaveManager.GetSystemSavedData().GetOptionData.SFXVolume = newVolume;
        MagicAudio.SetVCA("vca_sfx", newVolume);
    }

    public static void SetNewVoiceVolume(float newVolume)
    {
        SaveManager.GetSystemSavedData().GetOptionData.voiceVolume = newVolume;
        MagicAudio.SetVCA("vca_dialog", newVolume);
    }

    public static void InitVolumesToSaveValues()
    {
        MagicAudio.SetVCA("vca_sfx", SaveManager.GetSystemSavedData().GetOptionData.SFXVolume);
        MagicAudio.SetVCA("vca_music", SaveManager.GetSystemSavedData().GetOptionData.musicVolume);
        MagicAudio.SetVCA("vca_dialog", SaveManager.GetSystemSavedData().GetOptionData.voiceVolume);
        MagicAudio.SetVCA("vca_master", SaveManager.GetSystemSavedData().GetOptionData.generalVolume);
    }

    /// <summary>
    /// Stores the language and saves immediately. LocalizationManager.CurrentLanguage is not
    /// changed here; LoadAllOptions applies it from the save.
    /// </summary>
    public static void SetNewLanguage(string newLang)
    {
        SaveManager.GetSystemSavedData().GetOptionData.textLanguage = newLang;
        SaveManager.SaveNormalSave();
    }

    /// <summary>
    /// Only the stored string changes; the audioLanguage field is left as it is.
    /// </summary>
    public static void SetNewAudioLanguage(string newLang)
    {
        SaveManager.GetSystemSavedData().GetOptionData.AudioLanguage = newLang;
        SaveManager.SaveNormalSave();
    }

    /// <summary>
    /// Writes keyboardPlayer1 to keyboardPlayer4 to PlayerPrefs: 1 when that player has a keyboard,
    /// 0 otherwise. Players past the fourth are not recorded, and a player that is null leaves its
    /// key untouched.
    /// </summary>
    public static void SaveControlMapping()
    {
        ReInput.PlayerHelper players = ReInput.players;
        if (players.Players.Count > 0)
        {
            Player firstPlayer = players.GetPlayer(0);
            if (firstPlayer != null)
                PlayerPrefs.SetInt("keyboardPlayer1", firstPlayer.controllers.hasKeyboard ? 1 : 0);
        }
        if (players.Players.Count > 1)
        {
            Player secondPlayer = players.GetPlayer(1);
            if (secondPlayer != null)
                PlayerPrefs.SetInt("keyboardPlayer2", secondPlayer.controllers.hasKeyboard ? 1 : 0);
        }
        if (players.Players.Count > 2)
        {
            Player secondPlayer = players.GetPlayer(2);
            if (secondPlayer != null)
                PlayerPrefs.SetInt("keyboardPlayer3", secondPlayer.controllers.hasKeyboard ? 1 : 0);
        }
        if (players.Players.Count > 3)
        {
            Player secondPlayer = players.GetPlayer(3);
            if (secondPlayer != null)
                PlayerPrefs.SetInt("keyboardPlayer4", secondPlayer.controllers.hasKeyboard ? 1 : 0);
        }
        // Flushes PlayerPrefs to disk.
        PlayerPrefs.Save();
    }

}
