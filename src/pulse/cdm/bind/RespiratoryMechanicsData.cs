/*
 * Holds one protocol buffers message of respiratory mechanics settings: an on/off switch, a
 * default-type enum, two compliance curves, six resistances, two peak pressures and eight timing
 * values. It converts them to and from the protobuf wire format. Writing runs WriteTo, then the
 * library's WriteRawMessage, then InternalWriteTo, which emits each present field in field-number
 * order; CalculateSize must agree with that path byte for byte. Reading runs
 * MergeFrom(CodedInputStream), then ReadRawMessage, then InternalMergeFrom, which folds each tag
 * into what is already held. Write, size, merge and hash treat an enum as present only when it is
 * not its default value and a nested message only when it is not null; tags this class does not
 * recognise are kept in _unknownFields.
 */
using System;

namespace pulse.cdm.bind
{
    /// <summary>
    /// Sealed message type whose debugger view shows ToString's diagnostic JSON unquoted (nq).
    /// Implementing IBufferMessage lets the library's buffered writer and parser call
    /// InternalWriteTo and InternalMergeFrom directly, instead of going through the stream-based
    /// methods.
    /// </summary>
    [System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class RespiratoryMechanicsData : Google.Protobuf.IMessage<RespiratoryMechanicsData>, Google.Protobuf.IMessage, System.IEquatable<RespiratoryMechanicsData>, Google.Protobuf.IDeepCloneable<RespiratoryMechanicsData>, Google.Protobuf.IBufferMessage
    {
        /// <summary>
        /// A single shared parser whose factory builds a fresh empty instance for each parse. The
        /// parsed bytes then reach that instance through InternalMergeFrom, so every parsed object
        /// starts with default enums and null nested messages.
        /// </summary>
        private static readonly Google.Protobuf.MessageParser<RespiratoryMechanicsData> _parser = new Google.Protobuf.MessageParser<RespiratoryMechanicsData>(() => new RespiratoryMechanicsData());
        /// <summary>
        /// Stores the fields read under tags that InternalMergeFrom does not handle. It stays null
        /// until one arrives. Writing, sizing, equality, hashing, merging and copying all carry it
        /// along, so data for unknown fields survives a read-then-write round trip.
        /// </summary>
        private Google.Protobuf.UnknownFieldSet _unknownFields;

        #region Properties
        /// <summary>
        /// Field numbers from the schema. Each wire tag is the field number times 8 plus the wire
        /// type. Active is field 1 with varint type 0, so its tag is 8. LeftComplianceCurve is
        /// field 3 with length-delimited type 2, so its tag is 26. These products are the literal
        /// tag values in the write and read switches below.
        /// </summary>
        public const int ActiveFieldNumber = 1; 
        public const int DefaultTypeFieldNumber = 2;
        /// <summary>
        /// Fields 3 through 20 are all nested messages, so each tag is number * 8 + 2. Field 4
        /// gives 34 and field 15 gives 122, the largest tag that fits in one varint byte.
        /// </summary>
        public const int LeftComplianceCurveFieldNumber = 3;
        public const int RightComplianceCurveFieldNumber = 4;
        public const int LeftExpiratoryResistanceFieldNumber = 5;
        public const int LeftInspiratoryResistanceFieldNumber = 6;
        public const int RightExpiratoryResistanceFieldNumber = 7;
        public const int RightInspiratoryResistanceFieldNumber = 8;
        public const int UpperExpiratoryResistanceFieldNumber = 9;
        public const int UpperInspiratoryResistanceFieldNumber = 10;
        public const int InspiratoryPeakPressureFieldNumber = 11;
        public const int ExpiratoryPeakPressureFieldNumber = 12;
        public const int InspiratoryRiseTimeFieldNumber = 13;
        public const int InspiratoryHoldTimeFieldNumber = 14;
        public const int InspiratoryReleaseTimeFieldNumber = 15;
        /// <summary>
        /// From field 16 on, the tag is 130 or more, which is past the single-byte varint limit of
        /// 127. That is why fields 16 to 20 are written as two raw bytes and counted as 2 in
        /// CalculateSize.
        /// </summary>
        public const int InspiratoryToExpiratoryPauseTimeFieldNumber = 16;
        public const int ExpiratoryRiseTimeFieldNumber = 17;
        public const int ExpiratoryHoldTimeFieldNumber = 18;
        public const int ExpiratoryReleaseTimeFieldNumber = 19;
        public const int ResidueTimeFieldNumber = 20;

        /// <summary>
        /// Plain enum values. Their default is treated as unset: it is never written, sized or
        /// hashed, and MergeFrom never copies it onto this object.
        /// </summary>
        private eSwitch active_;
        private eDefaultType defaultType_;
        /// <summary>
        /// Nested message references start as null. Null means the field is absent, and every
        /// presence test in the write, size, merge and hash paths checks exactly that.
        /// </summary>
        private CurveData leftComplianceCurve_;
        private CurveData rightComplianceCurve_;
        /// <summary>
        /// The six resistance fields share one message type and differ only in field number (5 to
        /// 10) and therefore in tag (42 to 82).
        /// </summary>
        private ScalarPressureTimePerVolumeData leftExpiratoryResistance_;
        private ScalarPressureTimePerVolumeData leftInspiratoryResistance_;
        private ScalarPressureTimePerVolumeData rightExpiratoryResistance_;
        private ScalarPressureTimePerVolumeData rightInspiratoryResistance_;
        private ScalarPressureTimePerVolumeData upperExpiratoryResistance_;
        private ScalarPressureTimePerVolumeData upperInspiratoryResistance_;
        /// <summary>
        /// Peak pressures are fields 11 and 12, with tags 90 and 98.
        /// </summary>
        private ScalarPressureData inspiratoryPeakPressure_;
        private ScalarPressureData expiratoryPeakPressure_;
        /// <summary>
        /// The eight timing fields are 13 to 20. The first three have one-byte tags (106, 114,
        /// 122); the last five have two-byte tags starting at 130.
        /// </summary>
        private ScalarTimeData inspiratoryRiseTime_;
        private ScalarTimeData inspiratoryHoldTime_;
        private ScalarTimeData inspiratoryReleaseTime_;
        private ScalarTimeData inspiratoryToExpiratoryPauseTime_;
        private ScalarTimeData expiratoryRiseTime_;
        private ScalarTimeData expiratoryHoldTime_;
        private ScalarTimeData expiratoryReleaseTime_;
        private ScalarTimeData residueTime_;

        /// <summary>
        /// Exposes the shared parser so callers can parse bytes straight into a new instance.
        /// </summary>
        public static Google.Protobuf.MessageParser<RespiratoryMechanicsData> Parser
        {
            get { return _parser; }
        }

        public static Google.Protobuf.Reflection.MessageDescriptor Descriptor
        {
            // Returns entry 11 of the message types registered in PhysiologyReflection's file
            // descriptor. Reflection-based tools such as the JSON formatter used by ToString read
            // field names and numbers from it, so it must describe this message's fields.
            get { return PhysiologyReflection.Descriptor.MessageTypes[11]; }
        }

        Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor
        {
            // Explicit interface member that forwards to the static Descriptor, so code holding
            // only an IMessage gets the same descriptor object.
            get { return Descriptor; }
        }

        /// <summary>
        /// The setter stores any value without range checks, including a number cast to eSwitch
        /// that has no name. Setting the default value makes the field vanish from output and
        /// hashing.
        /// </summary>
        public eSwitch Active
        {
            get { return active_; }
            set
            {
                active_ = value;
            }
        }

        /// <summary>
        /// Same rules as Active. The default eDefaultType value is never serialized, so a reader
        /// sees the default after a round trip whether or not it was set.
        /// </summary>
        public eDefaultType DefaultType
        {
            get { return defaultType_; }
            set
            {
                defaultType_ = value;
            }
        }

        /// <summary>
        /// The setter stores the given reference as is, without copying, so later changes made
        /// through the caller's object show up here. Assigning null makes the curve absent for
        /// writing, sizing, hashing and merging.
        /// </summary>
        public CurveData LeftComplianceCurve
        {
            get { return leftComplianceCurve_; }
            set
            {
                leftComplianceCurve_ = value;
            }
        }

        /// <summary>
        /// Field 4, tag 34. It follows the same reference and null rules as LeftComplianceCurve.
        /// </summary>
        public CurveData RightComplianceCurve
        {
            get { return rightComplianceCurve_; }
            set
            {
                rightComplianceCurve_ = value;
            }
        }

        /// <summary>
        /// Field 5, tag 42. Like every nested-message setter here, it accepts null and stores the
        /// reference without copying it.
        /// </summary>
        public ScalarPressureTimePerVolumeData LeftExpiratoryResistance
        {
            get { return leftExpiratoryResistance_; }
            set
            {
                leftExpiratoryResistance_ = value;
            }
        }

        /// <summary>
        /// Field 6, tag 50.
        /// </summary>
        public ScalarPressureTimePerVolumeData LeftInspiratoryResistance
        {
            get { return leftInspiratoryResistance_; }
            set
            {
                leftInspiratoryResistance_ = value;
            }
        }

        /// <summary>
        /// Field 7, tag 58.
        /// </summary>
        public ScalarPressureTimePerVolumeData RightExpiratoryResistance
        {
            get { return rightExpiratoryResistance_; }
            set
            {
                rightExpiratoryResistance_ = value;
            }
        }

        /// <summary>
        /// Field 8, tag 66.
        /// </summary>
        public ScalarPressureTimePerVolumeData RightInspiratoryResistance
        {
            get { return rightInspiratoryResistance_; }
            set
            {
                rightInspiratoryResistance_ = value;
            }
        }

        /// <summary>
        /// Field 9, tag 74.
        /// </summary>
        public ScalarPressureTimePerVolumeData UpperExpiratoryResistance
        {
            get { return upperExpiratoryResistance_; }
            set
            {
                upperExpiratoryResistance_ = value;
            }
        }

        /// <summary>
        /// Field 10, tag 82.
        /// </summary>
        public ScalarPressureTimePerVolumeData UpperInspiratoryResistance
        {
            get { return upperInspiratoryResistance_; }
            set
            {
                upperInspiratoryResistance_ = value;
            }
        }

        /// <summary>
        /// Field 11, tag 90. It holds a reference to a ScalarPressureData, or null when absent.
        /// </summary>
        public ScalarPressureData InspiratoryPeakPressure
        {
            get { return inspiratoryPeakPressure_; }
            set
            {
                inspiratoryPeakPressure_ = value;
            }
        }

        /// <summary>
        /// Field 12, tag 98.
        /// </summary>
        public ScalarPressureData ExpiratoryPeakPressure
        {
            get { return expiratoryPeakPressure_; }
            set
            {
                expiratoryPeakPressure_ = value;
            }
        }

        /// <summary>
        /// Field 13, tag 106.
        /// </summary>
        public ScalarTimeData InspiratoryRiseTime
        {
            get { return inspiratoryRiseTime_; }
            set
            {
                inspiratoryRiseTime_ = value;
            }
        }

        /// <summary>
        /// Field 14, tag 114.
        /// </summary>
        public ScalarTimeData InspiratoryHoldTime
        {
            get { return inspiratoryHoldTime_; }
            set
            {
                inspiratoryHoldTime_ = value;
            }
        }

        /// <summary>
        /// Field 15, tag 122, the last timing field whose tag fits in one byte.
        /// </summary>
        public ScalarTimeData InspiratoryReleaseTime
        {
            get { return inspiratoryReleaseTime_; }
            set
            {
                inspiratoryReleaseTime_ = value;
            }
        }

        /// <summary>
        /// Field 16. Its tag 130 is the first one needing two varint bytes (130, 1) on the wire.
        /// </summary>
        public ScalarTimeData InspiratoryToExpiratoryPauseTime
        {
            get { return inspiratoryToExpiratoryPauseTime_; }
            set
            {
                inspiratoryToExpiratoryPauseTime_ = value;
            }
        }

        /// <summary>
        /// Field 17. Tag 138 is written as bytes 138, 1.
        /// </summary>
        public ScalarTimeData ExpiratoryRiseTime
        {
            get { return expiratoryRiseTime_; }
            set
            {
                expiratoryRiseTime_ = value;
            }
        }

        /// <summary>
        /// Field 18. Tag 146 is written as bytes 146, 1.
        /// </summary>
        public ScalarTimeData ExpiratoryHoldTime
        {
            get { return expiratoryHoldTime_; }
            set
            {
                expiratoryHoldTime_ = value;
            }
        }

        /// <summary>
        /// Field 19. Tag 154 is written as bytes 154, 1.
        /// </summary>
        public ScalarTimeData ExpiratoryReleaseTime
        {
            get { return expiratoryReleaseTime_; }
            set
            {
                expiratoryReleaseTime_ = value;
            }
        }

        /// <summary>
        /// Field 20, the highest field number. Tag 162 is written as bytes 162, 1.
        /// </summary>
        public ScalarTimeData ResidueTime
        {
            get { return residueTime_; }
            set
            {
                residueTime_ = value;
            }
        }

        #endregion

        #region WritingReading
        /// <summary>
        /// Writes the data
        /// </summary>
        public void WriteTo(Google.Protobuf.CodedOutputStream output)
        {
            // WriteRawMessage hands this object to the library's buffered writer, which calls
            // InternalWriteTo below. The stream must already be positioned where these message
            // bytes belong, because no outer tag or length is written here.
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Emits each present field in ascending field-number order, as a raw tag followed by the
        /// value, and skips absent ones. Saved unknown fields go last. WriteMessage writes the
        /// nested message's byte length before its contents, which is why CalculateSize of each
        /// nested message matters here.
        /// </summary>
        void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output)
        {
            // A default enum value is skipped. On reading, the absent tag leaves the reader's own
            // default in place, so the value still round-trips.
            if (Active != default(eSwitch))
            {
                output.WriteRawTag(8);
                output.WriteEnum((int)Active);
            }
            if (DefaultType != default(eDefaultType))
            {
                output.WriteRawTag(16);
                output.WriteEnum((int)DefaultType);
            }
            // The null test uses the backing field and the write uses the property, but both yield
            // the same reference.
            if (leftComplianceCurve_ != null)
            {
                output.WriteRawTag(26);
                output.WriteMessage(LeftComplianceCurve);
            }
            if (rightComplianceCurve_ != null)
            {
                output.WriteRawTag(34);
                output.WriteMessage(RightComplianceCurve);
            }
            if (leftExpiratoryResistance_ != null)
            {
                output.WriteRawTag(42);
                output.WriteMessage(LeftExpiratoryResistance);
            }
            if (leftInspiratoryResistance_ != null)
            {
                output.WriteRawTag(50);
                output.WriteMessage(LeftInspiratoryResistance);
            }
            if (rightExpiratoryResistance_ != null)
            {
                output.WriteRawTag(58);
                output.WriteMessage(RightExpiratoryResistance);
            }
            if (rightInspiratoryResistance_ != null)
            {
                output.WriteRawTag(66);
                output.WriteMessage(RightInspiratoryResistance);
            }
            if (upperExpiratoryResistance_ != null)
            {
                output.WriteRawTag(74);
                output.WriteMessage(UpperExpiratoryResistance);
            }
            if (upperInspiratoryResistance_ != null)
            {
                output.WriteRawTag(82);
                output.WriteMessage(UpperInspiratoryResistance);
            }
            if (inspiratoryPeakPressure_ != null)
            {
                output.WriteRawTag(90);
                output.WriteMessage(InspiratoryPeakPressure);
            }
            if (expiratoryPeakPressure_ != null)
            {
                output.WriteRawTag(98);
                output.WriteMessage(ExpiratoryPeakPressure);
            }
            if (inspiratoryRiseTime_ != null)
            {
                output.WriteRawTag(106);
                output.WriteMessage(InspiratoryRiseTime);
            }
            if (inspiratoryHoldTime_ != null)
            {
                output.WriteRawTag(114);
                output.WriteMessage(InspiratoryHoldTime);
            }
            if (inspiratoryReleaseTime_ != null)
            {
                output.WriteRawTag(122);
                output.WriteMessage(InspiratoryReleaseTime);
            }
            if (inspiratoryToExpiratoryPauseTime_ != null)
            {
                // Field 16 with wire type 2 gives tag 16 * 8 + 2 = 130. As a varint, the low seven
                // bits (2) with the continuation bit set give the first byte, 130. The remaining
                // 130 >> 7 = 1 gives the second byte.
                output.WriteRawTag(130, 1);
                output.WriteMessage(InspiratoryToExpiratoryPauseTime);
            }
            if (expiratoryRiseTime_ != null)
            {
                output.WriteRawTag(138, 1);
                output.WriteMessage(ExpiratoryRiseTime);
            }
            if (expiratoryHoldTime_ != null)
            {
                output.WriteRawTag(146, 1);
                output.WriteMessage(ExpiratoryHoldTime);
            }
            if (expiratoryReleaseTime_ != null)
            {
                output.WriteRawTag(154, 1);
                output.WriteMessage(ExpiratoryReleaseTime);
            }
            if (residueTime_ != null)
            {
                output.WriteRawTag(162, 1);
                output.WriteMessage(ResidueTime);
            }
            // Unknown fields are appended after all known ones, so their position relative to
            // known fields in the input is not preserved.
            if (_unknownFields != null)
            {
                _unknownFields.WriteTo(ref output);
            }
        }

        /// <summary>
        /// Gets the size of the data, when written; this is calculated before writing.
        /// </summary>
        public int CalculateSize()
        {
            // Adds up exactly the bytes InternalWriteTo emits, using the same presence tests;
            // changing either method means changing the other to match. For example, Active
            // holding enum value 1 costs 1 tag byte plus 1 varint byte, which is 2.
            int size = 0;
            if (Active != default(eSwitch))
            {
                // ComputeEnumSize gives the varint length of the enum's integer value. The leading
                // 1 is the one-byte tag 8.
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int)Active);
            }
            if (DefaultType != default(eDefaultType))
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeEnumSize((int)DefaultType);
            }
            if (leftComplianceCurve_ != null)
            {
                // ComputeMessageSize counts both the length prefix and the nested message's own
                // size. The 1 is the tag byte, which is enough for fields 1 through 15.
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(LeftComplianceCurve);
            }
            if (rightComplianceCurve_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(RightComplianceCurve);
            }
            if (leftExpiratoryResistance_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(LeftExpiratoryResistance);
            }
            if (leftInspiratoryResistance_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(LeftInspiratoryResistance);
            }
            if (rightExpiratoryResistance_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(RightExpiratoryResistance);
            }
            if (rightInspiratoryResistance_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(RightInspiratoryResistance);
            }
            if (upperExpiratoryResistance_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(UpperExpiratoryResistance);
            }
            if (upperInspiratoryResistance_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(UpperInspiratoryResistance);
            }
            if (inspiratoryPeakPressure_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(InspiratoryPeakPressure);
            }
            if (expiratoryPeakPressure_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ExpiratoryPeakPressure);
            }
            if (inspiratoryRiseTime_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(InspiratoryRiseTime);
            }
            if (inspiratoryHoldTime_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(InspiratoryHoldTime);
            }
            if (inspiratoryReleaseTime_ != null)
            {
                size += 1 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(InspiratoryReleaseTime);
            }
            if (inspiratoryToExpiratoryPauseTime_ != null)
            {
                // The cost here is 2 rather than 1 because tags 130 through 162 each take two
                // varint bytes.
                size += 2 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(InspiratoryToExpiratoryPauseTime);
            }
            if (expiratoryRiseTime_ != null)
            {
                size += 2 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ExpiratoryRiseTime);
            }
            if (expiratoryHoldTime_ != null)
            {
                size += 2 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ExpiratoryHoldTime);
            }
            if (expiratoryReleaseTime_ != null)
            {
                size += 2 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ExpiratoryReleaseTime);
            }
            if (residueTime_ != null)
            {
                size += 2 + Google.Protobuf.CodedOutputStream.ComputeMessageSize(ResidueTime);
            }
            if (_unknownFields != null)
            {
                // Counts the bytes the saved unknown fields will take when written at the end.
                size += _unknownFields.CalculateSize();
            }
            // The result is only correct while no field changes between this call and the write
            // that relies on it.
            return size;
        }
        #endregion




        /// <summary>
        /// Merges the data from data set.
        /// </summary>
        public void MergeFrom(RespiratoryMechanicsData other)
        {
            // A null argument leaves this object unchanged. An enum is copied only when other's
            // value is not the default, so merging can never reset a value that is already set
            // here back to the default.
            if (other == null) { return; }
            if (other.Active != default(eSwitch))
            {
                Active = other.Active;
            }
            if (other.DefaultType != default(eDefaultType))
            {
                DefaultType = other.DefaultType;
            }
            // A nested message is merged, not replaced. If this side has none, a new empty one is
            // created first, then CurveData.MergeFrom folds other's data into it. This object
            // never takes other's nested instance itself, so later edits to other do not reach it
            // through this field.
            if (other.leftComplianceCurve_ != null)
            {
                if (leftComplianceCurve_ == null)
                {
                    LeftComplianceCurve = new CurveData();
                }
                LeftComplianceCurve.MergeFrom(other.LeftComplianceCurve);
            }
            if (other.rightComplianceCurve_ != null)
            {
                if (rightComplianceCurve_ == null)
                {
                    RightComplianceCurve = new CurveData();
                }
                RightComplianceCurve.MergeFrom(other.RightComplianceCurve);
            }
            if (other.leftExpiratoryResistance_ != null)
            {
                if (leftExpiratoryResistance_ == null)
                {
                    // When this side already has a resistance object, that same instance receives
                    // the merge, so any outside reference to it sees the merged result.
                    LeftExpiratoryResistance = new ScalarPressureTimePerVolumeData();
                }
                LeftExpiratoryResistance.MergeFrom(other.LeftExpiratoryResistance);
            }
            if (other.leftInspiratoryResistance_ != null)
            {
                if (leftInspiratoryResistance_ == null)
                {
                    LeftInspiratoryResistance = new ScalarPressureTimePerVolumeData();
                }
                LeftInspiratoryResistance.MergeFrom(other.LeftInspiratoryResistance);
            }
            if (other.rightExpiratoryResistance_ != null)
            {
                if (rightExpiratoryResistance_ == null)
                {
                    RightExpiratoryResistance = new ScalarPressureTimePerVolumeData();
                }
                RightExpiratoryResistance.MergeFrom(other.RightExpiratoryResistance);
            }
            if (other.rightInspiratoryResistance_ != null)
            {
                if (rightInspiratoryResistance_ == null)
                {
                    RightInspiratoryResistance = new ScalarPressureTimePerVolumeData();
                }
                RightInspiratoryResistance.MergeFrom(other.RightInspiratoryResistance);
            }
            if (other.upperExpiratoryResistance_ != null)
            {
                if (upperExpiratoryResistance_ == null)
                {
                    UpperExpiratoryResistance = new ScalarPressureTimePerVolumeData();
                }
                UpperExpiratoryResistance.MergeFrom(other.UpperExpiratoryResistance);
            }
            if (other.upperInspiratoryResistance_ != null)
            {
                if (upperInspiratoryResistance_ == null)
                {
                    UpperInspiratoryResistance = new ScalarPressureTimePerVolumeData();
                }
                UpperInspiratoryResistance.MergeFrom(other.UpperInspiratoryResistance);
            }
            if (other.inspiratoryPeakPressure_ != null)
            {
                if (inspiratoryPeakPressure_ == null)
                {
                    // Pressure fields use the same create-if-missing-then-merge step as all the
                    // other nested fields.
                    InspiratoryPeakPressure = new ScalarPressureData();
                }
                InspiratoryPeakPressure.MergeFrom(other.InspiratoryPeakPressure);
            }
            if (other.expiratoryPeakPressure_ != null)
            {
                if (expiratoryPeakPressure_ == null)
                {
                    ExpiratoryPeakPressure = new ScalarPressureData();
                }
                ExpiratoryPeakPressure.MergeFrom(other.ExpiratoryPeakPressure);
            }
            if (other.inspiratoryRiseTime_ != null)
            {
                if (inspiratoryRiseTime_ == null)
                {
                    InspiratoryRiseTime = new ScalarTimeData();
                }
                InspiratoryRiseTime.MergeFrom(other.InspiratoryRiseTime);
            }
            if (other.inspiratoryHoldTime_ != null)
            {
                if (inspiratoryHoldTime_ == null)
                {
                    InspiratoryHoldTime = new ScalarTimeData();
                }
                InspiratoryHoldTime.MergeFrom(other.InspiratoryHoldTime);
            }
            if (other.inspiratoryReleaseTime_ != null)
            {
                if (inspiratoryReleaseTime_ == null)
                {
                    InspiratoryReleaseTime = new ScalarTimeData();
                }
                InspiratoryReleaseTime.MergeFrom(other.InspiratoryReleaseTime);
            }
            if (other.inspiratoryToExpiratoryPauseTime_ != null)
            {
                if (inspiratoryToExpiratoryPauseTime_ == null)
                {
                    // The two-byte-tag fields merge exactly like the rest; tag width matters only
                    // on the wire, not here.
                    InspiratoryToExpiratoryPauseTime = new ScalarTimeData();
                }
                InspiratoryToExpiratoryPauseTime.MergeFrom(other.InspiratoryToExpiratoryPauseTime);
            }
            if (other.expiratoryRiseTime_ != null)
            {
                if (expiratoryRiseTime_ == null)
                {
                    ExpiratoryRiseTime = new ScalarTimeData();
                }
                ExpiratoryRiseTime.MergeFrom(other.ExpiratoryRiseTime);
            }
            if (other.expiratoryHoldTime_ != null)
            {
                if (expiratoryHoldTime_ == null)
                {
                    ExpiratoryHoldTime = new ScalarTimeData();
                }
                ExpiratoryHoldTime.MergeFrom(other.ExpiratoryHoldTime);
            }
            if (other.expiratoryReleaseTime_ != null)
            {
                if (expiratoryReleaseTime_ == null)
                {
                    ExpiratoryReleaseTime = new ScalarTimeData();
                }
                ExpiratoryReleaseTime.MergeFrom(other.ExpiratoryReleaseTime);
            }
            if (other.residueTime_ != null)
            {
                if (residueTime_ == null)
                {
                    ResidueTime = new ScalarTimeData();
                }
                ResidueTime.MergeFrom(other.ResidueTime);
            }
            // UnknownFieldSet.MergeFrom combines both sets and returns the result, which can be a
            // new object when this side had none. It must therefore be stored back into
            // _unknownFields.
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Reads and merges the data from the provided the coded input stream.
        /// </summary>
        public void MergeFrom(Google.Protobuf.CodedInputStream input)
        {
            // ReadRawMessage drives InternalMergeFrom below. Because the read merges, reading into
            // an object that already holds data keeps every field the input does not mention.
            input.ReadRawMessage(this);
        }

        void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input)
        {
            // Reads tags until ReadTag returns 0 at the end of input and applies each one to its
            // field. A repeated enum tag overwrites the earlier value, and a repeated
            // nested-message tag merges into the existing instance.
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 marks the end of a group. When this message is read as a group body,
                // that tag ends the loop and hands control back to the enclosing parse.
                if ((tag & 7) == 4) { return; }
                switch (tag)
                {
                    // Any tag not listed, including a known field number sent with a different
                    // wire type, is kept raw in _unknownFields. For example, field 1 sent as
                    // length-delimited arrives as tag 10 rather than 8, so it lands here.
                    default:
                        _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                        break;
                    case 8:
                        // The integer read is cast without a range check, so an enum number that
                        // has no name in eSwitch is still stored as is.
                        Active = (eSwitch)input.ReadEnum();
                        break;
                    case 16:
                        DefaultType = (eDefaultType)input.ReadEnum();
                        break;
                    case 26:
                        // Creating the object only when it is missing lets several occurrences of
                        // field 3 combine into one message instead of the last one winning.
                        if (leftComplianceCurve_ == null)
                        {
                            LeftComplianceCurve = new CurveData();
                        }
                        input.ReadMessage(LeftComplianceCurve);
                        break;
                    case 34:
                        if (rightComplianceCurve_ == null)
                        {
                            RightComplianceCurve = new CurveData();
                        }
                        input.ReadMessage(RightComplianceCurve);
                        break;
                    case 42:
                        if (leftExpiratoryResistance_ == null)
                        {
                            LeftExpiratoryResistance = new ScalarPressureTimePerVolumeData();
                        }
                        input.ReadMessage(LeftExpiratoryResistance);
                        break;
                    case 50:
                        if (leftInspiratoryResistance_ == null)
                        {
                            LeftInspiratoryResistance = new ScalarPressureTimePerVolumeData();
                        }
                        input.ReadMessage(LeftInspiratoryResistance);
                        break;
                    case 58:
                        if (rightExpiratoryResistance_ == null)
                        {
                            RightExpiratoryResistance = new ScalarPressureTimePerVolumeData();
                        }
                        input.ReadMessage(RightExpiratoryResistance);
                        break;
                    case 66:
                        if (rightInspiratoryResistance_ == null)
                        {
                            RightInspiratoryResistance = new ScalarPressureTimePerVolumeData();
                        }
                        input.ReadMessage(RightInspiratoryResistance);
                        break;
                    case 74:
                        if (upperExpiratoryResistance_ == null)
                        {
                            UpperExpiratoryResistance = new ScalarPressureTimePerVolumeData();
                        }
                        input.ReadMessage(UpperExpiratoryResistance);
                        break;
                    case 82:
                        if (upperInspiratoryResistance_ == null)
                        {
                            UpperInspiratoryResistance = new ScalarPressureTimePerVolumeData();
                        }
                        input.ReadMessage(UpperInspiratoryResistance);
                        break;
                    case 90:
                        if (inspiratoryPeakPressure_ == null)
                        {
                            InspiratoryPeakPressure = new ScalarPressureData();
                        }
                        input.ReadMessage(InspiratoryPeakPressure);
                        break;
                    case 98:
                        if (expiratoryPeakPressure_ == null)
                        {
                            ExpiratoryPeakPressure = new ScalarPressureData();
                        }
                        input.ReadMessage(ExpiratoryPeakPressure);
                        break;
                    case 106:
                        if (inspiratoryRiseTime_ == null)
                        {
                            InspiratoryRiseTime = new ScalarTimeData();
                        }
                        input.ReadMessage(InspiratoryRiseTime);
                        break;
                    case 114:
                        if (inspiratoryHoldTime_ == null)
                        {
                            InspiratoryHoldTime = new ScalarTimeData();
                        }
                        input.ReadMessage(InspiratoryHoldTime);
                        break;
                    case 122:
                        if (inspiratoryReleaseTime_ == null)
                        {
                            InspiratoryReleaseTime = new ScalarTimeData();
                        }
                        input.ReadMessage(InspiratoryReleaseTime);
                        break;
                    // ReadTag returns the decoded varint, so the two bytes 130, 1 written for
                    // field 16 come back here as the single value 130.
                    case 130:
                        if (inspiratoryToExpiratoryPauseTime_ == null)
                        {
                            InspiratoryToExpiratoryPauseTime = new ScalarTimeData();
                        }
                        input.ReadMessage(InspiratoryToExpiratoryPauseTime);
                        break;
                    case 138:
                        if (expiratoryRiseTime_ == null)
                        {
                            ExpiratoryRiseTime = new ScalarTimeData();
                        }
                        input.ReadMessage(ExpiratoryRiseTime);
                        break;
                    case 146:
                        if (expiratoryHoldTime_ == null)
                        {
                            ExpiratoryHoldTime = new ScalarTimeData();
                        }
                        input.ReadMessage(ExpiratoryHoldTime);
                        break;
                    case 154:
                        if (expiratoryReleaseTime_ == null)
                        {
                            ExpiratoryReleaseTime = new ScalarTimeData();
                        }
                        input.ReadMessage(ExpiratoryReleaseTime);
                        break;
                    case 162:
                        if (residueTime_ == null)
                        {
                            ResidueTime = new ScalarTimeData();
                        }
                        input.ReadMessage(ResidueTime);
                        break;
                }
            }
        }
        #region Equals, Hash, String, Clone
        public override bool Equals(object other)
        {
            // The as-cast yields null for any object that is not a RespiratoryMechanicsData, and
            // the typed Equals then returns false.
            return Equals(other as RespiratoryMechanicsData);
        }

        /// <summary>
        /// Indicates whether the specified <see cref="RespiratoryMechanicsData"/> is equal to this one.
        /// </summary>
        public bool Equals(RespiratoryMechanicsData other)
        {
            // Null is never equal, and the same reference is equal without checking fields. Enums
            // are compared directly, nested messages through object.Equals, which counts two nulls
            // as equal and null against non-null as unequal. Unknown fields take part too, so two
            // messages that differ only in an unrecognised field are not equal.
            if (other == null) { return false; }
            if (ReferenceEquals(other, this)) { return true; }
            if (Active != other.Active) { return false; }
            if (DefaultType != other.DefaultType) { return false; }
            if (!object.Equals(LeftComplianceCurve, other.LeftComplianceCurve)) { return false; }
            if (!object.Equals(RightComplianceCurve, other.RightComplianceCurve)) { return false; }
            if (!object.Equals(LeftExpiratoryResistance, other.LeftExpiratoryResistance)) { return false; }
            if (!object.Equals(LeftInspiratoryResistance, other.LeftInspiratoryResistance)) { return false; }
            if (!object.Equals(RightExpiratoryResistance, other.RightExpiratoryResistance)) { return false; }
            if (!object.Equals(RightInspiratoryResistance, other.RightInspiratoryResistance)) { return false; }
            if (!object.Equals(UpperExpiratoryResistance, other.UpperExpiratoryResistance)) { return false; }
            if (!object.Equals(UpperInspiratoryResistance, other.UpperInspiratoryResistance)) { return false; }
            if (!object.Equals(InspiratoryPeakPressure, other.InspiratoryPeakPressure)) { return false; }
            if (!object.Equals(ExpiratoryPeakPressure, other.ExpiratoryPeakPressure)) { return false; }
            if (!object.Equals(InspiratoryRiseTime, other.InspiratoryRiseTime)) { return false; }
            if (!object.Equals(InspiratoryHoldTime, other.InspiratoryHoldTime)) { return false; }
            if (!object.Equals(InspiratoryReleaseTime, other.InspiratoryReleaseTime)) { return false; }
            if (!object.Equals(InspiratoryToExpiratoryPauseTime, other.InspiratoryToExpiratoryPauseTime)) { return false; }
            if (!object.Equals(ExpiratoryRiseTime, other.ExpiratoryRiseTime)) { return false; }
            if (!object.Equals(ExpiratoryHoldTime, other.ExpiratoryHoldTime)) { return false; }
            if (!object.Equals(ExpiratoryReleaseTime, other.ExpiratoryReleaseTime)) { return false; }
            if (!object.Equals(ResidueTime, other.ResidueTime)) { return false; }
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Returns a hash code 
        /// </summary>
        public override int GetHashCode()
        {
            // Starts at 1 and XORs in the hash of each present field, using the same presence
            // tests as writing. Default enums and null messages add nothing. Because XOR gives the
            // same result in any order, the order of these steps does not change the hash.
            int hash = 1;
            if (Active != default(eSwitch))
            {
                hash ^= Active.GetHashCode();
            }
            if (DefaultType != default(eDefaultType))
            {
                hash ^= DefaultType.GetHashCode();
            }
            if (leftComplianceCurve_ != null)
            {
                hash ^= LeftComplianceCurve.GetHashCode();
            }
            if (rightComplianceCurve_ != null)
            {
                hash ^= RightComplianceCurve.GetHashCode();
            }
            if (leftExpiratoryResistance_ != null)
            {
                hash ^= LeftExpiratoryResistance.GetHashCode();
            }
            if (leftInspiratoryResistance_ != null)
            {
                hash ^= LeftInspiratoryResistance.GetHashCode();
            }
            if (rightExpiratoryResistance_ != null)
            {
                hash ^= RightExpiratoryResistance.GetHashCode();
            }
            if (rightInspiratoryResistance_ != null)
            {
                hash ^= RightInspiratoryResistance.GetHashCode();
            }
            if (upperExpiratoryResistance_ != null)
            {
                hash ^= UpperExpiratoryResistance.GetHashCode();
            }
            if (upperInspiratoryResistance_ != null)
            {
                hash ^= UpperInspiratoryResistance.GetHashCode();
            }
            if (inspiratoryPeakPressure_ != null)
            {
                hash ^= InspiratoryPeakPressure.GetHashCode();
            }
            if (expiratoryPeakPressure_ != null)
            {
                hash ^= ExpiratoryPeakPressure.GetHashCode();
            }
            if (inspiratoryRiseTime_ != null)
            {
                hash ^= InspiratoryRiseTime.GetHashCode();
            }
            if (inspiratoryHoldTime_ != null)
            {
                hash ^= InspiratoryHoldTime.GetHashCode();
            }
            if (inspiratoryReleaseTime_ != null)
            {
                hash ^= InspiratoryReleaseTime.GetHashCode();
            }
            if (inspiratoryToExpiratoryPauseTime_ != null)
            {
                hash ^= InspiratoryToExpiratoryPauseTime.GetHashCode();
            }
            if (expiratoryRiseTime_ != null)
            {
                hash ^= ExpiratoryRiseTime.GetHashCode();
            }
            if (expiratoryHoldTime_ != null)
            {
                hash ^= ExpiratoryHoldTime.GetHashCode();
            }
            if (expiratoryReleaseTime_ != null)
            {
                hash ^= ExpiratoryReleaseTime.GetHashCode();
            }
            if (residueTime_ != null)
            {
                hash ^= ResidueTime.GetHashCode();
            }
            if (_unknownFields != null)
            {
                hash ^= _unknownFields.GetHashCode();
            }
            return hash;
        }

        /// <summary>
        /// Returns the data in diagnostic JSON format
        /// </summary>
        public override string ToString()
        {
            // JsonFormatter.ToDiagnosticString renders the message as JSON using the descriptor's
            // field names; the DebuggerDisplay attribute on the class shows this same text.
            return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
        }
        #endregion
        /// <summary>
        /// Returns a clone of the data.
        /// </summary>
        public RespiratoryMechanicsData Clone()
        {
            // Delegates to the copy constructor, which clones each nested message, so the result
            // shares no nested objects with this one at this level.
            return new RespiratoryMechanicsData(this);
        }

        /// <summary>
        /// Leaves both enums at their defaults, every nested message null and no unknown fields.
        /// The shared parser's factory relies on it to start each parse empty.
        /// </summary>
        public RespiratoryMechanicsData()
        {
        }

        /// <summary>
        /// Copy constructor to clone the existing data
        /// </summary>
        public RespiratoryMechanicsData(RespiratoryMechanicsData other) : this()
        {
            // Enum values are copied directly. Each non-null nested message is replaced by its own
            // Clone so later changes to either object do not reach the other; null stays null. A
            // null argument is not checked and fails on the first line.
            active_ = other.active_;
            defaultType_ = other.defaultType_;
            leftComplianceCurve_ = other.leftComplianceCurve_ != null ? other.leftComplianceCurve_.Clone() : null;
            rightComplianceCurve_ = other.rightComplianceCurve_ != null ? other.rightComplianceCurve_.Clone() : null;
            leftExpiratoryResistance_ = other.leftExpiratoryResistance_ != null ? other.leftExpiratoryResistance_.Clone() : null;
            leftInspiratoryResistance_ = other.leftInspiratoryResistance_ != null ? other.leftInspiratoryResistance_.Clone() : null;
            rightExpiratoryResistance_ = other.rightExpiratoryResistance_ != null ? other.rightExpiratoryResistance_.Clone() : null;
            rightInspiratoryResistance_ = other.rightInspiratoryResistance_ != null ? other.rightInspiratoryResistance_.Clone() : null;
            upperExpiratoryResistance_ = other.upperExpiratoryResistance_ != null ? other.upperExpiratoryResistance_.Clone() : null;
            upperInspiratoryResistance_ = other.upperInspiratoryResistance_ != null ? other.upperInspiratoryResistance_.Clone() : null;
            inspiratoryPeakPressure_ = other.inspiratoryPeakPressure_ != null ? other.inspiratoryPeakPressure_.Clone() : null;
            expiratoryPeakPressure_ = other.expiratoryPeakPressure_ != null ? other.expiratoryPeakPressure_.Clone() : null;
            inspiratoryRiseTime_ = other.inspiratoryRiseTime_ != null ? other.inspiratoryRiseTime_.Clone() : null;
            inspiratoryHoldTime_ = other.inspiratoryHoldTime_ != null ? other.inspiratoryHoldTime_.Clone() : null;
            inspiratoryReleaseTime_ = other.inspiratoryReleaseTime_ != null ? other.inspiratoryReleaseTime_.Clone() : null;
            inspiratoryToExpiratoryPauseTime_ = other.inspiratoryToExpiratoryPauseTime_ != null ? other.inspiratoryToExpiratoryPauseTime_.Clone() : null;
            expiratoryRiseTime_ = other.expiratoryRiseTime_ != null ? other.expiratoryRiseTime_.Clone() : null;
            expiratoryHoldTime_ = other.expiratoryHoldTime_ != null ? other.expiratoryHoldTime_.Clone() : null;
            expiratoryReleaseTime_ = other.expiratoryReleaseTime_ != null ? other.expiratoryReleaseTime_.Clone() : null;
            residueTime_ = other.residueTime_ != null ? other.residueTime_.Clone() : null;
            // The saved unknown fields are copied through UnknownFieldSet.Clone, so both objects
            // write them out independently.
            _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
        }

    }
}
