// Part of the Unity stand-in (written from this program's callers): calls MonoBehaviour life-cycle
// methods, found by name whatever their access (inherited ones too), in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class LifeCycle
    {
        private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal sealed class Methods
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnDisable, OnDestroy,
                OnApplicationQuit, OnApplicationPause, OnApplicationFocus;
            public int Order;
        }

        private static readonly Dictionary<Type, Methods> Cache = new Dictionary<Type, Methods>();
        internal static readonly List<MonoBehaviour> Updaters = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> PendingStart = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> QuitListeners = new List<MonoBehaviour>();

        // Finds an instance method by name on the type or its bases below MonoBehaviour.
        // paramCount -1 accepts 0 or 1 parameters (0 preferred).
        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                var found = t.GetMethods(Flags).Where(m => m.Name == name && !m.IsGenericMethodDefinition &&
                    (paramCount < 0 ? m.GetParameters().Length <= 1 : m.GetParameters().Length == paramCount))
                    .OrderBy(m => m.GetParameters().Length).FirstOrDefault();
                if (found != null) return found;
            }
            return null;
        }

        internal static Methods Of(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out var m)) return m;
                var order = type.GetCustomAttributes(typeof(DefaultExecutionOrder), true).Cast<DefaultExecutionOrder>().FirstOrDefault();
                m = new Methods
                {
                    Awake = FindMethod(type, "Awake", 0),
                    OnEnable = FindMethod(type, "OnEnable", 0),
                    Start = FindMethod(type, "Start", 0),
                    Update = FindMethod(type, "Update", 0),
                    LateUpdate = FindMethod(type, "LateUpdate", 0),
                    FixedUpdate = FindMethod(type, "FixedUpdate", 0),
                    OnDisable = FindMethod(type, "OnDisable", 0),
                    OnDestroy = FindMethod(type, "OnDestroy", 0),
                    OnApplicationQuit = FindMethod(type, "OnApplicationQuit", 0),
                    OnApplicationPause = FindMethod(type, "OnApplicationPause", 1),
                    OnApplicationFocus = FindMethod(type, "OnApplicationFocus", 1),
                    Order = order != null ? order.order : 0,
                };
                Cache[type] = m;
                return m;
            }
        }

        internal static void Call(MonoBehaviour mb, MethodInfo method, params object[] args)
        {
            if (method == null) return;
            try
            {
                var result = method.Invoke(mb, method.GetParameters().Length == 0 ? null : args);
                // Any life-cycle method that returns an IEnumerator is run as a coroutine here,
                // Awake and Update included, though Unity runs neither of those as one.
                if (result is IEnumerator routine && !mb.IsDead && mb.gameObject.activeInHierarchy)
                {
                    Coroutines.Start(mb, routine, method.Name);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, mb);
            }
        }

        internal static bool CallByName(MonoBehaviour mb, string name, object value)
        {
            var m = FindMethod(mb.GetType(), name, -1);
            if (m == null) return false;
            Call(mb, m, value);
            return true;
        }

        internal static void Register(MonoBehaviour mb)
        {
            var m = Of(mb.GetType());
            if (m.Update == null && m.LateUpdate == null && m.FixedUpdate == null) return;
            lock (Updaters)
            {
                // Kept sorted by DefaultExecutionOrder, then by creation.
                int i = Updaters.Count;
                while (i > 0 && Of(Updaters[i - 1].GetType()).Order > m.Order) i--;
                Updaters.Insert(i, mb);
            }
        }

        // The behaviour's object is (now) active in the hierarchy: Awake once, then OnEnable if enabled.
        internal static void Activate(MonoBehaviour mb)
        {
            var m = Of(mb.GetType());
            if (!mb.Awoken)
            {
                mb.Awoken = true;
                Call(mb, m.Awake);
                if (m.OnApplicationQuit != null || m.OnApplicationPause != null || m.OnApplicationFocus != null)
                {
                    lock (QuitListeners) if (!QuitListeners.Contains(mb)) QuitListeners.Add(mb);
                }
            }
            if (mb.IsDead || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled && !mb.EnableCalled)
            {
                mb.EnableCalled = true;
                if (!mb.Started) lock (PendingStart) PendingStart.Add(mb);
                Call(mb, m.OnEnable);
            }
        }

        internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines)
        {
            if (stopCoroutines) Coroutines.Stop(mb, c => true);
            if (!mb.EnableCalled) return;
            mb.EnableCalled = false;
            Call(mb, Of(mb.GetType()).OnDisable);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool active)
        {
            if (go.activeInHierarchy != active) return;
            foreach (var mb in go.Components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.IsDead || go.activeInHierarchy != active) continue;
                if (active) Activate(mb);
                else Deactivate(mb, true);
            }
            foreach (var child in go.transform.Children.ToList())
            {
                if (child.gameObject.activeSelf) HierarchyActiveChanged(child.gameObject, active);
            }
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (mb.IsDead || mb.gameObject == null || !mb.gameObject.activeInHierarchy) return;
            if (mb.enabled) Activate(mb);
            else Deactivate(mb, false);
        }

        internal static void Destroyed(MonoBehaviour mb)
        {
            if (mb.IsDead) return;
            Deactivate(mb, true);
            if (mb.Awoken)
            {
                mb.Awoken = false;
                Call(mb, Of(mb.GetType()).OnDestroy);
            }
            Timers.Cancel(mb, null);
            lock (Updaters) Updaters.Remove(mb);
            lock (PendingStart) PendingStart.Remove(mb);
            lock (QuitListeners) QuitListeners.Remove(mb);
        }

        internal static void RunStarts()
        {
            for (int round = 0; round < 8; round++)
            {
                List<MonoBehaviour> batch;
                lock (PendingStart)
                {
                    if (PendingStart.Count == 0) return;
                    batch = PendingStart.ToList();
                    PendingStart.Clear();
                }
                foreach (var mb in batch)
                {
                    if (mb.IsDead || mb.Started) continue;
                    if (!mb.isActiveAndEnabled) continue;
                    mb.Started = true;
                    Call(mb, Of(mb.GetType()).Start);
                }
            }
        }

        internal enum Phase { Fixed, Update, Late }

        internal static void RunPhase(Phase phase)
        {
            MonoBehaviour[] list;
            lock (Updaters) list = Updaters.ToArray();
            foreach (var mb in list)
            {
                if (mb.IsDead || !mb.Started || !mb.isActiveAndEnabled) continue;
                var m = Of(mb.GetType());
                Call(mb, phase == Phase.Fixed ? m.FixedUpdate : phase == Phase.Update ? m.Update : m.LateUpdate);
            }
        }

        internal static void Broadcast(string what, object arg)
        {
            MonoBehaviour[] list;
            lock (QuitListeners) list = QuitListeners.ToArray();
            foreach (var mb in list)
            {
                if (mb.IsDead) continue;
                var m = Of(mb.GetType());
                Call(mb, what == "quit" ? m.OnApplicationQuit : what == "pause" ? m.OnApplicationPause : m.OnApplicationFocus, arg);
            }
        }
    }
}
