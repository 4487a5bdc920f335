// Stand-in for UnityEngine.VFX (Unity's Visual Effect Graph, not rebuilt): an effect keeps its exposed values; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine.VFX
{
    public struct VFXExposedProperty
    {
        public string name;
        public Type type;
    }

    public class VisualEffectAsset : Object
    {
        internal readonly List<(VFXExposedProperty property, object value)> exposed = new List<(VFXExposedProperty, object)>();

        // Outside Unity's runtime names: what the graph asset would expose, declared in code.
        public void Expose(string name, object defaultValue)
        {
            exposed.Add((new VFXExposedProperty { name = name, type = defaultValue.GetType() }, defaultValue));
        }

        public void GetExposedProperties(List<VFXExposedProperty> exposedProperties)
        {
            exposedProperties.Clear();
            exposed.ForEach(e => exposedProperties.Add(e.property));
        }
    }

    public class VisualEffect : Behaviour
    {
        readonly Dictionary<int, object> values = new Dictionary<int, object>();
        VisualEffectAsset asset;

        public VisualEffectAsset visualEffectAsset
        {
            get => asset;
            set
            {
                asset = value;
                values.Clear();
                value?.exposed.ForEach(e => values[Shader.PropertyToID(e.property.name)] = e.value);
            }
        }

        /// <summary>
        /// Play, Stop and SendEvent do nothing here, whereas in Unity they start, stop and trigger
        /// events in the running effect.
        /// </summary>
        public void Play()
        {
        }

        public void Stop()
        {
        }

        public void SendEvent(string eventName)
        {
        }

        bool Has<T>(int id) => values.TryGetValue(id, out object v) && v is T;
        T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;

        public bool HasFloat(int nameID) => Has<float>(nameID);
        public float GetFloat(int nameID) => Get<float>(nameID);
        /// <summary>
        /// The setters store any ID, so a Has check then turns true even for a name the asset never
        /// exposed, whereas Unity sets only exposed properties.
        /// </summary>
        public void SetFloat(int nameID, float f) => values[nameID] = f;
        public bool HasInt(int nameID) => Has<int>(nameID);
        public void SetInt(int nameID, int i) => values[nameID] = i;
        public bool HasInt(string name) => HasInt(Shader.PropertyToID(name));
        public void SetInt(string name, int i) => SetInt(Shader.PropertyToID(name), i);
        public bool HasVector2(int nameID) => Has<Vector2>(nameID);
        public Vector2 GetVector2(int nameID) => Get<Vector2>(nameID);
        public bool HasVector3(int nameID) => Has<Vector3>(nameID);
        public Vector3 GetVector3(int nameID) => Get<Vector3>(nameID);
        public void SetVector3(int nameID, Vector3 v) => values[nameID] = v;
        public bool HasTexture(int nameID) => Has<Texture>(nameID);
        public Texture GetTexture(int nameID) => Get<Texture>(nameID);
        public void SetTexture(int nameID, Texture t) => values[nameID] = t;
    }
}
