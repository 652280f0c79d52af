/*
 * Defines two protocol-buffer message classes in the pulse.cdm.bind namespace, with their binary
 * encoding, copying, merging and equality. DataRequestData describes a single value by a category
 * enum, five name strings and an optional DecimalFormatData. DataRequestManagerData holds a
 * results filename, a sampling rate, two optional DecimalFormatData settings and an ordered list
 * of DataRequestData entries. Each class takes the same path for every operation: WriteTo and
 * MergeFrom(CodedInputStream) go through the buffer-based InternalWriteTo and InternalMergeFrom.
 * Those methods go through the fields in field-number order and skip any field that still holds
 * its default value. Fields with unrecognized tags are kept in _unknownFields, so a parse followed
 * by a write carries them through.
 */
using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;

namespace pulse.cdm.bind {

  /// <summary>
  /// One message made of an optional nested format, a category and five strings. Empty strings and
  /// the Patient category count as unset, so they are neither encoded, hashed nor merged.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class DataRequestData : pb::IMessage<DataRequestData>, pb::IBufferMessage {
    /// <summary>
    /// A single parser is shared by all callers. Its factory creates an empty instance, and the
    /// parsed bytes are then merged into it.
    /// </summary>
    private static readonly pb::MessageParser<DataRequestData> _parser = new pb::MessageParser<DataRequestData>(() => new DataRequestData());
    /// <summary>
    /// Stays null until a tag that no case recognizes is read. After that it collects those raw
    /// fields so they are written back out unchanged.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<DataRequestData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks up the descriptor by its position in the engine reflection's message list.
      // Reordering messages in that list would change which descriptor is returned.
      get { return EngineReflection.Descriptor.MessageTypes[3]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DataRequestData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DataRequestData(DataRequestData other) : this() {
      // The nested message is cloned so that changes to the copy do not affect the source. Strings
      // are immutable, so they can be shared by assignment.
      decimalFormat_ = other.decimalFormat_ != null ? other.decimalFormat_.Clone() : null;
      category_ = other.category_;
      actionName_ = other.actionName_;
      compartmentName_ = other.compartmentName_;
      substanceName_ = other.substanceName_;
      propertyName_ = other.propertyName_;
      unit_ = other.unit_;
      // Unknown fields are cloned as well, which keeps Equals between the source and the copy
      // true.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DataRequestData Clone() {
      return new DataRequestData(this);
    }

    public const int DecimalFormatFieldNumber = 1;
    private DecimalFormatData decimalFormat_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DecimalFormatData DecimalFormat {
      get { return decimalFormat_; }
      set {
        decimalFormat_ = value;
      }
    }

    public const int CategoryFieldNumber = 2;
    /// <summary>
    /// Patient has the value 0, which is the encoding default. A message whose category is Patient
    /// therefore writes no category field at all.
    /// </summary>
    private DataRequestData.Types.eCategory category_ = DataRequestData.Types.eCategory.Patient;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DataRequestData.Types.eCategory Category {
      get { return category_; }
      set {
        category_ = value;
      }
    }

    public const int ActionNameFieldNumber = 3;
    private string actionName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ActionName {
      get { return actionName_; }
      set {
        // Null is rejected with an exception. The empty string is the "unset" value for every
        // string field here.
        actionName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int CompartmentNameFieldNumber = 4;
    private string compartmentName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string CompartmentName {
      get { return compartmentName_; }
      set {
        compartmentName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int SubstanceNameFieldNumber = 5;
    private string substanceName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string SubstanceName {
      get { return substanceName_; }
      set {
        substanceName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int PropertyNameFieldNumber = 6;
    private string propertyName_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string PropertyName {
      get { return propertyName_; }
      set {
        propertyName_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int UnitFieldNumber = 7;
    private string unit_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Unit {
      get { return unit_; }
      set {
        unit_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DataRequestData);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(DataRequestData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals returns true when both sides are null and false when only one is. Otherwise
      // it uses the nested message's own value equality.
      if (!object.Equals(DecimalFormat, other.DecimalFormat)) return false;
      if (Category != other.Category) return false;
      if (ActionName != other.ActionName) return false;
      if (CompartmentName != other.CompartmentName) return false;
      if (SubstanceName != other.SubstanceName) return false;
      if (PropertyName != other.PropertyName) return false;
      if (Unit != other.Unit) return false;
      // Unknown fields take part in equality, so two messages with equal known fields can still
      // differ here.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Hashes are combined with XOR, and default-valued fields are left out. This keeps the hash
      // consistent with Equals, since unset and default values are stored the same way.
      int hash = 1;
      if (decimalFormat_ != null) hash ^= DecimalFormat.GetHashCode();
      if (Category != DataRequestData.Types.eCategory.Patient) hash ^= Category.GetHashCode();
      if (ActionName.Length != 0) hash ^= ActionName.GetHashCode();
      if (CompartmentName.Length != 0) hash ^= CompartmentName.GetHashCode();
      if (SubstanceName.Length != 0) hash ^= SubstanceName.GetHashCode();
      if (PropertyName.Length != 0) hash ^= PropertyName.GetHashCode();
      if (Unit.Length != 0) hash ^= Unit.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Returns a JSON rendering meant for diagnostics, which the class's DebuggerDisplay
      // attribute also shows.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands off to the buffer-based writer, which then calls InternalWriteTo below.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (decimalFormat_ != null) {
        // Tag 10 is field 1 with wire type 2 (length-delimited), because (1 << 3) | 2 = 10.
        output.WriteRawTag(10);
        output.WriteMessage(DecimalFormat);
      }
      if (Category != DataRequestData.Types.eCategory.Patient) {
        // Tag 16 is field 2 with wire type 0 (varint). Enums are written as their integer value.
        output.WriteRawTag(16);
        output.WriteEnum((int) Category);
      }
      if (ActionName.Length != 0) {
        // Tags 26, 34, 42, 50 and 58 are fields 3 to 7, each with wire type 2, since (n << 3) | 2.
        // Example: field 6 gives 48 + 2 = 50.
        output.WriteRawTag(26);
        output.WriteString(ActionName);
      }
      if (CompartmentName.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(CompartmentName);
      }
      if (SubstanceName.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(SubstanceName);
      }
      if (PropertyName.Length != 0) {
        output.WriteRawTag(50);
        output.WriteString(PropertyName);
      }
      if (Unit.Length != 0) {
        output.WriteRawTag(58);
        output.WriteString(Unit);
      }
      // Unknown fields are written last, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (decimalFormat_ != null) {
        // Each field costs one tag byte plus its encoded size. All tags here are below 128, so
        // each fits in a single varint byte.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DecimalFormat);
      }
      if (Category != DataRequestData.Types.eCategory.Patient) {
        // Example: Category = Physiology (1) takes 1 tag byte plus 1 varint byte, which is 2
        // bytes.
        size += 1 + pb::CodedOutputStream.ComputeEnumSize((int) Category);
      }
      if (ActionName.Length != 0) {
        // Example: ActionName "abc" takes 1 tag byte, 1 length byte and 3 UTF-8 bytes, which is 5
        // bytes.
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ActionName);
      }
      if (CompartmentName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(CompartmentName);
      }
      if (SubstanceName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(SubstanceName);
      }
      if (PropertyName.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(PropertyName);
      }
      if (Unit.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(Unit);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(DataRequestData other) {
      // Merging from null leaves this instance unchanged.
      if (other == null) {
        return;
      }
      if (other.decimalFormat_ != null) {
        // An existing nested format is merged into field by field, not replaced. The target is
        // created only when it is missing.
        if (decimalFormat_ == null) {
          DecimalFormat = new DecimalFormatData();
        }
        DecimalFormat.MergeFrom(other.DecimalFormat);
      }
      // Only non-default values overwrite. A merge can therefore never reset Category to Patient
      // or clear a string back to empty.
      if (other.Category != DataRequestData.Types.eCategory.Patient) {
        Category = other.Category;
      }
      if (other.ActionName.Length != 0) {
        ActionName = other.ActionName;
      }
      if (other.CompartmentName.Length != 0) {
        CompartmentName = other.CompartmentName;
      }
      if (other.SubstanceName.Length != 0) {
        SubstanceName = other.SubstanceName;
      }
      if (other.PropertyName.Length != 0) {
        PropertyName = other.PropertyName;
      }
      if (other.Unit.Length != 0) {
        Unit = other.Unit;
      }
      // Unknown fields from both messages are combined.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // Hands off to the buffer-based parser, which calls InternalMergeFrom below.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // ReadTag returns 0 when the input is exhausted, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
        // Wire type 4 marks the end of a group. Returning here hands control back to the enclosing
        // parse when this message is nested inside a group.
        if ((tag & 7) == 4) {
          return;
        }
        switch(tag) {
          default:
            // Any tag without a matching case, including a known field number with an unexpected
            // wire type, is stored rather than dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // If the nested format occurs more than once in the input, each occurrence merges into
            // the same instance.
            if (decimalFormat_ == null) {
              DecimalFormat = new DecimalFormatData();
            }
            input.ReadMessage(DecimalFormat);
            break;
          }
          case 16: {
            // The cast keeps integer values that match no named enum member, so unrecognized
            // categories survive a round trip.
            Category = (DataRequestData.Types.eCategory) input.ReadEnum();
            break;
          }
          case 26: {
            // A repeated string field is overwritten each time it appears, so the last occurrence
            // wins.
            ActionName = input.ReadString();
            break;
          }
          case 34: {
            CompartmentName = input.ReadString();
            break;
          }
          case 42: {
            SubstanceName = input.ReadString();
            break;
          }
          case 50: {
            PropertyName = input.ReadString();
            break;
          }
          case 58: {
            Unit = input.ReadString();
            break;
          }
        }
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static class Types {
      /// <summary>
      /// The numeric values are the encoded values, and 0 (Patient) is the implicit default.
      /// Renumbering a member would change how existing encoded data is read.
      /// </summary>
      public enum eCategory {
        [pbr::OriginalName("Patient")] Patient = 0,
        [pbr::OriginalName("Physiology")] Physiology = 1,
        [pbr::OriginalName("Environment")] Environment = 2,
        [pbr::OriginalName("Action")] Action = 3,
        [pbr::OriginalName("GasCompartment")] GasCompartment = 4,
        [pbr::OriginalName("LiquidCompartment")] LiquidCompartment = 5,
        [pbr::OriginalName("ThermalCompartment")] ThermalCompartment = 6,
        [pbr::OriginalName("TissueCompartment")] TissueCompartment = 7,
        [pbr::OriginalName("Substance")] Substance = 8,
        [pbr::OriginalName("AnesthesiaMachine")] AnesthesiaMachine = 9,
        [pbr::OriginalName("BagValveMask")] BagValveMask = 10,
        [pbr::OriginalName("ECG")] Ecg = 11,
        [pbr::OriginalName("ECMO")] Ecmo = 12,
        [pbr::OriginalName("Inhaler")] Inhaler = 13,
        [pbr::OriginalName("MechanicalVentilator")] MechanicalVentilator = 14,
      }
    }
  }

  /// <summary>
  /// Container message holding a filename, a sampling rate, default and override DecimalFormatData
  /// settings, and an ordered list of DataRequestData entries.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class DataRequestManagerData : pb::IMessage<DataRequestManagerData>, pb::IBufferMessage {
    private static readonly pb::MessageParser<DataRequestManagerData> _parser = new pb::MessageParser<DataRequestManagerData>(() => new DataRequestManagerData());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<DataRequestManagerData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      get { return EngineReflection.Descriptor.MessageTypes[4]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DataRequestManagerData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DataRequestManagerData(DataRequestManagerData other) : this() {
      resultsFilename_ = other.resultsFilename_;
      samplesPerSecond_ = other.samplesPerSecond_;
      defaultDecimalFormatting_ = other.defaultDecimalFormatting_ != null ? other.defaultDecimalFormatting_.Clone() : null;
      overrideDecimalFormatting_ = other.overrideDecimalFormatting_ != null ? other.overrideDecimalFormatting_.Clone() : null;
      // Cloning the repeated field copies the list and clones each message element, so the copy's
      // entries can be changed without affecting the source.
      dataRequest_ = other.dataRequest_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DataRequestManagerData Clone() {
      return new DataRequestManagerData(this);
    }

    public const int ResultsFilenameFieldNumber = 1;
    private string resultsFilename_ = "";
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ResultsFilename {
      get { return resultsFilename_; }
      set {
        resultsFilename_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int SamplesPerSecondFieldNumber = 2;
    /// <summary>
    /// Defaults to 0.0. A rate of exactly zero is treated as unset and is not encoded.
    /// </summary>
    private double samplesPerSecond_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public double SamplesPerSecond {
      get { return samplesPerSecond_; }
      set {
        samplesPerSecond_ = value;
      }
    }

    public const int DefaultDecimalFormattingFieldNumber = 3;
    private DecimalFormatData defaultDecimalFormatting_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DecimalFormatData DefaultDecimalFormatting {
      get { return defaultDecimalFormatting_; }
      set {
        defaultDecimalFormatting_ = value;
      }
    }

    public const int OverrideDecimalFormattingFieldNumber = 4;
    private DecimalFormatData overrideDecimalFormatting_;
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public DecimalFormatData OverrideDecimalFormatting {
      get { return overrideDecimalFormatting_; }
      set {
        overrideDecimalFormatting_ = value;
      }
    }

    public const int DataRequestFieldNumber = 5;
    /// <summary>
    /// The element codec uses tag 42, which is field 5 with wire type 2. Each list entry is written
    /// as a separate length-prefixed message.
    /// </summary>
    private static readonly pb::FieldCodec<DataRequestData> _repeated_dataRequest_codec
        = pb::FieldCodec.ForMessage(42, DataRequestData.Parser);
    /// <summary>
    /// The list is readonly and never null. Callers change its contents in place, because the
    /// property has no setter.
    /// </summary>
    private readonly pbc::RepeatedField<DataRequestData> dataRequest_ = new pbc::RepeatedField<DataRequestData>();
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public pbc::RepeatedField<DataRequestData> DataRequest {
      get { return dataRequest_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DataRequestManagerData);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(DataRequestManagerData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (ResultsFilename != other.ResultsFilename) return false;
      // The comparison is bitwise: NaN equals NaN, while 0.0 and -0.0 count as different values.
      if (!pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.Equals(SamplesPerSecond, other.SamplesPerSecond)) return false;
      if (!object.Equals(DefaultDecimalFormatting, other.DefaultDecimalFormatting)) return false;
      if (!object.Equals(OverrideDecimalFormatting, other.OverrideDecimalFormatting)) return false;
      // List equality is element by element and depends on order, so the same entries in a
      // different order are not equal.
      if(!dataRequest_.Equals(other.dataRequest_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (ResultsFilename.Length != 0) hash ^= ResultsFilename.GetHashCode();
      // Uses the bitwise comparer's hash so that it matches the bitwise Equals above.
      if (SamplesPerSecond != 0D) hash ^= pbc::ProtobufEqualityComparers.BitwiseDoubleEqualityComparer.GetHashCode(SamplesPerSecond);
      if (defaultDecimalFormatting_ != null) hash ^= DefaultDecimalFormatting.GetHashCode();
      if (overrideDecimalFormatting_ != null) hash ^= OverrideDecimalFormatting.GetHashCode();
      // The list's hash is always mixed in, even when the list is empty.
      hash ^= dataRequest_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (ResultsFilename.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(ResultsFilename);
      }
      if (SamplesPerSecond != 0D) {
        // Tag 17 is field 2 with wire type 1, a fixed 64-bit value, because (2 << 3) | 1 = 17.
        output.WriteRawTag(17);
        output.WriteDouble(SamplesPerSecond);
      }
      if (defaultDecimalFormatting_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(DefaultDecimalFormatting);
      }
      if (overrideDecimalFormatting_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(OverrideDecimalFormatting);
      }
      // Writes each element with tag 42 and a length prefix. An empty list writes nothing.
      dataRequest_.WriteTo(ref output, _repeated_dataRequest_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (ResultsFilename.Length != 0) {
        size += 1 + pb::CodedOutputStream.ComputeStringSize(ResultsFilename);
      }
      if (SamplesPerSecond != 0D) {
        // A double always takes 1 tag byte plus 8 fixed bytes, which is 9 bytes whatever its
        // value.
        size += 1 + 8;
      }
      if (defaultDecimalFormatting_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(DefaultDecimalFormatting);
      }
      if (overrideDecimalFormatting_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(OverrideDecimalFormatting);
      }
      // Adds, for each element, one tag byte plus its length prefix plus its encoded size.
      size += dataRequest_.CalculateSize(_repeated_dataRequest_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(DataRequestManagerData other) {
      if (other == null) {
        return;
      }
      if (other.ResultsFilename.Length != 0) {
        ResultsFilename = other.ResultsFilename;
      }
      // A rate of 0 from the source never overwrites the current rate.
      if (other.SamplesPerSecond != 0D) {
        SamplesPerSecond = other.SamplesPerSecond;
      }
      if (other.defaultDecimalFormatting_ != null) {
        if (defaultDecimalFormatting_ == null) {
          DefaultDecimalFormatting = new DecimalFormatData();
        }
        // Each format setting is merged field by field into a target that is created on demand,
        // the same way as for DataRequestData.
        DefaultDecimalFormatting.MergeFrom(other.DefaultDecimalFormatting);
      }
      if (other.overrideDecimalFormatting_ != null) {
        if (overrideDecimalFormatting_ == null) {
          OverrideDecimalFormatting = new DecimalFormatData();
        }
        OverrideDecimalFormatting.MergeFrom(other.OverrideDecimalFormatting);
      }
      // Source entries are appended after the existing ones, so merging the same message twice
      // duplicates its entries.
      dataRequest_.Add(other.dataRequest_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // Stops at an end-group tag, for the same reason as in DataRequestData.
        if ((tag & 7) == 4) {
          return;
        }
        switch(tag) {
          default:
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            ResultsFilename = input.ReadString();
            break;
          }
          case 17: {
            // Reads 8 little-endian bytes, matching the fixed 64-bit wire type that tag 17
            // declares.
            SamplesPerSecond = input.ReadDouble();
            break;
          }
          case 26: {
            if (defaultDecimalFormatting_ == null) {
              DefaultDecimalFormatting = new DecimalFormatData();
            }
            input.ReadMessage(DefaultDecimalFormatting);
            break;
          }
          case 34: {
            if (overrideDecimalFormatting_ == null) {
              OverrideDecimalFormatting = new DecimalFormatData();
            }
            input.ReadMessage(OverrideDecimalFormatting);
            break;
          }
          case 42: {
            // Appends one parsed DataRequestData for each tag-42 occurrence, keeping the order of
            // the input.
            dataRequest_.AddEntriesFrom(ref input, _repeated_dataRequest_codec);
            break;
          }
        }
      }
    }
  }
}
