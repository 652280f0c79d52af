// Builds, with Google.Protobuf's own descriptor types, the descriptor files of namespace
// pulse.cdm.bind that the program's bind folder imports but doesn't hold (see Files below); a
// plain stand-in written from this program's callers. The program's generated messages find their
// descriptor by position in these files, so each file pins those messages at the positions they
// ask for; the stand-in messages and enums of the file fill the other places (then numbered
// "Unused" messages, if places remain). Fields come from the classes themselves: [Field] properties
// of the stand-ins, XFieldNumber constants of the program's generated messages (found at run time
// by name, since this library can't reference the program).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Google.Protobuf;
using Google.Protobuf.Collections;
using Google.Protobuf.Reflection;

namespace pulse.cdm.bind
{
    public static class BindSchema
    {
        sealed class FileSpec
        {
            public string Name;
            public string Package;
            public Dictionary<int, string> Pinned = new Dictionary<int, string>();
            public Type[] Members = Type.EmptyTypes;
        }

        const string Cdm = "pulse.cdm.bind";

        static readonly FileSpec[] Files =
        {
            new FileSpec
            {
                Name = "pulse/cdm/bind/Enums.proto", Package = Cdm,
                Members = new[] { typeof(eSide), typeof(eGate), typeof(eSwitch), typeof(eDefaultType), typeof(eDriverWaveform), typeof(eBreathState) },
            },
            new FileSpec
            {
                Name = "pulse/cdm/bind/Properties.proto", Package = Cdm,
                Pinned =
                {
                    [46] = "ScalarMassPerMassData", [47] = "ScalarMassPerTimeData", [48] = "ScalarMassPerVolumeData", [49] = "ScalarOsmolalityData",
                    [62] = "ScalarVolumePerTimeData", [63] = "ScalarVolumePerPressureData", [64] = "ScalarVolumePerTimeAreaData", [65] = "ScalarVolumePerTimeMassData",
                },
                Members = new[]
                {
                    typeof(ScalarData), typeof(Scalar0To1Data), typeof(ScalarAmountPerTimeData), typeof(ScalarAreaData), typeof(ScalarElectricChargeData),
                    typeof(ScalarElectricCurrentData), typeof(ScalarElectricPotentialData), typeof(ScalarForceData), typeof(ScalarFrequencyData),
                    typeof(ScalarLengthData), typeof(ScalarPowerData), typeof(ScalarPressureData), typeof(ScalarPressureTimePerVolumeData),
                    typeof(ScalarTemperatureData), typeof(ScalarTimeData), typeof(ScalarVolumeData), typeof(ArrayElectricPotentialData),
                    typeof(FunctionData), typeof(CurveData), typeof(DecimalFormatData), typeof(RunningAverageData),
                },
            },
            new FileSpec { Name = "pulse/cdm/bind/Substance.proto", Package = Cdm, Members = new[] { typeof(SubstanceFractionData), typeof(SubstanceConcentrationData) } },
            new FileSpec { Name = "pulse/cdm/bind/SubstanceQuantity.proto", Package = Cdm, Pinned = { [1] = "GasSubstanceQuantityData" }, Members = new[] { typeof(SubstanceQuantityData) } },
            new FileSpec { Name = "pulse/cdm/bind/PatientNutrition.proto", Package = Cdm, Members = new[] { typeof(MealData) } },
            new FileSpec
            {
                Name = "pulse/cdm/bind/Physiology.proto", Package = Cdm,
                Pinned = { [6] = "EnergySystemData", [11] = "RespiratoryMechanicsData" },
                Members = new[] { typeof(LungImpairmentData), typeof(BloodChemistrySystemData) },
            },
            new FileSpec
            {
                Name = "pulse/cdm/bind/Compartment.proto", Package = Cdm,
                Pinned = { [15] = "ElectricalCompartmentData", [16] = "ElectricalCompartmentLinkData" },
                Members = new[] { typeof(CompartmentData), typeof(CompartmentLinkData) },
            },
            new FileSpec
            {
                Name = "pulse/cdm/bind/PatientActions.proto", Package = Cdm,
                Pinned =
                {
                    [0] = "AnyPatientActionData", [11] = "ChestCompressionData", [12] = "ChestCompressionAutomatedData", [39] = "SubstanceInfusionData",
                    [40] = "SupplementalOxygenData", [41] = "TensionPneumothoraxData", [42] = "TubeThoracostomyData", [43] = "UrinateData",
                },
                Members = typeof(PatientActionData).Assembly.GetTypes()
                    .Where(t => t.Namespace == Cdm && !t.IsAbstract && IsPatientAction(t)).Prepend(typeof(PatientActionData)).ToArray(),
            },
            new FileSpec
            {
                Name = "pulse/cdm/bind/Engine.proto", Package = Cdm,
                Pinned = { [3] = "DataRequestData", [4] = "DataRequestManagerData", [5] = "DataRequestListData" },
            },
            new FileSpec { Name = "pulse/cdm/bind/ECMO.proto", Package = Cdm, Members = new[] { typeof(ECMOSettingsData) } },
            new FileSpec { Name = "pulse/engine/bind/Physiology.proto", Package = "pulse.engine.bind", Pinned = { [0] = "BloodChemistryData" } },
        };

        static readonly object Gate = new object();
        static readonly Dictionary<string, FileDescriptor> Built = new Dictionary<string, FileDescriptor>();

        static bool IsPatientAction(Type t)
        {
            for (var b = t.BaseType; b != null; b = b.BaseType)
            {
                if (b.IsGenericType && b.GetGenericTypeDefinition() == typeof(StandInPatientAction<>)) return true;
            }
            return false;
        }

        /// <summary>The descriptor file of that name (one of Files), built on first use.</summary>
        public static FileDescriptor File(string name)
        {
            lock (Gate)
            {
                if (Built.TryGetValue(name, out var done)) return done;
                var spec = Files.First(f => f.Name == name);
                return Built[name] = Build(spec);
            }
        }

        /// <summary>The descriptor of a stand-in message: from the file of Files that holds it, or else
        /// from the program's own descriptor file that names it.</summary>
        public static MessageDescriptor DescriptorOf(Type type)
        {
            var spec = Files.FirstOrDefault(f => f.Members.Contains(type));
            if (spec != null) return File(spec.Name).MessageTypes.First(m => m.ClrType == type);
            foreach (var file in ProgramFiles())
            {
                var found = file.MessageTypes.FirstOrDefault(m => m.ClrType == type);
                if (found != null) return found;
            }
            throw new InvalidOperationException("No descriptor file names the message " + type.FullName);
        }

        /// <summary>The wire fields of a message class, in field-number order.</summary>
        public static BindField[] FieldsOf(Type type)
        {
            var fields = new List<BindField>();
            foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var a = p.GetCustomAttribute<FieldAttribute>();
                if (a != null) fields.Add(BindField.For(p, a.Number, a.Oneof, a.MessageType) ?? throw new InvalidOperationException(type.Name + "." + p.Name + " can't be a field"));
            }
            if (fields.Count == 0)
            {
                // A generated message: XFieldNumber constants, and oneofs read from XCase / XOneofCase.
                var oneofOf = new Dictionary<string, string>();
                foreach (var p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (!p.Name.EndsWith("Case") || !p.PropertyType.IsEnum || !p.PropertyType.Name.EndsWith("OneofCase")) continue;
                    foreach (var member in Enum.GetNames(p.PropertyType)) oneofOf[member] = p.Name.Substring(0, p.Name.Length - 4);
                }
                foreach (var c in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (!c.IsLiteral || c.FieldType != typeof(int) || !c.Name.EndsWith("FieldNumber")) continue;
                    var name = c.Name.Substring(0, c.Name.Length - "FieldNumber".Length);
                    var p = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                    var field = p == null ? null : BindField.For(p, (int)c.GetRawConstantValue(), oneofOf.GetValueOrDefault(name));
                    if (field != null) fields.Add(field);
                }
            }
            return fields.OrderBy(f => f.Number).ToArray();
        }

        static string FullName(Type t) => t.DeclaringType != null && t.DeclaringType.Name == "Types"
            ? FullName(t.DeclaringType.DeclaringType) + "." + t.Name
            : t.Namespace + "." + t.Name;

        static FileSpec FileHolding(string fullName) => Files.FirstOrDefault(f =>
            f.Members.Any(t => FullName(t) == fullName) || f.Pinned.Values.Any(n => f.Package + "." + n == fullName));

        static FileDescriptor Build(FileSpec spec)
        {
            var messages = spec.Members.Where(t => !t.IsEnum).ToList();
            var places = Math.Max(spec.Pinned.Count == 0 ? 0 : spec.Pinned.Keys.Max() + 1, spec.Pinned.Count + messages.Count);
            var order = new Type[places];
            var names = new string[places];
            var free = new Queue<Type>(messages.OrderBy(t => t.Name, StringComparer.Ordinal));
            for (var i = 0; i < places; i++)
            {
                if (spec.Pinned.TryGetValue(i, out var pinned))
                {
                    names[i] = pinned;
                    order[i] = ProgramType(spec.Package + "." + pinned);
                }
                else if (free.Count > 0)
                {
                    order[i] = free.Dequeue();
                    names[i] = order[i].Name;
                }
                else
                {
                    // In this stub a place with no pinned name and no member left becomes an empty
                    // message named "Unused" plus its index, with no fields and no CLR type,
                    // whereas a descriptor file written by protoc holds only the messages its
                    // .proto declares.
                    names[i] = "Unused" + i;
                }
            }

            var proto = new FileDescriptorProto { Name = spec.Name, Package = spec.Package, Syntax = "proto3" };
            var deps = new List<string>();
            var enums = spec.Members.Where(t => t.IsEnum).ToArray();
            foreach (var e in enums) proto.EnumType.Add(EnumProto(e));
            var infos = new GeneratedClrTypeInfo[places];
            for (var i = 0; i < places; i++)
            {
                var m = new DescriptorProto { Name = names[i] };
                proto.MessageType.Add(m);
                if (order[i] == null) continue;
                var fields = FieldsOf(order[i]);
                var oneofs = fields.Select(f => f.Oneof).Where(o => o != null).Distinct().ToList();
                var nestedEnums = new List<Type>();
                foreach (var o in oneofs) m.OneofDecl.Add(new OneofDescriptorProto { Name = o });
                foreach (var f in fields)
                {
                    // Map fields throw here, unlike protoc, which describes a map field as a
                    // repeated field of a nested entry message.
                    if (f.IsMap) throw new InvalidOperationException("Map fields are not described: " + order[i].Name + "." + f.Name);
                    var fd = new FieldDescriptorProto
                    {
                        Name = f.Name, Number = f.Number, JsonName = f.Name,
                        Label = f.IsRepeated ? FieldDescriptorProto.Types.Label.Repeated : FieldDescriptorProto.Types.Label.Optional,
                        Type = ProtoType(f.Kind),
                    };
                    if (f.Oneof != null) fd.OneofIndex = oneofs.IndexOf(f.Oneof);
                    if (f.Kind == BindFieldKind.Enum || f.Kind == BindFieldKind.Message)
                    {
                        var full = FullName(f.ValueType);
                        fd.TypeName = "." + full;
                        // Only nested enums that some field of the message uses are added, and
                        // nested messages are never described, whereas a protoc descriptor lists
                        // every enum and message nested in a message, used or not.
                        if (f.ValueType.DeclaringType?.DeclaringType == order[i])
                        {
                            if (!nestedEnums.Contains(f.ValueType))
                            {
                                nestedEnums.Add(f.ValueType);
                                m.EnumType.Add(EnumProto(f.ValueType));
                            }
                        }
                        else
                        {
                            var home = FileHolding(full) ?? throw new InvalidOperationException("No stand-in descriptor file holds " + full);
                            if (home != spec && !deps.Contains(home.Name)) deps.Add(home.Name);
                        }
                    }
                    m.Field.Add(fd);
                }
                var parser = order[i].GetProperty("Parser", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as MessageParser;
                infos[i] = new GeneratedClrTypeInfo(order[i], parser, fields.Select(f => f.Name).ToArray(),
                    oneofs.Count == 0 ? null : oneofs.ToArray(), nestedEnums.Count == 0 ? null : nestedEnums.ToArray(), null, null);
            }
            proto.Dependency.AddRange(deps);
            return FileDescriptor.FromGeneratedCode(proto.ToByteArray(), deps.Select(File).ToArray(),
                new GeneratedClrTypeInfo(enums.Length == 0 ? null : enums, null, infos));
        }

        static EnumDescriptorProto EnumProto(Type e)
        {
            var ed = new EnumDescriptorProto { Name = e.Name };
            foreach (var name in Enum.GetNames(e))
            {
                ed.Value.Add(new EnumValueDescriptorProto { Name = name, Number = Convert.ToInt32(Enum.Parse(e, name)) });
            }
            return ed;
        }

        /// <summary>
        /// Any kind not listed above is described as a message field in this stub, whereas protoc
        /// records each field's declared scalar type, such as sint32, fixed64 or bytes.
        /// </summary>
        static FieldDescriptorProto.Types.Type ProtoType(BindFieldKind kind) => kind switch
        {
            BindFieldKind.Double => FieldDescriptorProto.Types.Type.Double,
            BindFieldKind.Float => FieldDescriptorProto.Types.Type.Float,
            BindFieldKind.Int32 => FieldDescriptorProto.Types.Type.Int32,
            BindFieldKind.UInt32 => FieldDescriptorProto.Types.Type.Uint32,
            BindFieldKind.Int64 => FieldDescriptorProto.Types.Type.Int64,
            BindFieldKind.Bool => FieldDescriptorProto.Types.Type.Bool,
            BindFieldKind.String => FieldDescriptorProto.Types.Type.String,
            BindFieldKind.Enum => FieldDescriptorProto.Types.Type.Enum,
            _ => FieldDescriptorProto.Types.Type.Message,
        };

        // The program's assemblies: the loaded ones that reference this library, and the program
        // itself ("Core"), loaded by name if it isn't yet.
        static IEnumerable<Assembly> ProgramAssemblies()
        {
            var mine = typeof(BindSchema).Assembly.GetName().Name;
            var found = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == mine)).ToList();
            if (!found.Any(a => a.GetName().Name == "Core"))
            {
                try
                {
                    found.Add(Assembly.Load("Core"));
                }
                catch (System.IO.IOException)
                {
                }
            }
            return found;
        }

        internal static Type ProgramType(string fullName) => ProgramAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);

        static IEnumerable<FileDescriptor> ProgramFiles() => ProgramAssemblies()
            .SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && t.IsAbstract && t.IsSealed && t.Name.EndsWith("Reflection") && t.Namespace != null && t.Namespace.StartsWith("pulse."))
            .Select(ProgramFile)
            .Where(f => f != null);

        static FileDescriptor ProgramFile(Type holder)
        {
            try
            {
                return holder.GetProperty("Descriptor", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as FileDescriptor;
            }
            catch (TargetInvocationException)
            {
                return null; // a file that can't be built names nothing that can be looked up
            }
        }
    }
}
