// Stand-in for UnityEngine's GameObject: components (AddComponent honouring [RequireComponent]),
// name, tag, layer, activation with Awake/OnEnable/OnDisable, Find, FindGameObjectsWithTag and
// SendMessage. Objects built from prefab files are templates: not in the scene, never active.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> sceneObjects = new List<GameObject>();
        internal List<Component> m_Components = new List<Component>();
        internal bool m_ActiveSelf = true, inScene, keepOnLoad;
        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            this.inScene = inScene;
            Transform t = new Transform();
            t.m_GameObject = this;
            m_Components.Add(t);
            if (inScene) sceneObjects.Add(this);
        }

        public Transform transform { get { return (Transform)m_Components[0]; } }
        public bool activeSelf { get { return m_ActiveSelf; } }
        internal bool activeInTree
        {
            get { return m_ActiveSelf && (transform.m_Parent == null || transform.m_Parent.gameObject.activeInTree); }
        }
        public bool activeInHierarchy { get { return inScene && !destroyed && activeInTree; } }

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            bool was = activeInHierarchy;
            m_ActiveSelf = value;
            if (was && !activeInHierarchy) Deactivate();
            else if (!was && activeInHierarchy) Activate();
        }

        internal void Activate()
        {
            if (!activeInHierarchy) return;
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour && !c.destroyed) ((MonoBehaviour)c).Activate();
            foreach (Transform child in transform.m_Children.ToArray()) child.gameObject.Activate();
        }

        internal void Deactivate()
        {
            foreach (Component c in m_Components.ToArray())
                if (c is MonoBehaviour) ((MonoBehaviour)c).Deactivate();
            foreach (Transform child in transform.m_Children.ToArray())
                if (child.gameObject.m_ActiveSelf) child.gameObject.Deactivate();
        }

        internal void EnterScene()
        {
            EnterSceneTree();
            Activate();
        }

        void EnterSceneTree()
        {
            inScene = true;
            sceneObjects.Add(this);
            foreach (Component c in m_Components)
                if (c is MonoBehaviour) MonoBehaviour.all.Add((MonoBehaviour)c);
            foreach (Transform child in transform.m_Children) child.gameObject.EnterSceneTree();
        }

        internal void DestroyTree()
        {
            if (destroyed) return;
            if (activeInHierarchy) Deactivate();
            Transform parent = transform.m_Parent;
            DestroyRecursive();
            if (parent != null) parent.m_Children.Remove(transform);
        }

        void DestroyRecursive()
        {
            foreach (Component c in m_Components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb != null && mb.awoken && !mb.destroyed) mb.Call("OnDestroy");
            }
            foreach (Transform child in transform.m_Children.ToArray()) child.gameObject.DestroyRecursive();
            foreach (Component c in m_Components)
            {
                if (c is MonoBehaviour) { ((MonoBehaviour)c).StopAllCoroutines(); MonoBehaviour.all.Remove((MonoBehaviour)c); }
                c.destroyed = true;
            }
            sceneObjects.Remove(this);
            inScene = false;
            destroyed = true;
        }

        internal void RemoveComponent(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                mb.Deactivate();
                if (mb.awoken) mb.Call("OnDestroy");
                MonoBehaviour.all.Remove(mb);
            }
            m_Components.Remove(c);
            c.destroyed = true;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("AddComponent: can't add " + type + " to " + name);
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type.IsInstanceOfType(transform)) return transform;
                Transform t = (Transform)Activator.CreateInstance(type, true);
                transform.ReplaceWith(t);
                return t;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (Type req in rc.types)
                    if (req != null && !req.IsAbstract && GetComponent(req) == null) AddComponent(req);
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_GameObject = this;
            m_Components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && inScene)
            {
                MonoBehaviour.all.Add(mb);
                if (activeInHierarchy) mb.Activate();
            }
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_Components)
                if (type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_Components)
                if (c is T) return (T)(object)c;
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_Components)
                if (c is T) list.Add((T)(object)c);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>();
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            CollectInChildren(list, includeInactive);
            return list.ToArray();
        }

        void CollectInChildren<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInTree) return;
            foreach (Component c in m_Components)
                if (c is T) list.Add((T)(object)c);
            foreach (Transform child in transform.m_Children) child.gameObject.CollectInChildren(list, includeInactive);
        }

        internal void CollectObjects<T>(List<T> list) where T : Object
        {
            if (this is T) list.Add((T)(Object)this);
            foreach (Component c in m_Components)
                if (c is T) list.Add((T)(Object)c);
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            if (activeInHierarchy)
                foreach (Component c in m_Components.ToArray())
                    if (c is MonoBehaviour && !c.destroyed && ((MonoBehaviour)c).Call(methodName, value, value != null)) received = true;
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public static GameObject Find(string name)
        {
            foreach (GameObject go in sceneObjects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in sceneObjects)
                if (go.tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }
    }
}
