/*
 * Four message types each wrap one optional ScalarData sub-message as field 1 and carry it through
 * the protobuf binary format, JSON diagnostic text, equality, hashing, cloning and merging. Each
 * class follows the same path: WriteTo hands the stream to WriteRawMessage, which calls back into
 * InternalWriteTo, and MergeFrom(CodedInputStream) reaches InternalMergeFrom through
 * ReadRawMessage in the same way. Fields in the input other than field 1 are kept in an
 * UnknownFieldSet, so they survive parse, clone, merge and re-serialize, and they count toward
 * equality. The static Parser builds an empty instance for each parse, and Descriptor looks itself
 * up by position in PropertiesReflection's shared list of message types.
 */
using Google.Protobuf;
using Google.Protobuf.Reflection;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

namespace pulse.cdm.bind
{

    /// <summary>
    /// The debugger shows the JSON diagnostic text from ToString rather than the type name, so the
    /// wrapped ScalarData is visible while stepping.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class ScalarVolumePerTimeData : IMessage<ScalarVolumePerTimeData>, IEquatable<ScalarVolumePerTimeData>, IDeepCloneable<ScalarVolumePerTimeData>, IBufferMessage
    {
        /// <summary>
        /// Holds every field read from the wire that is not tag 10; it stays null until the first
        /// such field arrives, and null means nothing extra is written or hashed.
        /// </summary>
        private UnknownFieldSet _unknownFields;
        public const int ScalarVolumePerTimeFieldNumber = 1;
        /// <summary>
        /// Null means field 1 is absent: it is then skipped on write, adds nothing to the size and
        /// is left out of the hash.
        /// </summary>
        private ScalarData scalarVolumePerTime_;

        /// <summary>
        /// Shared parser whose factory returns a fresh empty instance for every parse, so parsed
        /// messages never share state.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<ScalarVolumePerTimeData> Parser { get { return _parser; } }

        /// <summary>
        /// The descriptor is fetched by fixed position in PropertiesReflection's message type list,
        /// so this index must stay in step with the order of messages in that list.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor { get { return PropertiesReflection.Descriptor.MessageTypes[62]; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeData()
        {
        }

        /// <summary>
        /// Deep copy: the sub-message goes through ScalarData.Clone and the unknown fields through
        /// UnknownFieldSet.Clone, so changing the copy never touches the source.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeData(ScalarVolumePerTimeData other) : this()
        {
            // A null source field stays null instead of becoming an empty ScalarData, so presence
            // is kept exactly.
            scalarVolumePerTime_ = other.scalarVolumePerTime_ != null ? other.scalarVolumePerTime_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeData Clone()
        {
            return new ScalarVolumePerTimeData(this);
        }

        /// <summary>
        /// The setter stores the given reference without copying, so a caller that keeps its
        /// ScalarData still shares it with this message; assigning null clears field 1.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarData ScalarVolumePerTime
        {
            get { return scalarVolumePerTime_; }
            set { scalarVolumePerTime_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as ScalarVolumePerTimeData);
        }

        /// <summary>
        /// Compares field 1 and then the unknown fields; object.Equals returns true when both sides
        /// are null and false when only one is, so an absent field never equals an empty
        /// ScalarData.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(ScalarVolumePerTimeData other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (!object.Equals(ScalarVolumePerTime, other.ScalarVolumePerTime))
                return false;
            // Unknown fields take part in equality, so two messages with equal field 1 still
            // differ if one was parsed from input holding extra fields.
            return object.Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Starts at 1 and XORs in each present part; with both parts null the hash is 1, which
        /// keeps it consistent with Equals because equal messages have the same parts present.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (scalarVolumePerTime_ != null)
                hash ^= ScalarVolumePerTime.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Reached through WriteRawMessage from WriteTo; writes field 1 first and then the unknown
        /// fields, so re-serialized output keeps known data ahead of preserved extras.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (scalarVolumePerTime_ != null)
            {
                // 10 is the tag for field 1 with the length-delimited wire type: (1 << 3) | 2 =
                // 10, which fits in the single byte that CalculateSize counts.
                output.WriteRawTag(10);
                output.WriteMessage(ScalarVolumePerTime);
            }
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        /// <summary>
        /// Must agree byte for byte with InternalWriteTo, because the size is used as the length
        /// prefix when this message is nested inside another.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (scalarVolumePerTime_ != null)
                size += 1 + CodedOutputStream.ComputeMessageSize(ScalarVolumePerTime);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        /// <summary>
        /// Field 1 is merged into the existing sub-message through ScalarData.MergeFrom instead of
        /// replacing the reference, and the two unknown field sets are combined; a null source is a
        /// no-op.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(ScalarVolumePerTimeData other)
        {
            if (other == null)
                return;
            if (other.scalarVolumePerTime_ != null)
            {
                // Creating an empty ScalarData first gives MergeFrom a target when this side has
                // no field 1 yet.
                if (scalarVolumePerTime_ == null)
                    ScalarVolumePerTime = new ScalarData();
                ScalarVolumePerTime.MergeFrom(other.ScalarVolumePerTime);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        /// <summary>
        /// Reads tags until ReadTag returns 0 at the end of the input; each occurrence of field 1
        /// merges into the same ScalarData, so a later copy in the stream adds to an earlier one
        /// rather than discarding it.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 marks the end of a group, so when this message is read as a group
                // the loop stops there and leaves the rest of the stream to the caller.
                if ((tag & 7) == 4)
                    return;
                if (tag != 10)
                {
                    // Any other tag, including field 1 with a wrong wire type, is stored as an
                    // unknown field rather than rejected.
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
                else
                {
                    if (scalarVolumePerTime_ == null)
                        ScalarVolumePerTime = new ScalarData();
                    input.ReadMessage(ScalarVolumePerTime);
                }
            }
        }

        private static readonly MessageParser<ScalarVolumePerTimeData> _parser = new MessageParser<ScalarVolumePerTimeData>(() => new ScalarVolumePerTimeData());
    }

    /// <summary>
    /// Same layout and wire format as the volume-per-time wrapper: one optional ScalarData as field
    /// 1 plus preserved unknown fields.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class ScalarVolumePerPressureData : IMessage<ScalarVolumePerPressureData>, IEquatable<ScalarVolumePerPressureData>, IDeepCloneable<ScalarVolumePerPressureData>, IBufferMessage
    {
        private UnknownFieldSet _unknownFields;
        public const int ScalarVolumePerPressureFieldNumber = 1;
        private ScalarData scalarVolumePerPressure_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<ScalarVolumePerPressureData> Parser { get { return _parser; } }

        /// <summary>
        /// Position 63 in PropertiesReflection's message type list; reordering that list would bind
        /// this type to the wrong descriptor.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor { get { return PropertiesReflection.Descriptor.MessageTypes[63]; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerPressureData()
        {
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerPressureData(ScalarVolumePerPressureData other) : this()
        {
            // Null presence is copied as null, and a present sub-message is cloned, so the two
            // instances never share a ScalarData.
            scalarVolumePerPressure_ = other.scalarVolumePerPressure_ != null ? other.scalarVolumePerPressure_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerPressureData Clone()
        {
            return new ScalarVolumePerPressureData(this);
        }

        /// <summary>
        /// Assigning a ScalarData keeps the caller's reference; later edits through that reference
        /// change this message and its serialized form.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarData ScalarVolumePerPressure
        {
            get { return scalarVolumePerPressure_; }
            set { scalarVolumePerPressure_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as ScalarVolumePerPressureData);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(ScalarVolumePerPressureData other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (!object.Equals(ScalarVolumePerPressure, other.ScalarVolumePerPressure))
                return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // Worked hash: with field 1 present and hashing to 6, and no unknown fields, the
            // result is 1 ^ 6 = 7.
            int hash = 1;
            if (scalarVolumePerPressure_ != null)
                hash ^= ScalarVolumePerPressure.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            // Emits the tag byte 10 followed by the length-prefixed sub-message only when field 1
            // is present; an empty ScalarData is still written, so presence survives a round trip.
            if (scalarVolumePerPressure_ != null)
            {
                output.WriteRawTag(10);
                output.WriteMessage(ScalarVolumePerPressure);
            }
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            // Worked size: if the ScalarData encodes to 5 bytes, ComputeMessageSize gives 1 length
            // byte + 5 = 6, and with the tag byte the total is 7; a 200 byte sub-message needs a 2
            // byte varint length, giving 1 + 2 + 200 = 203.
            int size = 0;
            if (scalarVolumePerPressure_ != null)
                size += 1 + CodedOutputStream.ComputeMessageSize(ScalarVolumePerPressure);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(ScalarVolumePerPressureData other)
        {
            // A null argument returns without changes, so merging from a missing message is
            // harmless.
            if (other == null)
                return;
            if (other.scalarVolumePerPressure_ != null)
            {
                if (scalarVolumePerPressure_ == null)
                    ScalarVolumePerPressure = new ScalarData();
                ScalarVolumePerPressure.MergeFrom(other.ScalarVolumePerPressure);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Stops at an end-group tag, whose low three bits are 4, so a group-encoded
                // message ends there without consuming the caller's data.
                if ((tag & 7) == 4)
                    return;
                if (tag != 10)
                {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
                else
                {
                    if (scalarVolumePerPressure_ == null)
                        ScalarVolumePerPressure = new ScalarData();
                    input.ReadMessage(ScalarVolumePerPressure);
                }
            }
        }

        /// <summary>
        /// Initialized once per type; Parser returns this same instance on every access.
        /// </summary>
        private static readonly MessageParser<ScalarVolumePerPressureData> _parser = new MessageParser<ScalarVolumePerPressureData>(() => new ScalarVolumePerPressureData());
    }

    /// <summary>
    /// Wraps one ScalarData as field 1, with the same encoding, cloning, merging and equality rules
    /// as the other wrappers.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class ScalarVolumePerTimeAreaData : IMessage<ScalarVolumePerTimeAreaData>, IEquatable<ScalarVolumePerTimeAreaData>, IDeepCloneable<ScalarVolumePerTimeAreaData>, IBufferMessage
    {
        private UnknownFieldSet _unknownFields;
        public const int ScalarVolumePerTimeAreaFieldNumber = 1;
        private ScalarData scalarVolumePerTimeArea_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<ScalarVolumePerTimeAreaData> Parser { get { return _parser; } }

        /// <summary>
        /// Bound by position 64 in the shared descriptor list.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor { get { return PropertiesReflection.Descriptor.MessageTypes[64]; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeAreaData()
        {
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeAreaData(ScalarVolumePerTimeAreaData other) : this()
        {
            // UnknownFieldSet.Clone is applied even when the set is null, and the copy then has
            // none either.
            scalarVolumePerTimeArea_ = other.scalarVolumePerTimeArea_ != null ? other.scalarVolumePerTimeArea_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeAreaData Clone()
        {
            return new ScalarVolumePerTimeAreaData(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarData ScalarVolumePerTimeArea
        {
            get { return scalarVolumePerTimeArea_; }
            set { scalarVolumePerTimeArea_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as ScalarVolumePerTimeAreaData);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(ScalarVolumePerTimeAreaData other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            // An absent field 1 on one side and an empty ScalarData on the other compare unequal,
            // since null and a present message are distinct.
            if (!object.Equals(ScalarVolumePerTimeArea, other.ScalarVolumePerTimeArea))
                return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // XOR is order independent, so the hash comes out the same whichever part is folded in
            // first.
            int hash = 1;
            if (scalarVolumePerTimeArea_ != null)
                hash ^= ScalarVolumePerTimeArea.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            if (scalarVolumePerTimeArea_ != null)
            {
                // The raw tag is written before WriteMessage, which adds the length prefix and
                // then the sub-message bytes.
                output.WriteRawTag(10);
                output.WriteMessage(ScalarVolumePerTimeArea);
            }
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            // The 1 counts the tag byte; ComputeMessageSize already covers the length prefix and
            // the body.
            if (scalarVolumePerTimeArea_ != null)
                size += 1 + CodedOutputStream.ComputeMessageSize(ScalarVolumePerTimeArea);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(ScalarVolumePerTimeAreaData other)
        {
            if (other == null)
                return;
            if (other.scalarVolumePerTimeArea_ != null)
            {
                // Allocates a target only when this side has no field 1, so an existing
                // sub-message is updated in place and any outside reference to it sees the merged
                // values.
                if (scalarVolumePerTimeArea_ == null)
                    ScalarVolumePerTimeArea = new ScalarData();
                ScalarVolumePerTimeArea.MergeFrom(other.ScalarVolumePerTimeArea);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Group end ends this message; tag 0 from ReadTag ends the loop at end of input.
                if ((tag & 7) == 4)
                    return;
                if (tag != 10)
                {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
                else
                {
                    if (scalarVolumePerTimeArea_ == null)
                        ScalarVolumePerTimeArea = new ScalarData();
                    input.ReadMessage(ScalarVolumePerTimeArea);
                }
            }
        }

        /// <summary>
        /// The factory gives the parser a blank instance, which InternalMergeFrom then fills.
        /// </summary>
        private static readonly MessageParser<ScalarVolumePerTimeAreaData> _parser = new MessageParser<ScalarVolumePerTimeAreaData>(() => new ScalarVolumePerTimeAreaData());
    }

    /// <summary>
    /// Fourth wrapper of the same form: one optional ScalarData as field 1 plus unknown fields
    /// carried through every operation.
    /// </summary>
    [DebuggerDisplay("{ToString(),nq}")]
    public sealed class ScalarVolumePerTimeMassData : IMessage<ScalarVolumePerTimeMassData>, IEquatable<ScalarVolumePerTimeMassData>, IDeepCloneable<ScalarVolumePerTimeMassData>, IBufferMessage
    {
        private UnknownFieldSet _unknownFields;
        public const int ScalarVolumePerTimeMassFieldNumber = 1;
        private ScalarData scalarVolumePerTimeMass_;

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageParser<ScalarVolumePerTimeMassData> Parser { get { return _parser; } }

        /// <summary>
        /// Position 65 in PropertiesReflection's message type list.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public static MessageDescriptor Descriptor { get { return PropertiesReflection.Descriptor.MessageTypes[65]; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        MessageDescriptor IMessage.Descriptor { get { return Descriptor; } }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeMassData()
        {
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeMassData(ScalarVolumePerTimeMassData other) : this()
        {
            // The copy constructor is what Clone calls; it copies field by field instead of
            // serializing and parsing.
            scalarVolumePerTimeMass_ = other.scalarVolumePerTimeMass_ != null ? other.scalarVolumePerTimeMass_.Clone() : null;
            _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarVolumePerTimeMassData Clone()
        {
            return new ScalarVolumePerTimeMassData(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public ScalarData ScalarVolumePerTimeMass
        {
            // Getter returns the live reference, not a copy, so changing the returned ScalarData
            // changes this message.
            get { return scalarVolumePerTimeMass_; }
            set { scalarVolumePerTimeMass_ = value; }
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override bool Equals(object other)
        {
            return Equals(other as ScalarVolumePerTimeMassData);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public bool Equals(ScalarVolumePerTimeMassData other)
        {
            if (ReferenceEquals(other, null))
                return false;
            if (ReferenceEquals(other, this))
                return true;
            if (!object.Equals(ScalarVolumePerTimeMass, other.ScalarVolumePerTimeMass))
                return false;
            return object.Equals(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // Only present parts are folded in, so a message with field 1 and unknown fields both
            // null hashes to 1.
            int hash = 1;
            if (scalarVolumePerTimeMass_ != null)
                hash ^= ScalarVolumePerTimeMass.GetHashCode();
            if (_unknownFields != null)
                hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public override string ToString()
        {
            return JsonFormatter.ToDiagnosticString(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void WriteTo(CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalWriteTo(ref WriteContext output)
        {
            // Field 1 is written only when set, so an unset field takes no bytes, and
            // CalculateSize below skips it on the same condition.
            if (scalarVolumePerTimeMass_ != null)
            {
                output.WriteRawTag(10);
                output.WriteMessage(ScalarVolumePerTimeMass);
            }
            if (_unknownFields != null)
                _unknownFields.WriteTo(ref output);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            // Adds the tag byte plus the length-prefixed sub-message size, matching what
            // InternalWriteTo writes for the same condition.
            if (scalarVolumePerTimeMass_ != null)
                size += 1 + CodedOutputStream.ComputeMessageSize(ScalarVolumePerTimeMass);
            if (_unknownFields != null)
                size += _unknownFields.CalculateSize();
            return size;
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(ScalarVolumePerTimeMassData other)
        {
            if (other == null)
                return;
            if (other.scalarVolumePerTimeMass_ != null)
            {
                // Without an existing target here, MergeFrom on the property would be called on
                // null; creating one first lets field 1 be copied from the source.
                if (scalarVolumePerTimeMass_ == null)
                    ScalarVolumePerTimeMass = new ScalarData();
                ScalarVolumePerTimeMass.MergeFrom(other.ScalarVolumePerTimeMass);
            }
            _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        public void MergeFrom(CodedInputStream input)
        {
            input.ReadRawMessage(this);
        }

        [DebuggerNonUserCode, GeneratedCode("protoc", null)]
        void IBufferMessage.InternalMergeFrom(ref ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4)
                    return;
                if (tag != 10)
                {
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                }
                else
                {
                    // The first field 1 read creates the sub-message; any later field 1 in the
                    // same input merges into it through ReadMessage.
                    if (scalarVolumePerTimeMass_ == null)
                        ScalarVolumePerTimeMass = new ScalarData();
                    input.ReadMessage(ScalarVolumePerTimeMass);
                }
            }
        }

        /// <summary>
        /// Each parse through this parser starts from a new ScalarVolumePerTimeMassData with no
        /// fields set.
        /// </summary>
        private static readonly MessageParser<ScalarVolumePerTimeMassData> _parser = new MessageParser<ScalarVolumePerTimeMassData>(() => new ScalarVolumePerTimeMassData());
    }
}
