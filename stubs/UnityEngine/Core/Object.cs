// Stand-in for UnityEngine.Object: a plain stand-in written from this program's callers.
// Keeps a registry of live objects; a destroyed object compares equal to null.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int _nextId;
        // Assets and other non-scene objects are tracked weakly; scene objects through GameObject.All.
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Object, object> Loose =
            new System.Runtime.CompilerServices.ConditionalWeakTable<Object, object>();
        private int _id = System.Threading.Interlocked.Increment(ref _nextId);
        private string _name;
        internal bool IsDead;
        internal bool DestroyPending;

        public Object()
        {
            if (!(this is GameObject) && !(this is Component)) Loose.AddOrUpdate(this, null);
        }

        public virtual string name
        {
            // Unlike Unity, which throws when the name of a destroyed object is read, this keeps
            // returning the stored name (or "") after destruction.
            get { return _name ?? ""; }
            set { _name = value; }
        }
        public override int GetHashCode() { return _id; }
        public override bool Equals(object other) { return other is Object o ? this == o : (other == null && !Alive(this)); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        // A memberwise copy with an identity of its own (Instantiate of assets).
        internal Object CloneIdentity()
        {
            var copy = (Object)MemberwiseClone();
            copy._id = System.Threading.Interlocked.Increment(ref _nextId);
            copy.IsDead = false;
            copy.DestroyPending = false;
            Loose.AddOrUpdate(copy, null);
            return copy;
        }

        internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.IsDead; }

        public static bool operator ==(Object a, Object b)
        {
            bool aa = Alive(a), bb = Alive(b);
            if (!aa || !bb) return aa == bb;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return Alive(o); }

        // Marks this object dead; subclasses detach themselves first.
        internal virtual void DestroyNow()
        {
            IsDead = true;
            Loose.Remove(this);
        }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (!Alive(obj) || obj.DestroyPending) return;
            if (t > 0f)
            {
                float at = Time.time + t;
                PlayerLoopRunner.Schedule(() => Time.time >= at, () => Destroy(obj));
                return;
            }
            obj.DestroyPending = true;
            PlayerLoopRunner.QueueDestroy(obj);
        }

        public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DestroyNow(); }
        // A root object (or a root object's component) moves to the scene that no load unloads.
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // A child object is left in its scene, without the warning Unity logs when
            // DontDestroyOnLoad is given a non-root object.
            if (Alive(go) && go.transform.parent == null) go.SceneHandle = SceneManagement.SceneManager.Kept.Handle;
        }
        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null, typeof(T)); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null, typeof(T)); }
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object { return (T)Cloner.Clone(original, parent, worldPositionStays, null, null, typeof(T)); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation, typeof(T)); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation, typeof(T)); }

        internal static List<Object> Snapshot()
        {
            var list = new List<Object>();
            foreach (var go in GameObject.AllSnapshot())
            {
                list.Add(go);
                list.AddRange(go.Components);
            }
            foreach (var kv in Loose) list.Add(kv.Key);
            return list;
        }

        private static IEnumerable<Object> Found(Type type, bool includeInactive)
        {
            return Snapshot().Where(o => Alive(o) && type.IsInstanceOfType(o) &&
                (includeInactive || !(o is Component c) || c.gameObject.activeInHierarchy) &&
                (includeInactive || !(o is GameObject g) || g.activeInHierarchy));
        }

        public static T FindObjectOfType<T>() where T : Object { return (T)Found(typeof(T), false).FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object { return Found(typeof(T), false).Cast<T>().ToArray(); }
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object { return Found(typeof(T), includeInactive).Cast<T>().ToArray(); }
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) { return Found(type, includeInactive).ToArray(); }
        public static T FindFirstObjectByType<T>() where T : Object { return FindObjectOfType<T>(); }
        /// <summary>
        /// In both FindObjectsByType overloads, sortMode is ignored and results keep registry
        /// order, whereas Unity sorts them by instance ID for FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(); }
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode) where T : Object { return FindObjectsOfType<T>(inactive == FindObjectsInactive.Include); }
    }
}
