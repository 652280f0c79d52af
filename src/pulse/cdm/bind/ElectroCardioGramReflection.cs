/*
 * Builds the file descriptor for the electrocardiogram schema. It decodes an embedded serialized
 * descriptor, links it to the Properties descriptor, and registers the CLR types that the
 * descriptor's two enums and two messages map to. The only public member is the Descriptor
 * property, and the static constructor fills its backing field before any read.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>Holder for reflection information generated from pulse/cdm/bind/ElectroCardioGram.proto</summary>
  public static class ElectroCardioGramReflection {

    #region Descriptor
    /// <summary>File descriptor for pulse/cdm/bind/ElectroCardioGram.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property triggers the static constructor, so the descriptor is built once, on
      // first use, and then shared.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only by the static constructor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The Base64 pieces are joined and decoded to bytes, which FromGeneratedCode parses as a
    /// serialized file descriptor. If the bytes are corrupt, the exception surfaces as a
    /// TypeInitializationException, and after that the class cannot be used.
    /// </summary>
    static ElectroCardioGramReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiZwdWxzZS9jZG0vYmluZC9FbGVjdHJvQ2FyZGlvR3JhbS5wcm90bxIOcHVs",
            "c2UuY2RtLmJpbmQaH3B1bHNlL2NkbS9iaW5kL1Byb3BlcnRpZXMucHJvdG8i",
            "ywIKHUVsZWN0cm9DYXJkaW9HcmFtV2F2ZWZvcm1EYXRhEjwKBExlYWQYASAB",
            "KA4yLi5wdWxzZS5jZG0uYmluZC5lRWxlY3Ryb0NhcmRpb0dyYW1XYXZlZm9y",
            "bUxlYWQSPAoEVHlwZRgCIAEoDjIuLnB1bHNlLmNkbS5iaW5kLmVFbGVjdHJv",
            "Q2FyZGlvR3JhbVdhdmVmb3JtVHlwZRJACgxPcmlnaW5hbERhdGEYAyABKAsy",
            "Ki5wdWxzZS5jZG0uYmluZC5BcnJheUVsZWN0cmljUG90ZW50aWFsRGF0YRI/",
            "CgtBY3RpdmVDeWNsZRgEIAEoCzIqLnB1bHNlLmNkbS5iaW5kLkFycmF5RWxl",
            "Y3RyaWNQb3RlbnRpYWxEYXRhEhgKEEFjdGl2ZUN5Y2xlSW5kZXgYBSABKAUS",
            "EQoJUmVjeWNsaW5nGAYgASgIIrwIChVFbGVjdHJvQ2FyZGlvR3JhbURhdGES",
            "SwoWTGVhZDFFbGVjdHJpY1BvdGVudGlhbBgBIAEoCzIrLnB1bHNlLmNkbS5i",
            "aW5kLlNjYWxhckVsZWN0cmljUG90ZW50aWFsRGF0YRJLChZMZWFkMkVsZWN0",
            "cmljUG90ZW50aWFsGAIgASgLMisucHVsc2UuY2RtLmJpbmQuU2NhbGFyRWxl",
            "Y3RyaWNQb3RlbnRpYWxEYXRhEksKFkxlYWQzRWxlY3RyaWNQb3RlbnRpYWwY",
            "AyABKAsyKy5wdWxzZS5jZG0uYmluZC5TY2FsYXJFbGVjdHJpY1BvdGVudGlh",
            "bERhdGESSwoWTGVhZDRFbGVjdHJpY1BvdGVudGlhbBgEIAEoCzIrLnB1bHNl",
            "LmNkbS5iaW5kLlNjYWxhckVsZWN0cmljUG90ZW50aWFsRGF0YRJLChZMZWFk",
            "NUVsZWN0cmljUG90ZW50aWFsGAUgASgLMisucHVsc2UuY2RtLmJpbmQuU2Nh",
            "bGFyRWxlY3RyaWNQb3RlbnRpYWxEYXRhEksKFkxlYWQ2RWxlY3RyaWNQb3Rl",
            "bnRpYWwYBiABKAsyKy5wdWxzZS5jZG0uYmluZC5TY2FsYXJFbGVjdHJpY1Bv",
            "dGVudGlhbERhdGESSwoWTGVhZDdFbGVjdHJpY1BvdGVudGlhbBgHIAEoCzIr",
            "LnB1bHNlLmNkbS5iaW5kLlNjYWxhckVsZWN0cmljUG90ZW50aWFsRGF0YRJL",
            "ChZMZWFkOEVsZWN0cmljUG90ZW50aWFsGAggASgLMisucHVsc2UuY2RtLmJp",
            "bmQuU2NhbGFyRWxlY3RyaWNQb3RlbnRpYWxEYXRhEksKFkxlYWQ5RWxlY3Ry",
            "aWNQb3RlbnRpYWwYCSABKAsyKy5wdWxzZS5jZG0uYmluZC5TY2FsYXJFbGVj",
            "dHJpY1BvdGVudGlhbERhdGESTAoXTGVhZDEwRWxlY3RyaWNQb3RlbnRpYWwY",
            "CiABKAsyKy5wdWxzZS5jZG0uYmluZC5TY2FsYXJFbGVjdHJpY1BvdGVudGlh",
            "bERhdGESTAoXTGVhZDExRWxlY3RyaWNQb3RlbnRpYWwYCyABKAsyKy5wdWxz",
            "ZS5jZG0uYmluZC5TY2FsYXJFbGVjdHJpY1BvdGVudGlhbERhdGESTAoXTGVh",
            "ZDEyRWxlY3RyaWNQb3RlbnRpYWwYDCABKAsyKy5wdWxzZS5jZG0uYmluZC5T",
            "Y2FsYXJFbGVjdHJpY1BvdGVudGlhbERhdGESQgoKQWN0aXZlVHlwZRgNIAEo",
            "DjIuLnB1bHNlLmNkbS5iaW5kLmVFbGVjdHJvQ2FyZGlvR3JhbVdhdmVmb3Jt",
            "VHlwZRJACglXYXZlZm9ybXMYDiADKAsyLS5wdWxzZS5jZG0uYmluZC5FbGVj",
            "dHJvQ2FyZGlvR3JhbVdhdmVmb3JtRGF0YSpkCh5lRWxlY3Ryb0NhcmRpb0dy",
            "YW1XYXZlZm9ybVR5cGUSCQoFU2ludXMQABIbChdWZW50cmljdWxhckZpYnJp",
            "bGxhdGlvbhABEhoKFlZlbnRyaWN1bGFyVGFjaHljYXJkaWEQAiq1AQoeZUVs",
            "ZWN0cm9DYXJkaW9HcmFtV2F2ZWZvcm1MZWFkEgwKCE51bGxMZWFkEAASCQoF",
            "TGVhZDEQARIJCgVMZWFkMhACEgkKBUxlYWQzEAMSCQoFTGVhZDQQBBIJCgVM",
            "ZWFkNRAFEgkKBUxlYWQ2EAYSCQoFTGVhZDcQBxIJCgVMZWFkOBAIEgkKBUxl",
            "YWQ5EAkSCgoGTGVhZDEwEAoSCgoGTGVhZDExEAsSCgoGTGVhZDEyEAxCLwoa",
            "Y29tLmtpdHdhcmUucHVsc2UuY2RtLmJpbmRIAaoCDnB1bHNlLmNkbS5iaW5k",
            "YgZwcm90bzM="));
      // Reading PropertiesReflection.Descriptor forces that dependency to be built first. The enum
      // types and message entries are matched to the descriptor's enums and messages by position.
      // Each name array maps descriptor fields to CLR properties: six for
      // ElectroCardioGramWaveformData, and fourteen for ElectroCardioGramData (twelve lead
      // potentials plus ActiveType and Waveforms). The null oneof name arrays show that neither
      // message declares a oneof.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::pulse.cdm.bind.PropertiesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::pulse.cdm.bind.eElectroCardioGramWaveformType), typeof(global::pulse.cdm.bind.eElectroCardioGramWaveformLead), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ElectroCardioGramWaveformData), global::pulse.cdm.bind.ElectroCardioGramWaveformData.Parser, new[]{ "Lead", "Type", "OriginalData", "ActiveCycle", "ActiveCycleIndex", "Recycling" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ElectroCardioGramData), global::pulse.cdm.bind.ElectroCardioGramData.Parser, new[]{ "Lead1ElectricPotential", "Lead2ElectricPotential", "Lead3ElectricPotential", "Lead4ElectricPotential", "Lead5ElectricPotential", "Lead6ElectricPotential", "Lead7ElectricPotential", "Lead8ElectricPotential", "Lead9ElectricPotential", "Lead10ElectricPotential", "Lead11ElectricPotential", "Lead12ElectricPotential", "ActiveType", "Waveforms" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
