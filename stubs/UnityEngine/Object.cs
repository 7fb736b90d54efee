// Stand-in for Unity's engine (UnityEngine): Object, the base of every engine object, with Unity's
// null rules (a destroyed object equals null), Instantiate (deep copy of a prefab hierarchy with its
// component fields, inner references remapped to the copies), Destroy and FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        static int _lastId;

        [NonSerialized] internal int instanceId = ++_lastId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] internal string _name;

        public virtual string name
        {
            get { return _name; }
            set { _name = value; }
        }

        public int GetInstanceID()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return IsNull(this) ? "null" : name + " (" + GetType().FullName + ")";
        }

        internal static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other) || (other == null && destroyed);
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        // ---- Instantiate ----

        public static Object Instantiate(Object original)
        {
            return Copy(original, null, false);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Copy(original, null, false);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Copy(original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Copy(original, parent, worldPositionStays);
        }

        static Object Copy(Object original, Transform parent, bool worldPositionStays)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");

            GameObject srcRoot = original as GameObject ?? (original as Component)?.gameObject;
            if (ReferenceEquals(srcRoot, null))
            {
                // Plain assets (sprites, textures): a member-wise copy with a fresh id.
                var clone = (Object)original.MemberwiseClone();
                clone.instanceId = ++_lastId;
                clone._name = original.name + "(Clone)";
                return clone;
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(srcRoot, map, pairs);
            foreach (var pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map);
            }
            root._name = srcRoot.name + "(Clone)";

            SceneData scene = !ReferenceEquals(parent, null) ? parent.gameObject.scene : Engine.SceneForNew();
            Engine.SetScene(root, scene);
            if (!ReferenceEquals(parent, null))
            {
                Vector3 world = root.transform.localPosition;
                root.transform.Attach(parent);
                if (worldPositionStays) root.transform.position = world;
            }
            else if (scene != null)
            {
                scene.roots.Add(root);
            }

            Engine.RefreshTree(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var dst = new GameObject(src.name, null);
            dst._active = src._active;
            dst.layer = src.layer;
            map[src] = dst;
            foreach (Component c in src.components)
            {
                Component copy;
                if (c is Transform)
                {
                    copy = dst.transform;
                }
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    copy._go = dst;
                    dst.components.Add(copy);
                }
                map[c] = copy;
                pairs.Add(new KeyValuePair<Component, Component>(c, copy));
            }
            foreach (Transform child in src.transform.children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, pairs);
                childCopy.transform.Attach(dst.transform);
            }
            return dst;
        }

        static readonly Dictionary<Type, List<FieldInfo>> _fieldCache = new Dictionary<Type, List<FieldInfo>>();

        static List<FieldInfo> CopiedFields(Type type)
        {
            List<FieldInfo> fields;
            if (_fieldCache.TryGetValue(type, out fields)) return fields;
            fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Every instance field not marked NonSerialized is copied, private ones and
                    // dictionaries included. Unity's Instantiate copies only serialized fields:
                    // public ones or those marked SerializeField, of types Unity can serialize.
                    if (!f.IsDefined(typeof(NonSerializedAttribute), false)) fields.Add(f);
                }
            }
            _fieldCache[type] = fields;
            return fields;
        }

        static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopiedFields(src.GetType()))
            {
                f.SetValue(dst, Remap(f.GetValue(src), map));
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value == null) return null;
            Object obj = value as Object;
            if (!ReferenceEquals(obj, null))
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : obj;
            }
            UnityEventBase evt = value as UnityEventBase;
            if (evt != null) return evt.CloneWithListeners();

            Type type = value.GetType();
            if (type.IsArray && typeof(Object).IsAssignableFrom(type.GetElementType()))
            {
                var src = (Array)value;
                var arr = Array.CreateInstance(type.GetElementType(), src.Length);
                for (int i = 0; i < src.Length; i++) arr.SetValue(Remap(src.GetValue(i), map), i);
                return arr;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(type.GetGenericArguments()[0]))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value) list.Add(Remap(item, map));
                return list;
            }
            // Other reference values, such as plain class instances or lists of non-engine types,
            // end up shared between original and copy in this stub. Unity gives the copy its own
            // copies of serializable values.
            return value;
        }

        // ---- Destroy / Find ----

        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.QueueDestroy(obj);
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Engine.FindObjects(type).ToArray();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return Engine.FindObjects(typeof(T)).ConvertAll(o => (T)o).ToArray();
        }
    }
}
