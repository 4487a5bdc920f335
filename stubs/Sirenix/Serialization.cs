// Stand-in for Sirenix Odin Serializer (Sirenix.Serialization, not rebuilt).
using System;
using UnityEngine;

namespace Sirenix.Serialization
{
    public class OdinSerializeAttribute : Attribute
    {
    }

    public enum DataFormat
    {
        Binary = 0
    }

    public interface IOverridesSerializationFormat
    {
        DataFormat GetFormatToSerializeAs(bool isPlayer);
    }

    // Nothing is written to bytes here: the stand-in engine copies [OdinSerialize] fields directly.
    [Serializable]
    public struct SerializationData
    {
    }

    public interface ISupportsPrefabSerialization
    {
        SerializationData SerializationData { get; set; }
    }

    public sealed class SerializationContext
    {
    }

    public sealed class DeserializationContext
    {
    }

    public static class UnitySerializationUtility
    {
        // The object's fields already hold their values in the stand-in, so both directions leave them as they are.
        public static void SerializeUnityObject(UnityEngine.Object unityObject, ref SerializationData data, bool serializeUnityFields = false, SerializationContext context = null)
        {
        }

        public static void DeserializeUnityObject(UnityEngine.Object unityObject, ref SerializationData data, DeserializationContext context = null)
        {
        }
    }
}

// Files import it but take no type from it; a namespace is seen from another assembly only through a type in it.
namespace Sirenix.Utilities
{
    internal static class NamespaceMarker
    {
    }
}
