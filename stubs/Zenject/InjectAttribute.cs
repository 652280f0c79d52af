// Stands in for Zenject's [Inject] attribute: a plain stand-in written from this program's callers.
// Marks fields, properties, methods, constructors and parameters that the container fills.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method
                    | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute
    {
        public object Id { get; set; }
        public bool Optional { get; set; }
    }
}
