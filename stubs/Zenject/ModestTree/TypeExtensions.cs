// Stands in for ModestTree.TypeExtensions (shipped with Zenject): a plain stand-in written from this
// program's callers (and the container's messages).
using System;
using System.Linq;

namespace ModestTree
{
    public static class TypeExtensions
    {

        public static bool DerivesFromOrEqual(this Type type, Type parentType)
        {
            return type == parentType || parentType.IsAssignableFrom(type);
        }

        // "List<Foo>" rather than "System.Collections.Generic.List`1[[...]]".
        public static string PrettyName(this Type type)
        {
            if (type == null) return "null";
            if (type.IsArray) return type.GetElementType().PrettyName() + "[]";
            var name = type.IsNested ? type.DeclaringType.PrettyName() + "." + type.Name : type.Name;
            if (!type.IsGenericType) return name;
            var tick = name.LastIndexOf('`');
            if (tick >= 0) name = name.Substring(0, tick);
            return name + "<" + string.Join(", ", type.GetGenericArguments().Select(PrettyName)) + ">";
        }
    }
}
