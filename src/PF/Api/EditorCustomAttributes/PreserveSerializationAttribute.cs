using System;

namespace PF.Api.EditorCustomAttributes
{
    /// <summary>
    /// Marks a field, property or constructor that only the JSON serializer reaches (by reflection), so that
    /// code stripping keeps it. It carries no behaviour of its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
    public sealed class PreserveSerializationAttribute : Attribute
    {
    }
}
