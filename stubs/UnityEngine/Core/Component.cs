// Stand-in for UnityEngine.Component: a plain stand-in written from this program's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] private GameObject _gameObject;

        public Component()
        {
            _gameObject = GameObject.Constructing;
        }

        internal void AttachTo(GameObject go) { _gameObject = go; }

        internal void MarkDestroyed() { base.DestroyNow(); }

        public GameObject gameObject { get { return _gameObject; } }
        public Transform transform { get { return _gameObject != null ? _gameObject.transform : null; } }

        public override string name
        {
            get { return _gameObject != null ? _gameObject.name : base.name; }
            set { if (_gameObject != null) _gameObject.name = value; else base.name = value; }
        }

        public string tag
        {
            get { return _gameObject.tag; }
            set { _gameObject.tag = value; }
        }

        public bool CompareTag(string t) { return _gameObject.CompareTag(t); }
        public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
        public bool TryGetComponent<T>(out T component) { return _gameObject.TryGetComponent(out component); }
        public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive) { return _gameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return _gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return _gameObject.GetComponentInParent<T>(); }
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { _gameObject.SendMessage(methodName, value, options); }

        // Destroying a component alone: its behaviour gets OnDisable/OnDestroy, then it leaves its object.
        internal override void DestroyNow()
        {
            if (IsDead) return;
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
                return;
            }
            if (this is MonoBehaviour mb) LifeCycle.Destroyed(mb);
            if (_gameObject != null) _gameObject.RemoveComponent(this);
            base.DestroyNow();
        }
    }
}
