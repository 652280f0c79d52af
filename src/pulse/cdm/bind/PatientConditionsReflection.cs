#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>Holder for reflection information generated from pulse/cdm/bind/PatientConditions.proto</summary>
  public static partial class PatientConditionsReflection {
    #region Descriptor
    /// <summary>File descriptor for pulse/cdm/bind/PatientConditions.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the descriptor built by the static constructor; C# runs that constructor before
      // the first access to any static member, so callers see a fully built descriptor, or get a
      // TypeInitializationException if building it failed.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor and never changed afterwards, so every caller shares
    /// one descriptor instance for the life of the process.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this at most once per process and locks around type initialization, so
    /// concurrent first accesses cannot build two descriptors. Reading the dependency descriptors
    /// below triggers their own static constructors first, so those are built before this one.
    /// </summary>
    static PatientConditionsReflection() {
      // The concatenated base64 text decodes to the serialized form of the schema's descriptor. It
      // has to stay byte-for-byte consistent with the dependency list and the type bindings below,
      // so editing the text by hand would make parsing or descriptor construction fail at startup.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiZwdWxzZS9jZG0vYmluZC9QYXRpZW50Q29uZGl0aW9ucy5wcm90bxIOcHVs",
            "c2UuY2RtLmJpbmQaH3B1bHNlL2NkbS9iaW5kL0NvbmRpdGlvbnMucHJvdG8a",
            "JXB1bHNlL2NkbS9iaW5kL1BhdGllbnROdXRyaXRpb24ucHJvdG8aH3B1bHNl",
            "L2NkbS9iaW5kL1BoeXNpb2xvZ3kucHJvdG8aH3B1bHNlL2NkbS9iaW5kL1By",
            "b3BlcnRpZXMucHJvdG8i3AcKF0FueVBhdGllbnRDb25kaXRpb25EYXRhEmAK",
            "IEFjdXRlUmVzcGlyYXRvcnlEaXN0cmVzc1N5bmRyb21lGAEgASgLMjQucHVs",
            "c2UuY2RtLmJpbmQuQWN1dGVSZXNwaXJhdG9yeURpc3RyZXNzU3luZHJvbWVE",
            "YXRhSAASOgoNQ2hyb25pY0FuZW1pYRgCIAEoCzIhLnB1bHNlLmNkbS5iaW5k",
            "LkNocm9uaWNBbmVtaWFEYXRhSAASZAoiQ2hyb25pY09ic3RydWN0aXZlUHVs",
            "bW9uYXJ5RGlzZWFzZRgDIAEoCzI2LnB1bHNlLmNkbS5iaW5kLkNocm9uaWNP",
            "YnN0cnVjdGl2ZVB1bG1vbmFyeURpc2Vhc2VEYXRhSAASVAoaQ2hyb25pY1Bl",
            "cmljYXJkaWFsRWZmdXNpb24YBCABKAsyLi5wdWxzZS5jZG0uYmluZC5DaHJv",
            "bmljUGVyaWNhcmRpYWxFZmZ1c2lvbkRhdGFIABJIChRDaHJvbmljUmVuYWxT",
            "dGVub3NpcxgFIAEoCzIoLnB1bHNlLmNkbS5iaW5kLkNocm9uaWNSZW5hbFN0",
            "ZW5vc2lzRGF0YUgAEmoKJUNocm9uaWNWZW50cmljdWxhclN5c3RvbGljRHlz",
            "ZnVuY3Rpb24YBiABKAsyOS5wdWxzZS5jZG0uYmluZC5DaHJvbmljVmVudHJp",
            "Y3VsYXJTeXN0b2xpY0R5c2Z1bmN0aW9uRGF0YUgAEjYKC0NvbnN1bWVNZWFs",
            "GAcgASgLMh8ucHVsc2UuY2RtLmJpbmQuQ29uc3VtZU1lYWxEYXRhSAASNgoL",
            "RGVoeWRyYXRpb24YCCABKAsyHy5wdWxzZS5jZG0uYmluZC5EZWh5ZHJhdGlv",
            "bkRhdGFIABJQChhJbXBhaXJlZEFsdmVvbGFyRXhjaGFuZ2UYCSABKAsyLC5w",
            "dWxzZS5jZG0uYmluZC5JbXBhaXJlZEFsdmVvbGFyRXhjaGFuZ2VEYXRhSAAS",
            "MgoJUG5ldW1vbmlhGAogASgLMh0ucHVsc2UuY2RtLmJpbmQuUG5ldW1vbmlh",
            "RGF0YUgAEkIKEVB1bG1vbmFyeUZpYnJvc2lzGAsgASgLMiUucHVsc2UuY2Rt",
            "LmJpbmQuUHVsbW9uYXJ5Rmlicm9zaXNEYXRhSAASPAoOUHVsbW9uYXJ5U2h1",
            "bnQYDCABKAsyIi5wdWxzZS5jZG0uYmluZC5QdWxtb25hcnlTaHVudERhdGFI",
            "ABIsCgZTZXBzaXMYDSABKAsyGi5wdWxzZS5jZG0uYmluZC5TZXBzaXNEYXRh",
            "SABCCwoJQ29uZGl0aW9uIkgKFFBhdGllbnRDb25kaXRpb25EYXRhEjAKCUNv",
            "bmRpdGlvbhgBIAEoCzIdLnB1bHNlLmNkbS5iaW5kLkNvbmRpdGlvbkRhdGEi",
            "nAEKJEFjdXRlUmVzcGlyYXRvcnlEaXN0cmVzc1N5bmRyb21lRGF0YRI+ChBQ",
            "YXRpZW50Q29uZGl0aW9uGAEgASgLMiQucHVsc2UuY2RtLmJpbmQuUGF0aWVu",
            "dENvbmRpdGlvbkRhdGESNAoIU2V2ZXJpdHkYAiADKAsyIi5wdWxzZS5jZG0u",
            "YmluZC5MdW5nSW1wYWlybWVudERhdGEijAEKEUNocm9uaWNBbmVtaWFEYXRh",
            "Ej4KEFBhdGllbnRDb25kaXRpb24YASABKAsyJC5wdWxzZS5jZG0uYmluZC5Q",
            "YXRpZW50Q29uZGl0aW9uRGF0YRI3Cg9SZWR1Y3Rpb25GYWN0b3IYAiABKAsy",
            "Hi5wdWxzZS5jZG0uYmluZC5TY2FsYXIwVG8xRGF0YSJrCilDaHJvbmljVmVu",
            "dHJpY3VsYXJTeXN0b2xpY0R5c2Z1bmN0aW9uRGF0YRI+ChBQYXRpZW50Q29u",
            "ZGl0aW9uGAEgASgLMiQucHVsc2UuY2RtLmJpbmQuUGF0aWVudENvbmRpdGlv",
            "bkRhdGEi4wEKJkNocm9uaWNPYnN0cnVjdGl2ZVB1bG1vbmFyeURpc2Vhc2VE",
            "YXRhEj4KEFBhdGllbnRDb25kaXRpb24YASABKAsyJC5wdWxzZS5jZG0uYmlu",
            "ZC5QYXRpZW50Q29uZGl0aW9uRGF0YRI6ChJCcm9uY2hpdGlzU2V2ZXJpdHkY",
            "AiABKAsyHi5wdWxzZS5jZG0uYmluZC5TY2FsYXIwVG8xRGF0YRI9ChFFbXBo",
            "eXNlbWFTZXZlcml0eRgDIAMoCzIiLnB1bHNlLmNkbS5iaW5kLkx1bmdJbXBh",
            "aXJtZW50RGF0YSKdAQoeQ2hyb25pY1BlcmljYXJkaWFsRWZmdXNpb25EYXRh",
            "Ej4KEFBhdGllbnRDb25kaXRpb24YASABKAsyJC5wdWxzZS5jZG0uYmluZC5Q",
            "YXRpZW50Q29uZGl0aW9uRGF0YRI7ChFBY2N1bXVsYXRlZFZvbHVtZRgCIAEo",
            "CzIgLnB1bHNlLmNkbS5iaW5kLlNjYWxhclZvbHVtZURhdGEi0wEKGENocm9u",
            "aWNSZW5hbFN0ZW5vc2lzRGF0YRI+ChBQYXRpZW50Q29uZGl0aW9uGAEgASgL",
            "MiQucHVsc2UuY2RtLmJpbmQuUGF0aWVudENvbmRpdGlvbkRhdGESOgoSTGVm",
            "dEtpZG5leVNldmVyaXR5GAIgASgLMh4ucHVsc2UuY2RtLmJpbmQuU2NhbGFy",
            "MFRvMURhdGESOwoTUmlnaHRLaWRuZXlTZXZlcml0eRgDIAEoCzIeLnB1bHNl",
            "LmNkbS5iaW5kLlNjYWxhcjBUbzFEYXRhIpkBCg9Db25zdW1lTWVhbERhdGES",
            "PgoQUGF0aWVudENvbmRpdGlvbhgBIAEoCzIkLnB1bHNlLmNkbS5iaW5kLlBh",
            "dGllbnRDb25kaXRpb25EYXRhEigKBE1lYWwYAiABKAsyGC5wdWxzZS5jZG0u",
            "YmluZC5NZWFsRGF0YUgAEhIKCE1lYWxGaWxlGAMgASgJSABCCAoGT3B0aW9u",
            "IoMBCg9EZWh5ZHJhdGlvbkRhdGESPgoQUGF0aWVudENvbmRpdGlvbhgBIAEo",
            "CzIkLnB1bHNlLmNkbS5iaW5kLlBhdGllbnRDb25kaXRpb25EYXRhEjAKCFNl",
            "dmVyaXR5GAIgASgLMh4ucHVsc2UuY2RtLmJpbmQuU2NhbGFyMFRvMURhdGEi",
            "lgIKHEltcGFpcmVkQWx2ZW9sYXJFeGNoYW5nZURhdGESPgoQUGF0aWVudENv",
            "bmRpdGlvbhgBIAEoCzIkLnB1bHNlLmNkbS5iaW5kLlBhdGllbnRDb25kaXRp",
            "b25EYXRhEj0KE0ltcGFpcmVkU3VyZmFjZUFyZWEYAiABKAsyHi5wdWxzZS5j",
            "ZG0uYmluZC5TY2FsYXJBcmVhRGF0YUgAEjoKEEltcGFpcmVkRnJhY3Rpb24Y",
            "AyABKAsyHi5wdWxzZS5jZG0uYmluZC5TY2FsYXIwVG8xRGF0YUgAEjIKCFNl",
            "dmVyaXR5GAQgASgLMh4ucHVsc2UuY2RtLmJpbmQuU2NhbGFyMFRvMURhdGFI",
            "AEIHCgVWYWx1ZSKFAQoNUG5ldW1vbmlhRGF0YRI+ChBQYXRpZW50Q29uZGl0",
            "aW9uGAEgASgLMiQucHVsc2UuY2RtLmJpbmQuUGF0aWVudENvbmRpdGlvbkRh",
            "dGESNAoIU2V2ZXJpdHkYAiADKAsyIi5wdWxzZS5jZG0uYmluZC5MdW5nSW1w",
            "YWlybWVudERhdGEiiQEKFVB1bG1vbmFyeUZpYnJvc2lzRGF0YRI+ChBQYXRp",
            "ZW50Q29uZGl0aW9uGAEgASgLMiQucHVsc2UuY2RtLmJpbmQuUGF0aWVudENv",
            "bmRpdGlvbkRhdGESMAoIU2V2ZXJpdHkYAiABKAsyHi5wdWxzZS5jZG0uYmlu",
            "ZC5TY2FsYXIwVG8xRGF0YSKGAQoSUHVsbW9uYXJ5U2h1bnREYXRhEj4KEFBh",
            "dGllbnRDb25kaXRpb24YASABKAsyJC5wdWxzZS5jZG0uYmluZC5QYXRpZW50",
            "Q29uZGl0aW9uRGF0YRIwCghTZXZlcml0eRgCIAEoCzIeLnB1bHNlLmNkbS5i",
            "aW5kLlNjYWxhcjBUbzFEYXRhIn4KClNlcHNpc0RhdGESPgoQUGF0aWVudENv",
            "bmRpdGlvbhgBIAEoCzIkLnB1bHNlLmNkbS5iaW5kLlBhdGllbnRDb25kaXRp",
            "b25EYXRhEjAKCFNldmVyaXR5GAIgASgLMh4ucHVsc2UuY2RtLmJpbmQuU2Nh",
            "bGFyMFRvMURhdGFCLwoaY29tLmtpdHdhcmUucHVsc2UuY2RtLmJpbmRIAaoC",
            "DnB1bHNlLmNkbS5iaW5kYgZwcm90bzM="));
      // FromGeneratedCode parses the bytes and resolves type references against the four
      // dependency descriptors; the library requires this array to list the same files, in the
      // same order, as the dependencies recorded in the bytes, otherwise construction throws. The
      // outer GeneratedClrTypeInfo passes null for top-level enums and extensions and then
      // registers fifteen message classes. The library pairs each entry with a descriptor message
      // by position, so entries must keep the schema's message order. The string array in each
      // entry names the C# properties bound to that message's fields, in field order. The second
      // array names oneof groups: "Condition" for AnyPatientConditionData, "Option" for
      // ConsumeMealData and "Value" for ImpairedAlveolarExchangeData. The trailing nulls in each
      // entry mean the message has no nested enums, extensions or nested messages. For example,
      // ChronicRenalStenosisData binds PatientCondition, LeftKidneySeverity and
      // RightKidneySeverity and has no oneof.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::pulse.cdm.bind.ConditionsReflection.Descriptor, global::pulse.cdm.bind.PatientNutritionReflection.Descriptor, global::pulse.cdm.bind.PhysiologyReflection.Descriptor, global::pulse.cdm.bind.PropertiesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.AnyPatientConditionData), global::pulse.cdm.bind.AnyPatientConditionData.Parser, new[]{ "AcuteRespiratoryDistressSyndrome", "ChronicAnemia", "ChronicObstructivePulmonaryDisease", "ChronicPericardialEffusion", "ChronicRenalStenosis", "ChronicVentricularSystolicDysfunction", "ConsumeMeal", "Dehydration", "ImpairedAlveolarExchange", "Pneumonia", "PulmonaryFibrosis", "PulmonaryShunt", "Sepsis" }, new[]{ "Condition" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.PatientConditionData), global::pulse.cdm.bind.PatientConditionData.Parser, new[]{ "Condition" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeData), global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeData.Parser, new[]{ "PatientCondition", "Severity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ChronicAnemiaData), global::pulse.cdm.bind.ChronicAnemiaData.Parser, new[]{ "PatientCondition", "ReductionFactor" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ChronicVentricularSystolicDysfunctionData), global::pulse.cdm.bind.ChronicVentricularSystolicDysfunctionData.Parser, new[]{ "PatientCondition" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseData), global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseData.Parser, new[]{ "PatientCondition", "BronchitisSeverity", "EmphysemaSeverity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ChronicPericardialEffusionData), global::pulse.cdm.bind.ChronicPericardialEffusionData.Parser, new[]{ "PatientCondition", "AccumulatedVolume" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ChronicRenalStenosisData), global::pulse.cdm.bind.ChronicRenalStenosisData.Parser, new[]{ "PatientCondition", "LeftKidneySeverity", "RightKidneySeverity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ConsumeMealData), global::pulse.cdm.bind.ConsumeMealData.Parser, new[]{ "PatientCondition", "Meal", "MealFile" }, new[]{ "Option" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.DehydrationData), global::pulse.cdm.bind.DehydrationData.Parser, new[]{ "PatientCondition", "Severity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ImpairedAlveolarExchangeData), global::pulse.cdm.bind.ImpairedAlveolarExchangeData.Parser, new[]{ "PatientCondition", "ImpairedSurfaceArea", "ImpairedFraction", "Severity" }, new[]{ "Value" }, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.PneumoniaData), global::pulse.cdm.bind.PneumoniaData.Parser, new[]{ "PatientCondition", "Severity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.PulmonaryFibrosisData), global::pulse.cdm.bind.PulmonaryFibrosisData.Parser, new[]{ "PatientCondition", "Severity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.PulmonaryShuntData), global::pulse.cdm.bind.PulmonaryShuntData.Parser, new[]{ "PatientCondition", "Severity" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.SepsisData), global::pulse.cdm.bind.SepsisData.Parser, new[]{ "PatientCondition", "Severity" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
