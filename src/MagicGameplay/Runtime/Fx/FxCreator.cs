/*
 * Singleton settings asset holding prefab and game-action paths, a name that is not saved, and an
 * empty virtual CreateAssets hook.
 */
using System;
using UnityEngine;

public class FxCreator : SingletonScriptableObject<FxCreator>
{
    public string prefabPath;
    public string gameActionsPath;

    [NonSerialized] [Space] public string newFxName;

    public virtual void CreateAssets()
    {
    }
}
