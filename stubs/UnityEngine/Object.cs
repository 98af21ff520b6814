// Stand-in for UnityEngine.Object: Unity's null rules (a destroyed object equals null), name,
// hideFlags, Instantiate (copy of an object tree with references into it remapped), Destroy at the
// end of the frame, DestroyImmediate, FindObjectOfType(s) and DontDestroyOnLoad.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags { HideInHierarchy = 1, HideInInspector = 2, DontSave = 52 }

    public class Object
    {
        internal bool destroyed;
        string m_Name = "";
        internal static List<Object> pendingDestroy = new List<Object>();

        public virtual string name { get { return m_Name; } set { m_Name = value; } }
        public HideFlags hideFlags { get; set; }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = ReferenceEquals(a, null) || a.destroyed;
            bool bNull = ReferenceEquals(b, null) || b.destroyed;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        public static void Destroy(Object obj)
        {
            if (obj && !pendingDestroy.Contains(obj)) pendingDestroy.Add(obj);
        }

        public static void DestroyObject(Object obj) { Destroy(obj); }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            GameObject go = obj as GameObject;
            Component c = obj as Component;
            if (go != null) go.DestroyTree();
            else if (c is Transform) Debug.LogError("Can't destroy Transform component of '" + c.name + "'.");
            else if (c != null) c.gameObject.RemoveComponent(c);
            else obj.destroyed = true;
        }

        internal static void DestroyPending()
        {
            while (pendingDestroy.Count > 0)
            {
                Object[] list = pendingDestroy.ToArray();
                pendingDestroy.Clear();
                foreach (Object o in list) DestroyImmediate(o);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (target is Component) go = ((Component)target).gameObject;
            // A component or child object marks its whole root here, whereas Unity's
            // DontDestroyOnLoad only works on root objects and logs a warning for any other
            // target.
            if (go != null) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            T[] all = FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> result = new List<T>();
            foreach (GameObject go in GameObject.sceneObjects)
            {
                if (!go.activeInHierarchy) continue;
                go.CollectObjects(result);
            }
            return result.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (comp != null) go = comp.gameObject;
            if (go == null)
            {
                // This is a shallow copy, so arrays, lists and other reference fields stay shared
                // between the original and the clone, whereas Unity builds the copy by serializing
                // the object.
                Object copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return copy;
            }
            Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = CloneTree(go, null, map);
            Transform t = clone.transform;
            t.m_LocalPosition = go.transform.position;
            t.m_LocalRotation = go.transform.rotation;
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component) CopyComponent((Component)pair.Key, (Component)pair.Value, map);
            }
            clone.name = go.name + "(Clone)";
            clone.EnterScene();
            return comp != null ? (Object)map[comp] : clone;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            GameObject dst = new GameObject(src.name, false);
            dst.tag = src.tag;
            dst.layer = src.layer;
            dst.m_ActiveSelf = src.activeSelf;
            dst.hideFlags = src.hideFlags;
            map[src] = dst;
            foreach (Component c in src.m_Components)
            {
                Component n;
                if (c is Transform)
                {
                    n = c.GetType() == typeof(Transform) ? dst.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                    n.m_GameObject = dst;
                    dst.m_Components[0] = n;
                    Transform st = (Transform)c, nt = (Transform)n;
                    nt.m_LocalPosition = st.m_LocalPosition;
                    nt.m_LocalRotation = st.m_LocalRotation;
                    nt.m_LocalScale = st.m_LocalScale;
                    if (parent != null) { nt.m_Parent = parent; parent.m_Children.Add(nt); }
                }
                else
                {
                    n = (Component)Activator.CreateInstance(c.GetType(), true);
                    n.m_GameObject = dst;
                    dst.m_Components.Add(n);
                }
                if (c is Behaviour) ((Behaviour)n).m_Enabled = ((Behaviour)c).m_Enabled;
                map[c] = n;
            }
            foreach (Transform child in src.transform.m_Children) CloneTree(child.gameObject, dst.transform, map);
            return dst;
        }

        static void CopyComponent(Component src, Component dst, Dictionary<object, object> map)
        {
            CopyFields(src, dst, src.GetType(), map);
        }

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour)
                    || t == typeof(MonoBehaviour) || t == typeof(Transform)) break;
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!engine && !IsSerialized(f)) continue;
                    f.SetValue(dst, CopyValue(f.GetValue(src), map));
                }
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || f.IsLiteral) return false;
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) return false;
            Type ft = f.FieldType;
            if (typeof(Delegate).IsAssignableFrom(ft) || ft.IsInterface || ft == typeof(object)) return false;
            return !ft.IsGenericType || ft.GetGenericTypeDefinition() == typeof(List<>);
        }

        static object CopyValue(object v, Dictionary<object, object> map)
        {
            if (v == null) return null;
            object r;
            if (v is Object) return map.TryGetValue(v, out r) ? r : v;
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
            bool shared = t.Assembly == typeof(object).Assembly || (t.Namespace != null && t.Namespace.StartsWith("System"));
            if (t.IsValueType)
            {
                if (shared || t.Assembly == typeof(Object).Assembly) return v;
                CopyFields(v, v, t, map);
                return v;
            }
            // A reference-type value reached twice stays one shared object in the clone, whereas
            // Unity's serializer, without SerializeReference, gives each field its own copy of a
            // plain serializable class.
            if (map.TryGetValue(v, out r)) return r;
            if (t.IsArray)
            {
                Array a = (Array)v;
                Array na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (object e in (IList)v) nl.Add(CopyValue(e, map));
                return nl;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                IDictionary nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in (IDictionary)v) nd[CopyValue(e.Key, map)] = CopyValue(e.Value, map);
                return nd;
            }
            // A field whose class is neither an engine type nor marked Serializable keeps the
            // original's reference in the clone, whereas Unity does not serialize such a field, so
            // its clone keeps whatever the constructor set.
            if (shared || t.IsAbstract || !(t.Assembly == typeof(Object).Assembly || t.IsDefined(typeof(SerializableAttribute), false))) return v;
            object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            map[v] = n;
            CopyFields(v, n, t, map);
            return n;
        }
    }
}
