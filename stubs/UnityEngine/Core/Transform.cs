// Stand-in for UnityEngine (engine runtime): Transform (the object tree, position/rotation/scale) and RectTransform.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();
        internal Vector3 mLocalPosition = new Vector3(0f, 0f, 0f);
        internal Quaternion mLocalRotation = new Quaternion(0f, 0f, 0f, 1f);
        internal Vector3 mLocalScale = new Vector3(1f, 1f, 1f);

        internal Transform() { }

        public Transform parent
        {
            get { return mParent; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return mParent == null ? this : mParent.root; } }

        public int childCount { get { return mChildren.Count; } }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= mChildren.Count) throw new UnityException("Transform child out of bounds");
            return mChildren[index];
        }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == mParent) return;
            for (var t = p; t != null; t = t.mParent)
            {
                if (t == this) { Debug.LogError("Cannot parent a transform under itself"); return; }
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            mParent?.mChildren.Remove(this);
            mParent = p;
            if (p != null)
            {
                p.mChildren.Add(this);
                SetScene(p.gameObject.mScene);
            }
            if (worldPositionStays)
            {
                rotation = rot;
                position = pos;
                var ps = p == null ? new Vector3(1f, 1f, 1f) : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) EngineHost.HierarchyActiveChanged(gameObject);
        }

        void SetScene(SceneData scene)
        {
            gameObject.mScene = scene;
            foreach (var c in mChildren) c.SetScene(scene);
        }

        // Moves parent, children and local values over to the replacing transform (Transform -> RectTransform).
        internal void ReplaceWith(Transform other)
        {
            other.mParent = mParent;
            if (mParent != null) mParent.mChildren[mParent.mChildren.IndexOf(this)] = other;
            foreach (var c in mChildren) { c.mParent = other; other.mChildren.Add(c); }
            mChildren.Clear();
            other.localPosition = localPosition;
            other.mLocalRotation = mLocalRotation;
            other.mLocalScale = mLocalScale;
            mDestroyed = true;
        }

        internal virtual void CopyLocalFrom(Transform o)
        {
            mLocalPosition = o.mLocalPosition;
            mLocalRotation = o.mLocalRotation;
            mLocalScale = o.mLocalScale;
        }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.mChildren.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        List<Transform> Siblings
        {
            get
            {
                if (mParent != null) return mParent.mChildren;
                return null;
            }
        }

        public int GetSiblingIndex()
        {
            if (mParent != null) return mParent.mChildren.IndexOf(this);
            return EngineHost.LiveGameObjects().Where(g => g.transform.mParent == null && g.mScene == gameObject.mScene)
                .ToList().IndexOf(gameObject);
        }

        public void SetSiblingIndex(int index)
        {
            var list = Siblings;
            // In Unity a root object's sibling index reorders it among the scene's root objects.
            // In this stub, SetSiblingIndex on a root transform does nothing, so GetSiblingIndex
            // for roots keeps whatever order LiveGameObjects gives.
            if (list == null) return;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }

        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        public IEnumerator GetEnumerator() { return mChildren.ToList().GetEnumerator(); }

        public virtual Vector3 localPosition { get { return mLocalPosition; } set { mLocalPosition = value; } }

        public Quaternion localRotation { get { return mLocalRotation; } set { mLocalRotation = value; } }

        public Vector3 localScale { get { return mLocalScale; } set { mLocalScale = value; } }

        public Vector3 position
        {
            get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
            set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return mParent == null ? mLocalRotation : Mul(mParent.rotation, mLocalRotation); }
            set { mLocalRotation = mParent == null ? value : Mul(Inv(mParent.rotation), value); }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 localEulerAngles { get { return mLocalRotation.eulerAngles; } set { mLocalRotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale
        {
            get
            {
                var s = mLocalScale;
                if (mParent == null) return s;
                var p = mParent.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }

        public Vector3 forward { get { return Rot(rotation, new Vector3(0f, 0f, 1f)); } }

        public Vector3 up { get { return Rot(rotation, new Vector3(0f, 1f, 0f)); } }

        public Vector3 right { get { return Rot(rotation, new Vector3(1f, 0f, 0f)); } }

        public void Rotate(Vector3 eulers) { mLocalRotation = Mul(mLocalRotation, Quaternion.Euler(eulers)); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var s = mLocalScale;
            var lp = localPosition;
            var v = Rot(mLocalRotation, new Vector3(p.x * s.x, p.y * s.y, p.z * s.z));
            v = new Vector3(v.x + lp.x, v.y + lp.y, v.z + lp.z);
            return mParent == null ? v : mParent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var q = mParent == null ? p : mParent.InverseTransformPoint(p);
            var lp = localPosition;
            var s = mLocalScale;
            var v = Rot(Inv(mLocalRotation), new Vector3(q.x - lp.x, q.y - lp.y, q.z - lp.z));
            return new Vector3(Div(v.x, s.x), Div(v.y, s.y), Div(v.z, s.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return Rot(rotation, d); }

        public Vector3 InverseTransformDirection(Vector3 d) { return Rot(Inv(rotation), d); }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        internal static Quaternion Mul(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        internal static Quaternion Inv(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        internal static Vector3 Rot(Quaternion q, Vector3 v)
        {
            var r = Mul(Mul(q, new Quaternion(v.x, v.y, v.z, 0f)), Inv(q));
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public sealed class RectTransform : Transform
    {
        internal Vector2 mAnchoredPosition = new Vector2(0f, 0f);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition { get { return mAnchoredPosition; } set { mAnchoredPosition = value; } }

        // Where the anchors put the pivot inside the parent's rect; anchoredPosition is measured from there.
        Vector2 AnchorReference()
        {
            var pr = mParent as RectTransform;
            if (pr == null) return new Vector2(0f, 0f);
            var r = pr.rect;
            return new Vector2(r.x + r.width * Lerp(anchorMin.x, anchorMax.x, pivot.x),
                r.y + r.height * Lerp(anchorMin.y, anchorMax.y, pivot.y));
        }

        static float Lerp(float a, float b, float t) { return a + (b - a) * t; }

        public override Vector3 localPosition
        {
            get
            {
                var a = AnchorReference();
                return new Vector3(mAnchoredPosition.x + a.x, mAnchoredPosition.y + a.y, mLocalPosition.z);
            }
            set
            {
                var a = AnchorReference();
                mAnchoredPosition = new Vector2(value.x - a.x, value.y - a.y);
                mLocalPosition = new Vector3(0f, 0f, value.z);
            }
        }

        public Rect rect
        {
            get
            {
                float pw = 0f, ph = 0f;
                if (mParent is RectTransform pr) { var r = pr.rect; pw = r.width; ph = r.height; }
                float w = sizeDelta.x + (anchorMax.x - anchorMin.x) * pw;
                float h = sizeDelta.y + (anchorMax.y - anchorMin.y) * ph;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
            fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
            fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
            fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
        }

        internal override void CopyLocalFrom(Transform o)
        {
            base.CopyLocalFrom(o);
            if (o is RectTransform r)
            {
                mAnchoredPosition = r.mAnchoredPosition;
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                sizeDelta = r.sizeDelta;
            }
        }
    }
}
