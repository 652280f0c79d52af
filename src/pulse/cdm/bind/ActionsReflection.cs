/*
 * Builds and exposes the protobuf file descriptor for the Actions schema in the pulse.cdm.bind
 * namespace. The static constructor decodes an embedded base64 descriptor, links it to the
 * Properties descriptor it depends on, and registers the CLR type, parser and property names for
 * every enum and message. The result is cached in a private field and read through the Descriptor
 * property. Because the CLR runs the static constructor before any static member is first used,
 * the descriptor is built exactly once, on first access.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>Holder for reflection information generated from pulse/cdm/bind/Actions.proto</summary>
  public static class ActionsReflection {
    #region Descriptor
    /// <summary>File descriptor for pulse/cdm/bind/Actions.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The CLR runs the static constructor before this getter first executes, so the field is
      // already set here. If construction threw, every access raises TypeInitializationException
      // instead.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only by the static constructor; nothing else in the class writes it.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once per application domain, on first use of any static member of ActionsReflection.
    /// </summary>
    static ActionsReflection() {
      // The string chunks are joined into one base64 text before decoding. A malformed chunk would
      // make FromBase64String throw FormatException, which surfaces to callers as
      // TypeInitializationException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChxwdWxzZS9jZG0vYmluZC9BY3Rpb25zLnByb3RvEg5wdWxzZS5jZG0uYmlu",
            "ZBofcHVsc2UvY2RtL2JpbmQvUHJvcGVydGllcy5wcm90byIdCgpBY3Rpb25E",
            "YXRhEg8KB0NvbW1lbnQYASABKAkiQQoTRXF1aXBtZW50QWN0aW9uRGF0YRIq",
            "CgZBY3Rpb24YASABKAsyGi5wdWxzZS5jZG0uYmluZC5BY3Rpb25EYXRhImsK",
            "D0FkdmFuY2VUaW1lRGF0YRIqCgZBY3Rpb24YASABKAsyGi5wdWxzZS5jZG0u",
            "YmluZC5BY3Rpb25EYXRhEiwKBFRpbWUYAiABKAsyHi5wdWxzZS5jZG0uYmlu",
            "ZC5TY2FsYXJUaW1lRGF0YSJWChZBZHZhbmNlVW50aWxTdGFibGVEYXRhEioK",
            "BkFjdGlvbhgBIAEoCzIaLnB1bHNlLmNkbS5iaW5kLkFjdGlvbkRhdGESEAoI",
            "Q3JpdGVyaWEYAiABKAkipwEKElNlcmlhbGl6ZVN0YXRlRGF0YRIqCgZBY3Rp",
            "b24YASABKAsyGi5wdWxzZS5jZG0uYmluZC5BY3Rpb25EYXRhEjYKBE1vZGUY",
            "AiABKA4yKC5wdWxzZS5jZG0uYmluZC5TZXJpYWxpemVTdGF0ZURhdGEuZU1v",
            "ZGUSEAoIRmlsZW5hbWUYAyABKAkiGwoFZU1vZGUSCAoEU2F2ZRAAEggKBExv",
            "YWQQASJ2ChZTZXJpYWxpemVSZXF1ZXN0ZWREYXRhEioKBkFjdGlvbhgBIAEo",
            "CzIaLnB1bHNlLmNkbS5iaW5kLkFjdGlvbkRhdGESEgoKQ2xlYXJDYWNoZRgC",
            "IAEoCBIQCghGaWxlbmFtZRgDIAEoCRIKCgJJRBgEIAEoBSLfAQoNT3ZlcnJp",
            "ZGVzRGF0YRIqCgZBY3Rpb24YASABKAsyGi5wdWxzZS5jZG0uYmluZC5BY3Rp",
            "b25EYXRhEk0KEFNjYWxhclByb3BlcnRpZXMYAiADKAsyMy5wdWxzZS5jZG0u",
            "YmluZC5PdmVycmlkZXNEYXRhLlNjYWxhclByb3BlcnRpZXNFbnRyeRpTChVT",
            "Y2FsYXJQcm9wZXJ0aWVzRW50cnkSCwoDa2V5GAEgASgJEikKBXZhbHVlGAIg",
            "ASgLMhoucHVsc2UuY2RtLmJpbmQuU2NhbGFyRGF0YToCOAEqJQoKZU1lcmdl",
            "VHlwZRIKCgZBcHBlbmQQABILCgdSZXBsYWNlEAEqTgoYZUFwcGxpZWRSZXNw",
            "aXJhdG9yeUN5Y2xlEg4KCkV4cGlyYXRpb24QABIPCgtJbnNwaXJhdGlvbhAB",
            "EhEKDUluc3RhbnRhbmVvdXMQAkIvChpjb20ua2l0d2FyZS5wdWxzZS5jZG0u",
            "YmluZEgBqgIOcHVsc2UuY2RtLmJpbmRiBnByb3RvMw=="));
      // Reading PropertiesReflection.Descriptor in the dependency array forces that class to
      // initialize first, so its types resolve here. The type info lists two top-level enums and
      // seven messages, each with its parser and property names in field order. SerializeStateData
      // adds its nested eMode enum. OverridesData gets one nested type slot whose info is null.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::pulse.cdm.bind.PropertiesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::pulse.cdm.bind.eMergeType), typeof(global::pulse.cdm.bind.eAppliedRespiratoryCycle), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ActionData), global::pulse.cdm.bind.ActionData.Parser, new[]{ "Comment" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.EquipmentActionData), global::pulse.cdm.bind.EquipmentActionData.Parser, new[]{ "Action" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.AdvanceTimeData), global::pulse.cdm.bind.AdvanceTimeData.Parser, new[]{ "Action", "Time" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.AdvanceUntilStableData), global::pulse.cdm.bind.AdvanceUntilStableData.Parser, new[]{ "Action", "Criteria" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.SerializeStateData), global::pulse.cdm.bind.SerializeStateData.Parser, new[]{ "Action", "Mode", "Filename" }, null, new[]{ typeof(global::pulse.cdm.bind.SerializeStateData.Types.eMode) }, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.SerializeRequestedData), global::pulse.cdm.bind.SerializeRequestedData.Parser, new[]{ "Action", "ClearCache", "Filename", "ID" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.OverridesData), global::pulse.cdm.bind.OverridesData.Parser, new[]{ "Action", "ScalarProperties" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, })
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
