#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.study.bind.hydrocephalus {

  /// <summary>Holder for reflection information generated from pulse/study/bind/Hydrocephalus.proto</summary>
  public static class HydrocephalusReflection {

    #region Descriptor
    /// <summary>File descriptor for pulse/study/bind/Hydrocephalus.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The getter does no work of its own; it hands back the instance the static constructor
      // built, so every read returns the same object.
      get { return descriptor; }
    }
    /// <summary>
    /// The static constructor is the only place shown that assigns this field, so nothing changes
    /// it after type initialization.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// If anything in this constructor throws, the CLR wraps the error in a
    /// TypeInitializationException. After that, every later use of this type, including Descriptor,
    /// fails the same way.
    /// </summary>
    static HydrocephalusReflection() {
      // The string pieces are joined before decoding, so the line breaks only affect layout.
      // Convert.FromBase64String throws FormatException if the joined text is not valid Base64,
      // and changing any piece changes the descriptor bytes.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiRwdWxzZS9zdHVkeS9iaW5kL0h5ZHJvY2VwaGFsdXMucHJvdG8SHnB1bHNl",
            "LnN0dWR5LmJpbmQuaHlkcm9jZXBoYWx1cyL8CQoOU2ltdWxhdGlvbkRhdGES",
            "CgoCSUQYASABKA0SDAoETmFtZRgCIAEoCRIqCiJJbnRyYWNyYW5pYWxTcGFj",
            "ZVZvbHVtZUJhc2VsaW5lX21MGAMgASgBEi8KJ0ludHJhY3JhbmlhbFNwYWNl",
            "Q29tcGxpYW5jZV9tTF9QZXJfbW1IZxgEIAEoARIzCitDZXJlYnJvc3BpbmFs",
            "Rmx1aWRBYnNvcnB0aW9uUmF0ZV9tTF9QZXJfbWluGAUgASgBEjMKK0NlcmVi",
            "cm9zcGluYWxGbHVpZFByb2R1Y3Rpb25SYXRlX21MX1Blcl9taW4YBiABKAES",
            "FgoOQnJhaW5Wb2x1bWVfbUwYByABKAESIgoaSW50cmFjcmFuaWFsU3BhY2VW",
            "b2x1bWVfbUwYCCABKAESHgoWTWVhbkJyYWluUHJlc3N1cmVfbW1IZxgJIAEo",
            "ARIrCiNNZWFuQnJhaW5WYXNjdWxhdHVyZUluRmxvd19tTF9QZXJfcxgKIAEo",
            "ARIsCiRNZWFuQnJhaW5WYXNjdWxhdHVyZU91dEZsb3dfbUxfUGVyX3MYCyAB",
            "KAESMgoqTWVhbkJyYWluQ2FyYm9uRGlveGlkZVBhcnRpYWxQcmVzc3VyZV9t",
            "bUhnGAwgASgBEisKI01lYW5CcmFpbk94eWdlblBhcnRpYWxQcmVzc3VyZV9t",
            "bUhnGA0gASgBEioKIk1lYW5JbnRyYWNyYW5pYWxTcGFjZVByZXNzdXJlX21t",
            "SGcYDiABKAESIAoYQ2FyZGlhY091dHB1dF9tTF9QZXJfbWluGA8gASgBEiQK",
            "HENlcmVicmFsQmxvb2RGbG93X21MX1Blcl9taW4YECABKAESJgoeQ2VyZWJy",
            "YWxQZXJmdXNpb25QcmVzc3VyZV9tbUhnGBEgASgBEiYKHkRpYXN0b2xpY0Fy",
            "dGVyaWFsUHJlc3N1cmVfbW1IZxgSIAEoARIdChVIZWFydEVqZWN0aW9uRnJh",
            "Y3Rpb24YEyABKAESFQoNSGVhcnRSYXRlX2JwbRgUIAEoARIcChRIZWFydFN0",
            "cm9rZVZvbHVtZV9tTBgVIAEoARIhChlJbnRyYWNyYW5pYWxQcmVzc3VyZV9t",
            "bUhnGBYgASgBEiEKGU1lYW5BcnRlcmlhbFByZXNzdXJlX21tSGcYFyABKAES",
            "JgoeTWVhbkNlbnRyYWxWZW5vdXNQcmVzc3VyZV9tbUhnGBggASgBEi8KJ1B1",
            "bG1vbmFyeURpYXN0b2xpY0FydGVyaWFsUHJlc3N1cmVfbW1IZxgZIAEoARIq",
            "CiJQdWxtb25hcnlNZWFuQXJ0ZXJpYWxQcmVzc3VyZV9tbUhnGBogASgBEisK",
            "I1B1bG1vbmFyeU1lYW5DYXBpbGxhcnlGbG93X21MX1Blcl9zGBsgASgBEi4K",
            "JlB1bG1vbmFyeVN5c3RvbGljQXJ0ZXJpYWxQcmVzc3VyZV9tbUhnGBwgASgB",
            "EiUKHVN5c3RvbGljQXJ0ZXJpYWxQcmVzc3VyZV9tbUhnGB0gASgBEi8KJ1N5",
            "c3RlbWljVmFzY3VsYXJSZXNpc3RhbmNlX21tSGdfc19QZXJfTBgeIAEoARId",
            "ChVBY2hpZXZlZFN0YWJpbGl6YXRpb24YHyABKAgSGwoTU3RhYmlsaXphdGlv",
            "blRpbWVfcxggIAEoARIdChVUb3RhbFNpbXVsYXRpb25UaW1lX3MYISABKAEi",
            "bwoSU2ltdWxhdGlvbkxpc3REYXRhEhUKDU91dHB1dFJvb3REaXIYASABKAkS",
            "QgoKU2ltdWxhdGlvbhgCIAMoCzIuLnB1bHNlLnN0dWR5LmJpbmQuaHlkcm9j",
            "ZXBoYWx1cy5TaW11bGF0aW9uRGF0YUJPCipjb20ua2l0d2FyZS5wdWxzZS5z",
            "dHVkeS5iaW5kLmh5ZHJvY2VwaGFsdXNIAaoCHnB1bHNlLnN0dWR5LmJpbmQu",
            "aHlkcm9jZXBoYWx1c2IGcHJvdG8z"));
      // The empty array means this descriptor is built with no dependency descriptors. In
      // Google.Protobuf the message entries must follow the descriptor's message order. Each
      // property-name list is matched to fields by position, so SimulationData's 33 names must
      // stay in field order. The trailing nulls mean neither message declares oneofs, enums or
      // nested messages here.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.study.bind.hydrocephalus.SimulationData), global::pulse.study.bind.hydrocephalus.SimulationData.Parser, new[]{ "ID", "Name", "IntracranialSpaceVolumeBaselineML", "IntracranialSpaceComplianceMLPerMmHg", "CerebrospinalFluidAbsorptionRateMLPerMin", "CerebrospinalFluidProductionRateMLPerMin", "BrainVolumeML", "IntracranialSpaceVolumeML", "MeanBrainPressureMmHg", "MeanBrainVasculatureInFlowMLPerS", "MeanBrainVasculatureOutFlowMLPerS", "MeanBrainCarbonDioxidePartialPressureMmHg", "MeanBrainOxygenPartialPressureMmHg", "MeanIntracranialSpacePressureMmHg", "CardiacOutputMLPerMin", "CerebralBloodFlowMLPerMin", "CerebralPerfusionPressureMmHg", "DiastolicArterialPressureMmHg", "HeartEjectionFraction", "HeartRateBpm", "HeartStrokeVolumeML", "IntracranialPressureMmHg", "MeanArterialPressureMmHg", "MeanCentralVenousPressureMmHg", "PulmonaryDiastolicArterialPressureMmHg", "PulmonaryMeanArterialPressureMmHg", "PulmonaryMeanCapillaryFlowMLPerS", "PulmonarySystolicArterialPressureMmHg", "SystolicArterialPressureMmHg", "SystemicVascularResistanceMmHgSPerL", "AchievedStabilization", "StabilizationTimeS", "TotalSimulationTimeS" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.study.bind.hydrocephalus.SimulationListData), global::pulse.study.bind.hydrocephalus.SimulationListData.Parser, new[]{ "OutputRootDir", "Simulation" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
