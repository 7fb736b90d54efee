// Stand-in for Unity's engine (UnityEngine): Transform and RectTransform, the hierarchy (parent,
// ordered children, Find by relative path) and local/world position, rotation and scale. There is
// no layout engine: world position is the parent's world position plus the local position.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentInternal;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        Vector3 m_LocalPosition;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;

        public Transform parent
        {
            get { return parentInternal; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (!ReferenceEquals(t.parentInternal, null)) t = t.parentInternal;
                return t;
            }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public void SetParent(Transform newParent)
        {
            SetParent(newParent, true);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (ReferenceEquals(newParent, parentInternal)) return;
            for (Transform t = newParent; !ReferenceEquals(t, null); t = t.parentInternal)
            {
                if (ReferenceEquals(t, this))
                {
                    Debug.LogError("Cannot make " + name + " a child of itself or of one of its children.");
                    return;
                }
            }
            Vector3 world = position;
            SceneData scene = gameObject.scene;
            if (ReferenceEquals(parentInternal, null) && scene != null) scene.roots.Remove(gameObject);
            Detach();
            if (ReferenceEquals(newParent, null))
            {
                if (scene != null) scene.roots.Add(gameObject);
            }
            else
            {
                Attach(newParent);
                if (newParent.gameObject.scene != scene) Engine.SetScene(gameObject, newParent.gameObject.scene);
            }
            if (worldPositionStays) position = world;
            Engine.RefreshTree(gameObject);
        }

        internal void Attach(Transform newParent)
        {
            parentInternal = newParent;
            newParent.children.Add(this);
        }

        internal void Detach()
        {
            if (!ReferenceEquals(parentInternal, null)) parentInternal.children.Remove(this);
            parentInternal = null;
        }

        /// <summary>The list this transform sits in: its parent's children, or its scene's roots.</summary>
        IList Siblings()
        {
            if (!ReferenceEquals(parentInternal, null)) return parentInternal.children;
            return gameObject.scene != null ? gameObject.scene.roots : null;
        }

        public int GetSiblingIndex()
        {
            IList list = Siblings();
            return list == null ? 0 : list.IndexOf(ReferenceEquals(parentInternal, null) ? (object)gameObject : this);
        }

        public void SetSiblingIndex(int index)
        {
            IList list = Siblings();
            if (list == null) return;
            object item = ReferenceEquals(parentInternal, null) ? (object)gameObject : this;
            list.Remove(item);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), item);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        /// <summary>Relative path "A/B"; inactive children are found too.</summary>
        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform child in t.children)
                {
                    if (child.name == part) { next = child; break; }
                }
                if (ReferenceEquals(next, null)) return null;
                t = next;
            }
            return t;
        }

        /// <summary>Enumerates children by index as Unity does, so children moved away during the loop
        /// shift the ones after them.</summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++)
            {
                yield return children[i];
            }
        }

        // ---- Position, rotation, scale ----

        public Vector3 localPosition
        {
            get { return m_LocalPosition; }
            set { m_LocalPosition = value; }
        }

        public Vector3 position
        {
            // World position is the parent's world position plus the local position, ignoring the
            // parent's rotation and scale; Unity applies both.
            get { return ReferenceEquals(parentInternal, null) ? localPosition : parentInternal.position + localPosition; }
            set { localPosition = ReferenceEquals(parentInternal, null) ? value : value - parentInternal.position; }
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set { m_LocalRotation = value; }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set { m_LocalScale = value; }
        }
    }

    public sealed class RectTransform : Transform
    {
        Vector2 m_SizeDelta;
        Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        /// <summary>The same as the local position's x and y (anchors are not modelled).</summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set { m_SizeDelta = value; }
        }

        public Rect rect
        {
            // Width and height always equal sizeDelta here, because anchors are not modelled. In
            // Unity, sizeDelta is the size only when the anchors meet at one point.
            get { return new Rect(-m_Pivot.x * m_SizeDelta.x, -m_Pivot.y * m_SizeDelta.y, m_SizeDelta.x, m_SizeDelta.y); }
        }
    }
}
