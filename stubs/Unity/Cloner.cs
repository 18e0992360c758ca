// Stands in for the copy Unity's Instantiate makes: the object (with its children, or the component's
// whole object) is rebuilt with fresh components whose serialized fields (public or [SerializeField])
// (and the stand-in controls' own state) are copied; references into the copied tree point at the copy, other engine objects are shared,
// serializable classes and lists are copied deeply. Awake / OnEnable then run on the copy if active.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original is ScriptableObject so) return (Object)CopyInstance(so, new Dictionary<object, object>());
            var sourceGo = original as GameObject ?? ((Component)original).gameObject;
            var map = new Dictionary<object, object>();
            var copy = Shell(sourceGo, map, true);
            foreach (var pair in map.ToList())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            var t = copy.transform;
            var source = sourceGo.transform;
            (t.localPosition, t.localRotation, t.localScale) = (source.localPosition, source.localRotation, source.localScale);
            if (source is RectTransform sr && t is RectTransform tr)
                (tr.anchorMin, tr.anchorMax, tr.pivot, tr.sizeDelta) = (sr.anchorMin, sr.anchorMax, sr.pivot, sr.sizeDelta);
            if (parent != null) t.SetParent(parent, worldPositionStays);
            if (copy.activeInHierarchy) t.ActivationChanged(true);
            return original is GameObject ? copy : (Object)map[original];
        }

        /// <summary>Builds the copy's objects and components, inactive, so no message runs before every field is set.</summary>
        static GameObject Shell(GameObject source, Dictionary<object, object> map, bool root)
        {
            var types = source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes;
            var go = new GameObject(source.name + (root ? "(Clone)" : ""), types);
            go.SetActiveQuietly(false);
            map[source] = go;
            map[source.transform] = go.transform;
            foreach (var c in source.components.Skip(1))
            {
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(n);
                map[c] = n;
                if (c is Behaviour b) ((Behaviour)n).SetEnabledQuietly(b.enabled);
            }
            foreach (var child in source.transform.children)
            {
                var cc = Shell(child.gameObject, map, false);
                var ct = cc.transform;
                ct.SetParent(go.transform, false);
                (ct.localPosition, ct.localRotation, ct.localScale) = (child.localPosition, child.localRotation, child.localScale);
                if (child is RectTransform sr && ct is RectTransform tr)
                    (tr.anchorMin, tr.anchorMax, tr.pivot, tr.sizeDelta) = (sr.anchorMin, sr.anchorMax, sr.pivot, sr.sizeDelta);
            }
            go.SetActiveQuietly(source.activeSelf);
            return go;
        }

        internal static bool IsSerialized(FieldInfo f)
            => !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField)))
               && !typeof(Delegate).IsAssignableFrom(f.FieldType);

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) || (t.Assembly == typeof(Cloner).Assembly && !typeof(Delegate).IsAssignableFrom(f.FieldType) && !f.IsInitOnly)) yield return f;
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                var v = f.GetValue(from);
                if (v == null || v is Object || v is string || v is UnityEventBase || v.GetType().IsValueType || v is Array
                    || (v is IList && v.GetType().IsGenericType) || (v.GetType().IsDefined(typeof(SerializableAttribute), false) && !(v is IDictionary && v.GetType().Assembly == typeof(IDictionary).Assembly)))
                    f.SetValue(to, CopyValue(v, map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                // The event comes back with no listeners, whereas Unity's copy keeps the
                // persistent listeners set in the inspector and drops only runtime ones.
                case UnityEventBase e: return Activator.CreateInstance(e.GetType());
            }
            var type = value.GetType();
            // A struct is copied as it stands, so a list or class inside it stays shared with the
            // original and its references are not redirected into the copy; Unity copies a
            // serializable struct's fields deeply.
            if (type.IsValueType) return value;
            if (value is Array a)
            {
                var copy = Array.CreateInstance(type.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                var copy = (IList)Activator.CreateInstance(type);
                foreach (var item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            if (value is IDictionary dictionary && type.IsGenericType)
            {
                // A serializable dictionary (SerializedDictionary) keeps its entries, as Unity serializes them.
                var copy = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in dictionary) copy[CopyValue(entry.Key, map)] = CopyValue(entry.Value, map);
                return copy;
            }
            return CopyInstance(value, map);
        }

        static object CopyInstance(object value, Dictionary<object, object> map)
        {
            // An object reached twice in one copy is copied once and shared, where Unity copies
            // plain serializable classes by value, giving each field its own instance.
            if (map.TryGetValue(value, out var done)) return done;
            var type = value.GetType();
            // Unity copies serialized data without constructors; classes without a parameterless one are made bare.
            var copy = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true)
                : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            map[value] = copy;
            CopyFields(value, copy, map);
            return copy;
        }
    }
}
