/*
 * Holds one supplemental oxygen action in protobuf wire form: an optional nested patient action, a
 * device choice from the nested eDevice enum, and optional flow and volume quantities as nested
 * messages. Properties, MergeFrom with another instance, and parsing through InternalMergeFrom all
 * fill the same fields, and InternalWriteTo writes only those that are set while CalculateSize
 * counts the same ones. The enum's None value, 0, is treated as unset everywhere, so it is neither
 * written, hashed nor merged over an existing choice. Unrecognised fields go to _unknownFields and
 * are written back out after the known ones.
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
  public sealed class SupplementalOxygenData : pb::IMessage<SupplementalOxygenData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// A single shared parser whose factory creates an empty instance for each parse.
    /// </summary>
    private static readonly pb::MessageParser<SupplementalOxygenData> _parser = new pb::MessageParser<SupplementalOxygenData>(() => new SupplementalOxygenData());
    /// <summary>
    /// Stays null until unknown data is read or merged in; every user checks for null first.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pb::MessageParser<SupplementalOxygenData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up the descriptor by position 40 in the reflection descriptor's message list, which
      // must match the order of messages there.
      get { return global::pulse.cdm.bind.PatientActionsReflection.Descriptor.MessageTypes[40]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SupplementalOxygenData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SupplementalOxygenData(SupplementalOxygenData other) : this() {
      // Nested messages are cloned for a deep copy; the enum is a value type and is simply copied.
      patientAction_ = other.patientAction_ != null ? other.patientAction_.Clone() : null;
      device_ = other.device_;
      flow_ = other.flow_ != null ? other.flow_.Clone() : null;
      volume_ = other.volume_ != null ? other.volume_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public SupplementalOxygenData Clone() {
      return new SupplementalOxygenData(this);
    }

    /// <summary>Field number for the "PatientAction" field.</summary>
    public const int PatientActionFieldNumber = 1;
    /// <summary>
    /// Null means unset; setting null clears the field, and serialization then skips it.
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

    /// <summary>Field number for the "Device" field.</summary>
    public const int DeviceFieldNumber = 2;
    /// <summary>
    /// Defaults to None, value 0, which counts as unset and is never written.
    /// </summary>
    private global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice device_ = global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice Device {
      get { return device_; }
      set {
        // Any value cast to eDevice is stored as given, including numbers that eDevice does not
        // declare.
        device_ = value;
      }
    }

    /// <summary>Field number for the "Flow" field.</summary>
    public const int FlowFieldNumber = 3;
    private global::pulse.cdm.bind.ScalarVolumePerTimeData flow_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public global::pulse.cdm.bind.ScalarVolumePerTimeData Flow {
      get { return flow_; }
      set {
        flow_ = value;
      }
    }

    /// <summary>Field number for the "Volume" field.</summary>
    public const int VolumeFieldNumber = 4;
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
      // The as cast makes a null or differently typed argument compare unequal.
      return Equals(other as SupplementalOxygenData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public bool Equals(SupplementalOxygenData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Nested fields compare by value through their own Equals; object.Equals handles null on
      // either side.
      if (!object.Equals(PatientAction, other.PatientAction)) return false;
      if (Device != other.Device) return false;
      if (!object.Equals(Flow, other.Flow)) return false;
      if (!object.Equals(Volume, other.Volume)) return false;
      // Preserved unknown data takes part in equality as well.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in each set field's hash; fields that Equals would find equal are
      // either both skipped or both hashed.
      int hash = 1;
      if (patientAction_ != null) hash ^= PatientAction.GetHashCode();
      if (Device != global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice.None) hash ^= Device.GetHashCode();
      if (flow_ != null) hash ^= Flow.GetHashCode();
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
      // Passes through the buffer-based writer into InternalWriteTo below.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (patientAction_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(PatientAction);
      }
      if (Device != global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice.None) {
        // Tag 16 is field 2 with wire type 0 (varint), that is 2 << 3 | 0; the enum is written as
        // its integer value.
        output.WriteRawTag(16);
        output.WriteEnum((int) Device);
      }
      if (flow_ != null) {
        // Tag 26 = 3 << 3 | 2 and tag 34 below = 4 << 3 | 2, both length-delimited message fields.
        output.WriteRawTag(26);
        output.WriteMessage(Flow);
      }
      if (volume_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Volume);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (patientAction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PatientAction);
      }
      if (Device != global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice.None) {
        // Adds one tag byte plus the varint size of the enum value; for example NonRebreatherMask
        // = 3 needs one byte, so this field adds 2 bytes in total.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Device);
      }
      if (flow_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Flow);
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
    public void MergeFrom(SupplementalOxygenData other) {
      // Merging null changes nothing.
      if (other == null) {
        return;
      }
      if (other.patientAction_ != null) {
        // Nested messages are merged into, so fields the other side leaves unset are kept here.
        if (patientAction_ == null) {
          PatientAction = new global::pulse.cdm.bind.PatientActionData();
        }
        PatientAction.MergeFrom(other.PatientAction);
      }
      // None in other means unset, so merging can never reset a chosen device back to None.
      if (other.Device != global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice.None) {
        Device = other.Device;
      }
      if (other.flow_ != null) {
        if (flow_ == null) {
          Flow = new global::pulse.cdm.bind.ScalarVolumePerTimeData();
        }
        Flow.MergeFrom(other.Flow);
      }
      if (other.volume_ != null) {
        if (volume_ == null) {
          Volume = new global::pulse.cdm.bind.ScalarVolumeData();
        }
        Volume.MergeFrom(other.Volume);
      }
      // Combines both unknown sets; the result stays null when neither side has any.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Goes through ReadRawMessage to InternalMergeFrom, merging into the existing state.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // A tag of 0 signals the end of the input and stops the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of the tag, taken with & 7, are the wire type.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          // Unmatched tags, including a known field number with an unexpected wire type, are
          // preserved as unknown data.
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated nested field merges into the message already present.
            if (patientAction_ == null) {
              PatientAction = new global::pulse.cdm.bind.PatientActionData();
            }
            input.ReadMessage(PatientAction);
            break;
          }
          case 16: {
            // The integer is cast without a range check, so a number outside eDevice is kept as a
            // raw value and written back out unchanged.
            Device = (global::pulse.cdm.bind.SupplementalOxygenData.Types.eDevice) input.ReadEnum();
            break;
          }
          case 26: {
            if (flow_ == null) {
              Flow = new global::pulse.cdm.bind.ScalarVolumePerTimeData();
            }
            input.ReadMessage(Flow);
            break;
          }
          case 34: {
            if (volume_ == null) {
              Volume = new global::pulse.cdm.bind.ScalarVolumeData();
            }
            input.ReadMessage(Volume);
            break;
          }
        }
      }
    }

    #region Nested types
    /// <summary>Container for nested types declared in the SupplementalOxygenData message type.</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("protoc", null)]
    public static class Types {
      /// <summary>
      /// Enum values are the numbers stored on the wire; None = 0 is the default that serialization
      /// treats as absent, so renumbering would change what stored data means.
      /// </summary>
      public enum eDevice {
        [pbr::OriginalName("None")] None = 0,
        [pbr::OriginalName("NasalCannula")] NasalCannula = 1,
        [pbr::OriginalName("SimpleMask")] SimpleMask = 2,
        [pbr::OriginalName("NonRebreatherMask")] NonRebreatherMask = 3,
      }

    }
    #endregion

  }

  #endregion

}

#endregion Designer generated code
