// Stand-in for FMOD for Unity's RuntimeManager, RuntimeUtils and inspector attributes (Firelight Technologies).
using System;
using FMOD.Studio;
using UnityEngine;

namespace FMODUnity
{
    public static class RuntimeManager
    {
        // Events play on the master bus: routing lives in the FMOD Studio project, which is not here.
        public static EventInstance CreateInstance(string path)
        {
            return EventInstance.Create(path, "bus:/");
        }

        /// <summary>
        /// This stub gives a default handle, unlike FMOD for Unity, which returns the live Studio
        /// system.
        /// </summary>
        public static FMOD.Studio.System StudioSystem => default;

        /// <summary>
        /// Builds a bus for any path; FMOD for Unity throws when no such bus is loaded. GetVCA
        /// below does the same.
        /// </summary>
        public static Bus GetBus(string path)
        {
            return new Bus { path = path };
        }

        public static VCA GetVCA(string path)
        {
            return new VCA { path = path };
        }

        // The instance follows the object until the object is destroyed
        public static void AttachInstanceToGameObject(EventInstance instance, Transform transform, Rigidbody2D rigidBody2D)
        {
            instance.Follow(last => transform ? RuntimeUtils.To3DAttributes(transform, rigidBody2D) : last);
        }
    }

    public static class RuntimeUtils
    {
        public static FMOD.VECTOR ToFMODVector(this Vector3 vec)
        {
            return new FMOD.VECTOR { x = vec.x, y = vec.y, z = vec.z };
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(this Vector3 pos)
        {
            return new FMOD.ATTRIBUTES_3D { position = pos.ToFMODVector() };
        }

        public static FMOD.ATTRIBUTES_3D To3DAttributes(Transform transform, Rigidbody2D rigidbody = null)
        {
            FMOD.ATTRIBUTES_3D attributes = transform.position.To3DAttributes();
            if (rigidbody)
            {
                attributes.velocity = ((Vector3)rigidbody.velocity).ToFMODVector();
            }
            return attributes;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ParamRefAttribute : PropertyAttribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class BankRefAttribute : PropertyAttribute
    {
    }
}
