// Stand-in for UnityEngine.GameObject: a plain stand-in written from this program's callers.
// Holds its components (the first is always its transform) and the active flag; all live objects
// are kept in a registry. A root object belongs to a scene (a child to its root's): the active one when
// it was made, until it is moved (SceneManager.MoveGameObjectToScene, DontDestroyOnLoad).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        private static readonly List<GameObject> All = new List<GameObject>();
        [ThreadStatic] internal static GameObject Constructing;

        internal readonly List<Component> Components = new List<Component>();
        private bool _activeSelf = true;
        private Transform _transform;
        // A blank placeholder for a scene or prefab object: a component that the program asks it for and
        // that it lacks is added blank, as the prefab would have held it.
        internal bool IsPlaceholder;
        // Set by a DI container on the objects it creates: a component that a placeholder under them adds on
        // demand is injected before its Awake, as the prefab's own components would have been.
        internal Action<Component> Injector;
        internal int SceneHandle = SceneManagement.SceneManager.GetActiveScene().handle;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, true) { }

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (var t in components)
            {
                // In Unity, listing RectTransform here turns the new object's Transform into a
                // RectTransform. Here every object already has one, so both transform types are
                // skipped.
                if (t != typeof(Transform) && t != typeof(RectTransform)) AddComponent(t);
            }
        }

        // Creates an object whose activeSelf starts as given (used by placeholders and Instantiate).
        internal GameObject(string name, bool active)
        {
            this.name = name;
            _activeSelf = active;
            // Every object carries a RectTransform: without scenes, UI code expects one on its placeholders.
            _transform = new RectTransform();
            _transform.AttachTo(this);
            Components.Add(_transform);
            lock (All) All.Add(this);
        }

        internal static List<GameObject> AllSnapshot()
        {
            lock (All) return All.ToList();
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return _transform; } }
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Unity accepts only layers 0 to 31 and logs an error for any other value. This stub keeps
        /// whatever int is set.
        /// </summary>
        public int layer { get; set; }

        public SceneManagement.Scene scene { get { return new SceneManagement.Scene(_transform.Root.gameObject.SceneHandle); } }
        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (IsDead || !_activeSelf) return false;
                var p = _transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>
        /// Unity reports an error for a tag that is not defined in the project. This stub only
        /// compares the strings, so an unknown tag just gives false.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public void SetActive(bool value)
        {
            if (IsDead || _activeSelf == value) return;
            bool before = activeInHierarchy;
            _activeSelf = value;
            bool after = activeInHierarchy;
            if (before != after) LifeCycle.HierarchyActiveChanged(this, after);
        }

        internal Component AddComponentCore(Type type, bool fill, bool inject = false)
        {
            if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.IsInterface) return null;
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return type.IsInstanceOfType(_transform) ? _transform : null;
            }
            if (fill)
            {
                foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                {
                    foreach (var need in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    {
                        // An interface or abstract type asked for gets its one concrete class (Placeholders.ConcreteFor).
                        if (need != null && GetComponent(need) == null) AddComponentCore(Placeholders.ConcreteFor(need), true, inject);
                    }
                }
            }
            var saved = Constructing;
            Constructing = this;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (System.Reflection.TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
            finally
            {
                Constructing = saved;
            }
            c.AttachTo(this);
            Components.Add(c);
            if (fill) Placeholders.Fill(c, inject);
            if (c is MonoBehaviour mb)
            {
                if (inject) SelfAndAncestors(true).Select(g => g.Injector).FirstOrDefault(i => i != null)?.Invoke(c);
                LifeCycle.Register(mb);
                if (activeInHierarchy) LifeCycle.Activate(mb);
            }
            return c;
        }

        public Component AddComponent(Type componentType) { return AddComponentCore(componentType, true); }
        public T AddComponent<T>() where T : Component { return (T)AddComponentCore(typeof(T), true); }

        internal void RemoveComponent(Component c) { Components.Remove(c); }

        public Component GetComponent(Type type)
        {
            foreach (var c in Components)
            {
                if (!c.IsDead && type.IsInstanceOfType(c)) return c;
            }
            // Unity's GetComponent never adds anything and gives null when no component matches.
            // Here a placeholder instead takes the missing Component type from Placeholders or
            // adds it blank and returns it, so the lookup changes the object.
            if (!IsPlaceholder || !typeof(Component).IsAssignableFrom(type)) return null;
            var held = Placeholders.Held(this, type, null);
            if (held != null) return held;
            var concrete = Placeholders.ConcreteFor(type);
            if (!concrete.IsAbstract) return AddComponentCore(concrete, true, true);
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public Component[] GetComponents(Type type) { return Components.Where(c => !c.IsDead && type.IsInstanceOfType(c)).ToArray(); }
        public T[] GetComponents<T>() { return Components.Where(c => !c.IsDead && c is T).Cast<T>().ToArray(); }

        internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in _transform.Children.ToList())
            {
                foreach (var g in child.gameObject.SelfAndDescendants(includeInactive)) yield return g;
            }
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            return SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            // A placeholder sits under the owner that points at it, even a hidden one; it is searched as the scene object it stands for.
            return SelfAndDescendants(includeInactive || IsPlaceholder).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
        public T GetComponentInChildren<T>(bool includeInactive) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

        internal IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
            }
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            return SelfAndAncestors(includeInactive).Select(g => g.GetComponent(type)).FirstOrDefault(c => c != null);
        }

        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }
        public T GetComponentInParent<T>(bool includeInactive) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool any = false;
            foreach (var c in Components.OfType<MonoBehaviour>().ToList())
            {
                any |= LifeCycle.CallByName(c, methodName, value);
            }
            if (!any && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        internal override void DestroyNow()
        {
            if (IsDead) return;
            if (activeInHierarchy) LifeCycle.HierarchyActiveChanged(this, false);
            DestroySubtree();
            _transform.SetParentRaw(null);
        }

        private void DestroySubtree()
        {
            foreach (var child in _transform.Children.ToList()) child.gameObject.DestroySubtree();
            foreach (var c in Components.ToList())
            {
                if (c is MonoBehaviour mb) LifeCycle.Destroyed(mb);
                c.MarkDestroyed();
            }
            lock (All) All.Remove(this);
            base.DestroyNow();
        }

        public static GameObject Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in AllSnapshot())
            {
                if (!g.activeInHierarchy || g.name != parts[0]) continue;
                if (name.StartsWith("/") && g.transform.parent != null) continue;
                if (parts.Length == 1) return g;
                var t = g.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
