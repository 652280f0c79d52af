// Stands in for Zenject's TypeValuePair: a plain stand-in written from this program's callers.
// One extra argument with the type it is offered as (so a null value still matches by type).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenject
{
    public class TypeValuePair
    {
        public TypeValuePair(Type type, object value)
        {
            Type = type;
            Value = value;
        }

        public Type Type { get; }
        public object Value { get; }

        internal static List<TypeValuePair> FromObjects(IEnumerable<object> args)
        {
            if (args == null) return new List<TypeValuePair>();
            return args.Select(a => a as TypeValuePair ?? new TypeValuePair(a?.GetType() ?? typeof(object), a)).ToList();
        }
    }
}
