// Stand-in for Unity's Object.Instantiate copy (no public counterpart): deep copy of a GameObject tree with serialized fields and remapped references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly HashSet<Type> engineBases = new HashSet<Type>
            { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(RectTransform) };

        internal static Object Instantiate(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component from, Component to)>();
            GameObject copy = CopyTree(source, null, map, pairs);
            copy.name = source.name + "(Clone)";
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            World.AwakeTree(copy);
            return original is Component ? (Object)map[original] : copy;
        }

        // New objects with the same names, tags, active flags and transform values; components made by their constructors.
        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name) { tag = src.tag, activeRaw = src.activeSelf };
            if (parent != null)
            {
                World.roots.Remove(go);
                go.transform.parentT = parent;
                parent.children.Add(go.transform);
            }
            go.transform.CopyFrom(src.transform);
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (var c in src.components)
            {
                if (c is Transform) continue;
                Component n = go.Attach(c.GetType());
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in src.transform.children) CopyTree(child.gameObject, go.transform, map, pairs);
            return go;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType())) f.SetValue(to, Copy(f.GetValue(from), map));
        }

        // Unity's serialization rules: Objects are remapped into the copy, arrays and lists are copied by value.
        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string || v.GetType().IsValueType) return v;
            if (map.TryGetValue(v, out var mapped)) return mapped;
            if (v is Object) return v;
            if (v is Array a)
            {
                var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) arr.SetValue(Copy(a.GetValue(i), map), i);
                return arr;
            }
            // Otherwise a List<>.
            var copy = (IList)Activator.CreateInstance(v.GetType());
            foreach (var item in (IList)v) copy.Add(Copy(item, map));
            return copy;
        }

        // Public and [SerializeField] fields, below the engine base classes.
        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var cached)) return cached;
            var list = new List<FieldInfo>();
            // Public fields pass even when marked NonSerialized, which Unity skips, and nested
            // arrays or lists such as int[][] or List<List<int>> are copied here, while Unity
            // serializes neither.
            for (Type t = type; !engineBases.Contains(t); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && Serializable(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Every struct counts as serializable, and classes other than Objects, strings, arrays
            // and lists never do; Unity instead needs the Serializable attribute on a custom
            // struct and also copies custom classes that carry it.
            return t.IsValueType;
        }
    }
}
