/*
 * Abstract ScriptableObject base for game data. It keeps a serialized list of MagicAsset
 * dependencies, returns itself through Me, and reports false for automatic dependency gathering
 * unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using Magic.Packages.MagicLoading.Runtime.Loading;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class GameData : ScriptableObject, IGameData
{
    [SerializeField] public List<MagicAsset> MagicAssetsDependencies = new List<MagicAsset>();

    public Object Me()
    {
        return this;
    }

    public virtual bool ShouldAutoGetMagicAssetsDependencies
    {
        get { return false; }
    }
}
