// Stands in for Zenject's InjectContext: a plain stand-in written from this program's callers.
// Describes one thing being injected (what type, for which object, under which id).
using System;

namespace Zenject
{
    public class InjectContext
    {
        public InjectContext()
        {
        }

        public InjectContext(DiContainer container, Type memberType, object identifier = null, bool optional = false)
        {
            Container = container;
            MemberType = memberType;
            Identifier = identifier;
            Optional = optional;
        }

        public DiContainer Container { get; set; }
        public Type MemberType { get; set; }
        public object Identifier { get; set; }
        public bool Optional { get; set; }
        public string MemberName { get; set; }
        public Type ObjectType { get; set; }
        public object ObjectInstance { get; set; }
        public InjectContext ParentContext { get; set; }

        public override string ToString()
        {
            var id = Identifier != null ? " (id '" + Identifier + "')" : "";
            var target = ObjectType != null ? " for " + ObjectType.FullName + (MemberName != null ? "." + MemberName : "") : "";
            return MemberType?.FullName + id + target;
        }
    }
}
