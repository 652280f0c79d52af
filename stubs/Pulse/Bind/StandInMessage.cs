// Base of the stand-in protobuf messages of namespace pulse.cdm.bind that the program's bind
// folder uses but doesn't hold; a plain stand-in written from this program's callers. A message
// marks its properties with [Field(number)]; this base keeps the values and does the wire work
// through Google.Protobuf's parse/write contexts: fields it doesn't know are kept as unknown
// fields, merging is protobuf merging (parse of the other's bytes), and a oneof holds one member.
// The descriptor comes from BindSchema.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace pulse.cdm.bind
{
    public abstract class StandInMessage<T> : IMessage<T>, IBufferMessage, IEquatable<T>, IDeepCloneable<T>
        where T : StandInMessage<T>, new()
    {
        public static MessageParser<T> Parser { get; } = new MessageParser<T>(() => new T());
        static readonly BindField[] Fields = BindSchema.FieldsOf(typeof(T));
        static readonly Dictionary<string, BindField> ByName = Fields.ToDictionary(f => f.Name);

        readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        UnknownFieldSet _unknownFields;

        public static MessageDescriptor Descriptor => BindSchema.DescriptorOf(typeof(T));
        MessageDescriptor IMessage.Descriptor => Descriptor;

        protected TV Get<TV>([CallerMemberName] string name = null)
        {
            var f = ByName[name];
            if (_values.TryGetValue(f.Number, out var v)) return (TV)v;
            return typeof(TV) == typeof(string) ? (TV)(object)"" : default;
        }

        protected void Set(object value, [CallerMemberName] string name = null) => Set(ByName[name], value);

        /// <summary>
        /// This stub clears any field that is set to null, string fields included, while
        /// protoc-generated setters throw ArgumentNullException on a null string or bytes value.
        /// </summary>
        void Set(BindField f, object value)
        {
            if (f.Oneof != null)
            {
                ClearOneof(f.Oneof);
                if (value != null) _values[f.Number] = value;
            }
            else if (value == null || BindField.IsDefault(value)) _values.Remove(f.Number); // proto3: a default is not present
            else _values[f.Number] = value;
        }

        /// <summary>A repeated or map field's collection (made on first use, then kept).</summary>
        protected TC Collection<TC>([CallerMemberName] string name = null)
        {
            var f = ByName[name];
            if (!_values.TryGetValue(f.Number, out var v)) _values[f.Number] = v = f.NewValue();
            return (TC)v;
        }

        protected RepeatedField<TE> List<TE>([CallerMemberName] string name = null) => Collection<RepeatedField<TE>>(name);
        protected MapField<TK, TV> Map<TK, TV>([CallerMemberName] string name = null) => Collection<MapField<TK, TV>>(name);

        /// <summary>The field number of the oneof's member that is set (0 for none).</summary>
        protected int OneofCase(string oneof) => Fields.FirstOrDefault(f => f.Oneof == oneof && _values.ContainsKey(f.Number))?.Number ?? 0;

        protected void ClearOneof(string oneof)
        {
            foreach (var f in Fields)
            {
                if (f.Oneof == oneof) _values.Remove(f.Number);
            }
        }

        /// <summary>
        /// This stub copies by writing the message out and parsing it back, while protoc-generated
        /// code copies field by field, so the copy holds only what this base writes to the wire.
        /// </summary>
        public T Clone() => Parser.ParseFrom(this.ToByteString());

        public void MergeFrom(T message)
        {
            if (message != null) this.MergeFrom(message.ToByteString());
        }

        public void MergeFrom(CodedInputStream input) => input.ReadRawMessage(this);
        public void WriteTo(CodedOutputStream output) => output.WriteRawMessage(this);

        public int CalculateSize()
        {
            var size = 0;
            foreach (var f in Fields)
            {
                if (_values.TryGetValue(f.Number, out var v) && !f.IsAbsent(v)) size += f.Size(v);
            }
            return size + (_unknownFields?.CalculateSize() ?? 0);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            foreach (var f in Fields)
            {
                if (_values.TryGetValue(f.Number, out var v) && !f.IsAbsent(v)) f.Write(ref output, v);
            }
            _unknownFields?.WriteTo(ref output);
        }

        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                var number = WireFormat.GetTagFieldNumber(tag);
                var field = Array.Find(Fields, f => f.Number == number);
                if (field == null || !field.Accepts(WireFormat.GetTagWireType(tag)))
                {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    continue;
                }
                if (!_values.TryGetValue(number, out var current) && (field.IsRepeated || field.IsMap)) current = field.NewValue();
                Set(field, field.Read(ref input, current));
            }
        }

        public bool Equals(T other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            foreach (var f in Fields)
            {
                _values.TryGetValue(f.Number, out var a);
                other._values.TryGetValue(f.Number, out var b);
                if (a != null && f.IsAbsent(a) && (f.IsRepeated || f.IsMap)) a = null;
                if (b != null && f.IsAbsent(b) && (f.IsRepeated || f.IsMap)) b = null;
                if (!BindField.ValueEquals(a, b)) return false;
            }
            return Equals(_unknownFields, other._unknownFields);
        }

        public override bool Equals(object other) => Equals(other as T);

        public override int GetHashCode()
        {
            var hash = 1;
            foreach (var f in Fields)
            {
                if (_values.TryGetValue(f.Number, out var v) && !f.IsAbsent(v)) hash ^= (v.GetHashCode() * 31) + f.Number;
            }
            return hash ^ (_unknownFields?.GetHashCode() ?? 0);
        }

        public override string ToString() => JsonFormatter.ToDiagnosticString(this);
    }
}
