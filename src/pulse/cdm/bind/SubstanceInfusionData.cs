/*
 * Holds one infusion action in protobuf wire form: an optional nested patient action, a substance
 * name string, and optional concentration, rate and volume quantities, each a nested message. Data
 * comes in by setting properties, by MergeFrom with another instance, or by parsing, where
 * InternalMergeFrom reads tags in a loop and picks a field by tag. It goes out through
 * InternalWriteTo, which writes only the fields that are set, and CalculateSize must count exactly
 * those same fields so that length prefixes match the bytes written. Fields this schema does not
 * know are kept in _unknownFields, so they survive a read and write round trip.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  #region Messages
  /// <summary>
  /// The debugger shows the JSON diagnostic text from ToString instead of the type name.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class SubstanceInfusionData : pb::IMessage<SubstanceInfusionData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// A single shared parser whose factory creates an empty instance for each parse; the Parser
    /// property exposes it so callers can read this type from bytes or streams.
    /// </summary>
    private static readonly pb::MessageParser<SubstanceInfusionData> _parser = new pb::MessageParser<SubstanceInfusionData>(() => new SubstanceInfusionData());
    /// <summary>
    /// Stays null until an unrecognised field is read or merged in; the write, size and hash paths
    /// each check for null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<SubstanceInfusionData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up this message's descriptor by its position 39 in the reflection descriptor's
      // message list, so the index must stay in step with the order of messages there or
      // reflection and JSON formatting would describe the wrong type.
      get { return global::pulse.cdm.bind.PatientActionsReflection.Descriptor.MessageTypes[39]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SubstanceInfusionData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SubstanceInfusionData(SubstanceInfusionData other) : this() {
      // Deep copy: each nested message is cloned so that edits to the copy do not reach the
      // source, while the string is shared because strings are immutable.
      patientAction_ = other.patientAction_ != null ? other.patientAction_.Clone() : null;
      substance_ = other.substance_;
      concentration_ = other.concentration_ != null ? other.concentration_.Clone() : null;
      rate_ = other.rate_ != null ? other.rate_.Clone() : null;
      volume_ = other.volume_ != null ? other.volume_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SubstanceInfusionData Clone() {
      // Delegates to the copy constructor, so a clone is exactly as deep as that constructor makes
      // it.
      return new SubstanceInfusionData(this);
    }

    /// <summary>Field number for the "PatientAction" field.</summary>
    public const int PatientActionFieldNumber = 1;
    /// <summary>
    /// Null means the field is unset; the setter accepts null, which clears the field, and
    /// serialization then skips it.
    /// </summary>
    private global::pulse.cdm.bind.PatientActionData patientAction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::pulse.cdm.bind.PatientActionData PatientAction {
      get { return patientAction_; }
      set {
        patientAction_ = value;
      }
    }

    /// <summary>Field number for the "Substance" field.</summary>
    public const int SubstanceFieldNumber = 2;
    /// <summary>
    /// Starts as the empty string rather than null, and the empty string counts as unset: hashing,
    /// writing, sizing and merging all skip a zero-length value.
    /// </summary>
    private string substance_ = "";
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public string Substance {
      get { return substance_; }
      set {
        // Null is rejected with an exception so that the Length checks elsewhere never see null;
        // assign the empty string to clear the field.
        substance_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    /// <summary>Field number for the "Concentration" field.</summary>
    public const int ConcentrationFieldNumber = 3;
    /// <summary>
    /// Nested mass-per-volume message; as with the other message fields, null means unset.
    /// </summary>
    private global::pulse.cdm.bind.ScalarMassPerVolumeData concentration_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::pulse.cdm.bind.ScalarMassPerVolumeData Concentration {
      get { return concentration_; }
      set {
        concentration_ = value;
      }
    }

    /// <summary>Field number for the "Rate" field.</summary>
    public const int RateFieldNumber = 4;
    private global::pulse.cdm.bind.ScalarVolumePerTimeData rate_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::pulse.cdm.bind.ScalarVolumePerTimeData Rate {
      get { return rate_; }
      set {
        rate_ = value;
      }
    }

    /// <summary>Field number for the "Volume" field.</summary>
    public const int VolumeFieldNumber = 5;
    private global::pulse.cdm.bind.ScalarVolumeData volume_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::pulse.cdm.bind.ScalarVolumeData Volume {
      get { return volume_; }
      set {
        volume_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override bool Equals(object other) {
      // The as cast turns a null or differently typed argument into null, so it compares unequal.
      return Equals(other as SubstanceInfusionData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(SubstanceInfusionData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals handles null on either side and otherwise defers to the nested message's own
      // Equals, so nested fields are compared by value, not by reference.
      if (!object.Equals(PatientAction, other.PatientAction)) return false;
      if (Substance != other.Substance) return false;
      if (!object.Equals(Concentration, other.Concentration)) return false;
      if (!object.Equals(Rate, other.Rate)) return false;
      if (!object.Equals(Volume, other.Volume)) return false;
      // Unknown fields count too: two instances with identical known fields but different
      // preserved unknown data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each set field; equal instances have the same fields
      // set, so skipping unset ones keeps the result consistent with Equals.
      int hash = 1;
      if (patientAction_ != null) hash ^= PatientAction.GetHashCode();
      if (Substance.Length != 0) hash ^= Substance.GetHashCode();
      if (concentration_ != null) hash ^= Concentration.GetHashCode();
      if (rate_ != null) hash ^= Rate.GetHashCode();
      if (volume_ != null) hash ^= Volume.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the instance to the buffer-based writer, which ends up in InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (patientAction_ != null) {
        // Tag 10 is field 1 with wire type 2 (length-delimited), that is 1 << 3 | 2; the other
        // tags follow the same rule, for example 18 = 2 << 3 | 2 and 42 = 5 << 3 | 2.
        output.WriteRawTag(10);
        output.WriteMessage(PatientAction);
      }
      if (Substance.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(Substance);
      }
      if (concentration_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(Concentration);
      }
      if (rate_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Rate);
      }
      if (volume_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(Volume);
      }
      // Unknown fields go last, after the known fields, which are written in field-number order.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      // Each set field costs one byte for its tag, because tags up to 127 fit in a single varint
      // byte, plus the payload size including its length prefix.
      int size = 0;
      if (patientAction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PatientAction);
      }
      if (Substance.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Substance);
      }
      if (concentration_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Concentration);
      }
      if (rate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Rate);
      }
      if (volume_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Volume);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(SubstanceInfusionData other) {
      // Merging null changes nothing.
      if (other == null) {
        return;
      }
      if (other.patientAction_ != null) {
        // Nested messages are merged into rather than replaced, so an existing instance keeps any
        // of its own fields that the other side leaves unset.
        if (patientAction_ == null) {
          PatientAction = new global::pulse.cdm.bind.PatientActionData();
        }
        PatientAction.MergeFrom(other.PatientAction);
      }
      // The string is overwritten only when the other side's value is set, so an empty Substance
      // in other never erases this one.
      if (other.Substance.Length != 0) {
        Substance = other.Substance;
      }
      if (other.concentration_ != null) {
        if (concentration_ == null) {
          Concentration = new global::pulse.cdm.bind.ScalarMassPerVolumeData();
        }
        Concentration.MergeFrom(other.Concentration);
      }
      if (other.rate_ != null) {
        if (rate_ == null) {
          Rate = new global::pulse.cdm.bind.ScalarVolumePerTimeData();
        }
        Rate.MergeFrom(other.Rate);
      }
      if (other.volume_ != null) {
        if (volume_ == null) {
          Volume = new global::pulse.cdm.bind.ScalarVolumeData();
        }
        Volume.MergeFrom(other.Volume);
      }
      // Combines both unknown sets; the result stays null when neither side has unknown data.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Goes through ReadRawMessage to InternalMergeFrom; parsing merges into the current state
      // rather than clearing it first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // tag & 7 extracts the wire type carried in the low three bits of the tag.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          // Any tag not matched below, including a known field number that arrives with an
          // unexpected wire type, is kept as unknown data instead of being dropped.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // When the same field appears more than once, it merges into the existing nested
            // message instead of replacing it.
            if (patientAction_ == null) {
              PatientAction = new global::pulse.cdm.bind.PatientActionData();
            }
            input.ReadMessage(PatientAction);
            break;
          }
          case 18: {
            // When the string field appears more than once, each read overwrites the last, so the
            // final occurrence wins.
            Substance = input.ReadString();
            break;
          }
          case 26: {
            if (concentration_ == null) {
              Concentration = new global::pulse.cdm.bind.ScalarMassPerVolumeData();
            }
            input.ReadMessage(Concentration);
            break;
          }
          case 34: {
            if (rate_ == null) {
              Rate = new global::pulse.cdm.bind.ScalarVolumePerTimeData();
            }
            input.ReadMessage(Rate);
            break;
          }
          case 42: {
            if (volume_ == null) {
              Volume = new global::pulse.cdm.bind.ScalarVolumeData();
            }
            input.ReadMessage(Volume);
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
