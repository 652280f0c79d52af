/*
 * Holds an engine-side blood chemistry state as a Protocol Buffers message with three optional
 * sub-messages: a common system record from pulse.cdm.bind and two running averages, one for
 * arterial oxygen and one for arterial carbon dioxide. Writing goes from WriteTo into
 * InternalWriteTo, which emits each non-null field as a length-delimited record under its fixed
 * tag, and CalculateSize must count that same byte layout. Reading goes from
 * MergeFrom(CodedInputStream) into InternalMergeFrom, which creates each sub-message when it is
 * first seen and merges into it. Fields the reader does not recognise are kept in _unknownFields
 * and are written, copied, compared and hashed along with the known ones.
 */
#pragma warning disable 1591, 0612
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.engine.bind {
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class BloodChemistryData : pb::IMessage<BloodChemistryData>, pb::IBufferMessage {
    /// <summary>
    /// The parser's factory builds a fresh empty message for each parse, and Parser exposes this
    /// shared instance.
    /// </summary>
    private static readonly pb::MessageParser<BloodChemistryData> _parser = new pb::MessageParser<BloodChemistryData>(() => new BloodChemistryData());
    /// <summary>
    /// Holds input fields whose tags match none of the known cases; it stays null until the first
    /// such field arrives, and every method below treats null as empty.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<BloodChemistryData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 binds this type to the first message type declared in the PhysiologyReflection
      // descriptor, so reordering the messages there would point it at another schema.
      get { return global::pulse.engine.bind.PhysiologyReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BloodChemistryData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BloodChemistryData(BloodChemistryData other) : this() {
      // This is a deep copy: each present sub-message is cloned, so later changes to the copy
      // leave the source untouched, and absent sub-messages stay null.
      common_ = other.common_ != null ? other.common_.Clone() : null;
      arterialOxygenAverageMmHg_ = other.arterialOxygenAverageMmHg_ != null ? other.arterialOxygenAverageMmHg_.Clone() : null;
      arterialCarbonDioxideAverageMmHg_ = other.arterialCarbonDioxideAverageMmHg_ != null ? other.arterialCarbonDioxideAverageMmHg_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public BloodChemistryData Clone() {
      return new BloodChemistryData(this);
    }

    /// <summary>Field number for the "Common" field.</summary>
    public const int CommonFieldNumber = 1;
    private global::pulse.cdm.bind.BloodChemistrySystemData common_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.BloodChemistrySystemData Common {
      get { return common_; }
      set {
        // There is no null check here, and assigning null marks the field absent, so writing and
        // sizing then skip it; the same holds for the other two setters.
        common_ = value;
      }
    }

    /// <summary>Field number for the "ArterialOxygenAverage_mmHg" field.</summary>
    public const int ArterialOxygenAverageMmHgFieldNumber = 2;
    private global::pulse.cdm.bind.RunningAverageData arterialOxygenAverageMmHg_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.RunningAverageData ArterialOxygenAverageMmHg {
      get { return arterialOxygenAverageMmHg_; }
      set {
        arterialOxygenAverageMmHg_ = value;
      }
    }

    /// <summary>Field number for the "ArterialCarbonDioxideAverage_mmHg" field.</summary>
    public const int ArterialCarbonDioxideAverageMmHgFieldNumber = 3;
    private global::pulse.cdm.bind.RunningAverageData arterialCarbonDioxideAverageMmHg_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.RunningAverageData ArterialCarbonDioxideAverageMmHg {
      get { return arterialCarbonDioxideAverageMmHg_; }
      set {
        arterialCarbonDioxideAverageMmHg_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as BloodChemistryData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(BloodChemistryData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and a null against a set value as unequal, and
      // otherwise uses the sub-message's own Equals.
      if (!object.Equals(Common, other.Common)) return false;
      if (!object.Equals(ArterialOxygenAverageMmHg, other.ArterialOxygenAverageMmHg)) return false;
      if (!object.Equals(ArterialCarbonDioxideAverageMmHg, other.ArterialCarbonDioxideAverageMmHg)) return false;
      // Unknown fields count toward equality, so two messages with the same known fields but
      // different unrecognised input compare unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The hash starts at 1 and XORs in each present field, and absent fields add nothing, so a
      // message with every field null hashes to 1.
      int hash = 1;
      if (common_ != null) hash ^= Common.GetHashCode();
      if (arterialOxygenAverageMmHg_ != null) hash ^= ArterialOxygenAverageMmHg.GetHashCode();
      if (arterialCarbonDioxideAverageMmHg_ != null) hash ^= ArterialCarbonDioxideAverageMmHg.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // This returns the JSON diagnostic form, so the DebuggerDisplay attribute on the class shows
      // the message as JSON.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo below, which does the actual encoding.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (common_ != null) {
        // Tag 10 is field number 1 shifted left three bits with wire type 2 (length-delimited),
        // that is (1 << 3) | 2; tag 18 is field 2 and tag 26 is field 3 in the same way.
        output.WriteRawTag(10);
        output.WriteMessage(Common);
      }
      if (arterialOxygenAverageMmHg_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(ArterialOxygenAverageMmHg);
      }
      if (arterialCarbonDioxideAverageMmHg_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(ArterialCarbonDioxideAverageMmHg);
      }
      if (_unknownFields != null) {
        // Unknown fields go out after all known fields, so input bytes this type cannot read are
        // passed through on output.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (common_ != null) {
        // This counts one tag byte plus ComputeMessageSize, which covers both the length prefix
        // and the body; for a 5-byte Common body that is 1 + (1 + 5) = 7. It must match what
        // InternalWriteTo emits.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Common);
      }
      if (arterialOxygenAverageMmHg_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ArterialOxygenAverageMmHg);
      }
      if (arterialCarbonDioxideAverageMmHg_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ArterialCarbonDioxideAverageMmHg);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(BloodChemistryData other) {
      // Merging from null returns early and changes nothing.
      if (other == null) {
        return;
      }
      // The sub-message is merged into an existing one rather than replaced, so values set only on
      // this side survive, and a null field in other leaves this side as it is.
      if (other.common_ != null) {
        if (common_ == null) {
          Common = new global::pulse.cdm.bind.BloodChemistrySystemData();
        }
        Common.MergeFrom(other.Common);
      }
      if (other.arterialOxygenAverageMmHg_ != null) {
        if (arterialOxygenAverageMmHg_ == null) {
          ArterialOxygenAverageMmHg = new global::pulse.cdm.bind.RunningAverageData();
        }
        ArterialOxygenAverageMmHg.MergeFrom(other.ArterialOxygenAverageMmHg);
      }
      if (other.arterialCarbonDioxideAverageMmHg_ != null) {
        if (arterialCarbonDioxideAverageMmHg_ == null) {
          ArterialCarbonDioxideAverageMmHg = new global::pulse.cdm.bind.RunningAverageData();
        }
        ArterialCarbonDioxideAverageMmHg.MergeFrom(other.ArterialCarbonDioxideAverageMmHg);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls InternalMergeFrom, so values already present are merged into rather
      // than cleared before reading.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group, and returning here lets the enclosing reader
        // continue after it.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed lands here, including a known field number sent with another wire
            // type; for example, field 1 as a varint has tag 8 and is kept as unknown.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // An existing Common is reused, so a second occurrence of field 1 in the same stream
            // merges into the first instead of overwriting it; cases 18 and 26 behave the same
            // way.
            if (common_ == null) {
              Common = new global::pulse.cdm.bind.BloodChemistrySystemData();
            }
            input.ReadMessage(Common);
            break;
          }
          case 18: {
            if (arterialOxygenAverageMmHg_ == null) {
              ArterialOxygenAverageMmHg = new global::pulse.cdm.bind.RunningAverageData();
            }
            input.ReadMessage(ArterialOxygenAverageMmHg);
            break;
          }
          case 26: {
            if (arterialCarbonDioxideAverageMmHg_ == null) {
              ArterialCarbonDioxideAverageMmHg = new global::pulse.cdm.bind.RunningAverageData();
            }
            input.ReadMessage(ArterialCarbonDioxideAverageMmHg);
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
