// One wire field of a stand-in protobuf message of namespace pulse.cdm.bind, taken from a property
// (see FieldAttribute) or, for the program's own generated messages, from its XFieldNumber
// constant; a plain stand-in written from this program's callers. Singular values are written by
// hand; repeated and map fields use Google.Protobuf's own collections and codecs.
using System;
using System.Collections;
using System.Reflection;
using Google.Protobuf;
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public enum BindFieldKind { Double, Float, Int32, UInt32, Int64, Bool, String, Enum, Message }

    public class BindField
    {
        public int Number { get; private set; }
        public string Name { get; private set; }
        public string Oneof { get; private set; }
        public BindFieldKind Kind { get; private set; }
        Type _valueType;
        string _programType;
        /// <summary>Type of a singular value or of a repeated field's elements.</summary>
        public Type ValueType => _valueType ??= BindSchema.ProgramType(_programType)
            ?? throw new InvalidOperationException("The program's message type " + _programType + " is not loaded");
        public PropertyInfo Property { get; private set; }
        public virtual bool IsRepeated => false;
        public virtual bool IsMap => false;

        /// <summary>The field for a property, or null when its type is not one a field can have.</summary>
        public static BindField For(PropertyInfo property, int number, string oneof, string programType = null)
        {
            var t = property.PropertyType;
            BindField field;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(RepeatedField<>))
            {
                field = (BindField)Activator.CreateInstance(typeof(RepeatedBindField<>).MakeGenericType(t.GetGenericArguments()));
                t = t.GetGenericArguments()[0];
            }
            else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(MapField<,>))
            {
                field = (BindField)Activator.CreateInstance(typeof(MapBindField<,>).MakeGenericType(t.GetGenericArguments()));
                t = t.GetGenericArguments()[1];
            }
            else
            {
                field = new BindField();
            }
            var kind = KindOf(t);
            if (kind == null) return null;
            if (t == typeof(IMessage) && programType != null) field._programType = property.DeclaringType.Namespace + "." + programType;
            else field._valueType = t;
            field.Number = number;
            field.Name = property.Name;
            field.Oneof = oneof;
            field.Kind = kind.Value;
            field.Property = property;
            return field;
        }

        internal static BindFieldKind? KindOf(Type t)
        {
            if (t == typeof(double)) return BindFieldKind.Double;
            if (t == typeof(float)) return BindFieldKind.Float;
            if (t == typeof(int)) return BindFieldKind.Int32;
            if (t == typeof(uint)) return BindFieldKind.UInt32;
            if (t == typeof(long)) return BindFieldKind.Int64;
            if (t == typeof(bool)) return BindFieldKind.Bool;
            if (t == typeof(string)) return BindFieldKind.String;
            if (t.IsEnum) return BindFieldKind.Enum;
            if (typeof(IMessage).IsAssignableFrom(t)) return BindFieldKind.Message;
            // Other types, such as ulong or ByteString, give null here, so For builds no field for
            // them, while protobuf also has uint64 and bytes fields.
            return null;
        }

        /// <summary>
        /// int, uint, long, bool and enum values are all written as plain varints, so protobuf's
        /// zigzag (sint) and fixed-width integer encodings, which map to the same C# types, are
        /// never produced.
        /// </summary>
        internal static WireFormat.WireType WireTypeOf(BindFieldKind kind) => kind switch
        {
            BindFieldKind.Double => WireFormat.WireType.Fixed64,
            BindFieldKind.Float => WireFormat.WireType.Fixed32,
            BindFieldKind.String or BindFieldKind.Message => WireFormat.WireType.LengthDelimited,
            _ => WireFormat.WireType.Varint,
        };

        /// <summary>The value a fresh message holds (for collections, a new empty one).</summary>
        internal virtual object NewValue() => null;

        internal virtual bool Accepts(WireFormat.WireType wireType) => wireType == WireTypeOf(Kind);

        /// <summary>Whether the value is left off the wire (proto3: a default outside a oneof).</summary>
        internal virtual bool IsAbsent(object v) => v == null || (Oneof == null && IsDefault(v));

        internal virtual int Size(object v) => CodedOutputStream.ComputeTagSize(Number) + Kind switch
        {
            BindFieldKind.Double => 8,
            BindFieldKind.Float => 4,
            BindFieldKind.Int32 => CodedOutputStream.ComputeInt32Size((int)v),
            BindFieldKind.UInt32 => CodedOutputStream.ComputeUInt32Size((uint)v),
            BindFieldKind.Int64 => CodedOutputStream.ComputeInt64Size((long)v),
            BindFieldKind.Bool => 1,
            BindFieldKind.String => CodedOutputStream.ComputeStringSize((string)v),
            BindFieldKind.Enum => CodedOutputStream.ComputeEnumSize(Convert.ToInt32(v)),
            _ => CodedOutputStream.ComputeMessageSize((IMessage)v),
        };

        internal virtual void Write(ref WriteContext output, object v)
        {
            output.WriteTag(Number, WireTypeOf(Kind));
            switch (Kind)
            {
                case BindFieldKind.Double: output.WriteDouble((double)v); break;
                case BindFieldKind.Float: output.WriteFloat((float)v); break;
                case BindFieldKind.Int32: output.WriteInt32((int)v); break;
                case BindFieldKind.UInt32: output.WriteUInt32((uint)v); break;
                case BindFieldKind.Int64: output.WriteInt64((long)v); break;
                case BindFieldKind.Bool: output.WriteBool((bool)v); break;
                case BindFieldKind.String: output.WriteString((string)v); break;
                case BindFieldKind.Enum: output.WriteEnum(Convert.ToInt32(v)); break;
                default: output.WriteMessage((IMessage)v); break;
            }
        }

        /// <summary>Reads the field's value; a message read again merges into the one held.</summary>
        internal virtual object Read(ref ParseContext input, object current)
        {
            switch (Kind)
            {
                case BindFieldKind.Double: return input.ReadDouble();
                case BindFieldKind.Float: return input.ReadFloat();
                case BindFieldKind.Int32: return input.ReadInt32();
                case BindFieldKind.UInt32: return input.ReadUInt32();
                case BindFieldKind.Int64: return input.ReadInt64();
                case BindFieldKind.Bool: return input.ReadBool();
                case BindFieldKind.String: return input.ReadString();
                case BindFieldKind.Enum: return Enum.ToObject(ValueType, input.ReadEnum());
                default:
                    var message = (IMessage)(current ?? Activator.CreateInstance(ValueType));
                    input.ReadMessage(message);
                    return message;
            }
        }

        internal static bool IsDefault(object v) => v switch
        {
            double d => d == 0 && !double.IsNegative(d),
            float f => f == 0 && !float.IsNegative(f),
            string s => s.Length == 0,
            bool b => !b,
            int i => i == 0,
            uint u => u == 0,
            long l => l == 0,
            Enum e => Convert.ToInt64(e) == 0,
            ICollection c => c.Count == 0,
            _ => false,
        };

        internal static bool ValueEquals(object a, object b) => a switch
        {
            double x when b is double y => BitConverter.DoubleToInt64Bits(x) == BitConverter.DoubleToInt64Bits(y),
            float x when b is float y => BitConverter.SingleToInt32Bits(x) == BitConverter.SingleToInt32Bits(y),
            _ => Equals(a, b),
        };

        /// <summary>The codec Google.Protobuf's collections use for elements of this field.</summary>
        internal static FieldCodec<TE> CodecFor<TE>(int number, BindFieldKind kind, bool packable = true)
        {
            var packed = packable && kind != BindFieldKind.String && kind != BindFieldKind.Message;
            var tag = WireFormat.MakeTag(number, packed ? WireFormat.WireType.LengthDelimited : WireTypeOf(kind));
            object codec = kind switch
            {
                BindFieldKind.Double => FieldCodec.ForDouble(tag),
                BindFieldKind.Float => FieldCodec.ForFloat(tag),
                BindFieldKind.Int32 => FieldCodec.ForInt32(tag),
                BindFieldKind.UInt32 => FieldCodec.ForUInt32(tag),
                BindFieldKind.Int64 => FieldCodec.ForInt64(tag),
                BindFieldKind.Bool => FieldCodec.ForBool(tag),
                BindFieldKind.String => FieldCodec.ForString(tag),
                BindFieldKind.Enum => FieldCodec.ForEnum(tag, e => Convert.ToInt32(e), i => (TE)Enum.ToObject(typeof(TE), i)),
                _ => MessageCodec<TE>(tag),
            };
            return (FieldCodec<TE>)codec;
        }

        static object MessageCodec<TE>(uint tag)
        {
            var parser = typeof(TE).GetProperty("Parser", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy).GetValue(null);
            var forMessage = Array.Find(typeof(FieldCodec).GetMethods(), m => m.Name == nameof(FieldCodec.ForMessage) && m.GetParameters().Length == 2);
            return forMessage.MakeGenericMethod(typeof(TE)).Invoke(null, new[] { tag, parser });
        }
    }

    /// <summary>A repeated field, held as a RepeatedField (scalars packed, as proto3 writes them).</summary>
    public sealed class RepeatedBindField<TE> : BindField
    {
        FieldCodec<TE> _codec;
        FieldCodec<TE> Codec => _codec ??= CodecFor<TE>(Number, Kind);
        public override bool IsRepeated => true;

        internal override object NewValue() => new RepeatedField<TE>();
        internal override bool Accepts(WireFormat.WireType wireType) => wireType == WireTypeOf(Kind) || wireType == WireFormat.WireType.LengthDelimited;
        internal override bool IsAbsent(object v) => ((RepeatedField<TE>)v).Count == 0;
        internal override int Size(object v) => ((RepeatedField<TE>)v).CalculateSize(Codec);
        internal override void Write(ref WriteContext output, object v) => ((RepeatedField<TE>)v).WriteTo(ref output, Codec);

        internal override object Read(ref ParseContext input, object current)
        {
            ((RepeatedField<TE>)current).AddEntriesFrom(ref input, Codec);
            return current;
        }
    }

    /// <summary>A map field, held as a MapField.</summary>
    public sealed class MapBindField<TK, TV> : BindField
    {
        MapField<TK, TV>.Codec _codec;
        MapField<TK, TV>.Codec Codec => _codec ??= new MapField<TK, TV>.Codec(
            CodecFor<TK>(1, KindOf(typeof(TK)).Value, false), CodecFor<TV>(2, Kind, false), WireFormat.MakeTag(Number, WireFormat.WireType.LengthDelimited));
        public override bool IsMap => true;

        internal override object NewValue() => new MapField<TK, TV>();
        internal override bool Accepts(WireFormat.WireType wireType) => wireType == WireFormat.WireType.LengthDelimited;
        internal override bool IsAbsent(object v) => ((MapField<TK, TV>)v).Count == 0;
        internal override int Size(object v) => ((MapField<TK, TV>)v).CalculateSize(Codec);
        internal override void Write(ref WriteContext output, object v) => ((MapField<TK, TV>)v).WriteTo(ref output, Codec);

        internal override object Read(ref ParseContext input, object current)
        {
            ((MapField<TK, TV>)current).AddEntriesFrom(ref input, Codec);
            return current;
        }
    }
}
