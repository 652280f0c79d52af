// Stands in for the messages of the program's test report descriptor (pulse/cdm/bind/TestReport.proto)
// that the program's bind folder names but doesn't hold; a plain stand-in written from this
// program's callers. Fields as that descriptor lists them.
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public sealed class TestErrorStatisticsData : StandInMessage<TestErrorStatisticsData>
    {
        [Field(1)] public string PropertyName { get => Get<string>(); set => Set(value); }
        [Field(2)] public double PercentTolerance { get => Get<double>(); set => Set(value); }
        [Field(3)] public uint NumberOfErrors { get => Get<uint>(); set => Set(value); }
        [Field(4)] public string ComputedPropertyID { get => Get<string>(); set => Set(value); }
        [Field(5)] public string ExpectedPropertyID { get => Get<string>(); set => Set(value); }
        [Field(6)] public double MinimumError { get => Get<double>(); set => Set(value); }
        [Field(7)] public double MaximumError { get => Get<double>(); set => Set(value); }
        [Field(8)] public double AverageError { get => Get<double>(); set => Set(value); }
        [Field(9)] public double StandardDeviation { get => Get<double>(); set => Set(value); }
        [Field(10)] public FunctionData PercentToleranceVsNumErrors { get => Get<FunctionData>(); set => Set(value); }
        [Field(11)] public RepeatedField<string> Differences => List<string>();
    }

    public sealed class TestCaseData : StandInMessage<TestCaseData>
    {
        [Field(1)] public string Name { get => Get<string>(); set => Set(value); }
        [Field(2)] public ScalarTimeData Duration { get => Get<ScalarTimeData>(); set => Set(value); }
        [Field(3)] public RepeatedField<string> Failure => List<string>();
        [Field(4)] public RepeatedField<string> Warning => List<string>();
        [Field(5)] public RepeatedField<TestErrorStatisticsData> ErrorStats => List<TestErrorStatisticsData>();
    }

    public sealed class TestSuiteData : StandInMessage<TestSuiteData>
    {
        [Field(1)] public string Name { get => Get<string>(); set => Set(value); }
        [Field(2)] public bool Performed { get => Get<bool>(); set => Set(value); }
        [Field(3)] public uint Errors { get => Get<uint>(); set => Set(value); }
        [Field(4)] public uint Warnings { get => Get<uint>(); set => Set(value); }
        [Field(5)] public uint Tests { get => Get<uint>(); set => Set(value); }
        [Field(6)] public RepeatedField<string> Requirement => List<string>();
        [Field(7)] public RepeatedField<TestErrorStatisticsData> ErrorStats => List<TestErrorStatisticsData>();
        [Field(8)] public RepeatedField<TestCaseData> TestCase => List<TestCaseData>();
    }

    public sealed class TestReportData : StandInMessage<TestReportData>
    {
        [Field(1)] public RepeatedField<TestSuiteData> TestSuite => List<TestSuiteData>();
    }
}
