/*
 * Holds one energy-system snapshot as a Protocol Buffers message with eleven optional sub-message
 * fields, numbered 1 to 11, and converts it to and from the wire format. Parsing goes through
 * Parser or MergeFrom(CodedInputStream), which hand off to InternalMergeFrom. Writing goes through
 * WriteTo, which hands off to InternalWriteTo, and CalculateSize must count exactly the bytes that
 * InternalWriteTo emits. A field is null when absent, and the write, size, hash and merge paths
 * skip null fields. Tags the parser does not recognise are kept in _unknownFields, so they are
 * written back out, compared, hashed and cloned along with the known fields.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
namespace pulse.cdm.bind {

  #region Messages
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class EnergySystemData : pb::IMessage<EnergySystemData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// The factory passed here gives each parse a fresh empty instance, so parsing never merges
    /// into an object the caller already holds.
    /// </summary>
    private static readonly pb::MessageParser<EnergySystemData> _parser = new pb::MessageParser<EnergySystemData>(() => new EnergySystemData());
    /// <summary>
    /// Holds fields read from the wire whose tags match no case in InternalMergeFrom; stays null
    /// until such a field arrives.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    public static pb::MessageParser<EnergySystemData> Parser { get { return _parser; } }

    public static pb::Reflection.MessageDescriptor Descriptor {
      // Picks this message by its position in the PhysiologyReflection file descriptor, so the
      // index has to follow the order of message types declared there.
      get { return global::pulse.cdm.bind.PhysiologyReflection.Descriptor.MessageTypes[6]; }
    }

    pb::Reflection.MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    public EnergySystemData() {
    }

    /// <summary>
    /// Deep copy: each present sub-message is cloned rather than shared, so later edits to the
    /// copy's nested values leave other untouched. A null field stays null.
    /// </summary>
    public EnergySystemData(EnergySystemData other) : this() {
      achievedExerciseLevel_ = other.achievedExerciseLevel_ != null ? other.achievedExerciseLevel_.Clone() : null;
      coreTemperature_ = other.coreTemperature_ != null ? other.coreTemperature_.Clone() : null;
      creatinineProductionRate_ = other.creatinineProductionRate_ != null ? other.creatinineProductionRate_.Clone() : null;
      exerciseMeanArterialPressureDelta_ = other.exerciseMeanArterialPressureDelta_ != null ? other.exerciseMeanArterialPressureDelta_.Clone() : null;
      fatigueLevel_ = other.fatigueLevel_ != null ? other.fatigueLevel_.Clone() : null;
      ketoneProductionRate_ = other.ketoneProductionRate_ != null ? other.ketoneProductionRate_.Clone() : null;
      lactateProductionRate_ = other.lactateProductionRate_ != null ? other.lactateProductionRate_.Clone() : null;
      skinTemperature_ = other.skinTemperature_ != null ? other.skinTemperature_.Clone() : null;
      sweatRate_ = other.sweatRate_ != null ? other.sweatRate_.Clone() : null;
      totalMetabolicRate_ = other.totalMetabolicRate_ != null ? other.totalMetabolicRate_.Clone() : null;
      totalWorkRateLevel_ = other.totalWorkRateLevel_ != null ? other.totalWorkRateLevel_.Clone() : null;
      // Unknown fields are copied too, so a clone writes the same bytes as its source, including
      // tags this class does not recognise.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Goes through the copy constructor, so the result shares no mutable sub-message with this
    /// instance.
    /// </summary>
    public EnergySystemData Clone() {
      return new EnergySystemData(this);
    }

    /// <summary>Field number for the "AchievedExerciseLevel" field.</summary>
    public const int AchievedExerciseLevelFieldNumber = 1;
    private global::pulse.cdm.bind.Scalar0To1Data achievedExerciseLevel_;
    public global::pulse.cdm.bind.Scalar0To1Data AchievedExerciseLevel {
      get { return achievedExerciseLevel_; }
      // No null check here: assigning null clears the field, and afterwards it is left out of the
      // output and the size.
      set {
        achievedExerciseLevel_ = value;
      }
    }

    /// <summary>Field number for the "CoreTemperature" field.</summary>
    public const int CoreTemperatureFieldNumber = 2;
    private global::pulse.cdm.bind.ScalarTemperatureData coreTemperature_;
    public global::pulse.cdm.bind.ScalarTemperatureData CoreTemperature {
      get { return coreTemperature_; }
      set {
        coreTemperature_ = value;
      }
    }

    /// <summary>Field number for the "CreatinineProductionRate" field.</summary>
    public const int CreatinineProductionRateFieldNumber = 3;
    private global::pulse.cdm.bind.ScalarAmountPerTimeData creatinineProductionRate_;
    public global::pulse.cdm.bind.ScalarAmountPerTimeData CreatinineProductionRate {
      get { return creatinineProductionRate_; }
      set {
        creatinineProductionRate_ = value;
      }
    }

    /// <summary>Field number for the "ExerciseMeanArterialPressureDelta" field.</summary>
    public const int ExerciseMeanArterialPressureDeltaFieldNumber = 4;
    private global::pulse.cdm.bind.ScalarPressureData exerciseMeanArterialPressureDelta_;
    public global::pulse.cdm.bind.ScalarPressureData ExerciseMeanArterialPressureDelta {
      get { return exerciseMeanArterialPressureDelta_; }
      set {
        exerciseMeanArterialPressureDelta_ = value;
      }
    }

    /// <summary>Field number for the "FatigueLevel" field.</summary>
    public const int FatigueLevelFieldNumber = 5;
    private global::pulse.cdm.bind.Scalar0To1Data fatigueLevel_;
    public global::pulse.cdm.bind.Scalar0To1Data FatigueLevel {
      get { return fatigueLevel_; }
      set {
        fatigueLevel_ = value;
      }
    }

    /// <summary>Field number for the "KetoneProductionRate" field.</summary>
    public const int KetoneProductionRateFieldNumber = 6;
    private global::pulse.cdm.bind.ScalarAmountPerTimeData ketoneProductionRate_;
    public global::pulse.cdm.bind.ScalarAmountPerTimeData KetoneProductionRate {
      get { return ketoneProductionRate_; }
      set {
        ketoneProductionRate_ = value;
      }
    }

    /// <summary>Field number for the "LactateProductionRate" field.</summary>
    public const int LactateProductionRateFieldNumber = 7;
    private global::pulse.cdm.bind.ScalarAmountPerTimeData lactateProductionRate_;
    public global::pulse.cdm.bind.ScalarAmountPerTimeData LactateProductionRate {
      get { return lactateProductionRate_; }
      set {
        lactateProductionRate_ = value;
      }
    }

    /// <summary>Field number for the "SkinTemperature" field.</summary>
    public const int SkinTemperatureFieldNumber = 8;
    private global::pulse.cdm.bind.ScalarTemperatureData skinTemperature_;
    public global::pulse.cdm.bind.ScalarTemperatureData SkinTemperature {
      get { return skinTemperature_; }
      set {
        skinTemperature_ = value;
      }
    }

    /// <summary>Field number for the "SweatRate" field.</summary>
    public const int SweatRateFieldNumber = 9;
    private global::pulse.cdm.bind.ScalarMassPerTimeData sweatRate_;
    public global::pulse.cdm.bind.ScalarMassPerTimeData SweatRate {
      get { return sweatRate_; }
      set {
        sweatRate_ = value;
      }
    }

    /// <summary>Field number for the "TotalMetabolicRate" field.</summary>
    public const int TotalMetabolicRateFieldNumber = 10;
    private global::pulse.cdm.bind.ScalarPowerData totalMetabolicRate_;
    public global::pulse.cdm.bind.ScalarPowerData TotalMetabolicRate {
      get { return totalMetabolicRate_; }
      set {
        totalMetabolicRate_ = value;
      }
    }

    /// <summary>Field number for the "TotalWorkRateLevel" field.</summary>
    public const int TotalWorkRateLevelFieldNumber = 11;
    private global::pulse.cdm.bind.Scalar0To1Data totalWorkRateLevel_;
    public global::pulse.cdm.bind.Scalar0To1Data TotalWorkRateLevel {
      get { return totalWorkRateLevel_; }
      set {
        totalWorkRateLevel_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override bool Equals(object other) {
      // A non-EnergySystemData argument becomes null through the as cast, so the typed overload
      // returns false for it.
      return Equals(other as EnergySystemData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public bool Equals(EnergySystemData other) {
      // Handles the null case first so the field comparisons below can read other's members
      // without a null check.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and null against a value as unequal, so an absent
      // field equals only another absent field. Present fields compare by their own value
      // equality.
      if (!object.Equals(AchievedExerciseLevel, other.AchievedExerciseLevel)) return false;
      if (!object.Equals(CoreTemperature, other.CoreTemperature)) return false;
      if (!object.Equals(CreatinineProductionRate, other.CreatinineProductionRate)) return false;
      if (!object.Equals(ExerciseMeanArterialPressureDelta, other.ExerciseMeanArterialPressureDelta)) return false;
      if (!object.Equals(FatigueLevel, other.FatigueLevel)) return false;
      if (!object.Equals(KetoneProductionRate, other.KetoneProductionRate)) return false;
      if (!object.Equals(LactateProductionRate, other.LactateProductionRate)) return false;
      if (!object.Equals(SkinTemperature, other.SkinTemperature)) return false;
      if (!object.Equals(SweatRate, other.SweatRate)) return false;
      if (!object.Equals(TotalMetabolicRate, other.TotalMetabolicRate)) return false;
      if (!object.Equals(TotalWorkRateLevel, other.TotalWorkRateLevel)) return false;
      // Unknown fields take part in equality, so two messages with the same known fields still
      // differ if one carries an extra unrecognised tag.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each present field, so an absent field adds nothing
      // and equal messages give equal hashes.
      int hash = 1;
      if (achievedExerciseLevel_ != null) hash ^= AchievedExerciseLevel.GetHashCode();
      if (coreTemperature_ != null) hash ^= CoreTemperature.GetHashCode();
      if (creatinineProductionRate_ != null) hash ^= CreatinineProductionRate.GetHashCode();
      if (exerciseMeanArterialPressureDelta_ != null) hash ^= ExerciseMeanArterialPressureDelta.GetHashCode();
      if (fatigueLevel_ != null) hash ^= FatigueLevel.GetHashCode();
      if (ketoneProductionRate_ != null) hash ^= KetoneProductionRate.GetHashCode();
      if (lactateProductionRate_ != null) hash ^= LactateProductionRate.GetHashCode();
      if (skinTemperature_ != null) hash ^= SkinTemperature.GetHashCode();
      if (sweatRate_ != null) hash ^= SweatRate.GetHashCode();
      if (totalMetabolicRate_ != null) hash ^= TotalMetabolicRate.GetHashCode();
      if (totalWorkRateLevel_ != null) hash ^= TotalWorkRateLevel.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public override string ToString() {
      // Renders the message as diagnostic JSON; this also backs the DebuggerDisplay attribute on
      // the class.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage calls back into InternalWriteTo below, which writes the fields.
      output.WriteRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order, and a null field is skipped entirely.
      if (achievedExerciseLevel_ != null) {
        // Each tag is (field number << 3) | 2, where wire type 2 means length-delimited. For field
        // 1 that is 8 | 2 = 10, and the same rule gives 18, 26 and so on up to 90 for field 11.
        output.WriteRawTag(10);
        output.WriteMessage(AchievedExerciseLevel);
      }
      if (coreTemperature_ != null) {
        output.WriteRawTag(18);
        // WriteMessage puts a length prefix before the nested bytes, so a reader can tell where
        // CoreTemperature ends.
        output.WriteMessage(CoreTemperature);
      }
      if (creatinineProductionRate_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(CreatinineProductionRate);
      }
      if (exerciseMeanArterialPressureDelta_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(ExerciseMeanArterialPressureDelta);
      }
      if (fatigueLevel_ != null) {
        output.WriteRawTag(42);
        output.WriteMessage(FatigueLevel);
      }
      if (ketoneProductionRate_ != null) {
        output.WriteRawTag(50);
        output.WriteMessage(KetoneProductionRate);
      }
      if (lactateProductionRate_ != null) {
        output.WriteRawTag(58);
        output.WriteMessage(LactateProductionRate);
      }
      if (skinTemperature_ != null) {
        output.WriteRawTag(66);
        output.WriteMessage(SkinTemperature);
      }
      if (sweatRate_ != null) {
        output.WriteRawTag(74);
        output.WriteMessage(SweatRate);
      }
      if (totalMetabolicRate_ != null) {
        output.WriteRawTag(82);
        output.WriteMessage(TotalMetabolicRate);
      }
      if (totalWorkRateLevel_ != null) {
        output.WriteRawTag(90);
        // Field 11 gives (11 << 3) | 2 = 90, the largest tag here, which still fits in one varint
        // byte.
        output.WriteMessage(TotalWorkRateLevel);
      }
      // Unknown fields go last, after the known fields, so tags that were read in but not
      // recognised make it back onto the wire.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public int CalculateSize() {
      // Has to match InternalWriteTo field for field; a mismatch would make the length prefixes
      // written by enclosing messages wrong.
      int size = 0;
      if (achievedExerciseLevel_ != null) {
        // The 1 is the tag byte: every tag here is below 128, so its varint takes one byte.
        // ComputeMessageSize adds the length prefix and the nested message's own size.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AchievedExerciseLevel);
      }
      if (coreTemperature_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CoreTemperature);
      }
      if (creatinineProductionRate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CreatinineProductionRate);
      }
      if (exerciseMeanArterialPressureDelta_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ExerciseMeanArterialPressureDelta);
      }
      if (fatigueLevel_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(FatigueLevel);
      }
      if (ketoneProductionRate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(KetoneProductionRate);
      }
      if (lactateProductionRate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(LactateProductionRate);
      }
      if (skinTemperature_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SkinTemperature);
      }
      if (sweatRate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(SweatRate);
      }
      if (totalMetabolicRate_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(TotalMetabolicRate);
      }
      if (totalWorkRateLevel_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(TotalWorkRateLevel);
      }
      if (_unknownFields != null) {
        // Counts the raw bytes of the kept unknown fields, matching the WriteTo call at the end of
        // InternalWriteTo.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(EnergySystemData other) {
      // Merging null does nothing and leaves this instance as it was.
      if (other == null) {
        return;
      }
      if (other.achievedExerciseLevel_ != null) {
        // An absent field is given an empty instance before merging, so the merge below always has
        // a target.
        if (achievedExerciseLevel_ == null) {
          AchievedExerciseLevel = new global::pulse.cdm.bind.Scalar0To1Data();
        }
        // Merges into the existing value rather than replacing it, so sub-fields set only on this
        // side survive unless other also sets them.
        AchievedExerciseLevel.MergeFrom(other.AchievedExerciseLevel);
      }
      if (other.coreTemperature_ != null) {
        if (coreTemperature_ == null) {
          CoreTemperature = new global::pulse.cdm.bind.ScalarTemperatureData();
        }
        CoreTemperature.MergeFrom(other.CoreTemperature);
      }
      if (other.creatinineProductionRate_ != null) {
        if (creatinineProductionRate_ == null) {
          CreatinineProductionRate = new global::pulse.cdm.bind.ScalarAmountPerTimeData();
        }
        CreatinineProductionRate.MergeFrom(other.CreatinineProductionRate);
      }
      if (other.exerciseMeanArterialPressureDelta_ != null) {
        if (exerciseMeanArterialPressureDelta_ == null) {
          ExerciseMeanArterialPressureDelta = new global::pulse.cdm.bind.ScalarPressureData();
        }
        ExerciseMeanArterialPressureDelta.MergeFrom(other.ExerciseMeanArterialPressureDelta);
      }
      if (other.fatigueLevel_ != null) {
        if (fatigueLevel_ == null) {
          FatigueLevel = new global::pulse.cdm.bind.Scalar0To1Data();
        }
        FatigueLevel.MergeFrom(other.FatigueLevel);
      }
      if (other.ketoneProductionRate_ != null) {
        if (ketoneProductionRate_ == null) {
          KetoneProductionRate = new global::pulse.cdm.bind.ScalarAmountPerTimeData();
        }
        KetoneProductionRate.MergeFrom(other.KetoneProductionRate);
      }
      if (other.lactateProductionRate_ != null) {
        if (lactateProductionRate_ == null) {
          LactateProductionRate = new global::pulse.cdm.bind.ScalarAmountPerTimeData();
        }
        LactateProductionRate.MergeFrom(other.LactateProductionRate);
      }
      if (other.skinTemperature_ != null) {
        if (skinTemperature_ == null) {
          SkinTemperature = new global::pulse.cdm.bind.ScalarTemperatureData();
        }
        SkinTemperature.MergeFrom(other.SkinTemperature);
      }
      if (other.sweatRate_ != null) {
        if (sweatRate_ == null) {
          SweatRate = new global::pulse.cdm.bind.ScalarMassPerTimeData();
        }
        SweatRate.MergeFrom(other.SweatRate);
      }
      if (other.totalMetabolicRate_ != null) {
        if (totalMetabolicRate_ == null) {
          TotalMetabolicRate = new global::pulse.cdm.bind.ScalarPowerData();
        }
        TotalMetabolicRate.MergeFrom(other.TotalMetabolicRate);
      }
      if (other.totalWorkRateLevel_ != null) {
        if (totalWorkRateLevel_ == null) {
          TotalWorkRateLevel = new global::pulse.cdm.bind.Scalar0To1Data();
        }
        TotalWorkRateLevel.MergeFrom(other.TotalWorkRateLevel);
      }
      // Appends other's unknown fields to this one's; the result is still null if neither side has
      // any.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage calls back into InternalMergeFrom below, which reads the fields into this
      // instance.
      input.ReadRawMessage(this);
    }
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
        // ReadTag returns 0 at the end of the input, which ends the loop. Fields seen earlier in
        // this instance are kept, so the read merges into it rather than resetting it.
        while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag are its wire type, and 4 marks the end of a group. Returning
        // here lets an enclosing group reader consume the end-group tag.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed below, including a known field number with an unexpected wire
            // type, is stored whole instead of being dropped.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Created only when absent. If the same field occurs twice in the input, the second
            // occurrence merges into the first rather than replacing it.
            if (achievedExerciseLevel_ == null) {
              AchievedExerciseLevel = new global::pulse.cdm.bind.Scalar0To1Data();
            }
            // ReadMessage reads the length prefix and then parses exactly that many bytes into the
            // sub-message, leaving the outer loop at the next tag.
            input.ReadMessage(AchievedExerciseLevel);
            break;
          }
          case 18: {
            if (coreTemperature_ == null) {
              CoreTemperature = new global::pulse.cdm.bind.ScalarTemperatureData();
            }
            input.ReadMessage(CoreTemperature);
            break;
          }
          case 26: {
            if (creatinineProductionRate_ == null) {
              CreatinineProductionRate = new global::pulse.cdm.bind.ScalarAmountPerTimeData();
            }
            input.ReadMessage(CreatinineProductionRate);
            break;
          }
          case 34: {
            // Same pattern as the other cases: this tag is (4 << 3) | 2 = 34, field 4 with wire
            // type 2.
            if (exerciseMeanArterialPressureDelta_ == null) {
              ExerciseMeanArterialPressureDelta = new global::pulse.cdm.bind.ScalarPressureData();
            }
            input.ReadMessage(ExerciseMeanArterialPressureDelta);
            break;
          }
          case 42: {
            if (fatigueLevel_ == null) {
              FatigueLevel = new global::pulse.cdm.bind.Scalar0To1Data();
            }
            input.ReadMessage(FatigueLevel);
            break;
          }
          case 50: {
            if (ketoneProductionRate_ == null) {
              KetoneProductionRate = new global::pulse.cdm.bind.ScalarAmountPerTimeData();
            }
            input.ReadMessage(KetoneProductionRate);
            break;
          }
          case 58: {
            if (lactateProductionRate_ == null) {
              LactateProductionRate = new global::pulse.cdm.bind.ScalarAmountPerTimeData();
            }
            input.ReadMessage(LactateProductionRate);
            break;
          }
          case 66: {
            if (skinTemperature_ == null) {
              SkinTemperature = new global::pulse.cdm.bind.ScalarTemperatureData();
            }
            input.ReadMessage(SkinTemperature);
            break;
          }
          case 74: {
            // Tag 74 is field 9, wire type 2; the sub-message is created on first sight and merged
            // into on any later sight.
            if (sweatRate_ == null) {
              SweatRate = new global::pulse.cdm.bind.ScalarMassPerTimeData();
            }
            input.ReadMessage(SweatRate);
            break;
          }
          case 82: {
            if (totalMetabolicRate_ == null) {
              TotalMetabolicRate = new global::pulse.cdm.bind.ScalarPowerData();
            }
            input.ReadMessage(TotalMetabolicRate);
            break;
          }
          case 90: {
            // The last case, tag 90 for field 11. A higher tag, or one of these field numbers with
            // a different wire type, falls through to the default case.
            if (totalWorkRateLevel_ == null) {
              TotalWorkRateLevel = new global::pulse.cdm.bind.Scalar0To1Data();
            }
            input.ReadMessage(TotalWorkRateLevel);
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
