// Builds the descriptors of the stand-in protobuf messages of namespace pulse.cdm.bind from their
// field lists (see StandInMessage): one file of the stand-in's own, holding every stand-in message
// and the enums their fields use. Written from this program's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace pulse.cdm.bind
{
    internal static class BindSchema
    {
        const string Package = "pulse.cdm.bind";
        static FileDescriptor _file;
        static readonly object Gate = new object();

        internal static MessageDescriptor Build(Type type)
        {
            lock (Gate)
            {
                _file ??= Create();
            }
            return _file.MessageTypes.First(m => m.Name == type.Name);
        }

        static Type MessageBase(Type t)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
            {
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(StandInMessage<>)) return b;
            }
            return null;
        }

        static BindField[] FieldsOf(Type t) => (BindField[])MessageBase(t)
            .GetProperty("Fields", BindingFlags.NonPublic | BindingFlags.Static)
            .GetValue(null);

        static FileDescriptor Create()
        {
            var messages = typeof(BindSchema).Assembly.GetTypes()
                .Where(t => t.Namespace == Package && !t.IsAbstract && MessageBase(t) != null)
                .OrderBy(t => t.Name).ToList();
            var proto = new FileDescriptorProto { Name = "pulse/cdm/bind/StandIn.proto", Package = Package, Syntax = "proto3" };
            var enums = new SortedDictionary<string, Type>();
            foreach (var t in messages)
            {
                var m = new DescriptorProto { Name = t.Name };
                foreach (var f in FieldsOf(t))
                {
                    var fd = new FieldDescriptorProto { Name = f.Name, Number = f.Number, Label = FieldDescriptorProto.Types.Label.Optional };
                    switch (f.Kind)
                    {
                        case BindFieldKind.Double: fd.Type = FieldDescriptorProto.Types.Type.Double; break;
                        case BindFieldKind.String: fd.Type = FieldDescriptorProto.Types.Type.String; break;
                        case BindFieldKind.Bool: fd.Type = FieldDescriptorProto.Types.Type.Bool; break;
                        case BindFieldKind.Int32: fd.Type = FieldDescriptorProto.Types.Type.Int32; break;
                        case BindFieldKind.Enum:
                            fd.Type = FieldDescriptorProto.Types.Type.Enum;
                            fd.TypeName = "." + Package + "." + f.ClrType.Name;
                            enums[f.ClrType.Name] = f.ClrType;
                            break;
                        default:
                            fd.Type = FieldDescriptorProto.Types.Type.Message;
                            fd.TypeName = "." + Package + "." + f.ClrType.Name;
                            break;
                    }
                    m.Field.Add(fd);
                }
                proto.MessageType.Add(m);
            }
            foreach (var e in enums.Values)
            {
                var ed = new EnumDescriptorProto { Name = e.Name };
                foreach (var name in Enum.GetNames(e))
                {
                    ed.Value.Add(new EnumValueDescriptorProto { Name = name, Number = Convert.ToInt32(Enum.Parse(e, name)) });
                }
                proto.EnumType.Add(ed);
            }
            return FileDescriptor.BuildFromByteStrings(new[] { proto.ToByteString() })[0];
        }
    }
}
