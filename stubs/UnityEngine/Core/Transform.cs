// Stand-in for UnityEngine.Transform: a plain stand-in written from this program's callers.
// A real transform tree: local position/rotation/scale composed through the parents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        [NonSerialized] internal readonly List<Transform> Children = new List<Transform>();
        [NonSerialized] private Transform _parent;
        [NonSerialized] private Vector3 _localPosition;
        [NonSerialized] private Quaternion _localRotation = Quaternion.identity;
        [NonSerialized] private Vector3 _localScale = Vector3.one;

        protected internal Transform() { }

        public bool hasChanged { get; set; }
        public Vector3 localPosition { get { return _localPosition; } set { _localPosition = value; hasChanged = true; } }
        public Quaternion localRotation { get { return _localRotation; } set { _localRotation = value; hasChanged = true; } }
        public Vector3 localScale { get { return _localScale; } set { _localScale = value; hasChanged = true; } }

        public Vector3 position
        {
            get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
        public Vector3 localEulerAngles { get { return _localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
        public Vector3 lossyScale { get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
        public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }

        public Transform parent { get { return _parent; } set { SetParent(value, true); } }
        public int childCount { get { return Children.Count; } }

        public void SetParent(Transform p) { SetParent(p, true); }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == _parent || IsDead) return;
            if (p != null && p.IsChildOf(this))
            {
                Debug.LogError("Cannot set the parent of " + name + " to one of its own children.");
                return;
            }
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool before = gameObject.activeInHierarchy;
            SetParentRaw(p);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                var ps = p == null ? Vector3.one : p.lossyScale;
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            bool after = gameObject.activeInHierarchy;
            if (before != after) LifeCycle.HierarchyActiveChanged(gameObject, after);
        }

        private static float Div(float a, float b) { return b == 0f ? a : a / b; }

        internal Transform Root { get { return _parent == null ? this : _parent.Root; } }

        internal void SetParentRaw(Transform p)
        {
            if (_parent != null)
            {
                // An object taken out of its parent stays in its root's scene.
                gameObject.SceneHandle = Root.gameObject.SceneHandle;
                _parent.Children.Remove(this);
            }
            _parent = p == null || p.IsDead ? null : p;
            if (_parent != null) _parent.Children.Add(this);
            hasChanged = true;
        }

        public Transform GetChild(int index)
        {
            // A placeholder holds the children that the program asks it for, blank.
            while (gameObject.IsPlaceholder && index >= Children.Count) Placeholders.BlankChild("Child" + Children.Count, this);
            if (index < 0 || index >= Children.Count) throw new UnityException("Transform child out of bounds");
            return Children[index];
        }

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                t = part == ".." ? t._parent : t.Children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (var t = this; t != null; t = t._parent) if (t == (object)p) return true;
            return false;
        }

        private List<Transform> Siblings { get { return _parent != null ? _parent.Children : null; } }
        /// <summary>
        /// A root transform always reports sibling index 0 here, and SetSiblingIndex,
        /// SetAsFirstSibling and SetAsLastSibling leave it where it is. Unity differs: root objects
        /// keep an order among the scene's root objects, and these calls report and change that
        /// order.
        /// </summary>
        public int GetSiblingIndex() { return Siblings == null ? 0 : Siblings.IndexOf(this); }

        public void SetSiblingIndex(int index)
        {
            var s = Siblings;
            if (s == null) return;
            s.Remove(this);
            s.Insert(Math.Max(0, Math.Min(index, s.Count)), this);
        }

        public void SetAsFirstSibling() { SetSiblingIndex(0); }
        public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

        /// <summary>
        /// The enumerator walks a copy of the child list taken when enumeration starts, so children
        /// added, moved or destroyed inside a foreach do not change what is visited. Unity differs:
        /// its enumerator reads the live children by index, so such changes during the loop can
        /// skip or repeat children.
        /// </summary>
        public IEnumerator GetEnumerator() { return Children.ToList().GetEnumerator(); }

        public Vector3 TransformPoint(Vector3 p)
        {
            var v = _localPosition + _localRotation * Vector3.Scale(_localScale, p);
            return _parent == null ? v : _parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            var local = _parent == null ? p : _parent.InverseTransformPoint(p);
            var v = Quaternion.Inverse(_localRotation) * (local - _localPosition);
            return new Vector3(Div(v.x, _localScale.x), Div(v.y, _localScale.y), Div(v.z, _localScale.z));
        }

        public Vector3 TransformDirection(Vector3 d) { return rotation * d; }

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void SetLocalPositionAndRotation(Vector3 p, Quaternion r) { localPosition = p; localRotation = r; }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.World ? translation : TransformDirection(translation);
        }

        public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
        {
            var q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = _localRotation * q;
            else rotation = q * rotation;
        }

        public void LookAt(Transform target) { LookAt(target.position, Vector3.up); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            var dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }
}
