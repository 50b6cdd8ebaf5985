// Stand-in for Unity: Transform hierarchy (parenting, Find, siblings, local/world pose) and RectTransform values.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        Transform parentField;
        internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        internal virtual void CopyFrom(Transform s) { localPosition = s.localPosition; localRotation = s.localRotation; localScale = s.localScale; }

        public Transform parent { get => parentField; set => SetParent(value, true); }
        public Transform root => parentField == null ? this : parentField.root;
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// This stub enumerates a copy of the child list, so reparenting children inside a foreach
        /// visits every child, unlike Unity, whose enumerator reads the live list and can skip
        /// children that move during the loop.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        /// <summary>
        /// A transform with no parent gives 0 in this stub, unlike Unity, where it gives the
        /// transform's position among the scene's root objects.
        /// </summary>
        public int GetSiblingIndex() => parentField?.children.IndexOf(this) ?? 0;
        public void SetSiblingIndex(int index)
        {
            // A transform with no parent is left where it is in this stub, unlike Unity, where
            // this reorders it among the scene's root objects.
            if (parentField == null) return;
            var l = parentField.children; l.Remove(this); l.Insert(Mathf.Clamp(index, 0, l.Count), this);
        }
        public void SetParent(Transform p, bool worldPositionStays = true)
        {
            if (p == parentField) return;
            Vector3 pos = position, sc = lossyScale; Quaternion rot = rotation;
            Attach(p);
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                var ps = p != null ? p.lossyScale : Vector3.one;
                localScale = new Vector3(Div(sc.x, ps.x), Div(sc.y, ps.y), Div(sc.z, ps.z));
            }
            EngineLoop.Refresh(gameObject);
        }
        static float Div(float a, float b) => b == 0 ? 0 : a / b;
        internal void Attach(Transform p)
        {
            parentField?.children.Remove(this);
            parentField = p;
            p?.children.Add(this);
        }
        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
                if ((t = t.children.FirstOrDefault(c => c.name == part)) == null) return null;
            return t;
        }

        public Vector3 position
        {
            get => parentField == null ? localPosition : parentField.TransformPoint(localPosition);
            set => localPosition = parentField == null ? value : parentField.InverseTransformPoint(value);
        }
        public Quaternion rotation
        {
            get => parentField == null ? localRotation : parentField.rotation * localRotation;
            set => localRotation = parentField == null ? value : Quaternion.Inverse(parentField.rotation) * value;
        }
        public Vector3 lossyScale => parentField == null ? localScale : Vector3.Scale(parentField.lossyScale, localScale);
        public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 up => rotation * Vector3.up;
        public Vector3 right => rotation * Vector3.right;
        public Vector3 TransformPoint(Vector3 p)
        {
            var w = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentField == null ? w : parentField.TransformPoint(w);
        }
        public Vector3 InverseTransformPoint(Vector3 w)
        {
            var p = parentField == null ? w : parentField.InverseTransformPoint(w);
            var l = Quaternion.Inverse(localRotation) * (p - localPosition);
            return new Vector3(Div(l.x, localScale.x), Div(l.y, localScale.y), Div(l.z, localScale.z));
        }
    }

    public partial class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f), anchoredPosition, sizeDelta = new Vector2(100, 100), pivot = new Vector2(0.5f, 0.5f);
        internal override void CopyFrom(Transform s)
        {
            base.CopyFrom(s);
            if (s is RectTransform r) { anchorMin = r.anchorMin; anchorMax = r.anchorMax; anchoredPosition = r.anchoredPosition; sizeDelta = r.sizeDelta; pivot = r.pivot; }
        }
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var d = value - offsetMin; sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); }
        }
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var d = value - offsetMax; sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); }
        }
        public Rect rect
        {
            get
            {
                var ps = parent is RectTransform pr ? pr.rect.size : Vector2.zero;
                var size = sizeDelta + Vector2.Scale(anchorMax - anchorMin, ps);
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }
}
