// Part of the Zenject stand-in (a plain stand-in written from this program's callers): finds, once per
// type, the constructor to call and the [Inject] fields, properties and methods (base types first,
// any access, readonly fields included).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ModestTree;

namespace Zenject
{
    internal sealed class InjectableMember
    {
        public string Name;
        public Type Type;
        public object Id;
        public bool Optional;
        public Action<object, object> Setter;
    }

    internal sealed class InjectTypeInfo
    {
        public ConstructorInfo Constructor;
        public readonly List<InjectableMember> Members = new List<InjectableMember>();
        public readonly List<MethodInfo> Methods = new List<MethodInfo>();
    }

    internal static class TypeAnalyzer
    {
        private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, InjectTypeInfo> Cache = new Dictionary<Type, InjectTypeInfo>();

        public static InjectTypeInfo Get(Type type)
        {
            lock (Cache)
            {
                if (!Cache.TryGetValue(type, out var info))
                {
                    info = Build(type);
                    Cache[type] = info;
                }

                return info;
            }
        }

        public static InjectAttribute GetInjectAttribute(ICustomAttributeProvider member)
        {
            var attrs = member.GetCustomAttributes(typeof(InjectAttribute), true).Cast<InjectAttribute>().ToList();
            if (attrs.Count == 0) return null;
            return new InjectAttribute { Id = attrs.Select(a => a.Id).FirstOrDefault(id => id != null), Optional = attrs.Any(a => a.Optional) };
        }

        private static InjectTypeInfo Build(Type type)
        {
            var info = new InjectTypeInfo();
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);

            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(Declared))
                {
                    var attr = GetInjectAttribute(field);
                    if (attr == null) continue;
                    info.Members.Add(new InjectableMember
                    {
                        Name = field.Name, Type = field.FieldType, Id = attr.Id, Optional = attr.Optional, Setter = field.SetValue
                    });
                }

                foreach (var prop in t.GetProperties(Declared))
                {
                    var attr = GetInjectAttribute(prop);
                    if (attr == null) continue;
                    info.Members.Add(new InjectableMember
                    {
                        Name = prop.Name, Type = prop.PropertyType, Id = attr.Id, Optional = attr.Optional, Setter = PropertySetter(t, prop)
                    });
                }

                info.Methods.AddRange(t.GetMethods(Declared).Where(m => GetInjectAttribute(m) != null));
            }

            if (!type.IsAbstract && !type.IsInterface)
            {
                var ctors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                var marked = ctors.Where(c => GetInjectAttribute(c) != null).ToList();
                var candidates = marked.Count > 0 ? marked : ctors.Where(c => c.IsPublic).ToList();
                if (candidates.Count == 0) candidates = ctors.ToList();
                // Among several candidate constructors this stub calls the one with the most
                // parameters (a class with public `()` and `(A, B)` constructors gets `(A, B)`),
                // unlike Zenject, which falls back to the one with the fewest.
                info.Constructor = candidates.OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            }

            return info;
        }

        private static Action<object, object> PropertySetter(Type declaring, PropertyInfo prop)
        {
            if (prop.SetMethod != null) return prop.SetValue;
            var backing = declaring.GetField("<" + prop.Name + ">k__BackingField", Declared);
            if (backing != null) return backing.SetValue;
            throw new ZenjectException("Cannot inject property '" + declaring.PrettyName() + "." + prop.Name + "': it has no setter.");
        }
    }
}
