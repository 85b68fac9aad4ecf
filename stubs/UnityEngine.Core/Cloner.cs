// Stand-in for the engine's Instantiate: copies a hierarchy the way the engine's serializer would.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class RefEq : IEqualityComparer<object>
        {
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if ((object)original == null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                Object copy = original.ShallowCopy();
                copy.m_name = original.m_name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(new RefEq());
            GameObject root = CopyTree(src, null, map);
            foreach (KeyValuePair<object, object> pair in map)
            {
                if (pair.Key is Component c && !(pair.Key is Transform && !(pair.Key is RectTransform)))
                {
                    CopyFields(c, pair.Value, c.GetType(), map, 0);
                    if (c is Behaviour b) ((Behaviour)pair.Value).m_enabled = b.m_enabled;
                }
            }
            root.m_name = src.m_name + "(Clone)";
            Transform rt = root.transform, st = src.transform;
            if (pos.HasValue)
            {
                rt.SetParent(parent, false);
                rt.position = pos.Value;
                rt.rotation = rot.Value;
            }
            else if (parent != null && !worldStays)
            {
                rt.SetParent(parent, false);
            }
            else
            {
                rt.localPosition = st.position;
                rt.localRotation = st.rotation;
                rt.localScale = st.lossyScale;
                rt.SetParent(parent, true);
            }
            root.SetActive(src.activeSelf);
            return original is GameObject ? root : (Object)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            Transform st = src.transform;
            var go = new GameObject(src.m_name, parent != null && src.activeSelf, st is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.tag = src.tag;
            go.layer = src.layer;
            Transform t = go.transform;
            map[src] = go;
            map[st] = t;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.children.Add(t);
            }
            foreach (Component c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                Component copy = go.CreateComponent(c.GetType());
                map[c] = copy;
                if (copy is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            }
            foreach (Transform child in st.children)
            {
                CopyTree(child.gameObject, t, map);
            }
            return go;
        }

        static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.Assembly.GetName().Name != "Assembly-CSharp";

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                && t != typeof(Transform) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                bool engine = depth == 0 && IsEngine(t);
                foreach (FieldInfo f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || (!engine && !Serialized(f))) continue;
                    f.SetValue(dst, Copy(f.GetValue(src), f.FieldType, map, engine, depth));
                }
            }
        }

        static bool Serialized(FieldInfo f)
        {
            return !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && SerializableType(f.FieldType, true);
        }

        static bool PlainClass(Type t)
        {
            return !t.IsAbstract && !t.IsInterface && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static bool SerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t) || PlainClass(t)) return true;
            if (!allowCollection) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && SerializableType(t.GetElementType(), false);
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && SerializableType(t.GetGenericArguments()[0], false);
        }

        static object New(Type t)
        {
            return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : FormatterServices.GetUninitializedObject(t);
        }

        static object Copy(object v, Type declared, Dictionary<object, object> map, bool engine, int depth)
        {
            if (v == null)
            {
                if (engine || typeof(Object).IsAssignableFrom(declared) || declared.IsValueType || declared == typeof(string)) return null;
                if (declared.IsArray) return Array.CreateInstance(declared.GetElementType(), 0);
                return depth < 7 ? New(declared) : null;
            }
            if (v is Object o) return map.TryGetValue(o, out object m) ? m : o;
            // Unity does not serialize delegate fields, so its clones lose them; here a public or
            // SerializeField delegate is dropped only when its target is not an engine Object, is
            // rebound to the copy of its target when that target was cloned, and is kept unchanged
            // when the target lies outside the cloned hierarchy.
            if (v is Delegate d) return !(d.Target is Object to) ? null : map.TryGetValue(to, out object mt) ? Delegate.CreateDelegate(d.GetType(), mt, d.Method) : d;
            Type t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a && t.GetArrayRank() == 1)
            {
                Type et = t.GetElementType();
                Array na = Array.CreateInstance(et, a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), et, map, engine, depth), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type et = t.GetGenericArguments()[0];
                var nl = (IList)Activator.CreateInstance(t);
                foreach (object e in (IList)v)
                {
                    object c = Copy(e, et, map, engine, depth);
                    if (c != null || !(e is Delegate)) nl.Add(c);
                }
                return nl;
            }
            if (PlainClass(t))
            {
                // Nested serializable class instances stop at depth 7 here and become null, while
                // Unity's serializer allows nesting up to depth 10.
                if (depth >= 7) return null;
                object n = New(t);
                CopyFields(v, n, t, map, depth + 1);
                return n;
            }
            return v;
        }
    }
}
