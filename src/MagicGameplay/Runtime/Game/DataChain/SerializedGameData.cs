/*
 * Abstract Odin-serialized ScriptableObject base for game data. It returns itself through Me and
 * makes Odin serialize it in binary format; the isPlayer argument is ignored, so the player and
 * the editor use the same format.
 */
using System;
using Magic.Packages.MagicLoading.Runtime.Loading;
using Magic.Packages.MagicLoading.Runtime.Loading.Data;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using UnityEngine;
using Object = UnityEngine.Object;

public abstract class SerializedGameData : SerializedScriptableObject, IGameData, IOverridesSerializationFormat
{
    public Object Me()
    {
        return this;
    }

    DataFormat IOverridesSerializationFormat.GetFormatToSerializeAs(bool isPlayer)
    {
        return DataFormat.Binary;
    }
}
