/*
 * Defines two protocol buffer messages and the reflection holder that describes them.
 * ECMOActionsReflection builds one file descriptor from an embedded serialized blob that is linked
 * to the Actions and ECMO descriptors, and each message's Descriptor picks its entry from it by
 * position. ECMOActionData wraps one EquipmentActionData. ECMOConfigurationData pairs an
 * ECMOActionData and a merge type with a oneof that holds either inline ECMOSettingsData or a
 * settings file string. Public WriteTo and MergeFrom(CodedInputStream) route through the buffer
 * interface into InternalWriteTo and InternalMergeFrom, and unrecognized fields are kept as
 * unknown fields and written back out.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>Holder for reflection information generated from pulse/cdm/bind/ECMOActions.proto</summary>
  public static class ECMOActionsReflection {

    #region Descriptor
    /// <summary>File descriptor for pulse/cdm/bind/ECMOActions.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Reading this property triggers the static constructor, so callers only ever see the
      // descriptor after it has been built once and shared.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, before the class is first used. The dependency descriptors passed to
    /// FromGeneratedCode are read first, which forces the Actions and ECMO holders to build their
    /// own descriptors before this one links against them.
    /// </summary>
    static ECMOActionsReflection() {
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "CiBwdWxzZS9jZG0vYmluZC9FQ01PQWN0aW9ucy5wcm90bxIOcHVsc2UuY2Rt",
            "LmJpbmQaHHB1bHNlL2NkbS9iaW5kL0FjdGlvbnMucHJvdG8aGXB1bHNlL2Nk",
            "bS9iaW5kL0VDTU8ucHJvdG8iTgoORUNNT0FjdGlvbkRhdGESPAoPRXF1aXBt",
            "ZW50QWN0aW9uGAEgASgLMiMucHVsc2UuY2RtLmJpbmQuRXF1aXBtZW50QWN0",
            "aW9uRGF0YSLSAQoVRUNNT0NvbmZpZ3VyYXRpb25EYXRhEjIKCkVDTU9BY3Rp",
            "b24YASABKAsyHi5wdWxzZS5jZG0uYmluZC5FQ01PQWN0aW9uRGF0YRI0CghT",
            "ZXR0aW5ncxgCIAEoCzIgLnB1bHNlLmNkbS5iaW5kLkVDTU9TZXR0aW5nc0Rh",
            "dGFIABIWCgxTZXR0aW5nc0ZpbGUYAyABKAlIABItCglNZXJnZVR5cGUYBCAB",
            "KA4yGi5wdWxzZS5jZG0uYmluZC5lTWVyZ2VUeXBlQggKBk9wdGlvbkIvChpj",
            "b20ua2l0d2FyZS5wdWxzZS5jZG0uYmluZEgBqgIOcHVsc2UuY2RtLmJpbmRi",
            "BnByb3RvMw=="));
      // The name arrays map descriptor fields to CLR properties by name. The message entries are
      // matched to the descriptor's message types by position, so ECMOActionData must stay first
      // and ECMOConfigurationData second to line up with MessageTypes[0] and MessageTypes[1]
      // below. Only ECMOConfigurationData declares a oneof, named Option.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::pulse.cdm.bind.ActionsReflection.Descriptor, global::pulse.cdm.bind.ECMOReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ECMOActionData), global::pulse.cdm.bind.ECMOActionData.Parser, new[]{ "EquipmentAction" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::pulse.cdm.bind.ECMOConfigurationData), global::pulse.cdm.bind.ECMOConfigurationData.Parser, new[]{ "ECMOAction", "Settings", "SettingsFile", "MergeType" }, new[]{ "Option" }, null, null, null)
          }));
    }
    #endregion

  }
  #region Messages
  /// <summary>
  /// The debugger shows the JSON diagnostic text from ToString in place of the type name.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ECMOActionData : pb::IMessage<ECMOActionData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The factory creates an empty message that parsing then fills. Because the field is static
    /// and readonly, one parser is shared by all callers.
    /// </summary>
    private static readonly pb::MessageParser<ECMOActionData> _parser = new pb::MessageParser<ECMOActionData>(() => new ECMOActionData());
    /// <summary>
    /// Holds fields read from input whose tags match no known case. It stays null until the first
    /// such field arrives, so every use either checks for null or goes through UnknownFieldSet
    /// helpers that accept null.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ECMOActionData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 matches the first message entry registered in ECMOActionsReflection's static
      // constructor.
      get { return global::pulse.cdm.bind.ECMOActionsReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ECMOActionData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ECMOActionData(ECMOActionData other) : this() {
      // The nested message is cloned, so edits to the copy never reach the source, and a null
      // stays null.
      equipmentAction_ = other.equipmentAction_ != null ? other.equipmentAction_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ECMOActionData Clone() {
      // Clone goes through the copy constructor, so it is exactly as deep as that constructor.
      return new ECMOActionData(this);
    }

    /// <summary>Field number for the "EquipmentAction" field.</summary>
    public const int EquipmentActionFieldNumber = 1;
    /// <summary>
    /// A null value means the field is absent. It is then neither written nor counted in the size.
    /// </summary>
    private global::pulse.cdm.bind.EquipmentActionData equipmentAction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.EquipmentActionData EquipmentAction {
      get { return equipmentAction_; }
      set {
        // The setter stores the value as given. Null clears the field, and a non-null value is
        // kept by reference, not copied.
        equipmentAction_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast turns any other type into null, which the typed overload reports as unequal.
      return Equals(other as ECMOActionData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ECMOActionData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals handles a null on either side, so two messages without an EquipmentAction
      // compare equal on this field.
      if (!object.Equals(EquipmentAction, other.EquipmentAction)) return false;
      // Unknown fields take part in equality, so two messages that differ only in unrecognized
      // data are not equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // The hash starts from 1 and XORs in each present part. Absent parts add nothing, which
      // keeps it consistent with Equals treating two nulls as equal.
      int hash = 1;
      if (equipmentAction_ != null) hash ^= EquipmentAction.GetHashCode();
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
      // WriteRawMessage calls back into InternalWriteTo below, using a write context over the
      // stream.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (equipmentAction_ != null) {
        // Tag 10 is field 1 with wire type 2, which is length-delimited: (1 << 3) | 2 = 10.
        // WriteMessage then writes the length prefix and the body.
        output.WriteRawTag(10);
        output.WriteMessage(EquipmentAction);
      }
      if (_unknownFields != null) {
        // Unknown fields go out after the known ones, so data this class cannot name survives a
        // read followed by a rewrite.
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (equipmentAction_ != null) {
        // The 1 is the tag byte, because field numbers below 16 fit in a single tag byte.
        // ComputeMessageSize adds the length prefix and the body, so a 5-byte nested message with
        // a 1-byte length gives 1 + 1 + 5 = 7.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(EquipmentAction);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ECMOActionData other) {
      // A null source is ignored and leaves this message unchanged.
      if (other == null) {
        return;
      }
      if (other.equipmentAction_ != null) {
        // Merging is recursive. An existing nested message is updated in place field by field
        // rather than replaced, and a new one is created only when this side has none.
        if (equipmentAction_ == null) {
          EquipmentAction = new global::pulse.cdm.bind.EquipmentActionData();
        }
        EquipmentAction.MergeFrom(other.EquipmentAction);
      }
      // If both sets are null the result stays null; otherwise the source's unknown fields are
      // added to this message's set.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls InternalMergeFrom below. Reading into a non-empty message therefore
      // merges the input rather than replacing the existing data.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 at the end of the input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag without a case is stored so it can be written back out. This includes a
            // known field number that arrives with an unexpected wire type.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If field 1 appears more than once in the input, later occurrences merge into the
            // nested message already read instead of replacing it.
            if (equipmentAction_ == null) {
              EquipmentAction = new global::pulse.cdm.bind.EquipmentActionData();
            }
            input.ReadMessage(EquipmentAction);
            break;
          }
        }
      }
    }
  }

  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class ECMOConfigurationData : pb::IMessage<ECMOConfigurationData>
      , pb::IBufferMessage {
    private static readonly pb::MessageParser<ECMOConfigurationData> _parser = new pb::MessageParser<ECMOConfigurationData>(() => new ECMOConfigurationData());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ECMOConfigurationData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 1 matches the second message entry registered in the static constructor.
      get { return global::pulse.cdm.bind.ECMOActionsReflection.Descriptor.MessageTypes[1]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ECMOConfigurationData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ECMOConfigurationData(ECMOConfigurationData other) : this() {
      // Nested messages are deep-copied. The oneof is copied through its public setters, so
      // optionCase_ is set together with option_.
      eCMOAction_ = other.eCMOAction_ != null ? other.eCMOAction_.Clone() : null;
      mergeType_ = other.mergeType_;
      // When OptionCase is None, neither branch runs and the copy keeps an empty oneof.
      switch (other.OptionCase) {
        case OptionOneofCase.Settings:
          Settings = other.Settings.Clone();
          break;
        case OptionOneofCase.SettingsFile:
          SettingsFile = other.SettingsFile;
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ECMOConfigurationData Clone() {
      return new ECMOConfigurationData(this);
    }

    /// <summary>Field number for the "ECMOAction" field.</summary>
    public const int ECMOActionFieldNumber = 1;
    private global::pulse.cdm.bind.ECMOActionData eCMOAction_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ECMOActionData ECMOAction {
      get { return eCMOAction_; }
      set {
        eCMOAction_ = value;
      }
    }

    /// <summary>Field number for the "Settings" field.</summary>
    public const int SettingsFieldNumber = 2;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ECMOSettingsData Settings {
      // Returns null whenever the oneof holds anything other than Settings, including when it
      // holds a settings file string.
      get { return optionCase_ == OptionOneofCase.Settings ? (global::pulse.cdm.bind.ECMOSettingsData) option_ : null; }
      set {
        option_ = value;
        // Assigning null clears the whole oneof. Assigning a value replaces whatever case was set
        // before, including SettingsFile.
        optionCase_ = value == null ? OptionOneofCase.None : OptionOneofCase.Settings;
      }
    }

    /// <summary>Field number for the "SettingsFile" field.</summary>
    public const int SettingsFileFieldNumber = 3;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SettingsFile {
      // Returns the empty string when unset, so "" cannot tell unset from set-to-empty;
      // HasSettingsFile or OptionCase makes that distinction.
      get { return HasSettingsFile ? (string) option_ : ""; }
      set {
        // CheckNotNull throws on null, so the oneof can only be cleared through ClearSettingsFile
        // or ClearOption, not by assigning null here.
        option_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
        optionCase_ = OptionOneofCase.SettingsFile;
      }
    }
    /// <summary>Gets whether the "SettingsFile" field is set</summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool HasSettingsFile {
      get { return optionCase_ == OptionOneofCase.SettingsFile; }
    }
    /// <summary> Clears the value of the oneof if it's currently set to "SettingsFile" </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearSettingsFile() {
      // Clears only when SettingsFile is the active case, so an inline Settings value is left
      // alone.
      if (HasSettingsFile) {
        ClearOption();
      }
    }

    /// <summary>Field number for the "MergeType" field.</summary>
    public const int MergeTypeFieldNumber = 4;
    /// <summary>
    /// Zero is the default and counts as unset. It is neither written, nor counted in the size, nor
    /// merged over an existing value.
    /// </summary>
    private global::pulse.cdm.bind.eMergeType mergeType_ = 0;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.eMergeType MergeType {
      get { return mergeType_; }
      set {
        mergeType_ = value;
      }
    }

    /// <summary>
    /// Shared storage for both oneof members. Its runtime type is ECMOSettingsData or string, as
    /// recorded in optionCase_, and the getters cast based on that tag.
    /// </summary>
    private object option_;
    /// <summary>Enum of possible cases for the "Option" oneof.</summary>
    public enum OptionOneofCase {
      /// <summary>
      /// The case values equal the members' field numbers, 2 and 3. GetHashCode XORs them in
      /// directly.
      /// </summary>
      None = 0,
      Settings = 2,
      SettingsFile = 3,
    }
    private OptionOneofCase optionCase_ = OptionOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public OptionOneofCase OptionCase {
      get { return optionCase_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearOption() {
      // The tag and the storage are reset together, so the getters can never cast a stale value.
      optionCase_ = OptionOneofCase.None;
      option_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ECMOConfigurationData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ECMOConfigurationData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (!object.Equals(ECMOAction, other.ECMOAction)) return false;
      // For inactive cases the Settings and SettingsFile getters return null and "". These two
      // checks alone therefore cannot tell "no option" from an empty file name; the OptionCase
      // check below does.
      if (!object.Equals(Settings, other.Settings)) return false;
      if (SettingsFile != other.SettingsFile) return false;
      if (MergeType != other.MergeType) return false;
      if (OptionCase != other.OptionCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (eCMOAction_ != null) hash ^= ECMOAction.GetHashCode();
      if (optionCase_ == OptionOneofCase.Settings) hash ^= Settings.GetHashCode();
      if (HasSettingsFile) hash ^= SettingsFile.GetHashCode();
      // A MergeType of zero hashes as if absent, which matches it being treated as unset.
      if (MergeType != 0) hash ^= MergeType.GetHashCode();
      // optionCase_ is mixed in directly, so a message whose oneof holds an empty file name hashes
      // differently from one with no option.
      hash ^= (int) optionCase_;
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
      if (eCMOAction_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(ECMOAction);
      }
      if (optionCase_ == OptionOneofCase.Settings) {
        // Tag 18 = (2 << 3) | 2 and tag 26 = (3 << 3) | 2, both length-delimited. Only the active
        // oneof member is written, so at most one of the two appears.
        output.WriteRawTag(18);
        output.WriteMessage(Settings);
      }
      if (HasSettingsFile) {
        output.WriteRawTag(26);
        output.WriteString(SettingsFile);
      }
      if (MergeType != 0) {
        // Tag 32 = (4 << 3) | 0, a varint. The enum is written as its integer value.
        output.WriteRawTag(32);
        output.WriteEnum((int) MergeType);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (eCMOAction_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ECMOAction);
      }
      if (optionCase_ == OptionOneofCase.Settings) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Settings);
      }
      if (HasSettingsFile) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SettingsFile);
      }
      if (MergeType != 0) {
        // ComputeEnumSize gives the varint length of the value, so an enum value of 1 costs 1 + 1
        // = 2 bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) MergeType);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ECMOConfigurationData other) {
      if (other == null) {
        return;
      }
      if (other.eCMOAction_ != null) {
        if (eCMOAction_ == null) {
          ECMOAction = new global::pulse.cdm.bind.ECMOActionData();
        }
        ECMOAction.MergeFrom(other.ECMOAction);
      }
      // A zero in the source counts as unset, so it never overwrites a non-zero MergeType here.
      if (other.MergeType != 0) {
        MergeType = other.MergeType;
      }
      switch (other.OptionCase) {
        case OptionOneofCase.Settings:
          // Settings returns null unless it is the active case. If this message held a
          // SettingsFile, a fresh ECMOSettingsData replaces it and the case switches to Settings.
          // If it already held Settings, the two are merged field by field.
          if (Settings == null) {
            Settings = new global::pulse.cdm.bind.ECMOSettingsData();
          }
          Settings.MergeFrom(other.Settings);
          break;
        case OptionOneofCase.SettingsFile:
          // A file name always replaces the current oneof value, whichever case was active.
          SettingsFile = other.SettingsFile;
          break;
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
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            if (eCMOAction_ == null) {
              ECMOAction = new global::pulse.cdm.bind.ECMOActionData();
            }
            input.ReadMessage(ECMOAction);
            break;
          }
          case 18: {
            // The new builder first takes in any existing Settings, so a repeated field 2 merges
            // with the earlier data. Assigning it back switches the case to Settings and discards
            // any settings file read earlier.
            global::pulse.cdm.bind.ECMOSettingsData subBuilder = new global::pulse.cdm.bind.ECMOSettingsData();
            if (optionCase_ == OptionOneofCase.Settings) {
              subBuilder.MergeFrom(Settings);
            }
            input.ReadMessage(subBuilder);
            Settings = subBuilder;
            break;
          }
          case 26: {
            // Reading field 3 replaces an inline Settings read earlier, so the last oneof member
            // in the input wins.
            SettingsFile = input.ReadString();
            break;
          }
          case 32: {
            // The integer is cast without a range check, so a value outside the declared enum
            // members is kept as a raw number.
            mergeType_ = (global::pulse.cdm.bind.eMergeType) input.ReadEnum();
            break;
          }
        }
      }
    }
  }

  #endregion

}

#endregion Designer generated code
