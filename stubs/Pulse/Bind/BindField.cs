// Field description used by the stand-in protobuf messages of namespace pulse.cdm.bind (see
// StandInMessage); a plain stand-in written from this program's callers.
using System;
using System.Globalization;
using Google.Protobuf;

namespace pulse.cdm.bind
{
    public enum BindFieldKind { Double, String, Bool, Int32, Enum, Message }

    public sealed class BindField
    {
        public readonly int Number;
        public readonly string Name;
        public readonly BindFieldKind Kind;
        /// <summary>The enum or message type of the field (null for the other kinds).</summary>
        public readonly Type ClrType;

        BindField(int number, string name, BindFieldKind kind, Type clrType)
        {
            Number = number;
            Name = name;
            Kind = kind;
            ClrType = clrType;
        }

        public static BindField Double(int n, string name) => new BindField(n, name, BindFieldKind.Double, null);
        public static BindField String(int n, string name) => new BindField(n, name, BindFieldKind.String, null);
        public static BindField Bool(int n, string name) => new BindField(n, name, BindFieldKind.Bool, null);
        public static BindField Int32(int n, string name) => new BindField(n, name, BindFieldKind.Int32, null);
        public static BindField Enum<TE>(int n, string name) where TE : struct, Enum => new BindField(n, name, BindFieldKind.Enum, typeof(TE));
        public static BindField Message<TM>(int n, string name) where TM : IMessage, new() => new BindField(n, name, BindFieldKind.Message, typeof(TM));

        WireFormat.WireType WireType => Kind switch
        {
            BindFieldKind.Double => WireFormat.WireType.Fixed64,
            BindFieldKind.String or BindFieldKind.Message => WireFormat.WireType.LengthDelimited,
            _ => WireFormat.WireType.Varint,
        };

        internal bool Accepts(WireFormat.WireType wireType) => wireType == WireType;

        internal int Size(object v) => CodedOutputStream.ComputeTagSize(Number) + Kind switch
        {
            BindFieldKind.Double => CodedOutputStream.ComputeDoubleSize((double)v),
            BindFieldKind.String => CodedOutputStream.ComputeStringSize((string)v),
            BindFieldKind.Bool => CodedOutputStream.ComputeBoolSize((bool)v),
            BindFieldKind.Int32 => CodedOutputStream.ComputeInt32Size((int)v),
            BindFieldKind.Enum => CodedOutputStream.ComputeEnumSize(System.Convert.ToInt32(v)),
            _ => CodedOutputStream.ComputeMessageSize((IMessage)v),
        };

        internal void Write(ref WriteContext output, object v)
        {
            output.WriteTag(Number, WireType);
            switch (Kind)
            {
                case BindFieldKind.Double: output.WriteDouble((double)v); break;
                case BindFieldKind.String: output.WriteString((string)v); break;
                case BindFieldKind.Bool: output.WriteBool((bool)v); break;
                case BindFieldKind.Int32: output.WriteInt32((int)v); break;
                case BindFieldKind.Enum: output.WriteEnum(System.Convert.ToInt32(v)); break;
                default: output.WriteMessage((IMessage)v); break;
            }
        }

        internal object Read(ref ParseContext input, object current)
        {
            switch (Kind)
            {
                case BindFieldKind.Double: return input.ReadDouble();
                case BindFieldKind.String: return input.ReadString();
                case BindFieldKind.Bool: return input.ReadBool();
                case BindFieldKind.Int32: return input.ReadInt32();
                case BindFieldKind.Enum: return System.Enum.ToObject(ClrType, input.ReadEnum());
                default:
                    var message = (IMessage)(current ?? Activator.CreateInstance(ClrType));
                    input.ReadMessage(message);
                    return message;
            }
        }

        internal static bool IsDefault(object v) => v switch
        {
            double d => d == 0 && !double.IsNegative(d),
            string s => s.Length == 0,
            bool b => !b,
            int i => i == 0,
            Enum e => System.Convert.ToInt32(e) == 0,
            _ => false,
        };

        internal static bool ValueEquals(object a, object b) => a is double x && b is double y
            ? BitConverter.DoubleToInt64Bits(x) == BitConverter.DoubleToInt64Bits(y)
            : Equals(a, b);

        internal static int ValueHash(object v) => v?.GetHashCode() ?? 0;

        internal static string Text(object v) => v switch
        {
            string s => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"",
            double d => d.ToString("R", CultureInfo.InvariantCulture),
            bool b => b ? "true" : "false",
            Enum e => "\"" + e + "\"",
            _ => Convert.ToString(v, CultureInfo.InvariantCulture),
        };
    }
}
