// Stands in for the messages of the program's Actions descriptor (pulse/cdm/bind/Actions.proto)
// that the program's bind folder names but doesn't hold; a plain stand-in written from this
// program's callers. Fields as that descriptor lists them; the descriptor is the program's own.
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public enum eMergeType { Append = 0, Replace = 1 }
    public enum eAppliedRespiratoryCycle { Expiration = 0, Inspiration = 1, Instantaneous = 2 }

    public sealed class ActionData : StandInMessage<ActionData>
    {
        [Field(1)] public string Comment { get => Get<string>(); set => Set(value); }
    }

    public sealed class EquipmentActionData : StandInMessage<EquipmentActionData>
    {
        [Field(1)] public ActionData Action { get => Get<ActionData>(); set => Set(value); }
    }

    public sealed class AdvanceTimeData : StandInMessage<AdvanceTimeData>
    {
        [Field(1)] public ActionData Action { get => Get<ActionData>(); set => Set(value); }
        [Field(2)] public ScalarTimeData Time { get => Get<ScalarTimeData>(); set => Set(value); }
    }

    public sealed class AdvanceUntilStableData : StandInMessage<AdvanceUntilStableData>
    {
        [Field(1)] public ActionData Action { get => Get<ActionData>(); set => Set(value); }
        [Field(2)] public string Criteria { get => Get<string>(); set => Set(value); }
    }

    public sealed class SerializeStateData : StandInMessage<SerializeStateData>
    {
        [Field(1)] public ActionData Action { get => Get<ActionData>(); set => Set(value); }
        [Field(2)] public Types.eMode Mode { get => Get<Types.eMode>(); set => Set(value); }
        [Field(3)] public string Filename { get => Get<string>(); set => Set(value); }

        public static class Types
        {
            public enum eMode { Save = 0, Load = 1 }
        }
    }

    public sealed class SerializeRequestedData : StandInMessage<SerializeRequestedData>
    {
        [Field(1)] public ActionData Action { get => Get<ActionData>(); set => Set(value); }
        [Field(2)] public bool ClearCache { get => Get<bool>(); set => Set(value); }
        [Field(3)] public string Filename { get => Get<string>(); set => Set(value); }
        [Field(4)] public int ID { get => Get<int>(); set => Set(value); }
    }

    public sealed class OverridesData : StandInMessage<OverridesData>
    {
        [Field(1)] public ActionData Action { get => Get<ActionData>(); set => Set(value); }
        [Field(2)] public MapField<string, ScalarData> ScalarProperties => Map<string, ScalarData>();
    }
}
