// Stands in for the messages of the program's electrocardiogram descriptor
// (pulse/cdm/bind/ElectroCardioGram.proto) that the program's bind folder names but doesn't hold;
// a plain stand-in written from this program's callers. Fields as that descriptor lists them.
using Google.Protobuf.Collections;

namespace pulse.cdm.bind
{
    public enum eElectroCardioGramWaveformType { Sinus = 0, VentricularFibrillation = 1, VentricularTachycardia = 2 }

    public enum eElectroCardioGramWaveformLead
    {
        NullLead = 0, Lead1 = 1, Lead2 = 2, Lead3 = 3, Lead4 = 4, Lead5 = 5, Lead6 = 6,
        Lead7 = 7, Lead8 = 8, Lead9 = 9, Lead10 = 10, Lead11 = 11, Lead12 = 12,
    }

    public sealed class ElectroCardioGramWaveformData : StandInMessage<ElectroCardioGramWaveformData>
    {
        [Field(1)] public eElectroCardioGramWaveformLead Lead { get => Get<eElectroCardioGramWaveformLead>(); set => Set(value); }
        [Field(2)] public eElectroCardioGramWaveformType Type { get => Get<eElectroCardioGramWaveformType>(); set => Set(value); }
        [Field(3)] public ArrayElectricPotentialData OriginalData { get => Get<ArrayElectricPotentialData>(); set => Set(value); }
        [Field(4)] public ArrayElectricPotentialData ActiveCycle { get => Get<ArrayElectricPotentialData>(); set => Set(value); }
        [Field(5)] public int ActiveCycleIndex { get => Get<int>(); set => Set(value); }
        [Field(6)] public bool Recycling { get => Get<bool>(); set => Set(value); }
    }

    public sealed class ElectroCardioGramData : StandInMessage<ElectroCardioGramData>
    {
        [Field(1)] public ScalarElectricPotentialData Lead1ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(2)] public ScalarElectricPotentialData Lead2ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(3)] public ScalarElectricPotentialData Lead3ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(4)] public ScalarElectricPotentialData Lead4ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(5)] public ScalarElectricPotentialData Lead5ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(6)] public ScalarElectricPotentialData Lead6ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(7)] public ScalarElectricPotentialData Lead7ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(8)] public ScalarElectricPotentialData Lead8ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(9)] public ScalarElectricPotentialData Lead9ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(10)] public ScalarElectricPotentialData Lead10ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(11)] public ScalarElectricPotentialData Lead11ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(12)] public ScalarElectricPotentialData Lead12ElectricPotential { get => Get<ScalarElectricPotentialData>(); set => Set(value); }
        [Field(13)] public eElectroCardioGramWaveformType ActiveType { get => Get<eElectroCardioGramWaveformType>(); set => Set(value); }
        [Field(14)] public RepeatedField<ElectroCardioGramWaveformData> Waveforms => List<ElectroCardioGramWaveformData>();
    }
}
