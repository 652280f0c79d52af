using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace pulse.cdm.bind {

  [System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class GasSubstanceQuantityData : pb::IMessage<GasSubstanceQuantityData>, pb::IBufferMessage {
    private static readonly pb::MessageParser<GasSubstanceQuantityData> _parser = new pb::MessageParser<GasSubstanceQuantityData>(() => new GasSubstanceQuantityData());
    private pb::UnknownFieldSet _unknownFields;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<GasSubstanceQuantityData> Parser { get { return _parser; } }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor { get { return global::pulse.cdm.bind.SubstanceQuantityReflection.Descriptor.MessageTypes[1]; } }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GasSubstanceQuantityData() {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GasSubstanceQuantityData(GasSubstanceQuantityData other) : this() {
      substanceQuantity_ = other.substanceQuantity_ != null ? other.substanceQuantity_.Clone() : null;
      partialPressure_ = other.partialPressure_ != null ? other.partialPressure_.Clone() : null;
      volume_ = other.volume_ != null ? other.volume_.Clone() : null;
      volumeFraction_ = other.volumeFraction_ != null ? other.volumeFraction_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GasSubstanceQuantityData Clone() {
      return new GasSubstanceQuantityData(this);
    }

    /// <summary>Field number for the "SubstanceQuantity" field.</summary>
    public const int SubstanceQuantityFieldNumber = 1;
    private global::pulse.cdm.bind.SubstanceQuantityData substanceQuantity_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.SubstanceQuantityData SubstanceQuantity {
      get { return substanceQuantity_; }
      set {
        substanceQuantity_ = value;
      }
    }

    /// <summary>Field number for the "PartialPressure" field.</summary>
    public const int PartialPressureFieldNumber = 2;
    private global::pulse.cdm.bind.ScalarPressureData partialPressure_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarPressureData PartialPressure {
      get { return partialPressure_; }
      set {
        partialPressure_ = value;
      }
    }

    /// <summary>Field number for the "Volume" field.</summary>
    public const int VolumeFieldNumber = 3;
    private global::pulse.cdm.bind.ScalarVolumeData volume_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarVolumeData Volume {
      get { return volume_; }
      set {
        volume_ = value;
      }
    }

    /// <summary>Field number for the "VolumeFraction" field.</summary>
    public const int VolumeFractionFieldNumber = 4;
    private global::pulse.cdm.bind.Scalar0To1Data volumeFraction_;
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.Scalar0To1Data VolumeFraction {
      get { return volumeFraction_; }
      set {
        volumeFraction_ = value;
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as GasSubstanceQuantityData);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(GasSubstanceQuantityData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(SubstanceQuantity, other.SubstanceQuantity)) return false;
      if (!object.Equals(PartialPressure, other.PartialPressure)) return false;
      if (!object.Equals(Volume, other.Volume)) return false;
      if (!object.Equals(VolumeFraction, other.VolumeFraction)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (substanceQuantity_ != null) hash ^= SubstanceQuantity.GetHashCode();
      if (partialPressure_ != null) hash ^= PartialPressure.GetHashCode();
      if (volume_ != null) hash ^= Volume.GetHashCode();
      if (volumeFraction_ != null) hash ^= VolumeFraction.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (substanceQuantity_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(SubstanceQuantity);
      }
      if (partialPressure_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(PartialPressure);
      }
      if (volume_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Volume);
      }
      if (volumeFraction_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(VolumeFraction);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (substanceQuantity_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SubstanceQuantity);
      }
      if (partialPressure_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PartialPressure);
      }
      if (volume_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Volume);
      }
      if (volumeFraction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(VolumeFraction);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(GasSubstanceQuantityData other) {
      if (other == null) {
        return;
      }
      if (other.substanceQuantity_ != null) {
        if (substanceQuantity_ == null) {
          SubstanceQuantity = new global::pulse.cdm.bind.SubstanceQuantityData();
        }
        SubstanceQuantity.MergeFrom(other.SubstanceQuantity);
      }
      if (other.partialPressure_ != null) {
        if (partialPressure_ == null) {
          PartialPressure = new global::pulse.cdm.bind.ScalarPressureData();
        }
        PartialPressure.MergeFrom(other.PartialPressure);
      }
      if (other.volume_ != null) {
        if (volume_ == null) {
          Volume = new global::pulse.cdm.bind.ScalarVolumeData();
        }
        Volume.MergeFrom(other.Volume);
      }
      if (other.volumeFraction_ != null) {
        if (volumeFraction_ == null) {
          VolumeFraction = new global::pulse.cdm.bind.Scalar0To1Data();
        }
        VolumeFraction.MergeFrom(other.VolumeFraction);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (substanceQuantity_ == null) {
              SubstanceQuantity = new global::pulse.cdm.bind.SubstanceQuantityData();
            }
            input.ReadMessage(SubstanceQuantity);
            break;
          }
          case 18: {
            if (partialPressure_ == null) {
              PartialPressure = new global::pulse.cdm.bind.ScalarPressureData();
            }
            input.ReadMessage(PartialPressure);
            break;
          }
          case 26: {
            if (volume_ == null) {
              Volume = new global::pulse.cdm.bind.ScalarVolumeData();
            }
            input.ReadMessage(Volume);
            break;
          }
          case 34: {
            if (volumeFraction_ == null) {
              VolumeFraction = new global::pulse.cdm.bind.Scalar0To1Data();
            }
            input.ReadMessage(VolumeFraction);
            break;
          }
        }
      }
    }

  }

}
