// Part of the Unity stand-in (written from this program's callers): which fields Unity would serialize.
// Program types: public or [SerializeField], not [NonSerialized], not readonly, not static, no delegates.
// The stand-ins' own types (this assembly): every instance field not marked [NonSerialized].
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        private static readonly Dictionary<Type, FieldInfo[]> Cache = new Dictionary<Type, FieldInfo[]>();
        private static readonly HashSet<Type> Bases = new HashSet<Type>
        {
            typeof(object), typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(Transform), typeof(RectTransform), typeof(ScriptableObject),
        };

        internal static FieldInfo[] Of(Type type)
        {
            lock (Cache)
            {
                if (Cache.TryGetValue(type, out var fields)) return fields;
                var list = new List<FieldInfo>();
                for (var t = type; t != null && !Bases.Contains(t); t = t.BaseType)
                {
                    bool own = t.Assembly == typeof(Object).Assembly;
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsDefined(typeof(NonSerializedAttribute), false) || IsDelegates(f.FieldType)) continue;
                        if (!own && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                        list.Add(f);
                    }
                }
                fields = list.ToArray();
                Cache[type] = fields;
                return fields;
            }
        }

        // Delegates (and lists of them, such as runtime event listeners) are never serialized.
        private static bool IsDelegates(Type t)
        {
            var element = t.IsArray ? t.GetElementType() : IsList(t) ? t.GetGenericArguments()[0] : t;
            return typeof(Delegate).IsAssignableFrom(element);
        }

        // A plain [Serializable] class that Unity would create and copy by value.
        internal static bool IsSerializableClass(Type t)
        {
            return t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) &&
                !t.IsArray && !typeof(Delegate).IsAssignableFrom(t) && MarkedSerializable(t) && !t.IsGenericTypeDefinition &&
                t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null &&
                !(t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && t.Namespace != null && t.Namespace.StartsWith("System"));
        }

        private static bool MarkedSerializable(Type t)
        {
            for (; t != null && t != typeof(object); t = t.BaseType)
            {
                if (t.IsDefined(typeof(SerializableAttribute), false)) return true;
            }
            return false;
        }

        internal static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }
    }
}
