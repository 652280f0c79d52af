#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>Holder for reflection information generated from pulse/cdm/bind/TestReport.proto</summary>
  public static class TestReportReflection {
    #region Descriptor
    /// <summary>File descriptor for pulse/cdm/bind/TestReport.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The static constructor always runs before this getter, so callers see a built descriptor;
      // if construction threw, they get a TypeInitializationException instead.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor and never changed afterwards.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The CLR runs this once, thread-safely, before the first use of any member of the class.
    /// </summary>
    static TestReportReflection() {
      // These bytes are a serialized file descriptor and must stay in step with the type list
      // below, because field names there are matched to the descriptor by position.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Ch9wdWxzZS9jZG0vYmluZC9UZXN0UmVwb3J0LnByb3RvEg5wdWxzZS5jZG0u",
            "YmluZBofcHVsc2UvY2RtL2JpbmQvUHJvcGVydGllcy5wcm90byLOAgoXVGVz",
            "dEVycm9yU3RhdGlzdGljc0RhdGESFAoMUHJvcGVydHlOYW1lGAEgASgJEhgK",
            "EFBlcmNlbnRUb2xlcmFuY2UYAiABKAESFgoOTnVtYmVyT2ZFcnJvcnMYAyAB",
            "KA0SGgoSQ29tcHV0ZWRQcm9wZXJ0eUlEGAQgASgJEhoKEkV4cGVjdGVkUHJv",
            "cGVydHlJRBgFIAEoCRIUCgxNaW5pbXVtRXJyb3IYBiABKAESFAoMTWF4aW11",
            "bUVycm9yGAcgASgBEhQKDEF2ZXJhZ2VFcnJvchgIIAEoARIZChFTdGFuZGFy",
            "ZERldmlhdGlvbhgJIAEoARJBChtQZXJjZW50VG9sZXJhbmNlVnNOdW1FcnJv",
            "cnMYCiABKAsyHC5wdWxzZS5jZG0uYmluZC5GdW5jdGlvbkRhdGESEwoLRGlm",
            "ZmVyZW5jZXMYCyADKAkirQEKDFRlc3RDYXNlRGF0YRIMCgROYW1lGAEgASgJ",
            "EjAKCER1cmF0aW9uGAIgASgLMh4ucHVsc2UuY2RtLmJpbmQuU2NhbGFyVGlt",
            "ZURhdGESDwoHRmFpbHVyZRgDIAMoCRIPCgdXYXJuaW5nGAQgAygJEjsKCkVy",
            "cm9yU3RhdHMYBSADKAsyJy5wdWxzZS5jZG0uYmluZC5UZXN0RXJyb3JTdGF0",
            "aXN0aWNzRGF0YSLjAQoNVGVzdFN1aXRlRGF0YRIMCgROYW1lGAEgASgJEhEK",
            "CVBlcmZvcm1lZBgCIAEoCBIOCgZFcnJvcnMYAyABKA0SEAoIV2FybmluZ3MY",
            "BCABKA0SDQoFVGVzdHMYBSABKA0SEwoLUmVxdWlyZW1lbnQYBiADKAkSOwoK",
            "RXJyb3JTdGF0cxgHIAMoCzInLnB1bHNlLmNkbS5iaW5kLlRlc3RFcnJvclN0",
            "YXRpc3RpY3NEYXRhEi4KCFRlc3RDYXNlGAggAygLMhwucHVsc2UuY2RtLmJp",
            "bmQuVGVzdENhc2VEYXRhIkIKDlRlc3RSZXBvcnREYXRhEjAKCVRlc3RTdWl0",
            "ZRgBIAMoCzIdLnB1bHNlLmNkbS5iaW5kLlRlc3RTdWl0ZURhdGFCLwoaY29t",
            "LmtpdHdhcmUucHVsc2UuY2RtLmJpbmRIAaoCDnB1bHNlLmNkbS5iaW5kYgZw",
            "cm90bzM="));
      // Reading PropertiesReflection.Descriptor first triggers that class's own initialization,
      // which this file's messages need. The type entries follow the descriptor's message order,
      // and each name array follows field order. The nulls mean no oneofs, enums, extensions or
      // nested types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::pulse.cdm.bind.PropertiesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.TestErrorStatisticsData), global::pulse.cdm.bind.TestErrorStatisticsData.Parser, new[]{ "PropertyName", "PercentTolerance", "NumberOfErrors", "ComputedPropertyID", "ExpectedPropertyID", "MinimumError", "MaximumError", "AverageError", "StandardDeviation", "PercentToleranceVsNumErrors", "Differences" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.TestCaseData), global::pulse.cdm.bind.TestCaseData.Parser, new[]{ "Name", "Duration", "Failure", "Warning", "ErrorStats" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.TestSuiteData), global::pulse.cdm.bind.TestSuiteData.Parser, new[]{ "Name", "Performed", "Errors", "Warnings", "Tests", "Requirement", "ErrorStats", "TestCase" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.TestReportData), global::pulse.cdm.bind.TestReportData.Parser, new[]{ "TestSuite" }, null, null, null, null)
          }));
    }
    #endregion

  }
}

#endregion Designer generated code
