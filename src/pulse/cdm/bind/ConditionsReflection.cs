/*
 * Builds the protobuf reflection descriptor for the Conditions proto file once, in the static
 * constructor. It also ties that file's message to the ConditionData class so reflection can find
 * the Comment field.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>
  ///Holder for reflection information generated from pulse/cdm/bind/Conditions.proto
  /// </summary>
  public static class ConditionsReflection {

    #region Descriptor
    /// <summary>File descriptor for pulse/cdm/bind/Conditions.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The static constructor finishes before this getter runs, so the descriptor is already
      // built.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    static ConditionsReflection() {
      // The base64 pieces are joined, then decoded into the serialized descriptor bytes; changing
      // any piece corrupts the descriptor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch9wdWxzZS9jZG0vYmluZC9Db25kaXRpb25zLnByb3RvEg5wdWxzZS5jZG0u",
            "YmluZCIgCg1Db25kaXRpb25EYXRhEg8KB0NvbW1lbnQYASABKAlCLwoaY29t",
            "LmtpdHdhcmUucHVsc2UuY2RtLmJpbmRIAaoCDnB1bHNlLmNkbS5iaW5kYgZw",
            "cm90bzM="));
      // The empty array declares no dependency files; the type info links ConditionData and its
      // Parser to the Comment field.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ConditionData), global::pulse.cdm.bind.ConditionData.Parser, new[]{ "Comment" }, null, null, null, null)
          }));
    }
    #endregion

  }
}
#endregion Designer generated code
