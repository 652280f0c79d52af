/*
 * Builds and caches the protobuf reflection descriptor for the mechanical ventilator schema, which
 * pairs a ventilator settings message with a ventilator state message. The static constructor
 * decodes the embedded serialized descriptor bytes and hands them to FromGeneratedCode with the
 * descriptors of the Enums, Properties and Substance files it depends on. It also gives the CLR
 * types, parsers and C# property names for the two generated message classes,
 * MechanicalVentilatorSettingsData and MechanicalVentilatorData. The Descriptor property only
 * returns the cached result. The runtime runs the static constructor before the first read of
 * Descriptor, so callers never see it unset. The warnings turned off are the C# ones for missing
 * XML documentation (1591), use of obsolete members (0612) and CLSCompliant attributes in an
 * assembly that is not marked CLS-compliant (3021).
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>Holder for reflection information generated from pulse/cdm/bind/MechanicalVentilator.proto</summary>
  public static class MechanicalVentilatorReflection {
    #region Descriptor
    /// <summary>
    /// Written once, by the static constructor, and never reassigned afterwards, so every reader
    /// shares the same descriptor instance for the life of the application domain.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Entry point for protobuf reflection over this schema, for example for finding message or
    /// field descriptors by name or for use with JSON formatting and type registries. Reading it
    /// forces the static constructor to run first. It also forces the constructors of the three
    /// dependency reflection classes to run, because their descriptors are read while this one is
    /// built.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field without any lazy checks. Initialization is already handled by the
      // runtime's one-time, thread-safe static constructor semantics.
      get { return descriptor; }
    }

    /// <summary>
    /// The runtime runs this at most once per type. If any step throws, such as a malformed byte
    /// string or a failing dependency descriptor, the exception is wrapped in a
    /// TypeInitializationException. Every later access to this class then fails the same way
    /// instead of retrying.
    /// </summary>
    static MechanicalVentilatorReflection() {
      // The chunks are joined in the order written and then base64-decoded into the serialized
      // file descriptor that FromGeneratedCode parses. Changing, dropping or reordering any chunk
      // corrupts the data. Convert.FromBase64String throws FormatException if the joined text is
      // not valid base64.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CilwdWxzZS9jZG0vYmluZC9NZWNoYW5pY2FsVmVudGlsYXRvci5wcm90bxIO",
            "cHVsc2UuY2RtLmJpbmQaGnB1bHNlL2NkbS9iaW5kL0VudW1zLnByb3RvGh9w",
            "dWxzZS9jZG0vYmluZC9Qcm9wZXJ0aWVzLnByb3RvGh5wdWxzZS9jZG0vYmlu",
            "ZC9TdWJzdGFuY2UucHJvdG8iyxUKIE1lY2hhbmljYWxWZW50aWxhdG9yU2V0",
            "dGluZ3NEYXRhEisKCkNvbm5lY3Rpb24YASABKA4yFy5wdWxzZS5jZG0uYmlu",
            "ZC5lU3dpdGNoEjoKEENvbm5lY3Rpb25Wb2x1bWUYAiABKAsyIC5wdWxzZS5j",
            "ZG0uYmluZC5TY2FsYXJWb2x1bWVEYXRhEj8KCkNvbXBsaWFuY2UYAyABKAsy",
            "Ky5wdWxzZS5jZG0uYmluZC5TY2FsYXJWb2x1bWVQZXJQcmVzc3VyZURhdGES",
            "QwoWRHJpdmVyRGFtcGluZ1BhcmFtZXRlchgEIAEoCzIjLnB1bHNlLmNkbS5i",
            "aW5kLlNjYWxhckZyZXF1ZW5jeURhdGESSwodUG9zaXRpdmVFbmRFeHBpcmF0",
            "b3J5UHJlc3N1cmUYBSABKAsyIi5wdWxzZS5jZG0uYmluZC5TY2FsYXJQcmVz",
            "c3VyZURhdGFIABJIChpGdW5jdGlvbmFsUmVzaWR1YWxDYXBhY2l0eRgGIAEo",
            "CzIiLnB1bHNlLmNkbS5iaW5kLlNjYWxhclByZXNzdXJlRGF0YUgAEkYKE0V4",
            "cGlyYXRpb25DeWNsZUZsb3cYByABKAsyJy5wdWxzZS5jZG0uYmluZC5TY2Fs",
            "YXJWb2x1bWVQZXJUaW1lRGF0YUgBEkUKF0V4cGlyYXRpb25DeWNsZVByZXNz",
            "dXJlGAggASgLMiIucHVsc2UuY2RtLmJpbmQuU2NhbGFyUHJlc3N1cmVEYXRh",
            "SAESPQoTRXhwaXJhdGlvbkN5Y2xlVGltZRgJIAEoCzIeLnB1bHNlLmNkbS5i",
            "aW5kLlNjYWxhclRpbWVEYXRhSAESQQoVRXhwaXJhdGlvbkN5Y2xlVm9sdW1l",
            "GAogASgLMiAucHVsc2UuY2RtLmJpbmQuU2NhbGFyVm9sdW1lRGF0YUgBEkIK",
            "H0V4cGlyYXRpb25DeWNsZVJlc3BpcmF0b3J5TW9kZWwYCyABKA4yFy5wdWxz",
            "ZS5jZG0uYmluZC5lU3dpdGNoSAESPgoURXhwaXJhdGlvbkxpbWJWb2x1bWUY",
            "DCABKAsyIC5wdWxzZS5jZG0uYmluZC5TY2FsYXJWb2x1bWVEYXRhElEKGEV4",
            "cGlyYXRpb25UdWJlUmVzaXN0YW5jZRgNIAEoCzIvLnB1bHNlLmNkbS5iaW5k",
            "LlNjYWxhclByZXNzdXJlVGltZVBlclZvbHVtZURhdGESUgoZRXhwaXJhdGlv",
            "blZhbHZlUmVzaXN0YW5jZRgOIAEoCzIvLnB1bHNlLmNkbS5iaW5kLlNjYWxh",
            "clByZXNzdXJlVGltZVBlclZvbHVtZURhdGESPwoVRXhwaXJhdGlvblZhbHZl",
            "Vm9sdW1lGA8gASgLMiAucHVsc2UuY2RtLmJpbmQuU2NhbGFyVm9sdW1lRGF0",
            "YRI7ChJFeHBpcmF0aW9uV2F2ZWZvcm0YECABKA4yHy5wdWxzZS5jZG0uYmlu",
            "ZC5lRHJpdmVyV2F2ZWZvcm0SQAoYRXhwaXJhdGlvbldhdmVmb3JtUGVyaW9k",
            "GBEgASgLMh4ucHVsc2UuY2RtLmJpbmQuU2NhbGFyVGltZURhdGESRwoUSW5z",
            "cGlyYXRpb25MaW1pdEZsb3cYEiABKAsyJy5wdWxzZS5jZG0uYmluZC5TY2Fs",
            "YXJWb2x1bWVQZXJUaW1lRGF0YUgCEkYKGEluc3BpcmF0aW9uTGltaXRQcmVz",
            "c3VyZRgTIAEoCzIiLnB1bHNlLmNkbS5iaW5kLlNjYWxhclByZXNzdXJlRGF0",
            "YUgCEkIKFkluc3BpcmF0aW9uTGltaXRWb2x1bWUYFCABKAsyIC5wdWxzZS5j",
            "ZG0uYmluZC5TY2FsYXJWb2x1bWVEYXRhSAISPAoUSW5zcGlyYXRpb25QYXVz",
            "ZVRpbWUYFSABKAsyHi5wdWxzZS5jZG0uYmluZC5TY2FsYXJUaW1lRGF0YRJI",
            "ChVJbnNwaXJhdGlvblRhcmdldEZsb3cYFiABKAsyJy5wdWxzZS5jZG0uYmlu",
            "ZC5TY2FsYXJWb2x1bWVQZXJUaW1lRGF0YUgDEkUKF1BlYWtJbnNwaXJhdG9y",
            "eVByZXNzdXJlGBcgASgLMiIucHVsc2UuY2RtLmJpbmQuU2NhbGFyUHJlc3N1",
            "cmVEYXRhSAMSRwodSW5zcGlyYXRpb25NYWNoaW5lVHJpZ2dlclRpbWUYGCAB",
            "KAsyHi5wdWxzZS5jZG0uYmluZC5TY2FsYXJUaW1lRGF0YUgEElAKHUluc3Bp",
            "cmF0aW9uUGF0aWVudFRyaWdnZXJGbG93GBkgASgLMicucHVsc2UuY2RtLmJp",
            "bmQuU2NhbGFyVm9sdW1lUGVyVGltZURhdGFIBRJPCiFJbnNwaXJhdGlvblBh",
            "dGllbnRUcmlnZ2VyUHJlc3N1cmUYGiABKAsyIi5wdWxzZS5jZG0uYmluZC5T",
            "Y2FsYXJQcmVzc3VyZURhdGFIBRJMCilJbnNwaXJhdGlvblBhdGllbnRUcmln",
            "Z2VyUmVzcGlyYXRvcnlNb2RlbBgbIAEoDjIXLnB1bHNlLmNkbS5iaW5kLmVT",
            "d2l0Y2hIBRI/ChVJbnNwaXJhdGlvbkxpbWJWb2x1bWUYHCABKAsyIC5wdWxz",
            "ZS5jZG0uYmluZC5TY2FsYXJWb2x1bWVEYXRhElIKGUluc3BpcmF0aW9uVHVi",
            "ZVJlc2lzdGFuY2UYHSABKAsyLy5wdWxzZS5jZG0uYmluZC5TY2FsYXJQcmVz",
            "c3VyZVRpbWVQZXJWb2x1bWVEYXRhElMKGkluc3BpcmF0aW9uVmFsdmVSZXNp",
            "c3RhbmNlGB4gASgLMi8ucHVsc2UuY2RtLmJpbmQuU2NhbGFyUHJlc3N1cmVU",
            "aW1lUGVyVm9sdW1lRGF0YRJAChZJbnNwaXJhdGlvblZhbHZlVm9sdW1lGB8g",
            "ASgLMiAucHVsc2UuY2RtLmJpbmQuU2NhbGFyVm9sdW1lRGF0YRI8ChNJbnNw",
            "aXJhdGlvbldhdmVmb3JtGCAgASgOMh8ucHVsc2UuY2RtLmJpbmQuZURyaXZl",
            "cldhdmVmb3JtEkEKGUluc3BpcmF0aW9uV2F2ZWZvcm1QZXJpb2QYISABKAsy",
            "Hi5wdWxzZS5jZG0uYmluZC5TY2FsYXJUaW1lRGF0YRJAChRSZWxpZWZWYWx2",
            "ZVRocmVzaG9sZBgiIAEoCzIiLnB1bHNlLmNkbS5iaW5kLlNjYWxhclByZXNz",
            "dXJlRGF0YRI2CgxZUGllY2VWb2x1bWUYIyABKAsyIC5wdWxzZS5jZG0uYmlu",
            "ZC5TY2FsYXJWb2x1bWVEYXRhEkIKE0ZyYWN0aW9uSW5zcGlyZWRHYXMYJCAD",
            "KAsyJS5wdWxzZS5jZG0uYmluZC5TdWJzdGFuY2VGcmFjdGlvbkRhdGESUAoc",
            "Q29uY2VudHJhdGlvbkluc3BpcmVkQWVyb3NvbBglIAMoCzIqLnB1bHNlLmNk",
            "bS5iaW5kLlN1YnN0YW5jZUNvbmNlbnRyYXRpb25EYXRhQhQKEkV4cGlyYXRv",
            "cnlCYXNlbGluZUIRCg9FeHBpcmF0aW9uQ3ljbGVCEgoQSW5zcGlyYXRpb25M",
            "aW1pdEITChFJbnNwaXJhdG9yeVRhcmdldEIbChlJbnNwaXJhdGlvbk1hY2hp",
            "bmVUcmlnZ2VyQhsKGUluc3BpcmF0aW9uUGF0aWVudFRyaWdnZXIi5A8KGE1l",
            "Y2hhbmljYWxWZW50aWxhdG9yRGF0YRI6Cg5BaXJ3YXlQcmVzc3VyZRgBIAEo",
            "CzIiLnB1bHNlLmNkbS5iaW5kLlNjYWxhclByZXNzdXJlRGF0YRIxCgtCcmVh",
            "dGhTdGF0ZRgCIAEoDjIcLnB1bHNlLmNkbS5iaW5kLmVCcmVhdGhTdGF0ZRJR",
            "ChxEeW5hbWljUmVzcGlyYXRvcnlDb21wbGlhbmNlGAMgASgLMisucHVsc2Uu",
            "Y2RtLmJpbmQuU2NhbGFyVm9sdW1lUGVyUHJlc3N1cmVEYXRhEkUKHUVuZFRp",
            "ZGFsQ2FyYm9uRGlveGlkZUZyYWN0aW9uGAQgASgLMh4ucHVsc2UuY2RtLmJp",
            "bmQuU2NhbGFyMFRvMURhdGESSQodRW5kVGlkYWxDYXJib25EaW94aWRlUHJl",
            "c3N1cmUYBSABKAsyIi5wdWxzZS5jZG0uYmluZC5TY2FsYXJQcmVzc3VyZURh",
            "dGESPgoWRW5kVGlkYWxPeHlnZW5GcmFjdGlvbhgGIAEoCzIeLnB1bHNlLmNk",
            "bS5iaW5kLlNjYWxhcjBUbzFEYXRhEkIKFkVuZFRpZGFsT3h5Z2VuUHJlc3N1",
            "cmUYByABKAsyIi5wdWxzZS5jZG0uYmluZC5TY2FsYXJQcmVzc3VyZURhdGES",
            "PwoORXhwaXJhdG9yeUZsb3cYCCABKAsyJy5wdWxzZS5jZG0uYmluZC5TY2Fs",
            "YXJWb2x1bWVQZXJUaW1lRGF0YRJNChRFeHBpcmF0b3J5UmVzaXN0YW5jZRgJ",
            "IAEoCzIvLnB1bHNlLmNkbS5iaW5kLlNjYWxhclByZXNzdXJlVGltZVBlclZv",
            "bHVtZURhdGESPwoVRXhwaXJhdG9yeVRpZGFsVm9sdW1lGAogASgLMiAucHVs",
            "c2UuY2RtLmJpbmQuU2NhbGFyVm9sdW1lRGF0YRJSCiZFeHRyaW5zaWNQb3Np",
            "dGl2ZUVuZEV4cGlyYXRvcnlQcmVzc3VyZRgLIAEoCzIiLnB1bHNlLmNkbS5i",
            "aW5kLlNjYWxhclByZXNzdXJlRGF0YRI+ChpJbnNwaXJhdG9yeUV4cGlyYXRv",
            "cnlSYXRpbxgMIAEoCzIaLnB1bHNlLmNkbS5iaW5kLlNjYWxhckRhdGESQAoP",
            "SW5zcGlyYXRvcnlGbG93GA0gASgLMicucHVsc2UuY2RtLmJpbmQuU2NhbGFy",
            "Vm9sdW1lUGVyVGltZURhdGESTgoVSW5zcGlyYXRvcnlSZXNpc3RhbmNlGA4g",
            "ASgLMi8ucHVsc2UuY2RtLmJpbmQuU2NhbGFyUHJlc3N1cmVUaW1lUGVyVm9s",
            "dW1lRGF0YRJAChZJbnNwaXJhdG9yeVRpZGFsVm9sdW1lGA8gASgLMiAucHVs",
            "c2UuY2RtLmJpbmQuU2NhbGFyVm9sdW1lRGF0YRJSCiZJbnRyaW5zaWNQb3Np",
            "dGl2ZUVuZEV4cGlyYXRvcnlQcmVzc3VyZRgQIAEoCzIiLnB1bHNlLmNkbS5i",
            "aW5kLlNjYWxhclByZXNzdXJlRGF0YRI0CgxMZWFrRnJhY3Rpb24YESABKAsy",
            "Hi5wdWxzZS5jZG0uYmluZC5TY2FsYXIwVG8xRGF0YRI+ChJNZWFuQWlyd2F5",
            "UHJlc3N1cmUYEiABKAsyIi5wdWxzZS5jZG0uYmluZC5TY2FsYXJQcmVzc3Vy",
            "ZURhdGESQwoSUGVha0V4cGlyYXRvcnlGbG93GBMgASgLMicucHVsc2UuY2Rt",
            "LmJpbmQuU2NhbGFyVm9sdW1lUGVyVGltZURhdGESRAoTUGVha0luc3BpcmF0",
            "b3J5RmxvdxgUIAEoCzInLnB1bHNlLmNkbS5iaW5kLlNjYWxhclZvbHVtZVBl",
            "clRpbWVEYXRhEkMKF1BlYWtJbnNwaXJhdG9yeVByZXNzdXJlGBUgASgLMiIu",
            "cHVsc2UuY2RtLmJpbmQuU2NhbGFyUHJlc3N1cmVEYXRhEjsKD1BsYXRlYXVQ",
            "cmVzc3VyZRgWIAEoCzIiLnB1bHNlLmNkbS5iaW5kLlNjYWxhclByZXNzdXJl",
            "RGF0YRI8Cg9SZXNwaXJhdGlvblJhdGUYFyABKAsyIy5wdWxzZS5jZG0uYmlu",
            "ZC5TY2FsYXJGcmVxdWVuY3lEYXRhElAKG1N0YXRpY1Jlc3BpcmF0b3J5Q29t",
            "cGxpYW5jZRgYIAEoCzIrLnB1bHNlLmNkbS5iaW5kLlNjYWxhclZvbHVtZVBl",
            "clByZXNzdXJlRGF0YRI1CgtUaWRhbFZvbHVtZRgZIAEoCzIgLnB1bHNlLmNk",
            "bS5iaW5kLlNjYWxhclZvbHVtZURhdGESOQoPVG90YWxMdW5nVm9sdW1lGBog",
            "ASgLMiAucHVsc2UuY2RtLmJpbmQuU2NhbGFyVm9sdW1lRGF0YRJOCiJUb3Rh",
            "bFBvc2l0aXZlRW5kRXhwaXJhdG9yeVByZXNzdXJlGBsgASgLMiIucHVsc2Uu",
            "Y2RtLmJpbmQuU2NhbGFyUHJlc3N1cmVEYXRhEkoKGVRvdGFsUHVsbW9uYXJ5",
            "VmVudGlsYXRpb24YHCABKAsyJy5wdWxzZS5jZG0uYmluZC5TY2FsYXJWb2x1",
            "bWVQZXJUaW1lRGF0YRJCCghTZXR0aW5ncxgdIAEoCzIwLnB1bHNlLmNkbS5i",
            "aW5kLk1lY2hhbmljYWxWZW50aWxhdG9yU2V0dGluZ3NEYXRhQi8KGmNvbS5r",
            "aXR3YXJlLnB1bHNlLmNkbS5iaW5kSAGqAg5wdWxzZS5jZG0uYmluZGIGcHJv",
            "dG8z"));
      // The dependency array supplies the already-built descriptors of the files this schema
      // imports, so cross-file field types can be resolved. At the file level, the two nulls mean
      // no top-level enums and no extensions are registered here. The nested array lists the two
      // generated message classes in the order their messages appear in the descriptor, each with
      // the static Parser used to build instances during parsing. Property names are matched to
      // fields by position, so the settings message's 37 names and the state message's 29 names
      // must follow field declaration order. Reordering them would bind a C# property to the wrong
      // field. The settings message's six oneof names are paired with its oneof declarations by
      // position in the same way. The state message passes null there, meaning it declares no
      // oneofs. For each message, the trailing nulls mean no nested enums, no extensions and no
      // nested message types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::pulse.cdm.bind.EnumsReflection.Descriptor, global::pulse.cdm.bind.PropertiesReflection.Descriptor, global::pulse.cdm.bind.SubstanceReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.MechanicalVentilatorSettingsData), global::pulse.cdm.bind.MechanicalVentilatorSettingsData.Parser, new[]{ "Connection", "ConnectionVolume", "Compliance", "DriverDampingParameter", "PositiveEndExpiratoryPressure", "FunctionalResidualCapacity", "ExpirationCycleFlow", "ExpirationCyclePressure", "ExpirationCycleTime", "ExpirationCycleVolume", "ExpirationCycleRespiratoryModel", "ExpirationLimbVolume", "ExpirationTubeResistance", "ExpirationValveResistance", "ExpirationValveVolume", "ExpirationWaveform", "ExpirationWaveformPeriod", "InspirationLimitFlow", "InspirationLimitPressure", "InspirationLimitVolume", "InspirationPauseTime", "InspirationTargetFlow", "PeakInspiratoryPressure", "InspirationMachineTriggerTime", "InspirationPatientTriggerFlow", "InspirationPatientTriggerPressure", "InspirationPatientTriggerRespiratoryModel", "InspirationLimbVolume", "InspirationTubeResistance", "InspirationValveResistance", "InspirationValveVolume", "InspirationWaveform", "InspirationWaveformPeriod", "ReliefValveThreshold", "YPieceVolume", "FractionInspiredGas", "ConcentrationInspiredAerosol" }, new[]{ "ExpiratoryBaseline", "ExpirationCycle", "InspirationLimit", "InspiratoryTarget", "InspirationMachineTrigger", "InspirationPatientTrigger" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.MechanicalVentilatorData), global::pulse.cdm.bind.MechanicalVentilatorData.Parser, new[]{ "AirwayPressure", "BreathState", "DynamicRespiratoryCompliance", "EndTidalCarbonDioxideFraction", "EndTidalCarbonDioxidePressure", "EndTidalOxygenFraction", "EndTidalOxygenPressure", "ExpiratoryFlow", "ExpiratoryResistance", "ExpiratoryTidalVolume", "ExtrinsicPositiveEndExpiratoryPressure", "InspiratoryExpiratoryRatio", "InspiratoryFlow", "InspiratoryResistance", "InspiratoryTidalVolume", "IntrinsicPositiveEndExpiratoryPressure", "LeakFraction", "MeanAirwayPressure", "PeakExpiratoryFlow", "PeakInspiratoryFlow", "PeakInspiratoryPressure", "PlateauPressure", "RespirationRate", "StaticRespiratoryCompliance", "TidalVolume", "TotalLungVolume", "TotalPositiveEndExpiratoryPressure", "TotalPulmonaryVentilation", "Settings" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
