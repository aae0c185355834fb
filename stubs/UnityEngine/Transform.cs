// Stand-in for UnityEngine.Transform and RectTransform: the parent/child hierarchy (reparenting activates or
// deactivates what moves) and local position, rotation and scale composed into world values.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> Children = new List<Transform>();
        Transform parentT;

        public Vector3 localPosition = Vector3.zero;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentT; } set { SetParent(value, true); } }
        public Transform root { get { Transform t = this; while (t.parentT != null) t = t.parentT; return t; } }
        public int childCount { get { return Children.Count; } }
        public Transform GetChild(int index) { return Children[index]; }
        public IEnumerator GetEnumerator() { return new List<Transform>(Children).GetEnumerator(); }

        public Vector3 position
        {
            get { return parentT == null ? localPosition : parentT.TransformPoint(localPosition); }
            set { localPosition = parentT == null ? value : parentT.InverseTransformPoint(value); }
        }
        public Quaternion rotation
        {
            get { return parentT == null ? localRotation : parentT.rotation * localRotation; }
            set { localRotation = parentT == null ? value : Quaternion.Inverse(parentT.rotation) * value; }
        }
        public Vector3 lossyScale
        {
            // This is the parent's scale times the local scale, axis by axis, with rotation
            // ignored, so it matches Unity only when no rotation in the chain mixes axes of
            // unequal scale. For example, a parent scaled (2, 1, 1) and turned 90° about z gives a
            // child (1, 1, 1) the value (2, 1, 1) here, while Unity gives about (1, 2, 1).
            get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
        }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 up { get { return rotation * Vector3.up; } }
        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localRotation * Vector3.Scale(localScale, p) + localPosition;
            return parentT == null ? local : parentT.TransformPoint(local);
        }
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentT == null ? p : parentT.InverseTransformPoint(p);
            Vector3 unrotated = Quaternion.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Div(unrotated.x, localScale.x), Div(unrotated.y, localScale.y), Div(unrotated.z, localScale.z));
        }
        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }
        public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }
        public void Rotate(Vector3 eulers) { localRotation = localRotation * Quaternion.Euler(eulers); }
        public void Rotate(float x, float y, float z) { Rotate(new Vector3(x, y, z)); }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                t = t.Children.Find(c => c.gameObject.name == part && !c.destroyed);
                if (t == null) return null;
            }
            return t;
        }
        public bool IsChildOf(Transform other)
        {
            for (Transform t = this; t != null; t = t.parentT) if (t == other) return true;
            return false;
        }

        public void SetSiblingIndex(int index)
        {
            // Unity reorders a root object among the scene's roots; this stub does nothing for a
            // transform without a parent.
            if (parentT == null) return;
            parentT.Children.Remove(this);
            parentT.Children.Insert(Mathf.Clamp(index, 0, parentT.Children.Count), this);
        }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentT) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
            GameObject go = gameObject;
            bool wasLive = go.IsLive, wasActive = go.activeInHierarchy;
            SceneManagement.Scene oldScene = go.scene;
            if (wasLive && wasActive && p != null && !p.gameObject.activeInHierarchy) go.Deactivate();
            if (parentT != null) parentT.Children.Remove(this);
            parentT = p;
            if (p != null) p.Children.Add(this);
            else go.scene = oldScene;
            if (worldPositionStays)
            {
                position = pos; rotation = rot;
                Vector3 ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (go.IsLive && go.activeInHierarchy && (!wasActive || !wasLive)) go.RunActivation();
            else if (wasLive && wasActive && !go.activeInHierarchy) go.Deactivate();
        }

        internal void AttachTo(Transform p)
        {
            parentT = p;
            p.Children.Add(this);
        }

        internal virtual void CopyLocal(Transform other)
        {
            localPosition = other.localPosition;
            localRotation = other.localRotation;
            localScale = other.localScale;
        }
    }

    public class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }

        /// <summary>
        /// Unlike Unity, where anchoredPosition sets the position relative to the anchors and so
        /// moves the transform, this field is stored apart and never changes localPosition.
        /// </summary>
        public Vector2 anchoredPosition;
        public Vector3 anchoredPosition3D { get { return anchoredPosition; } set { anchoredPosition = value; } }
        public Vector2 sizeDelta = new Vector2(100f, 100f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        /// <summary>
        /// This rect uses sizeDelta as the size and has no anchors, so it matches Unity only when a
        /// RectTransform's anchors meet at one point. For example, with sizeDelta (100, 50) and
        /// pivot (0.5, 0.5) the rect starts at (-50, -25). For the same reason,
        /// SetSizeWithCurrentAnchors just writes the size into sizeDelta.
        /// </summary>
        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
        }

        // Bottom-left, top-left, top-right, bottom-right of the rect, in local space.
        public void GetLocalCorners(Vector3[] corners)
        {
            Rect r = rect;
            corners[0] = new Vector3(r.x, r.y); corners[1] = new Vector3(r.x, r.y + r.height);
            corners[2] = new Vector3(r.x + r.width, r.y + r.height); corners[3] = new Vector3(r.x + r.width, r.y);
        }

        internal override void CopyLocal(Transform other)
        {
            base.CopyLocal(other);
            if (other is RectTransform r)
            {
                anchoredPosition = r.anchoredPosition; sizeDelta = r.sizeDelta;
                pivot = r.pivot;
            }
        }
    }
}
