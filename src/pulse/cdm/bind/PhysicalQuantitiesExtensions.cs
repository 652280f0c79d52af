/*
 * Defines four protobuf message classes with the same shape: each holds one optional nested
 * ScalarData message in field 1, plus any fields it does not recognise. Reading goes from Parser
 * or MergeFrom(CodedInputStream) through ReadRawMessage into InternalMergeFrom. Writing goes from
 * WriteTo through WriteRawMessage into InternalWriteTo, and CalculateSize must count exactly the
 * bytes that InternalWriteTo emits. The classes share no instance state; each has its own static
 * parser and reads its descriptor from PropertiesReflection at consecutive positions 46 to 49.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

//----------------------
//ScalarMassPerMassData
//----------------------
namespace pulse.cdm.bind
{
  /// <summary>
  /// The debugger shows the JSON diagnostic text from ToString instead of the type name, so a null
  /// field appears as an absent key.
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class ScalarMassPerMassData : IMessage<ScalarMassPerMassData>, IEquatable<ScalarMassPerMassData>, IDeepCloneable<ScalarMassPerMassData>, IBufferMessage
  {
    /// <summary>
    /// The factory lambda gives every parse a fresh empty instance, and InternalMergeFrom then
    /// fills it, so a parse never shares state with an earlier one.
    /// </summary>
    private static readonly MessageParser<ScalarMassPerMassData> _parser = new MessageParser<ScalarMassPerMassData>(() => new ScalarMassPerMassData());
    /// <summary>
    /// Holds fields read from the wire that InternalMergeFrom did not match, so they survive a
    /// read-then-write round trip; it stays null until such a field appears.
    /// </summary>
    private UnknownFieldSet _unknownFields;

    public const int ScalarMassPerMassFieldNumber = 1;
    /// <summary>
    /// Null means field 1 is absent: it is then skipped when writing, sizing and hashing, and it
    /// equals only another null.
    /// </summary>
    private ScalarData scalarMassPerMass_;

    public static MessageParser<ScalarMassPerMassData> Parser { get { return _parser; } }

    public static MessageDescriptor Descriptor
    {
      // Picks the descriptor by its position in PropertiesReflection's message list, so that
      // list's order must not shift under this index.
      get { return PropertiesReflection.Descriptor.MessageTypes[46]; }
    }

    MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

    public ScalarMassPerMassData()
    {
    }

    /// <summary>
    /// Makes a deep copy: the nested ScalarData is cloned rather than shared, so changing the
    /// copy's nested value leaves the source alone.
    /// </summary>
    public ScalarMassPerMassData(ScalarMassPerMassData other) : this()
    {
      scalarMassPerMass_ = other.scalarMassPerMass_ != null ? other.scalarMassPerMass_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public ScalarMassPerMassData Clone()
    {
      return new ScalarMassPerMassData(this);
    }

    public ScalarData ScalarMassPerMass
    {
      get { return scalarMassPerMass_; }
      // Stores the given reference directly, so the caller and this message share that ScalarData
      // afterwards; assigning null clears the field.
      set { scalarMassPerMass_ = value; }
    }

    public override bool Equals(object other)
    {
      return Equals(other as ScalarMassPerMassData);
    }

    public bool Equals(ScalarMassPerMassData other)
    {
      if (ReferenceEquals(other, null))
        return false;
      if (ReferenceEquals(other, this))
        return true;
      // object.Equals treats two nulls as equal and a null against a non-null as unequal, then
      // defers to ScalarData's own Equals for value comparison.
      if (!object.Equals(ScalarMassPerMass, other.ScalarMassPerMass))
        return false;
      // Unknown fields count toward equality, so two messages with the same ScalarData but
      // different unrecognised wire data are not equal.
      return object.Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
      // Starting at 1 and XOR-ing in only the parts that are present gives an empty message the
      // hash 1, consistent with Equals ignoring absent parts.
      int hash = 1;
      if (scalarMassPerMass_ != null)
        hash ^= ScalarMassPerMass.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    public override string ToString()
    {
      return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
      // WriteRawMessage drives the buffer-based InternalWriteTo below; it writes no outer length
      // prefix of its own.
      output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
      if (scalarMassPerMass_ != null)
      {
        // Tag 10 is field number 1 shifted left by three bits, OR-ed with wire type 2
        // (length-delimited): 1 << 3 | 2 = 10.
        output.WriteRawTag(10);
        // WriteMessage writes the nested message's length as a varint and then its bytes, so a
        // reader can find where it ends.
        output.WriteMessage(ScalarMassPerMass);
      }
      // Unknown fields are written after the known field, whatever their position in the input, so
      // byte order can differ from what was read.
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    public int CalculateSize()
    {
      int size = 0;
      if (scalarMassPerMass_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(ScalarMassPerMass);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    public void MergeFrom(ScalarMassPerMassData other)
    {
      // A null source is ignored rather than clearing anything.
      if (other == null)
        return;
      if (other.scalarMassPerMass_ != null)
      {
        // The existing nested value is kept and merged into rather than replaced, so fields the
        // source leaves unset keep their current values.
        if (scalarMassPerMass_ == null)
          ScalarMassPerMass = new ScalarData();
        ScalarMassPerMass.MergeFrom(other.ScalarMassPerMass);
      }
      // Appends the source's unknown fields to this message's, creating the set if this one had
      // none.
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
      uint tag;
      // ReadTag returns 0 at the end of the input or of the current length-limited nested message,
      // which ends the loop normally.
      while ((tag = input.ReadTag()) != 0)
      {
        // Wire type 4 marks the end of a group, so return and leave that tag for the enclosing
        // reader.
        if ((tag & 7) == 4)
          return;
        switch (tag)
        {
          case 10:
            // A repeated field 1 in the same input merges into the ScalarData already read instead
            // of overwriting it, as protobuf requires for embedded messages.
            if (scalarMassPerMass_ == null)
              ScalarMassPerMass = new ScalarData();
            input.ReadMessage(ScalarMassPerMass);
            break;
          default:
            // Any other tag, including field 1 with an unexpected wire type, is stored as unknown
            // instead of causing an error.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }
}
//----------------------
//ScalarMassPerTimeData
//----------------------
namespace pulse.cdm.bind
{
  /// <summary>
  /// Same structure as the class above, for the message at descriptor position 47; only the names
  /// and that index differ.
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class ScalarMassPerTimeData : IMessage<ScalarMassPerTimeData>, IEquatable<ScalarMassPerTimeData>, IDeepCloneable<ScalarMassPerTimeData>, IBufferMessage
  {
    private static readonly MessageParser<ScalarMassPerTimeData> _parser = new MessageParser<ScalarMassPerTimeData>(() => new ScalarMassPerTimeData());
    private UnknownFieldSet _unknownFields;

    public const int ScalarMassPerTimeFieldNumber = 1;
    private ScalarData scalarMassPerTime_;

    public static MessageParser<ScalarMassPerTimeData> Parser { get { return _parser; } }

    public static MessageDescriptor Descriptor
    {
      get { return PropertiesReflection.Descriptor.MessageTypes[47]; }
    }

    MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

    public ScalarMassPerTimeData()
    {
    }

    public ScalarMassPerTimeData(ScalarMassPerTimeData other) : this()
    {
      // Clones the nested value, so the new message never shares its ScalarData with the source.
      scalarMassPerTime_ = other.scalarMassPerTime_ != null ? other.scalarMassPerTime_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public ScalarMassPerTimeData Clone()
    {
      return new ScalarMassPerTimeData(this);
    }

    public ScalarData ScalarMassPerTime
    {
      get { return scalarMassPerTime_; }
      set { scalarMassPerTime_ = value; }
    }

    public override bool Equals(object other)
    {
      return Equals(other as ScalarMassPerTimeData);
    }

    public bool Equals(ScalarMassPerTimeData other)
    {
      if (ReferenceEquals(other, null))
        return false;
      if (ReferenceEquals(other, this))
        return true;
      // Nested equality is by value through ScalarData.Equals, with null equal only to null.
      if (!object.Equals(ScalarMassPerTime, other.ScalarMassPerTime))
        return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
      int hash = 1;
      if (scalarMassPerTime_ != null)
        hash ^= ScalarMassPerTime.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    public override string ToString()
    {
      return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
      if (scalarMassPerTime_ != null)
      {
        // Raw tag 10 is field 1 with length-delimited wire type, the only tag InternalMergeFrom
        // below decodes into the field.
        output.WriteRawTag(10);
        output.WriteMessage(ScalarMassPerTime);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    public int CalculateSize()
    {
      int size = 0;
      // Mirrors InternalWriteTo: the tag byte is counted only when the nested value is written.
      if (scalarMassPerTime_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(ScalarMassPerTime);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    public void MergeFrom(ScalarMassPerTimeData other)
    {
      if (other == null)
        return;
      if (other.scalarMassPerTime_ != null)
      {
        // Creates the nested value on first merge, then merges into it, so repeated merges
        // accumulate.
        if (scalarMassPerTime_ == null)
          ScalarMassPerTime = new ScalarData();
        ScalarMassPerTime.MergeFrom(other.ScalarMassPerTime);
      }
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
        // An end-group tag stops reading here without consuming anything more.
        if ((tag & 7) == 4)
          return;
        switch (tag)
        {
          case 10:
            if (scalarMassPerTime_ == null)
              ScalarMassPerTime = new ScalarData();
            input.ReadMessage(ScalarMassPerTime);
            break;
          default:
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }
}
//----------------------
//ScalarMassPerVolumeData
//----------------------
namespace pulse.cdm.bind
{
  /// <summary>
  /// Same structure again, for descriptor position 48.
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class ScalarMassPerVolumeData : IMessage<ScalarMassPerVolumeData>, IEquatable<ScalarMassPerVolumeData>, IDeepCloneable<ScalarMassPerVolumeData>, IBufferMessage
  {
    private static readonly MessageParser<ScalarMassPerVolumeData> _parser = new MessageParser<ScalarMassPerVolumeData>(() => new ScalarMassPerVolumeData());
    private UnknownFieldSet _unknownFields;

    public const int ScalarMassPerVolumeFieldNumber = 1;
    private ScalarData scalarMassPerVolume_;

    public static MessageParser<ScalarMassPerVolumeData> Parser { get { return _parser; } }

    public static MessageDescriptor Descriptor
    {
      get { return PropertiesReflection.Descriptor.MessageTypes[48]; }
    }

    MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

    public ScalarMassPerVolumeData()
    {
    }

    public ScalarMassPerVolumeData(ScalarMassPerVolumeData other) : this()
    {
      // Deep copy as in the classes above, including a copy of the unknown fields.
      scalarMassPerVolume_ = other.scalarMassPerVolume_ != null ? other.scalarMassPerVolume_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public ScalarMassPerVolumeData Clone()
    {
      return new ScalarMassPerVolumeData(this);
    }

    public ScalarData ScalarMassPerVolume
    {
      get { return scalarMassPerVolume_; }
      set { scalarMassPerVolume_ = value; }
    }

    public override bool Equals(object other)
    {
      return Equals(other as ScalarMassPerVolumeData);
    }

    public bool Equals(ScalarMassPerVolumeData other)
    {
      if (ReferenceEquals(other, null))
        return false;
      if (ReferenceEquals(other, this))
        return true;
      if (!object.Equals(ScalarMassPerVolume, other.ScalarMassPerVolume))
        return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
      int hash = 1;
      // Leaves hash at 1 when both parts are null, so all empty instances hash alike.
      if (scalarMassPerVolume_ != null)
        hash ^= ScalarMassPerVolume.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    public override string ToString()
    {
      return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
      if (scalarMassPerVolume_ != null)
      {
        // A null field writes nothing, not even a tag, so an empty message serialises to zero
        // bytes when it has no unknown fields.
        output.WriteRawTag(10);
        output.WriteMessage(ScalarMassPerVolume);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    public int CalculateSize()
    {
      int size = 0;
      if (scalarMassPerVolume_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(ScalarMassPerVolume);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    public void MergeFrom(ScalarMassPerVolumeData other)
    {
      if (other == null)
        return;
      if (other.scalarMassPerVolume_ != null)
      {
        // The same merge rule as above: an existing nested value is updated in place.
        if (scalarMassPerVolume_ == null)
          ScalarMassPerVolume = new ScalarData();
        ScalarMassPerVolume.MergeFrom(other.ScalarMassPerVolume);
      }
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
        if ((tag & 7) == 4)
          return;
        switch (tag)
        {
          case 10:
            // A new ScalarData is created only when none exists yet; otherwise the incoming bytes
            // merge into the current one.
            if (scalarMassPerVolume_ == null)
              ScalarMassPerVolume = new ScalarData();
            input.ReadMessage(ScalarMassPerVolume);
            break;
          default:
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }
}
//----------------------
//ScalarOsmolalityData
//----------------------
namespace pulse.cdm.bind
{
  /// <summary>
  /// Same structure once more, for descriptor position 49.
  /// </summary>
  [DebuggerDisplay("{ToString(),nq}")]
  public sealed class ScalarOsmolalityData : IMessage<ScalarOsmolalityData>, IEquatable<ScalarOsmolalityData>, IDeepCloneable<ScalarOsmolalityData>, IBufferMessage
  {
    private static readonly MessageParser<ScalarOsmolalityData> _parser = new MessageParser<ScalarOsmolalityData>(() => new ScalarOsmolalityData());
    private UnknownFieldSet _unknownFields;

    public const int ScalarOsmolalityFieldNumber = 1;
    private ScalarData scalarOsmolality_;

    public static MessageParser<ScalarOsmolalityData> Parser { get { return _parser; } }

    public static MessageDescriptor Descriptor
    {
      get { return PropertiesReflection.Descriptor.MessageTypes[49]; }
    }

    MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

    public ScalarOsmolalityData()
    {
    }

    public ScalarOsmolalityData(ScalarOsmolalityData other) : this()
    {
      // Clones the nested message so the copy and the source can change independently.
      scalarOsmolality_ = other.scalarOsmolality_ != null ? other.scalarOsmolality_.Clone() : null;
      _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public ScalarOsmolalityData Clone()
    {
      return new ScalarOsmolalityData(this);
    }

    public ScalarData ScalarOsmolality
    {
      get { return scalarOsmolality_; }
      set { scalarOsmolality_ = value; }
    }

    public override bool Equals(object other)
    {
      return Equals(other as ScalarOsmolalityData);
    }

    public bool Equals(ScalarOsmolalityData other)
    {
      if (ReferenceEquals(other, null))
        return false;
      if (ReferenceEquals(other, this))
        return true;
      // A message whose nested field is unset differs from one holding an empty ScalarData, since
      // null and non-null never compare equal here.
      if (!object.Equals(ScalarOsmolality, other.ScalarOsmolality))
        return false;
      return object.Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
      int hash = 1;
      if (scalarOsmolality_ != null)
        hash ^= ScalarOsmolality.GetHashCode();
      if (_unknownFields != null)
        hash ^= _unknownFields.GetHashCode();
      return hash;
    }

    public override string ToString()
    {
      return JsonFormatter.ToDiagnosticString(this);
    }

    public void WriteTo(CodedOutputStream output)
    {
      output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
      if (scalarOsmolality_ != null)
      {
        // Writes the field-1 length-delimited tag ahead of the nested message bytes.
        output.WriteRawTag(10);
        output.WriteMessage(ScalarOsmolality);
      }
      if (_unknownFields != null)
        _unknownFields.WriteTo(ref output);
    }

    public int CalculateSize()
    {
      int size = 0;
      // CalculateSize returns 0 for a message with no field and no unknown fields, matching what
      // InternalWriteTo would write.
      if (scalarOsmolality_ != null)
        size += 1 + CodedOutputStream.ComputeMessageSize(ScalarOsmolality);
      if (_unknownFields != null)
        size += _unknownFields.CalculateSize();
      return size;
    }

    public void MergeFrom(ScalarOsmolalityData other)
    {
      if (other == null)
        return;
      if (other.scalarOsmolality_ != null)
      {
        // When the field is absent it is created before merging, so after the merge it is non-null
        // whenever the source's field was set.
        if (scalarOsmolality_ == null)
          ScalarOsmolality = new ScalarData();
        ScalarOsmolality.MergeFrom(other.ScalarOsmolality);
      }
      _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
      input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      {
        // Group end ends this message's reading; the caller handles the tag.
        if ((tag & 7) == 4)
          return;
        switch (tag)
        {
          case 10:
            if (scalarOsmolality_ == null)
              ScalarOsmolality = new ScalarData();
            // ReadMessage reads the length prefix and limits parsing of the nested message to that
            // many bytes.
            input.ReadMessage(ScalarOsmolality);
            break;
          default:
            // Keeps unmatched fields so a later WriteTo emits them again.
            _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
        }
      }
    }
  }
}
