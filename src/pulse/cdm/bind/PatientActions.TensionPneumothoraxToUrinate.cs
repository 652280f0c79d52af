/*
 * Defines three protocol buffer message types for patient actions: a tension pneumothorax with a
 * gate type, a side and a 0-to-1 severity; a tube thoracostomy with a side and a volume-per-time
 * flow rate; and a urinate action holding only the shared patient-action data. Each type pairs a
 * static parser and descriptor with its field properties. Binary output runs from WriteTo into
 * InternalWriteTo, with CalculateSize predicting the byte count, and input runs from MergeFrom
 * into InternalMergeFrom. Fields at their default (a null sub-message, or Open for the gate and
 * Left for the side) are skipped on write, in the hash and on merge. Tags no case recognises are
 * kept per instance and written back, so they survive a read-write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class TensionPneumothoraxData : pb::IMessage<TensionPneumothoraxData>, pb::IBufferMessage {
    /// <summary>
    /// The shared parser's factory builds a fresh TensionPneumothoraxData for each parse, so each
    /// parsed message starts from its own empty instance.
    /// </summary>
    private static readonly pb::MessageParser<TensionPneumothoraxData> _parser = new pb::MessageParser<TensionPneumothoraxData>(() => new TensionPneumothoraxData());
    /// <summary>
    /// Holds wire fields whose tags match no case in InternalMergeFrom. It stays null until the
    /// first such field arrives and is written after the known fields.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<TensionPneumothoraxData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 41 must match this message's position in the reflection descriptor's message list;
      // otherwise reflection-based tools would see another message's fields.
      get { return global::pulse.cdm.bind.PatientActionsReflection.Descriptor.MessageTypes[41]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TensionPneumothoraxData() {
      // OnConstruction is a partial hook: with no implementing part the call is dropped. The copy
      // constructor also reaches it through this().
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TensionPneumothoraxData(TensionPneumothoraxData other) : this() {
      // Sub-messages are cloned so the copy and the source can change independently. Null stays
      // null, which means the field is absent.
      patientAction_ = other.patientAction_ != null ? other.patientAction_.Clone() : null;
      type_ = other.type_;
      side_ = other.side_;
      severity_ = other.severity_ != null ? other.severity_.Clone() : null;
      // The unknown-field set is cloned as well, so the copy keeps any unrecognised wire data of
      // the source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TensionPneumothoraxData Clone() {
      return new TensionPneumothoraxData(this);
    }

    /// <summary>Field number for the "Patient_Action" field.</summary>
    public const int PatientActionFieldNumber = 1;
    /// <summary>
    /// Null means the field is absent; it is then left out of writes, the size, the hash and
    /// merges.
    /// </summary>
    private global::pulse.cdm.bind.PatientActionData patientAction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PatientActionData PatientAction {
      get { return patientAction_; }
      set {
        // The setter accepts null without checks, and assigning null clears the field.
        patientAction_ = value;
      }
    }

    /// <summary>Field number for the "Type" field.</summary>
    public const int TypeFieldNumber = 2;
    /// <summary>
    /// Open is the default. A Type equal to Open is never written, so a reader gets Open both when
    /// it was set explicitly and when it was missing.
    /// </summary>
    private global::pulse.cdm.bind.eGate type_ = global::pulse.cdm.bind.eGate.Open;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.eGate Type {
      get { return type_; }
      set {
        type_ = value;
      }
    }

    /// <summary>Field number for the "Side" field.</summary>
    public const int SideFieldNumber = 3;
    /// <summary>
    /// Left is the default and, like Open for Type, is omitted on the wire when set.
    /// </summary>
    private global::pulse.cdm.bind.eSide side_ = global::pulse.cdm.bind.eSide.Left;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.eSide Side {
      get { return side_; }
      set {
        side_ = value;
      }
    }

    /// <summary>Field number for the "Severity" field.</summary>
    public const int SeverityFieldNumber = 4;
    /// <summary>
    /// Null means no severity was given. Nothing here checks the scalar's value; any range rule
    /// lives in Scalar0To1Data.
    /// </summary>
    private global::pulse.cdm.bind.Scalar0To1Data severity_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.Scalar0To1Data Severity {
      get { return severity_; }
      set {
        severity_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as TensionPneumothoraxData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(TensionPneumothoraxData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two null sub-messages as equal and otherwise calls the sub-message's
      // own Equals, so the comparison is by value, not by reference.
      if (!object.Equals(PatientAction, other.PatientAction)) return false;
      if (Type != other.Type) return false;
      if (Side != other.Side) return false;
      if (!object.Equals(Severity, other.Severity)) return false;
      // Unknown fields take part in equality, so two messages with the same known fields but
      // different unrecognised data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Defaults and null sub-messages are left out of the XOR, which keeps equal hashes for any
      // two instances Equals calls equal. With every field at its default, the hash stays 1.
      int hash = 1;
      if (patientAction_ != null) hash ^= PatientAction.GetHashCode();
      if (Type != global::pulse.cdm.bind.eGate.Open) hash ^= Type.GetHashCode();
      if (Side != global::pulse.cdm.bind.eSide.Left) hash ^= Side.GetHashCode();
      if (severity_ != null) hash ^= Severity.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Gives a JSON text of the message for debugging; it is not the binary wire format.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage hands the stream's buffer to InternalWriteTo below, so both write paths
      // share one encoding.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (patientAction_ != null) {
        // Each tag is the field number shifted left three bits, plus the wire type: (1 << 3) | 2 =
        // 10, length-delimited, for a nested message.
        output.WriteRawTag(10);
        output.WriteMessage(PatientAction);
      }
      if (Type != global::pulse.cdm.bind.eGate.Open) {
        // (2 << 3) | 0 = 16: field 2 as a varint, the wire type used for enums.
        output.WriteRawTag(16);
        output.WriteEnum((int) Type);
      }
      if (Side != global::pulse.cdm.bind.eSide.Left) {
        // (3 << 3) | 0 = 24 for the side enum as field 3.
        output.WriteRawTag(24);
        output.WriteEnum((int) Side);
      }
      if (severity_ != null) {
        // (4 << 3) | 2 = 34 for the nested severity message as field 4.
        output.WriteRawTag(34);
        output.WriteMessage(Severity);
      }
      if (_unknownFields != null) {
        // Unknown fields are appended after the known ones, in the order they were read.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Each present field costs one tag byte, which is enough for field numbers up to 15, plus
      // its payload. ComputeMessageSize includes the length prefix. This must match
      // InternalWriteTo, or a length prefix written for this message when it is nested would not
      // fit its bytes.
      int size = 0;
      if (patientAction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PatientAction);
      }
      if (Type != global::pulse.cdm.bind.eGate.Open) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Type);
      }
      if (Side != global::pulse.cdm.bind.eSide.Left) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Side);
      }
      if (severity_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Severity);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(TensionPneumothoraxData other) {
      // Merging from null changes nothing.
      if (other == null) {
        return;
      }
      // A present sub-message is merged into the existing one, which is created first if needed.
      // It does not replace it, so fields set only on this side survive.
      if (other.patientAction_ != null) {
        if (patientAction_ == null) {
          PatientAction = new global::pulse.cdm.bind.PatientActionData();
        }
        PatientAction.MergeFrom(other.PatientAction);
      }
      // Enums are copied only when other holds a non-default value, so merging a message whose
      // Type is Open never resets a Type already set here.
      if (other.Type != global::pulse.cdm.bind.eGate.Open) {
        Type = other.Type;
      }
      if (other.Side != global::pulse.cdm.bind.eSide.Left) {
        Side = other.Side;
      }
      if (other.severity_ != null) {
        if (severity_ == null) {
          Severity = new global::pulse.cdm.bind.Scalar0To1Data();
        }
        Severity.MergeFrom(other.Severity);
      }
      // Unknown fields from both sides are combined, not replaced.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls InternalMergeFrom on the stream's buffer. Values already set are
      // merged into, not cleared first.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the enclosing message's length, which ends
      // the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of the tag hold the wire type, and 4 is the end-group type.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any unrecognised tag is stored, not dropped. This includes a known field number sent
            // with another wire type, such as field 2 as 18.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated occurrence of field 1 is merged into the instance read earlier, which
            // follows protobuf rules for singular message fields.
            if (patientAction_ == null) {
              PatientAction = new global::pulse.cdm.bind.PatientActionData();
            }
            input.ReadMessage(PatientAction);
            break;
          }
          case 16: {
            // The cast does not check that the number names a defined eGate member, so unfamiliar
            // values are kept as plain numbers. A later occurrence overwrites an earlier one.
            Type = (global::pulse.cdm.bind.eGate) input.ReadEnum();
            break;
          }
          case 24: {
            // Same handling as Type: unchecked cast, last occurrence wins.
            Side = (global::pulse.cdm.bind.eSide) input.ReadEnum();
            break;
          }
          case 34: {
            // Like the patient action, a repeated severity field is merged into the existing
            // instance.
            if (severity_ == null) {
              Severity = new global::pulse.cdm.bind.Scalar0To1Data();
            }
            input.ReadMessage(Severity);
            break;
          }
        }
      }
    }

  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class TubeThoracostomyData : pb::IMessage<TubeThoracostomyData>, pb::IBufferMessage {
    /// <summary>
    /// Each parse through this parser starts from a new, empty TubeThoracostomyData.
    /// </summary>
    private static readonly pb::MessageParser<TubeThoracostomyData> _parser = new pb::MessageParser<TubeThoracostomyData>(() => new TubeThoracostomyData());
    /// <summary>
    /// Same role as in TensionPneumothoraxData: unrecognised wire fields, written back after the
    /// known ones.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<TubeThoracostomyData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 42 must match this message's position in the reflection descriptor's message list.
      get { return global::pulse.cdm.bind.PatientActionsReflection.Descriptor.MessageTypes[42]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TubeThoracostomyData() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TubeThoracostomyData(TubeThoracostomyData other) : this() {
      // Sub-messages are deep-copied and the side enum is copied by value, so the copy is
      // independent of the source.
      patientAction_ = other.patientAction_ != null ? other.patientAction_.Clone() : null;
      side_ = other.side_;
      flowRate_ = other.flowRate_ != null ? other.flowRate_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public TubeThoracostomyData Clone() {
      return new TubeThoracostomyData(this);
    }

    /// <summary>Field number for the "Patient_Action" field.</summary>
    public const int PatientActionFieldNumber = 1;
    private global::pulse.cdm.bind.PatientActionData patientAction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PatientActionData PatientAction {
      get { return patientAction_; }
      set {
        patientAction_ = value;
      }
    }

    /// <summary>Field number for the "Side" field.</summary>
    public const int SideFieldNumber = 2;
    /// <summary>
    /// Left is the default and is not written when set. Here Side is field 2, so its tag differs
    /// from the one Side uses in TensionPneumothoraxData.
    /// </summary>
    private global::pulse.cdm.bind.eSide side_ = global::pulse.cdm.bind.eSide.Left;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.eSide Side {
      get { return side_; }
      set {
        side_ = value;
      }
    }

    /// <summary>Field number for the "FlowRate" field.</summary>
    public const int FlowRateFieldNumber = 3;
    /// <summary>
    /// Null means no flow rate was given; the field is then omitted from the output, the size, the
    /// hash and merges.
    /// </summary>
    private global::pulse.cdm.bind.ScalarVolumePerTimeData flowRate_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarVolumePerTimeData FlowRate {
      get { return flowRate_; }
      set {
        flowRate_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as TubeThoracostomyData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(TubeThoracostomyData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(PatientAction, other.PatientAction)) return false;
      if (Side != other.Side) return false;
      // Flow rates compare by value through the sub-message's Equals, with two nulls counted
      // equal.
      if (!object.Equals(FlowRate, other.FlowRate)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // Left and null sub-messages are skipped so that equal instances hash alike.
      if (patientAction_ != null) hash ^= PatientAction.GetHashCode();
      if (Side != global::pulse.cdm.bind.eSide.Left) hash ^= Side.GetHashCode();
      if (flowRate_ != null) hash ^= FlowRate.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (patientAction_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(PatientAction);
      }
      if (Side != global::pulse.cdm.bind.eSide.Left) {
        // (2 << 3) | 0 = 16: Side is field 2 in this message, unlike the 24 used for Side in
        // TensionPneumothoraxData.
        output.WriteRawTag(16);
        output.WriteEnum((int) Side);
      }
      if (flowRate_ != null) {
        // (3 << 3) | 2 = 26 for the nested flow-rate message as field 3.
        output.WriteRawTag(26);
        output.WriteMessage(FlowRate);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // One tag byte plus the payload for each present field. This must match the conditions in
      // InternalWriteTo.
      int size = 0;
      if (patientAction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PatientAction);
      }
      if (Side != global::pulse.cdm.bind.eSide.Left) {
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Side);
      }
      if (flowRate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(FlowRate);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(TubeThoracostomyData other) {
      if (other == null) {
        return;
      }
      if (other.patientAction_ != null) {
        if (patientAction_ == null) {
          PatientAction = new global::pulse.cdm.bind.PatientActionData();
        }
        PatientAction.MergeFrom(other.PatientAction);
      }
      // A Side of Left in other is taken as unset and never overwrites a Side chosen here.
      if (other.Side != global::pulse.cdm.bind.eSide.Left) {
        Side = other.Side;
      }
      // The flow rate merges field by field into any existing value rather than replacing it.
      if (other.flowRate_ != null) {
        if (flowRate_ == null) {
          FlowRate = new global::pulse.cdm.bind.ScalarVolumePerTimeData();
        }
        FlowRate.MergeFrom(other.FlowRate);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Tags outside 10, 16 and 26 go to the unknown-field set, so a Side sent with the tag
            // 24 used by TensionPneumothoraxData lands there.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (patientAction_ == null) {
              PatientAction = new global::pulse.cdm.bind.PatientActionData();
            }
            input.ReadMessage(PatientAction);
            break;
          }
          case 16: {
            // The unchecked cast keeps side numbers with no named eSide member.
            Side = (global::pulse.cdm.bind.eSide) input.ReadEnum();
            break;
          }
          case 26: {
            // A repeated flow-rate field is merged into the instance already read.
            if (flowRate_ == null) {
              FlowRate = new global::pulse.cdm.bind.ScalarVolumePerTimeData();
            }
            input.ReadMessage(FlowRate);
            break;
          }
        }
      }
    }

  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class UrinateData : pb::IMessage<UrinateData>, pb::IBufferMessage {
    /// <summary>
    /// Each parse through this parser starts from a new, empty UrinateData.
    /// </summary>
    private static readonly pb::MessageParser<UrinateData> _parser = new pb::MessageParser<UrinateData>(() => new UrinateData());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<UrinateData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 43 must match this message's position in the reflection descriptor's message list.
      get { return global::pulse.cdm.bind.PatientActionsReflection.Descriptor.MessageTypes[43]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public UrinateData() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public UrinateData(UrinateData other) : this() {
      // Only the patient action and the unknown fields exist to copy; the patient action is
      // cloned.
      patientAction_ = other.patientAction_ != null ? other.patientAction_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public UrinateData Clone() {
      return new UrinateData(this);
    }

    /// <summary>Field number for the "Patient_Action" field.</summary>
    public const int PatientActionFieldNumber = 1;
    /// <summary>
    /// The only known field. Null means the message carries no patient action at all.
    /// </summary>
    private global::pulse.cdm.bind.PatientActionData patientAction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PatientActionData PatientAction {
      get { return patientAction_; }
      set {
        patientAction_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as UrinateData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(UrinateData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(PatientAction, other.PatientAction)) return false;
      // With a single field, equality reduces to the patient action plus the unknown fields.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // An instance with no patient action and no unknown fields hashes to 1.
      if (patientAction_ != null) hash ^= PatientAction.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // With no patient action and no unknown fields nothing is written, and CalculateSize returns
      // 0 to match.
      if (patientAction_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(PatientAction);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // One tag byte plus the length-prefixed patient action, if present.
      int size = 0;
      if (patientAction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PatientAction);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(UrinateData other) {
      if (other == null) {
        return;
      }
      // A present patient action merges into the one here, creating it if needed.
      if (other.patientAction_ != null) {
        if (patientAction_ == null) {
          PatientAction = new global::pulse.cdm.bind.PatientActionData();
        }
        PatientAction.MergeFrom(other.PatientAction);
      }
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Every tag other than 10 goes to the unknown-field set, so fields that other action
      // messages add are kept, not lost.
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
            // A repeated patient-action field is merged into the instance read earlier.
            if (patientAction_ == null) {
              PatientAction = new global::pulse.cdm.bind.PatientActionData();
            }
            input.ReadMessage(PatientAction);
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
