// Stand-in for the copy that UnityEngine's Object.Instantiate makes through Unity's serializer (Unity engine, not rebuilt).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly StubAssembly = typeof(Object).Assembly;
        static readonly HashSet<Type> CoreTypes = new HashSet<Type>
        {
            typeof(object), typeof(ValueType), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(Transform), typeof(GameObject), typeof(ScriptableObject)
        };
        static readonly HashSet<string> SerializeAttributes = new HashSet<string> { "SerializeField", "SerializeReference", "OdinSerializeAttribute" };
        static readonly Dictionary<Type, List<FieldInfo>> copiedFields = new Dictionary<Type, List<FieldInfo>>();

        internal static object Create(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (Exception e) when (e is MissingMethodException || e is TargetInvocationException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        internal static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject root = original as GameObject ?? (original as Component)?.gameObject;
            if (root == null)
            {
                var copy = (Object)Create(original.GetType());
                map[original] = copy;
                (original as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(original, copy, original.GetType(), map);
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so)
                {
                    EngineLoop.Register(so);
                }
                return copy;
            }
            var pairs = new List<(Component source, Component copy)>();
            GameObject copyRoot = CopyTree(root, map, pairs);
            foreach (var (source, _) in pairs)
            {
                (source as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            }
            foreach (var (source, copy) in pairs)
            {
                CopyFields(source, copy, source.GetType(), map);
                if (source is Behaviour b)
                {
                    ((Behaviour)copy).SetEnabledSilently(b.enabled);
                }
            }
            foreach (var (_, copy) in pairs)
            {
                (copy as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            copyRoot.name = root.name + "(Clone)";
            if (parent == null && !setPose)
            {
                setPose = true;
                position = root.transform.position;
                rotation = root.transform.rotation;
            }
            if (parent != null)
            {
                copyRoot.transform.AttachTo(parent);
                copyRoot.sceneName = parent.gameObject.sceneName;
            }
            if (setPose)
            {
                copyRoot.transform.position = position;
                copyRoot.transform.rotation = rotation;
            }
            foreach (var (_, copy) in pairs)
            {
                if (copy is Transform t)
                {
                    EngineLoop.Register(t.gameObject);
                }
                EngineLoop.Register(copy);
            }
            if (copyRoot.activeInHierarchy)
            {
                EngineLoop.Activate(copyRoot);
            }
            return original is Component c ? (Object)map[c] : copyRoot;
        }

        static GameObject CopyTree(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var copy = new GameObject(source.name, source.transform.GetType(), false);
            copy.SetActiveSilently(source.activeSelf);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            Transform st = source.transform, ct = copy.transform;
            ct.localPosition = st.localPosition;
            ct.localRotation = st.localRotation;
            ct.localScale = st.localScale;
            foreach (Component c in source.components)
            {
                Component cc = c is Transform ? ct : (Component)Create(c.GetType());
                if (cc != ct)
                {
                    cc.gameObject = copy;
                    copy.components.Add(cc);
                }
                map[c] = cc;
                pairs.Add((c, cc));
            }
            foreach (Transform child in st.children)
            {
                CopyTree(child.gameObject, map, pairs).transform.AttachTo(ct);
            }
            return copy;
        }

        static void CopyFields(object source, object copy, Type type, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in FieldsOf(type))
            {
                f.SetValue(copy, CloneValue(f.GetValue(source), map));
            }
        }

        // Unity's serializer never leaves a serialized string, list, array or serializable class null on a new object
        internal static void FillSerializedDefaults(object obj, int depth = 0)
        {
            Type type = obj.GetType();
            // Nesting stops once depth passes 7, so eight levels get defaults, while Unity's
            // serializer goes ten levels deep.
            if (type.Assembly == StubAssembly || depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in FieldsOf(type))
            {
                Type ft = f.FieldType;
                object held = f.GetValue(obj);
                if (held != null && SerializableClass(ft))
                {
                    FillSerializedDefaults(held, depth + 1);
                }
                if (held != null || HasAttribute(f, "SerializeReference"))
                {
                    continue;
                }
                object value = null;
                if (ft == typeof(string))
                {
                    value = "";
                }
                else if (ft.IsArray && ft.GetArrayRank() == 1)
                {
                    value = Array.CreateInstance(ft.GetElementType(), 0);
                }
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                {
                    value = Activator.CreateInstance(ft);
                }
                else if (SerializableClass(ft) && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Create(ft);
                    FillSerializedDefaults(value, depth + 1);
                }
                if (value != null)
                {
                    f.SetValue(obj, value);
                }
            }
        }

        static bool SerializableClass(Type t) => t.IsClass && !t.IsAbstract && t.IsSerializable && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
            && t.Namespace?.StartsWith("System") != true;

        static bool HasAttribute(FieldInfo f, string name)
        {
            foreach (object a in f.GetCustomAttributes(true))
            {
                if (a.GetType().Name == name)
                {
                    return true;
                }
            }
            return false;
        }

        static List<FieldInfo> FieldsOf(Type type)
        {
            if (copiedFields.TryGetValue(type, out List<FieldInfo> fields))
            {
                return fields;
            }
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && !CoreTypes.Contains(t); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(Members))
                {
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType))
                    {
                        continue;
                    }
                    if ((f.Attributes & FieldAttributes.NotSerialized) == 0 && (t.Assembly == StubAssembly || (!f.IsInitOnly && (f.IsPublic || HasSerializeAttribute(f)))))
                    {
                        fields.Add(f);
                    }
                }
            }
            copiedFields[type] = fields;
            return fields;
        }

        static bool HasSerializeAttribute(FieldInfo f)
        {
            foreach (object a in f.GetCustomAttributes(true))
            {
                if (SerializeAttributes.Contains(a.GetType().Name))
                {
                    return true;
                }
            }
            return false;
        }

        static object CloneValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value is Type || value is Delegate)
            {
                return value is Delegate ? null : value;
            }
            if (map.TryGetValue(value, out object done))
            {
                return done;
            }
            if (value is Object)
            {
                return value;
            }
            Type type = value.GetType();
            bool system = type.Namespace != null && type.Namespace.StartsWith("System");
            if (type.IsPrimitive || type.IsEnum || type.IsPointer || (type.IsValueType && (system || type.Assembly == StubAssembly)))
            {
                return value;
            }
            if (value is Array array)
            {
                var arrayCopy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = arrayCopy;
                for (int i = 0; i < array.Length; i++)
                {
                    arrayCopy.SetValue(CloneValue(array.GetValue(i), map), i);
                }
                return arrayCopy;
            }
            if (system && !(value is IList) && !(value is IDictionary))
            {
                return value;
            }
            // Any class outside System namespaces is copied field by field here, with or without
            // [Serializable], while Unity's serializer copies only types marked serializable.
            object copy = type.IsValueType ? RuntimeHelpers.GetUninitializedObject(type) : Create(type);
            if (!type.IsValueType)
            {
                // The map makes two fields that share one plain object share one copy, while
                // Unity's serializer, outside SerializeReference, writes each reference as its own
                // value, so the clone gets separate objects.
                map[value] = copy;
            }
            if (value is IList list && copy is IList listCopy)
            {
                listCopy.Clear();
                foreach (object item in list)
                {
                    listCopy.Add(CloneValue(item, map));
                }
            }
            else if (value is IDictionary dictionary && copy is IDictionary dictionaryCopy)
            {
                // Dictionaries are deep-copied here, while Unity's serializer does not serialize
                // dictionaries, so in Unity a clone's dictionary field is not copied from the
                // original.
                dictionaryCopy.Clear();
                foreach (DictionaryEntry e in dictionary)
                {
                    dictionaryCopy[CloneValue(e.Key, map)] = CloneValue(e.Value, map);
                }
            }
            else
            {
                CopyFields(value, copy, type, map);
            }
            return copy;
        }
    }
}
