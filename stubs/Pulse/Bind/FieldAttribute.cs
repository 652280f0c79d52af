// Marks a property of a stand-in protobuf message of namespace pulse.cdm.bind as a wire field
// (number, and the oneof it belongs to, if any); a plain stand-in written from this program's
// callers. The field's kind comes from the property's type.
using System;

namespace pulse.cdm.bind
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class FieldAttribute : Attribute
    {
        public FieldAttribute(int number) => Number = number;

        public int Number { get; }
        public string Oneof { get; set; }
        /// <summary>For a property typed IMessage: the name of the program's message type it holds.</summary>
        public string MessageType { get; set; }
    }
}
