// Stand-in for UnityEngine.ScriptableObject: a plain stand-in written from this program's callers.
// CreateInstance fills serialized data fields as Unity would and calls Awake and OnEnable.
using System;
using System.Reflection;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public ScriptableObject() { }

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract) return null;
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            Placeholders.FillData(so, 0);
            CallIfPresent(so, "Awake");
            CallIfPresent(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        internal static void CallIfPresent(ScriptableObject so, string method)
        {
            for (var t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try
                {
                    m.Invoke(so, null);
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
                return;
            }
        }

        internal override void DestroyNow()
        {
            if (IsDead) return;
            CallIfPresent(this, "OnDisable");
            CallIfPresent(this, "OnDestroy");
            base.DestroyNow();
        }
    }
}
