/*
 * Two message types carry the settings of a chest compression action: one holds a single
 * compression period, the other a compression frequency and a fraction of force applied. In both,
 * the caller sets either a force or a depth, and the two share one slot tracked by a case enum.
 * Each type turns itself into the protocol buffer wire format and reads itself back from it:
 * CalculateSize and InternalWriteTo walk the fields in field-number order, and InternalMergeFrom
 * dispatches on each tag it reads. Clone, Equals and MergeFrom work field by field, and an empty
 * sub-message is created before anything is merged into it. Fields the reader does not recognise
 * are kept in an unknown-field set and written out again.
 */
using Google.Protobuf;
using pulse.cdm.bind;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using pb = global::Google.Protobuf;
using pbr = global::Google.Protobuf.Reflection;

namespace pulse.cdm.bind
{
  /// <summary>
  /// Message for a chest compression with a force or a depth and a compression period. The debugger
  /// shows it through ToString, which gives its JSON diagnostic form.
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class ChestCompressionData : IMessage<ChestCompressionData>, pb::IBufferMessage
  {
    /// <summary>
    /// Holds tags from parsed input that match none of the cases below, so they survive a
    /// parse-then-write round trip; it stays null until one is met.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    public const int PatientActionFieldNumber = 1;
    /// <summary>
    /// Sub-messages are kept as plain references, and a null means the field is absent and is not
    /// written.
    /// </summary>
    private PatientActionData patientAction_;

    public const int ForceFieldNumber = 2;

    public const int DepthFieldNumber = 3;

    public const int CompressionPeriodFieldNumber = 4;
    private ScalarTimeData compressionPeriod_;

    /// <summary>
    /// Single storage slot shared by Force and Depth; forceModeCase_ says which type it holds, so
    /// setting one drops the other.
    /// </summary>
    private object forceMode_;
    /// <summary>Enum of possible cases for the "forceMode" oneof.</summary>
    public enum ForceModeOneofCase
    {
      None = 0,
      Force = 2,
      Depth = 3,
    }
    /// <summary>
    /// The enum values match the field numbers of the two alternatives (2 and 3), and None means
    /// neither is set.
    /// </summary>
    private ForceModeOneofCase forceModeCase_ = ForceModeOneofCase.None;

    /// <summary>
    /// One shared parser for the type; its factory hands out a fresh empty instance for each parse.
    /// </summary>
    private static readonly MessageParser<ChestCompressionData> _parser = new MessageParser<ChestCompressionData>(() => new ChestCompressionData());

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<ChestCompressionData> Parser { get { return _parser; } }

    /// <summary>
    /// Index 11 picks this message out of the file descriptor's list of message types.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor { get { return PatientActionsReflection.Descriptor.MessageTypes[11]; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor IMessage.Descriptor
    {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChestCompressionData()
    {
    }

    /// <summary>
    /// Deep copy: each sub-message is cloned rather than shared, so changes to the copy do not
    /// reach the source.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChestCompressionData(ChestCompressionData other) : this()
    {
      patientAction_ = other.patientAction_ != null ? other.patientAction_.Clone() : null;
      compressionPeriod_ = other.compressionPeriod_ != null ? other.compressionPeriod_.Clone() : null;
      // The oneof is copied through the property setters so that forceModeCase_ is set to match;
      // with None neither branch runs and the copy stays unset.
      switch (other.ForceModeCase)
      {
        case ForceModeOneofCase.Force:
          Force = other.Force.Clone();
          break;
        case ForceModeOneofCase.Depth:
          Depth = other.Depth.Clone();
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChestCompressionData Clone()
    {
      return new ChestCompressionData(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PatientActionData PatientAction
    {
      get { return patientAction_; }
      set
      {
        patientAction_ = value;
      }
    }

    /// <summary>
    /// Getter returns null unless Force is the active case, even if the slot holds a Depth.
    /// Assigning null clears the whole oneof to None, and assigning a value replaces any Depth.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScalarForceData Force
    {
      get { return forceModeCase_ == ForceModeOneofCase.Force ? (ScalarForceData)forceMode_ : null; }
      set
      {
        forceMode_ = value;
        forceModeCase_ = value == null ? ForceModeOneofCase.None : ForceModeOneofCase.Force;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScalarLengthData Depth
    {
      get { return forceModeCase_ == ForceModeOneofCase.Depth ? (ScalarLengthData)forceMode_ : null; }
      set
      {
        forceMode_ = value;
        forceModeCase_ = value == null ? ForceModeOneofCase.None : ForceModeOneofCase.Depth;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScalarTimeData CompressionPeriod
    {
      get { return compressionPeriod_; }
      set
      {
        compressionPeriod_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ForceModeOneofCase ForceModeCase
    {
      get { return forceModeCase_; }
    }

    /// <summary>
    /// Drops whichever alternative is set; afterwards Force and Depth both read as null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearForceMode()
    {
      forceModeCase_ = ForceModeOneofCase.None;
      forceMode_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
      return Equals(other as ChestCompressionData);
    }

    /// <summary>
    /// Compares by value: each sub-message goes through its own Equals, and a null on both sides
    /// counts as equal.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ChestCompressionData other)
    {
      if (ReferenceEquals(other, null))
      {
        return false;
      }
      if (ReferenceEquals(other, this))
      {
        return true;
      }
      if (!object.Equals(PatientAction, other.PatientAction)) return false;
      // Force and Depth read as null when inactive, so two messages holding different alternatives
      // differ here or at the case check below.
      if (!object.Equals(Force, other.Force)) return false;
      if (!object.Equals(Depth, other.Depth)) return false;
      if (!object.Equals(CompressionPeriod, other.CompressionPeriod)) return false;
      if (ForceModeCase != other.ForceModeCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
      // Hash mixes with XOR over the set fields only, so an absent field adds nothing; the case
      // value is also mixed in so Force and Depth states hash differently.
      int hash = 1;
      if (patientAction_ != null) hash ^= PatientAction.GetHashCode();
      if (forceModeCase_ == ForceModeOneofCase.Force) hash ^= Force.GetHashCode();
      if (forceModeCase_ == ForceModeOneofCase.Depth) hash ^= Depth.GetHashCode();
      if (compressionPeriod_ != null) hash ^= CompressionPeriod.GetHashCode();
      hash ^= (int)forceModeCase_;
      if (_unknownFields != null)
      {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
      // Fields go out in field-number order. Each tag byte is (field number << 3) | 2, where 2 is
      // the length-delimited wire type; for example field 1 gives 8 + 2 = 10.
      if (patientAction_ != null)
      {
        output.WriteRawTag(10);
        output.WriteMessage(PatientAction);
      }
      // Only the active alternative is written, so the output never holds both tag 18 and tag 26.
      if (forceModeCase_ == ForceModeOneofCase.Force)
      {
        output.WriteRawTag(18);
        output.WriteMessage(Force);
      }
      if (forceModeCase_ == ForceModeOneofCase.Depth)
      {
        output.WriteRawTag(26);
        output.WriteMessage(Depth);
      }
      if (compressionPeriod_ != null)
      {
        output.WriteRawTag(34);
        output.WriteMessage(CompressionPeriod);
      }
      // Unknown fields from an earlier parse go out last, after the known fields.
      if (_unknownFields != null)
      {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
      // The size must match what InternalWriteTo emits. Each set field costs one tag byte, since
      // field numbers up to 15 fit in one, plus ComputeMessageSize, which counts the length prefix
      // and the body; a 5-byte sub-message adds 1 + 1 + 5 = 7.
      int size = 0;
      if (patientAction_ != null)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PatientAction);
      }
      if (forceModeCase_ == ForceModeOneofCase.Force)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Force);
      }
      if (forceModeCase_ == ForceModeOneofCase.Depth)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Depth);
      }
      if (compressionPeriod_ != null)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CompressionPeriod);
      }
      if (_unknownFields != null)
      {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merges field by field rather than replacing. Set sub-messages in other are merged into
    /// existing ones, which are created empty first if absent, and fields unset in other leave this
    /// message unchanged.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ChestCompressionData other)
    {
      if (other == null)
      {
        return;
      }
      if (other.patientAction_ != null)
      {
        if (patientAction_ == null)
        {
          PatientAction = new PatientActionData();
        }
        PatientAction.MergeFrom(other.PatientAction);
      }
      if (other.compressionPeriod_ != null)
      {
        if (compressionPeriod_ == null)
        {
          CompressionPeriod = new ScalarTimeData();
        }
        CompressionPeriod.MergeFrom(other.CompressionPeriod);
      }
      // When other holds Force but this holds Depth, the Force getter reads null, so a new
      // ScalarForceData is set, which discards the Depth before merging.
      switch (other.ForceModeCase)
      {
        case ForceModeOneofCase.Force:
          if (Force == null)
          {
            Force = new ScalarForceData();
          }
          Force.MergeFrom(other.Force);
          break;
        case ForceModeOneofCase.Depth:
          if (Depth == null)
          {
            Depth = new ScalarLengthData();
          }
          Depth.MergeFrom(other.Depth);
          break;
      }

      // Unknown fields of both messages are combined rather than one replacing the other.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Reads tags until the input reports 0, which marks the end of this message's data.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
      uint tag;
      // The low three bits of a tag are the wire type, and 4 marks the end of a group, which ends
      // this message's fields.
      while ((tag = input.ReadTag()) != 0)
        if ((tag & 7) == 4)
        {
          // Abort on any end group tag.
          return;
        }
        else
          switch (tag)
          {
            // Any tag not listed, including known field numbers with an unexpected wire type, is
            // stored in the unknown-field set rather than dropped.
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            // A repeated occurrence of field 1 merges into the existing PatientAction instead of
            // replacing it.
            case 10:
              {
                if (patientAction_ == null)
                {
                  PatientAction = new PatientActionData();
                }
                input.ReadMessage(PatientAction);
                break;
              }
            // A new builder takes the current Force only when Force is active, so a second Force
            // on the wire merges with the first, while a Depth read earlier is thrown away when
            // Force is assigned.
            case 18:
              {
                ScalarForceData subBuilder = new ScalarForceData();
                if (forceModeCase_ == ForceModeOneofCase.Force)
                {
                  subBuilder.MergeFrom(Force);
                }
                input.ReadMessage(subBuilder);
                Force = subBuilder;
                break;
              }
            case 26:
              {
                ScalarLengthData subBuilder = new ScalarLengthData();
                if (forceModeCase_ == ForceModeOneofCase.Depth)
                {
                  subBuilder.MergeFrom(Depth);
                }
                input.ReadMessage(subBuilder);
                Depth = subBuilder;
                break;
              }
            // Like field 1, field 4 merges into any CompressionPeriod already present.
            case 34:
              {
                if (compressionPeriod_ == null)
                {
                  CompressionPeriod = new ScalarTimeData();
                }
                input.ReadMessage(CompressionPeriod);
                break;
              }
          }
    }
  }

  /// <summary>
  /// Represent the compression properties of an automated chest compression
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class ChestCompressionAutomatedData : IMessage<ChestCompressionAutomatedData>, pb::IBufferMessage
  {
    /// <summary>
    /// Same role as in ChestCompressionData: holds unrecognised tags for re-emission.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    public const int PatientActionFieldNumber = 1;
    private PatientActionData patientAction_;

    public const int ForceFieldNumber = 2;

    public const int DepthFieldNumber = 3;

    public const int CompressionFrequencyFieldNumber = 4;
    private ScalarFrequencyData compressionFrequency_;

    /// <summary>
    /// Field 5 sits outside the oneof, so it is kept whatever the force mode is.
    /// </summary>
    public const int AppliedForceFractionFieldNumber = 5;
    private Scalar0To1Data appliedForceFraction_;

    /// <summary>
    /// Force and Depth share this slot; forceModeCase_ records which type it holds.
    /// </summary>
    private object forceMode_;
    /// <summary>Enum of possible cases for the "forceMode" oneof.</summary>
    public enum ForceModeOneofCase
    {
      None = 0,
      Force = 2,
      Depth = 3,
    }
    private ForceModeOneofCase forceModeCase_ = ForceModeOneofCase.None;

    private static readonly MessageParser<ChestCompressionAutomatedData> _parser = new MessageParser<ChestCompressionAutomatedData>(() => new ChestCompressionAutomatedData());

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static MessageParser<ChestCompressionAutomatedData> Parser { get { return _parser; } }

    /// <summary>
    /// Index 12 picks this message out of the file descriptor's list of message types.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor { get { return PatientActionsReflection.Descriptor.MessageTypes[12]; } }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor IMessage.Descriptor
    {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChestCompressionAutomatedData()
    {
    }

    /// <summary>
    /// Deep copy of all three plain sub-messages and the active alternative; the unknown-field set
    /// is cloned too.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChestCompressionAutomatedData(ChestCompressionAutomatedData other) : this()
    {
      patientAction_ = other.patientAction_ != null ? other.patientAction_.Clone() : null;
      compressionFrequency_ = other.compressionFrequency_ != null ? other.compressionFrequency_.Clone() : null;
      appliedForceFraction_ = other.appliedForceFraction_ != null ? other.appliedForceFraction_.Clone() : null;
      // Copying through the setters keeps forceModeCase_ consistent with the copied value.
      switch (other.ForceModeCase)
      {
        case ForceModeOneofCase.Force:
          Force = other.Force.Clone();
          break;
        case ForceModeOneofCase.Depth:
          Depth = other.Depth.Clone();
          break;
      }

      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ChestCompressionAutomatedData Clone()
    {
      return new ChestCompressionAutomatedData(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public PatientActionData PatientAction
    {
      get { return patientAction_; }
      set
      {
        patientAction_ = value;
      }
    }

    /// <summary>
    /// Reads null unless Force is the active case; assigning null resets the case to None.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScalarForceData Force
    {
      get { return forceModeCase_ == ForceModeOneofCase.Force ? (ScalarForceData)forceMode_ : null; }
      set
      {
        forceMode_ = value;
        forceModeCase_ = value == null ? ForceModeOneofCase.None : ForceModeOneofCase.Force;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScalarLengthData Depth
    {
      get { return forceModeCase_ == ForceModeOneofCase.Depth ? (ScalarLengthData)forceMode_ : null; }
      set
      {
        forceMode_ = value;
        forceModeCase_ = value == null ? ForceModeOneofCase.None : ForceModeOneofCase.Depth;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ScalarFrequencyData CompressionFrequency
    {
      get { return compressionFrequency_; }
      set
      {
        compressionFrequency_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Scalar0To1Data AppliedForceFraction
    {
      get { return appliedForceFraction_; }
      set
      {
        appliedForceFraction_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ForceModeOneofCase ForceModeCase
    {
      get { return forceModeCase_; }
    }

    /// <summary>
    /// Clears both alternatives at once by resetting the case and the slot.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearForceMode()
    {
      forceModeCase_ = ForceModeOneofCase.None;
      forceMode_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other)
    {
      return Equals(other as ChestCompressionAutomatedData);
    }

    /// <summary>
    /// Value equality over every field, the force-mode case and the unknown fields, in that order.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ChestCompressionAutomatedData other)
    {
      if (ReferenceEquals(other, null))
      {
        return false;
      }
      if (ReferenceEquals(other, this))
      {
        return true;
      }
      if (!object.Equals(PatientAction, other.PatientAction)) return false;
      if (!object.Equals(Force, other.Force)) return false;
      if (!object.Equals(Depth, other.Depth)) return false;
      if (!object.Equals(CompressionFrequency, other.CompressionFrequency)) return false;
      if (!object.Equals(AppliedForceFraction, other.AppliedForceFraction)) return false;
      if (ForceModeCase != other.ForceModeCase) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode()
    {
      // XOR of the hashes of the fields that are set, plus the case value.
      int hash = 1;
      if (patientAction_ != null) hash ^= PatientAction.GetHashCode();
      if (forceModeCase_ == ForceModeOneofCase.Force) hash ^= Force.GetHashCode();
      if (forceModeCase_ == ForceModeOneofCase.Depth) hash ^= Depth.GetHashCode();
      if (compressionFrequency_ != null) hash ^= CompressionFrequency.GetHashCode();
      if (appliedForceFraction_ != null) hash ^= AppliedForceFraction.GetHashCode();
      hash ^= (int)forceModeCase_;
      if (_unknownFields != null)
      {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString()
    {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
    {
      // Tags follow (field << 3) | 2 for these length-delimited sub-messages: 10, 18, 26, 34 and
      // 42 for fields 1 to 5.
      if (patientAction_ != null)
      {
        output.WriteRawTag(10);
        output.WriteMessage(PatientAction);
      }
      if (forceModeCase_ == ForceModeOneofCase.Force)
      {
        output.WriteRawTag(18);
        output.WriteMessage(Force);
      }
      if (forceModeCase_ == ForceModeOneofCase.Depth)
      {
        output.WriteRawTag(26);
        output.WriteMessage(Depth);
      }
      if (compressionFrequency_ != null)
      {
        output.WriteRawTag(34);
        output.WriteMessage(CompressionFrequency);
      }
      // Field 5 is written only when present; an absent fraction leaves no bytes on the wire.
      if (appliedForceFraction_ != null)
      {
        output.WriteRawTag(42);
        output.WriteMessage(AppliedForceFraction);
      }
      if (_unknownFields != null)
      {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize()
    {
      // Each present field adds one tag byte plus its length-prefixed size, the same set that
      // InternalWriteTo writes, so the two must change together.
      int size = 0;
      if (patientAction_ != null)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PatientAction);
      }
      if (forceModeCase_ == ForceModeOneofCase.Force)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Force);
      }
      if (forceModeCase_ == ForceModeOneofCase.Depth)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Depth);
      }
      if (compressionFrequency_ != null)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CompressionFrequency);
      }
      if (appliedForceFraction_ != null)
      {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AppliedForceFraction);
      }
      if (_unknownFields != null)
      {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Null other is a no-op. Present sub-messages in other are merged into this one's, which are
    /// created first when absent.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ChestCompressionAutomatedData other)
    {
      if (other == null)
      {
        return;
      }
      if (other.patientAction_ != null)
      {
        if (patientAction_ == null)
        {
          PatientAction = new PatientActionData();
        }
        PatientAction.MergeFrom(other.PatientAction);
      }
      if (other.compressionFrequency_ != null)
      {
        if (compressionFrequency_ == null)
        {
          CompressionFrequency = new ScalarFrequencyData();
        }
        CompressionFrequency.MergeFrom(other.CompressionFrequency);
      }
      if (other.appliedForceFraction_ != null)
      {
        if (appliedForceFraction_ == null)
        {
          AppliedForceFraction = new Scalar0To1Data();
        }
        AppliedForceFraction.MergeFrom(other.AppliedForceFraction);
      }
      // The other's active alternative replaces a different one held here, because the getter for
      // the other kind reads null and the setter switches the case.
      switch (other.ForceModeCase)
      {
        case ForceModeOneofCase.Force:
          if (Force == null)
          {
            Force = new ScalarForceData();
          }
          Force.MergeFrom(other.Force);
          break;
        case ForceModeOneofCase.Depth:
          if (Depth == null)
          {
            Depth = new ScalarLengthData();
          }
          Depth.MergeFrom(other.Depth);
          break;
      }

      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Same loop as ChestCompressionData, with two more cases for fields 4 and 5.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCode]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
    {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
        if ((tag & 7) == 4)
        {
          // Abort on any end group tag.
          return;
        }
        else
          switch (tag)
          {
            // Unrecognised tags are kept so that writing the message again reproduces them.
            default:
              _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
              break;
            case 10:
              {
                if (patientAction_ == null)
                {
                  PatientAction = new PatientActionData();
                }
                input.ReadMessage(PatientAction);
                break;
              }
            // Merges with an existing Force only when it is the active case; reading Force after a
            // Depth makes Force the only alternative.
            case 18:
              {
                ScalarForceData subBuilder = new ScalarForceData();
                if (forceModeCase_ == ForceModeOneofCase.Force)
                {
                  subBuilder.MergeFrom(Force);
                }
                input.ReadMessage(subBuilder);
                Force = subBuilder;
                break;
              }
            case 26:
              {
                ScalarLengthData subBuilder = new ScalarLengthData();
                if (forceModeCase_ == ForceModeOneofCase.Depth)
                {
                  subBuilder.MergeFrom(Depth);
                }
                input.ReadMessage(subBuilder);
                Depth = subBuilder;
                break;
              }
            case 34:
              {
                if (compressionFrequency_ == null)
                {
                  CompressionFrequency = new ScalarFrequencyData();
                }
                input.ReadMessage(CompressionFrequency);
                break;
              }
            // Tag 42 is field 5, length-delimited; repeats merge into the existing
            // AppliedForceFraction.
            case 42:
              {
                if (appliedForceFraction_ == null)
                {
                  AppliedForceFraction = new Scalar0To1Data();
                }
                input.ReadMessage(AppliedForceFraction);
                break;
              }
          }
    }
  }

}
