/*
 * Serializable in-game description of a flag: an icon plus I2 localization term keys. The name and
 * description are translated through LocalizationManager each time they are read; the additional
 * descriptions are exposed only as keys.
 */
using System;
using Magic.Helpers;
using UnityEngine;

[Serializable]
public class FlagInGameDescription
{
    public Sprite inGameIcon;

    [I2Term]
    public string inGameName;

    [I2Term]
    public string inGameDescription;

    [I2Term]
    public string[] additionalInGameDescription;

    public string TranslatedInGameName => I2.Loc.LocalizationManager.GetTermTranslation(inGameName);
    public string TranslatedInGameDescription => I2.Loc.LocalizationManager.GetTermTranslation(inGameDescription);
}
