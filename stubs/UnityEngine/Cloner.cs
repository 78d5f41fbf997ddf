// Stand-in for the Unity engine: Instantiate's deep copy and AddComponent's filling of serialized fields, by Unity's serialization rules. Not Unity's code; written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

#pragma warning disable SYSLIB0050 // the NotSerialized and Serializable flags are what Unity's serializer reads

namespace UnityEngine
{
    internal static class Cloner
    {
        /// <summary>
        /// Nested [Serializable] objects stop after 7 levels here: deeper ones stay null in new
        /// components and copies. Unity's serializer stops at a depth of 10.
        /// </summary>
        const int MaxDepth = 7;
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        // The fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized], of a serializable type.
        static FieldInfo[] Fields(Type t)
        {
            if (s_fields.TryGetValue(t, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type k = t; k is not null && k != typeof(object); k = k.BaseType)
            {
                foreach (FieldInfo f in k.GetFields(Declared))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || f.IsLiteral) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!IsSerializable(f.FieldType)) continue;
                    list.Add(f);
                }
            }
            found = list.ToArray();
            s_fields[t] = found;
            return found;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        static bool IsSerializable(Type t)
        {
            // Every struct counts as serializable here, so a struct without [Serializable] is
            // still filled and copied. Unity serializes only its own built-in structs and structs
            // marked [Serializable].
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t.IsValueType) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && !IsList(t.GetElementType()) && IsSerializable(t.GetElementType());
            if (IsList(t))
            {
                Type e = t.GetGenericArguments()[0];
                return !e.IsArray && !IsList(e) && IsSerializable(e);
            }
            return IsSerializableClass(t);
        }

        static bool IsSerializableClass(Type t) =>
            t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && (t.Attributes & TypeAttributes.Serializable) != 0 &&
            !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t) &&
            !(t.Namespace ?? "").StartsWith("System", StringComparison.Ordinal);

        static object Create(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) is not null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);

        // What Unity's serializer leaves in a new component: no null strings, arrays, lists or [Serializable] objects.
        internal static void FillDefaults(object obj, int depth)
        {
            foreach (FieldInfo f in Fields(obj.GetType()))
            {
                Type ft = f.FieldType;
                if (ft.IsValueType || typeof(Object).IsAssignableFrom(ft) || f.GetValue(obj) is not null) continue;
                if (ft == typeof(string)) f.SetValue(obj, "");
                else if (ft.IsArray) f.SetValue(obj, Array.CreateInstance(ft.GetElementType(), 0));
                else if (IsList(ft)) f.SetValue(obj, Activator.CreateInstance(ft));
                else if (depth < MaxDepth)
                {
                    object inner = Create(ft);
                    FillDefaults(inner, depth + 1);
                    f.SetValue(obj, inner);
                }
            }
        }

        internal static Object Instantiate(Object original, bool placed, Vector3 position, Quaternion rotation)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?._gameObject;
            if (source is null)
            {
                Object plain = original.ShallowCopy();
                plain.name = original.name + "(Clone)";
                return plain;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CopyTree(source, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                if (from is Behaviour fb) ((Behaviour)to)._enabled = fb._enabled;
                CopyFields(from, to, map, 0);
            }

            Transform t = copy._transform, st = source._transform;
            t._localPosition = placed ? position : st.position;
            t._localRotation = placed ? rotation : st.rotation;
            t._localScale = st._localScale;
            t.MarkDirty();
            Host.HierarchyChanged();
            Host.StructureChanged();
            if (!Host.Deferring && copy.IsLive) Host.Activate(copy);
            return map[original];
        }

        static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name);
            go._activeSelf = source._activeSelf;
            go.tag = source.tag;
            go.layer = source.layer;
            Transform st = source._transform;
            if (st is RectTransform srt)
            {
                RectTransform rt = go.ToRectTransform();
                rt.sizeDelta = srt.sizeDelta;
                rt.anchoredPosition = srt.anchoredPosition;
            }
            Transform t = go._transform;
            t._localPosition = st._localPosition;
            t._localRotation = st._localRotation;
            t._localScale = st._localScale;
            map[source] = go;
            map[st] = t;
            var comps = source._components;
            for (int i = 1; i < comps.Count; i++)
            {
                Component from = comps[i];
                if (from._destroyed) continue;
                var to = (Component)Activator.CreateInstance(from.GetType(), true);
                go.Attach(to);
                map[from] = to;
                pairs.Add((from, to));
            }
            foreach (Transform child in st._children)
            {
                GameObject childCopy = CopyTree(child._gameObject, map, pairs);
                childCopy._transform._parent = t;
                t._children.Add(childCopy._transform);
            }
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, CloneValue(f.GetValue(from), map, depth));
            }
        }

        // A serialized value for the copy: references into the copied hierarchy point at the copies, the rest stay.
        static object CloneValue(object v, Dictionary<Object, Object> map, int depth)
        {
            switch (v)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _:
                    return v;
                case Array a:
                    Type et = a.GetType().GetElementType();
                    if (et.IsValueType) return a.Clone();
                    Array arr = Array.CreateInstance(et, a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map, depth), i);
                    return arr;
            }
            Type t = v.GetType();
            if (t.IsValueType) return v;
            if (IsList(t))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v) list.Add(CloneValue(e, map, depth));
                return list;
            }
            if (depth >= MaxDepth) return null;
            object copy = Create(t);
            CopyFields(v, copy, map, depth + 1);
            return copy;
        }
    }
}
