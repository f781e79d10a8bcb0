/*
 * Stand-in for Unity's Transform and RectTransform: the hierarchy, and a RectTransform's rect worked
 * out from its parent's as Unity does. Not the real engine: there is no rotation and no scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        [NonSerialized] private Transform parentTransform;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform p, bool worldPositionStays)
        {
            // worldPositionStays is ignored: position is always worked out from the parent, where
            // Unity with true changes the local values to keep the world position.
            Link(p);
            Engine.Wake(gameObject);
        }

        // Moves this transform under another without waking anything.
        internal void Link(Transform p)
        {
            parentTransform?.children.Remove(this);
            parentTransform = p;
            p?.children.Add(this);
        }

        /// <summary>
        /// A root transform reports 0 here, and SetSiblingIndex leaves it in place, where Unity
        /// orders root objects within their scene.
        /// </summary>
        public int GetSiblingIndex() => parentTransform?.children.IndexOf(this) ?? 0;

        public void SetSiblingIndex(int index)
        {
            if (parentTransform is null) return;
            List<Transform> siblings = parentTransform.children;
            siblings.Remove(this);
            siblings.Insert(Math.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// True for the transform itself too.
        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t is not null; t = t.parentTransform)
                if (ReferenceEquals(t, p)) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        internal virtual Vector3 localPosition => Vector3.zero;

        public Vector3 position => parentTransform is null ? localPosition : parentTransform.position + localPosition;

        public Vector3 InverseTransformPoint(Vector3 point) => point - position;
    }

    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        private Vector2 ParentSize => parent is RectTransform p ? p.rect.size : Vector2.zero;

        /// Relative to the pivot: the anchors' share of the parent's size plus sizeDelta.
        public Rect rect
        {
            get
            {
                Vector2 parentSize = ParentSize;
                float width = parentSize.x * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float height = parentSize.y * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * width, -pivot.y * height, width, height);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 parentSize = ParentSize;
            if (axis == Axis.Horizontal)
                sizeDelta.x = size - parentSize.x * (anchorMax.x - anchorMin.x);
            else
                sizeDelta.y = size - parentSize.y * (anchorMax.y - anchorMin.y);
        }

        // The pivot's place in the parent: the anchors' reference point plus anchoredPosition.
        internal override Vector3 localPosition
        {
            get
            {
                if (parent is not RectTransform p) return anchoredPosition;
                Rect r = p.rect;
                return new Vector3(
                    r.x + r.width * Mathf.Lerp(anchorMin.x, anchorMax.x, pivot.x) + anchoredPosition.x,
                    r.y + r.height * Mathf.Lerp(anchorMin.y, anchorMax.y, pivot.y) + anchoredPosition.y, 0f);
            }
        }

        /// Bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] corners)
        {
            Vector3 p = position;
            Rect r = rect;
            corners[0] = p + new Vector3(r.xMin, r.yMin, 0f);
            corners[1] = p + new Vector3(r.xMin, r.yMax, 0f);
            corners[2] = p + new Vector3(r.xMax, r.yMax, 0f);
            corners[3] = p + new Vector3(r.xMax, r.yMin, 0f);
        }
    }
}
