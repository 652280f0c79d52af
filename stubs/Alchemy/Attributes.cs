// Stands in for Alchemy's inspector attributes: a plain stand-in written from this program's
// callers. They only mark members for the editor's inspector, which does not exist here.
using System;

namespace Alchemy.Inspector
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ButtonAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class ShowInInspectorAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class LabelTextAttribute : Attribute
    {
        public LabelTextAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
