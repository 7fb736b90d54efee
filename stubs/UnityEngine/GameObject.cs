// Stand-in for Unity's engine (UnityEngine): GameObject, a named node holding components; its
// transform is always a RectTransform. Find by path over active objects, AddComponent honouring
// [RequireComponent], SetActive with OnEnable/OnDisable, SendMessageUpwards by reflection.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal List<Component> components = new List<Component>();
        [NonSerialized] internal SceneData scene;
        [NonSerialized] internal bool _active = true;
        [NonSerialized] internal int order;
        [NonSerialized] RectTransform _transform;

        /// <summary>
        /// A plain field that keeps any int. Unity's layer property accepts only layers 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, Engine.SceneForNew())
        {
            if (scene != null) scene.roots.Add(this);
        }

        internal GameObject(string name, SceneData inScene)
        {
            _name = name;
            // Every object here gets a RectTransform, while Unity gives a plain Transform to a
            // GameObject created with new.
            _transform = new RectTransform();
            _transform._go = this;
            components.Add(_transform);
            scene = inScene;
            Engine.Register(this);
        }

        public Transform transform
        {
            get { return _transform; }
        }

        public bool activeSelf
        {
            get { return _active; }
        }

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed || !_active) return false;
                Transform parent = _transform.parentInternal;
                return ReferenceEquals(parent, null) || parent.gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (_active == value || destroyed) return;
            _active = value;
            Engine.RefreshTree(this);
        }

        // ---- Components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return _transform;
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (ReferenceEquals(GetComponent(req.m_Type0), null)) AddComponent(req.m_Type0);
            }
            var c = (Component)Activator.CreateInstance(type, true);
            c._go = this;
            components.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (!ReferenceEquals(mb, null)) Engine.RefreshBehaviour(mb);
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (type.IsInstanceOfType(c) && !c.destroyed) return c;
            }
            return null;
        }

        public T GetComponent<T>()
        {
            Component c = GetComponent(typeof(T));
            return ReferenceEquals(c, null) ? default(T) : (T)(object)c;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            CollectComponents(typeof(T), false, true, list);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectComponents(typeof(T), true, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            CollectComponents(typeof(T), true, includeInactive, list);
            return list.ToArray();
        }

        public T GetComponentInParent<T>()
        {
            for (Transform t = _transform; !ReferenceEquals(t, null); t = t.parentInternal)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                Component c = t.gameObject.GetComponent(typeof(T));
                if (!ReferenceEquals(c, null)) return (T)(object)c;
            }
            return default(T);
        }

        bool CollectComponents<T>(Type type, bool recurse, bool includeInactive, List<T> list, bool firstOnly = false)
        {
            if (includeInactive || activeInHierarchy)
            {
                foreach (Component c in components)
                {
                    if (!c.destroyed && type.IsInstanceOfType(c))
                    {
                        list.Add((T)(object)c);
                        if (firstOnly) return true;
                    }
                }
            }
            if (recurse)
            {
                foreach (Transform child in _transform.children)
                {
                    if (child.gameObject.CollectComponents(type, true, includeInactive, list, firstOnly) && firstOnly) return true;
                }
            }
            return false;
        }

        // ---- Find ----

        /// <summary>"/A/B/C" starts at a root object; a plain name or relative path may start anywhere.
        /// Only objects active in the hierarchy are found.</summary>
        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            bool absolute = name.StartsWith("/");
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject root in Engine.SceneRoots())
            {
                GameObject found = absolute ? Walk(root, parts, 0) : FindAnywhere(root, parts);
                if (!ReferenceEquals(found, null)) return found;
            }
            return null;
        }

        static GameObject FindAnywhere(GameObject go, string[] parts)
        {
            if (!go.activeInHierarchy) return null;
            GameObject found = Walk(go, parts, 0);
            if (!ReferenceEquals(found, null)) return found;
            foreach (Transform child in go._transform.children)
            {
                found = FindAnywhere(child.gameObject, parts);
                if (!ReferenceEquals(found, null)) return found;
            }
            return null;
        }

        static GameObject Walk(GameObject go, string[] parts, int index)
        {
            if (go.name != parts[index] || !go.activeInHierarchy) return null;
            if (index == parts.Length - 1) return go;
            foreach (Transform child in go._transform.children)
            {
                GameObject found = Walk(child.gameObject, parts, index + 1);
                if (!ReferenceEquals(found, null)) return found;
            }
            return null;
        }

        // ---- Messages ----

        /// <summary>Calls the named method on every MonoBehaviour of this object, then of each parent.</summary>
        public void SendMessageUpwards(string methodName)
        {
            bool received = false;
            for (Transform t = _transform; !ReferenceEquals(t, null); t = t.parentInternal)
            {
                if (!t.gameObject.activeInHierarchy) continue;
                foreach (Component c in t.gameObject.components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (ReferenceEquals(mb, null) || mb.destroyed) continue;
                    MethodInfo mi = Engine.FindMethod(mb.GetType(), methodName);
                    if (mi == null) continue;
                    received = true;
                    Engine.Invoke(mb, mi);
                }
            }
            if (!received) Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
