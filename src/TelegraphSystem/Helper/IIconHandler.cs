using System.Collections.Generic;
using UnityEngine;

// Data that shows an icon chosen among the game's icons
public interface IIconHandler
{
    string IconPath { get; }
    List<string> GetAllPossibleIcons();
    List<Sprite> GetAllPossibleIconsAsset();
    Sprite LoadIcon();
}
