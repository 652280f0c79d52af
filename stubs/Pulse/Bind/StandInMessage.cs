// Base of the stand-in protobuf messages of namespace pulse.cdm.bind that the program's bind
// folder uses but doesn't hold; a plain stand-in written from this program's callers. Each
// message lists its fields (numbers of the stand-in's own choosing) and this base does the wire
// work through Google.Protobuf's parse/write contexts: fields it doesn't know are kept as unknown
// fields, merging is protobuf merging (parse of the other's bytes), and the descriptor is built
// from the same field list.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace pulse.cdm.bind
{
    public abstract class StandInMessage<T> : IMessage<T>, IBufferMessage, IEquatable<T>, IDeepCloneable<T>
        where T : StandInMessage<T>, new()
    {
        public static MessageParser<T> Parser { get; } = new MessageParser<T>(() => new T());
        static BindField[] _fields;
        static MessageDescriptor _descriptor;

        readonly Dictionary<int, object> _values = new Dictionary<int, object>();
        UnknownFieldSet _unknownFields;

        /// <summary>Declares the message's fields (called once per message type).</summary>
        protected abstract void DeclareFields(List<BindField> fields);

        internal static BindField[] Fields
        {
            get
            {
                if (_fields != null) return _fields;
                var list = new List<BindField>();
                new T().DeclareFields(list);
                return _fields = list.ToArray();
            }
        }

        public static MessageDescriptor Descriptor => _descriptor ??= BindSchema.Build(typeof(T));
        MessageDescriptor IMessage.Descriptor => Descriptor;

        protected TV Get<TV>(int number, TV fallback = default) => _values.TryGetValue(number, out var v) ? (TV)v : fallback;
        protected void Set(int number, object value)
        {
            // proto3: a field holding its default value is not present
            if (value == null || BindField.IsDefault(value)) _values.Remove(number); else _values[number] = value;
        }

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
                if (_values.TryGetValue(f.Number, out var v)) size += f.Size(v);
            }
            return size + (_unknownFields?.CalculateSize() ?? 0);
        }

        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            foreach (var f in Fields)
            {
                if (_values.TryGetValue(f.Number, out var v)) f.Write(ref output, v);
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
                _values.TryGetValue(number, out var current);
                Set(number, field.Read(ref input, current));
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
                if (_values.TryGetValue(f.Number, out var v)) hash ^= BindField.ValueHash(v) * 31 + f.Number;
            }
            return hash ^ (_unknownFields?.GetHashCode() ?? 0);
        }

        /// <summary>A JSON-like text of the set fields.</summary>
        public override string ToString()
        {
            var sb = new StringBuilder("{ ");
            foreach (var f in Fields)
            {
                if (!_values.TryGetValue(f.Number, out var v)) continue;
                if (sb.Length > 2) sb.Append(", ");
                sb.Append('"').Append(f.Name).Append("\": ").Append(BindField.Text(v));
            }
            return sb.Append(sb.Length > 2 ? " }" : "}").ToString();
        }
    }
}
