// Part of the UnityEngine stand-in: copies a GameObject tree as Instantiate does, serialized fields
// by value, references into the copied tree pointed at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    static class ObjectCloner
    {
        public static GameObject CloneTree(GameObject source, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var root = CopyObjects(source, map, pairs);
            var t = root.transform;
            if (parent != null)
                t.SetParent(parent, false);
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            else if (parent != null && worldSpace)
            {
                t.position = source.transform.position;
                t.rotation = source.transform.rotation;
            }

            foreach (var (from, to) in pairs)
            {
                if (from is Transform)
                    continue;
                CopyFields(from, to, from.GetType(), map);
            }

            root.name = source.name + "(Clone)";
            root.activeSelf = source.activeSelf;
            if (root.activeInHierarchy)
                root.ActivateTree();
            return root;
        }

        static GameObject CopyObjects(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.activeSelf = false;
            go.layer = source.layer;
            go.tag = source.tag;
            go.hideFlags = source.hideFlags;
            map[source] = go;
            map[source.transform] = go.transform;
            var st = source.transform;
            go.transform.localPosition = st.localPosition;
            go.transform.localRotation = st.localRotation;
            go.transform.localScale = st.localScale;
            pairs.Add((st, go.transform));
            foreach (var c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                var copy = go.AddComponentInternal(c.GetType(), false);
                if (c is Behaviour b)
                    ((Behaviour)copy).enabledField = b.enabledField;
                map[c] = copy;
                pairs.Add((c, copy));
            }

            for (int i = 0; i < st.childCount; i++)
            {
                var child = st.GetChild(i).gameObject;
                var childCopy = CopyObjects(child, map, pairs);
                childCopy.transform.SetParent(go.transform, false);
                childCopy.activeSelf = child.activeSelf;
            }

            return go;
        }

        static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f))
                        continue;
                    f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
                }
            }
        }

        /// <summary>Serialized fields of class, array or list type are never null, as after Unity loads a component.</summary>
        public static void InitSerializedFields(object target, Type type, int depth = 0)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null || depth > 6)
                        continue;
                    var ft = f.FieldType;
                    if (ft.IsArray)
                        f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
                        f.SetValue(target, Activator.CreateInstance(ft));
                    else if (!ft.IsValueType && !ft.IsAbstract && !ft.IsInterface && ft != typeof(string) && ft != typeof(object)
                        && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false))
                    {
                        var value = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                            ? Activator.CreateInstance(ft, true) : RuntimeHelpers.GetUninitializedObject(ft);
                        InitSerializedFields(value, ft, depth + 1);
                        f.SetValue(target, value);
                    }
                }
            }
        }

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType))
                return false;
            // UnityEvent fields are left uncopied here, while Unity's Instantiate copies their
            // persistent listeners.
            if (typeof(Events.UnityEventBase).IsAssignableFrom(f.FieldType))
                return false;
            if (!IsSerializableType(f.FieldType))
                return false;
            // Every field declared in this stub's own assembly counts as serialized here, private
            // or not, whereas Unity serializes only public fields and those marked SerializeField
            // or SerializeReference.
            return f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true)
                || f.DeclaringType.Assembly == typeof(Object).Assembly;
        }

        static bool IsSerializableType(Type type)
        {
            if (type.IsArray)
                return IsSerializableType(type.GetElementType());
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableType(type.GetGenericArguments()[0]);
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.IsDefined(typeof(SerializableAttribute), false) || type.IsInterface || type == typeof(object);
        }

        static object CopyValue(object value, Dictionary<Object, Object> map, int depth)
        {
            // Past depth 8 the clone shares the original's object, whereas Unity copies plain
            // serializable class instances by value.
            if (value == null || depth > 8)
                return value;
            if (value is Object o)
                return map.TryGetValue(o, out var mapped) ? mapped : o;
            var type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || (type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false)))
                return value;
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }

            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    list.Add(CopyValue(item, map, depth + 1));
                return list;
            }

            if (type.IsDefined(typeof(SerializableAttribute), false))
            {
                // Unlike Unity, which runs the class's constructor and copies only serialized
                // fields, this skips the constructor, copies every field, private ones too, and
                // sets NonSerialized ones to null or zero.
                var copy = RuntimeHelpers.GetUninitializedObject(type);
                for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, f.IsNotSerialized ? null : CopyValue(f.GetValue(value), map, depth + 1));
                return copy;
            }

            return value;
        }
    }
}
