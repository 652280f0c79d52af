// Stands in for Zenject's [InjectOptional]: a plain stand-in written from this program's callers.
// Like [Inject], but a missing binding leaves the member untouched instead of failing.
using System;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class InjectOptionalAttribute : InjectAttribute
    {
        public InjectOptionalAttribute()
        {
            Optional = true;
        }
    }
}
