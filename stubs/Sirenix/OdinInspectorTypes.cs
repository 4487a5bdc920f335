// Stand-in for Sirenix Odin Inspector's serialized bases and dropdown lists (Sirenix.OdinInspector, not rebuilt).
using System.Collections.Generic;
using UnityEngine;

namespace Sirenix.OdinInspector
{
    // The stand-in engine copies [OdinSerialize] fields itself, so these bases only add Odin's callback hooks.
    public abstract class SerializedMonoBehaviour : MonoBehaviour
    {
    }

    public abstract class SerializedScriptableObject : ScriptableObject, ISerializationCallbackReceiver
    {
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            OnAfterDeserialize();
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            OnBeforeSerialize();
        }

        protected virtual void OnAfterDeserialize()
        {
        }

        protected virtual void OnBeforeSerialize()
        {
        }
    }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public override string ToString()
        {
            return Text ?? (Value == null ? "" : Value.ToString());
        }
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
    }
}
