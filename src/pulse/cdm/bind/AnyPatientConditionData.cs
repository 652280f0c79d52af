/*
 * Holds at most one patient condition out of thirteen message kinds and converts it to and from
 * the protocol buffer wire format. All thirteen typed properties read and write the same two
 * fields, condition_ and conditionCase_, so setting one kind replaces whatever kind was held
 * before. Reading runs MergeFrom(CodedInputStream) into ReadRawMessage and then InternalMergeFrom,
 * which dispatches on wire tags. Writing runs WriteTo into WriteRawMessage and then
 * InternalWriteTo, and CalculateSize must count exactly the bytes InternalWriteTo produces. Fields
 * whose tags the reader does not recognise are kept in _unknownFields and written back out, so
 * they survive a read and write round trip.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  #region Messages
  /// <summary>
  /// The debugger shows the JSON text from ToString, without surrounding quotes, instead of the
  /// bare type name.
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class AnyPatientConditionData : pb::IMessage<AnyPatientConditionData>, pb::IBufferMessage {
    /// <summary>
    /// One parser shared by all callers. Its factory builds a fresh empty instance for each parse,
    /// and the bytes are then merged into that instance.
    /// </summary>
    private static readonly pb::MessageParser<AnyPatientConditionData> _parser = new pb::MessageParser<AnyPatientConditionData>(() => new AnyPatientConditionData());
    /// <summary>
    /// Holds fields read under tags that InternalMergeFrom does not handle. It stays null until the
    /// first such field arrives, and every use below either checks for null or passes it to an
    /// UnknownFieldSet helper.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AnyPatientConditionData> Parser { get { return _parser; } }

    /// <summary>
    /// Gives the reflection descriptor for this message type.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Index 0 picks the first message type declared in the PatientConditions file descriptor.
      get { return global::pulse.cdm.bind.PatientConditionsReflection.Descriptor.MessageTypes[0]; }
    }

    /// <summary>
    /// The explicit interface member returns the same static descriptor, so code that reaches it
    /// through IMessage and code that reads the static property see one object.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    /// <summary>
    /// A new instance starts with conditionCase_ set to None and condition_ set to null, so every
    /// typed getter returns null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AnyPatientConditionData() {
    }

    /// <summary>
    /// Makes a deep copy of other. Only the active case is cloned, and it is assigned through its
    /// setter so the copy ends up with the same case. When other holds None, the switch matches
    /// nothing and the copy stays empty.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AnyPatientConditionData(AnyPatientConditionData other) : this() {
      switch (other.ConditionCase) {
        case ConditionOneofCase.AcuteRespiratoryDistressSyndrome:
          AcuteRespiratoryDistressSyndrome = other.AcuteRespiratoryDistressSyndrome.Clone();
          break;
        case ConditionOneofCase.ChronicAnemia:
          ChronicAnemia = other.ChronicAnemia.Clone();
          break;
        case ConditionOneofCase.ChronicObstructivePulmonaryDisease:
          ChronicObstructivePulmonaryDisease = other.ChronicObstructivePulmonaryDisease.Clone();
          break;
        case ConditionOneofCase.ChronicPericardialEffusion:
          ChronicPericardialEffusion = other.ChronicPericardialEffusion.Clone();
          break;
        case ConditionOneofCase.ChronicRenalStenosis:
          ChronicRenalStenosis = other.ChronicRenalStenosis.Clone();
          break;
        case ConditionOneofCase.ChronicVentricularSystolicDysfunction:
          ChronicVentricularSystolicDysfunction = other.ChronicVentricularSystolicDysfunction.Clone();
          break;
        case ConditionOneofCase.ConsumeMeal:
          ConsumeMeal = other.ConsumeMeal.Clone();
          break;
        case ConditionOneofCase.Dehydration:
          Dehydration = other.Dehydration.Clone();
          break;
        case ConditionOneofCase.ImpairedAlveolarExchange:
          ImpairedAlveolarExchange = other.ImpairedAlveolarExchange.Clone();
          break;
        case ConditionOneofCase.Pneumonia:
          Pneumonia = other.Pneumonia.Clone();
          break;
        case ConditionOneofCase.PulmonaryFibrosis:
          PulmonaryFibrosis = other.PulmonaryFibrosis.Clone();
          break;
        case ConditionOneofCase.PulmonaryShunt:
          PulmonaryShunt = other.PulmonaryShunt.Clone();
          break;
        case ConditionOneofCase.Sepsis:
          Sepsis = other.Sepsis.Clone();
          break;
      }

      // Unknown fields are cloned rather than shared, so later merges into either instance do not
      // show up in the other.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Returns a new instance from the copy constructor. That constructor calls Clone on the held
    /// submessage instead of storing the same reference.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AnyPatientConditionData Clone() {
      return new AnyPatientConditionData(this);
    }

    /// <summary>Field number for the "acute_respiratory_distress_syndrome" field.</summary>
    public const int AcuteRespiratoryDistressSyndromeFieldNumber = 1;
    /// <summary>
    /// The getter returns the shared condition_, cast to this type, only while conditionCase_ names
    /// this case; otherwise it returns null even though another kind may be held. The setter stores
    /// the given reference without copying it and moves the case here. Assigning null sets the case
    /// to None and drops whatever message was held, even one of a different kind.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeData AcuteRespiratoryDistressSyndrome {
      // The case check comes before the cast, so the cast never sees an object of another
      // condition type.
      get { return conditionCase_ == ConditionOneofCase.AcuteRespiratoryDistressSyndrome ? (global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeData) condition_ : null; }
      set {
        condition_ = value;
        // Field 1 is written under wire tag 10, since 1 << 3 | 2 = 10, where 2 is the
        // length-delimited wire type.
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.AcuteRespiratoryDistressSyndrome;
      }
    }

    /// <summary>Field number for the "chronic_anemia" field.</summary>
    public const int ChronicAnemiaFieldNumber = 2;
    /// <summary>
    /// Follows the same pattern with case ChronicAnemia (2). For example, after ChronicAnemia = x,
    /// the AcuteRespiratoryDistressSyndrome getter returns null and ConditionCase reports
    /// ChronicAnemia.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChronicAnemiaData ChronicAnemia {
      get { return conditionCase_ == ConditionOneofCase.ChronicAnemia ? (global::pulse.cdm.bind.ChronicAnemiaData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.ChronicAnemia;
      }
    }

    /// <summary>Field number for the "chronic_obstructive_pulmonary_disease" field.</summary>
    public const int ChronicObstructivePulmonaryDiseaseFieldNumber = 3;
    /// <summary>
    /// Case 3 is written under tag 26 (3 &lt;&lt; 3 | 2). Setting it replaces any other held
    /// condition.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseData ChronicObstructivePulmonaryDisease {
      get { return conditionCase_ == ConditionOneofCase.ChronicObstructivePulmonaryDisease ? (global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.ChronicObstructivePulmonaryDisease;
      }
    }

    /// <summary>Field number for the "chronic_pericardial_effusion" field.</summary>
    public const int ChronicPericardialEffusionFieldNumber = 4;
    /// <summary>
    /// Case 4 is written under tag 34 (4 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChronicPericardialEffusionData ChronicPericardialEffusion {
      get { return conditionCase_ == ConditionOneofCase.ChronicPericardialEffusion ? (global::pulse.cdm.bind.ChronicPericardialEffusionData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.ChronicPericardialEffusion;
      }
    }

    /// <summary>Field number for the "chronic_renal_stenosis" field.</summary>
    public const int ChronicRenalStenosisFieldNumber = 5;
    /// <summary>
    /// Case 5 is written under tag 42 (5 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChronicRenalStenosisData ChronicRenalStenosis {
      get { return conditionCase_ == ConditionOneofCase.ChronicRenalStenosis ? (global::pulse.cdm.bind.ChronicRenalStenosisData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.ChronicRenalStenosis;
      }
    }

    /// <summary>Field number for the "chronic_ventricular_systolic_dysfunction" field.</summary>
    public const int ChronicVentricularSystolicDysfunctionFieldNumber = 6;
    /// <summary>
    /// Case 6 is written under tag 50 (6 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChronicVentricularSystolicDysfunctionData ChronicVentricularSystolicDysfunction {
      get { return conditionCase_ == ConditionOneofCase.ChronicVentricularSystolicDysfunction ? (global::pulse.cdm.bind.ChronicVentricularSystolicDysfunctionData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.ChronicVentricularSystolicDysfunction;
      }
    }

    /// <summary>Field number for the "consume_meal" field.</summary>
    public const int ConsumeMealFieldNumber = 7;
    /// <summary>
    /// Case 7 is written under tag 58 (7 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ConsumeMealData ConsumeMeal {
      get { return conditionCase_ == ConditionOneofCase.ConsumeMeal ? (global::pulse.cdm.bind.ConsumeMealData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.ConsumeMeal;
      }
    }

    /// <summary>Field number for the "dehydration" field.</summary>
    public const int DehydrationFieldNumber = 8;
    /// <summary>
    /// Case 8 is written under tag 66 (8 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.DehydrationData Dehydration {
      get { return conditionCase_ == ConditionOneofCase.Dehydration ? (global::pulse.cdm.bind.DehydrationData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.Dehydration;
      }
    }

    /// <summary>Field number for the "impaired_alveolar_exchange" field.</summary>
    public const int ImpairedAlveolarExchangeFieldNumber = 9;
    /// <summary>
    /// Case 9 is written under tag 74 (9 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ImpairedAlveolarExchangeData ImpairedAlveolarExchange {
      get { return conditionCase_ == ConditionOneofCase.ImpairedAlveolarExchange ? (global::pulse.cdm.bind.ImpairedAlveolarExchangeData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.ImpairedAlveolarExchange;
      }
    }

    /// <summary>Field number for the "pneumonia" field.</summary>
    public const int PneumoniaFieldNumber = 10;
    /// <summary>
    /// Case 10 is written under tag 82 (10 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PneumoniaData Pneumonia {
      get { return conditionCase_ == ConditionOneofCase.Pneumonia ? (global::pulse.cdm.bind.PneumoniaData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.Pneumonia;
      }
    }

    /// <summary>Field number for the "pulmonary_fibrosis" field.</summary>
    public const int PulmonaryFibrosisFieldNumber = 11;
    /// <summary>
    /// Case 11 is written under tag 90 (11 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PulmonaryFibrosisData PulmonaryFibrosis {
      get { return conditionCase_ == ConditionOneofCase.PulmonaryFibrosis ? (global::pulse.cdm.bind.PulmonaryFibrosisData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.PulmonaryFibrosis;
      }
    }

    /// <summary>Field number for the "pulmonary_shunt" field.</summary>
    public const int PulmonaryShuntFieldNumber = 12;
    /// <summary>
    /// Case 12 is written under tag 98 (12 &lt;&lt; 3 | 2).
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PulmonaryShuntData PulmonaryShunt {
      get { return conditionCase_ == ConditionOneofCase.PulmonaryShunt ? (global::pulse.cdm.bind.PulmonaryShuntData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.PulmonaryShunt;
      }
    }

    /// <summary>Field number for the "sepsis" field.</summary>
    public const int SepsisFieldNumber = 13;
    /// <summary>
    /// Case 13 is written under tag 106 (13 &lt;&lt; 3 | 2). Like every tag here, it is below 128
    /// and so fits in one byte.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.SepsisData Sepsis {
      get { return conditionCase_ == ConditionOneofCase.Sepsis ? (global::pulse.cdm.bind.SepsisData) condition_ : null; }
      set {
        condition_ = value;
        conditionCase_ = value == null ? ConditionOneofCase.None : ConditionOneofCase.Sepsis;
      }
    }

    /// <summary>
    /// This is the single storage slot for all thirteen cases. Its runtime type is whatever the
    /// last non-null setter stored, and conditionCase_ tells the getters which cast is valid.
    /// </summary>
    private object condition_;
    /// <summary>Enum of possible cases for the "condition" oneof.</summary>
    public enum ConditionOneofCase {
      /// <summary>
      /// None is 0, so a new instance reports no condition. Every other value equals the field
      /// number of its property, so the case also identifies the field on the wire, and (int)
      /// conditionCase_ feeds the hash code.
      /// </summary>
      None = 0,
      AcuteRespiratoryDistressSyndrome = 1,
      ChronicAnemia = 2,
      ChronicObstructivePulmonaryDisease = 3,
      ChronicPericardialEffusion = 4,
      ChronicRenalStenosis = 5,
      ChronicVentricularSystolicDysfunction = 6,
      ConsumeMeal = 7,
      Dehydration = 8,
      ImpairedAlveolarExchange = 9,
      Pneumonia = 10,
      PulmonaryFibrosis = 11,
      PulmonaryShunt = 12,
      Sepsis = 13,
    }
    /// <summary>
    /// This field must always be changed together with condition_. The setters and ClearCondition
    /// each update both fields, and no other code writes them.
    /// </summary>
    private ConditionOneofCase conditionCase_ = ConditionOneofCase.None;
    /// <summary>
    /// Reports which property currently returns a non-null value, or None when none does.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ConditionOneofCase ConditionCase {
      get { return conditionCase_; }
    }

    /// <summary>
    /// Empties the condition whatever its kind, just as assigning null to any typed property would.
    /// Unknown fields are left as they are.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearCondition() {
      conditionCase_ = ConditionOneofCase.None;
      condition_ = null;
    }

    /// <summary>
    /// The as cast yields null for an object of any other type, so the typed overload then returns
    /// false.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as AnyPatientConditionData);
    }

    /// <summary>
    /// Value equality: the held condition, the case and the unknown fields must all match.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AnyPatientConditionData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Each getter returns null unless its case is active, so at most one of these pairs can hold
      // two non-null values. object.Equals treats two nulls as equal and otherwise calls the
      // submessage's own Equals.
      if (!object.Equals(AcuteRespiratoryDistressSyndrome, other.AcuteRespiratoryDistressSyndrome)) return false;
      if (!object.Equals(ChronicAnemia, other.ChronicAnemia)) return false;
      if (!object.Equals(ChronicObstructivePulmonaryDisease, other.ChronicObstructivePulmonaryDisease)) return false;
      if (!object.Equals(ChronicPericardialEffusion, other.ChronicPericardialEffusion)) return false;
      if (!object.Equals(ChronicRenalStenosis, other.ChronicRenalStenosis)) return false;
      if (!object.Equals(ChronicVentricularSystolicDysfunction, other.ChronicVentricularSystolicDysfunction)) return false;
      if (!object.Equals(ConsumeMeal, other.ConsumeMeal)) return false;
      if (!object.Equals(Dehydration, other.Dehydration)) return false;
      if (!object.Equals(ImpairedAlveolarExchange, other.ImpairedAlveolarExchange)) return false;
      if (!object.Equals(Pneumonia, other.Pneumonia)) return false;
      if (!object.Equals(PulmonaryFibrosis, other.PulmonaryFibrosis)) return false;
      if (!object.Equals(PulmonaryShunt, other.PulmonaryShunt)) return false;
      if (!object.Equals(Sepsis, other.Sepsis)) return false;
      if (ConditionCase != other.ConditionCase) return false;
      // Unknown fields take part in equality. Two messages with the same condition but different
      // unrecognised fields compare unequal, while two null sets compare equal.
      return Equals(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Starts at 1, XORs in the hash of the active submessage, then the case number and any unknown
    /// fields. These are the same parts that Equals compares, so equal instances hash alike.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (conditionCase_ == ConditionOneofCase.AcuteRespiratoryDistressSyndrome) hash ^= AcuteRespiratoryDistressSyndrome.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.ChronicAnemia) hash ^= ChronicAnemia.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.ChronicObstructivePulmonaryDisease) hash ^= ChronicObstructivePulmonaryDisease.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.ChronicPericardialEffusion) hash ^= ChronicPericardialEffusion.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.ChronicRenalStenosis) hash ^= ChronicRenalStenosis.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.ChronicVentricularSystolicDysfunction) hash ^= ChronicVentricularSystolicDysfunction.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.ConsumeMeal) hash ^= ConsumeMeal.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.Dehydration) hash ^= Dehydration.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.ImpairedAlveolarExchange) hash ^= ImpairedAlveolarExchange.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.Pneumonia) hash ^= Pneumonia.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.PulmonaryFibrosis) hash ^= PulmonaryFibrosis.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.PulmonaryShunt) hash ^= PulmonaryShunt.GetHashCode();
      if (conditionCase_ == ConditionOneofCase.Sepsis) hash ^= Sepsis.GetHashCode();
      // For example, a Sepsis condition whose submessage hashes to 40 gives 1 ^ 40 ^ 13 = 36. An
      // empty instance with no unknown fields hashes to 1 ^ 0 = 1.
      hash ^= (int) conditionCase_;
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    /// <summary>
    /// Produces JSON text meant for diagnostics and the debugger display, not a wire encoding.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    /// <summary>
    /// Hands the stream to the buffer-based writer, which ends in InternalWriteTo.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }
    /// <summary>
    /// Because conditionCase_ holds a single value, at most one of these blocks writes. For None
    /// nothing is written, so an empty instance serialises to zero bytes plus any unknown fields.
    /// WriteMessage writes the length of the submessage before its bytes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (conditionCase_ == ConditionOneofCase.AcuteRespiratoryDistressSyndrome) {
        // 10 = 1 << 3 | 2: field 1 with the length-delimited wire type.
        output.WriteRawTag(10);
        output.WriteMessage(AcuteRespiratoryDistressSyndrome);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicAnemia) {
        output.WriteRawTag(18);
        output.WriteMessage(ChronicAnemia);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicObstructivePulmonaryDisease) {
        output.WriteRawTag(26);
        output.WriteMessage(ChronicObstructivePulmonaryDisease);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicPericardialEffusion) {
        output.WriteRawTag(34);
        output.WriteMessage(ChronicPericardialEffusion);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicRenalStenosis) {
        output.WriteRawTag(42);
        output.WriteMessage(ChronicRenalStenosis);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicVentricularSystolicDysfunction) {
        output.WriteRawTag(50);
        output.WriteMessage(ChronicVentricularSystolicDysfunction);
      }
      if (conditionCase_ == ConditionOneofCase.ConsumeMeal) {
        output.WriteRawTag(58);
        output.WriteMessage(ConsumeMeal);
      }
      if (conditionCase_ == ConditionOneofCase.Dehydration) {
        output.WriteRawTag(66);
        output.WriteMessage(Dehydration);
      }
      if (conditionCase_ == ConditionOneofCase.ImpairedAlveolarExchange) {
        output.WriteRawTag(74);
        output.WriteMessage(ImpairedAlveolarExchange);
      }
      if (conditionCase_ == ConditionOneofCase.Pneumonia) {
        output.WriteRawTag(82);
        output.WriteMessage(Pneumonia);
      }
      if (conditionCase_ == ConditionOneofCase.PulmonaryFibrosis) {
        output.WriteRawTag(90);
        output.WriteMessage(PulmonaryFibrosis);
      }
      if (conditionCase_ == ConditionOneofCase.PulmonaryShunt) {
        output.WriteRawTag(98);
        output.WriteMessage(PulmonaryShunt);
      }
      if (conditionCase_ == ConditionOneofCase.Sepsis) {
        // 106 = 13 << 3 | 2. It is still below 128 and takes one byte, which the 1 in
        // CalculateSize relies on.
        output.WriteRawTag(106);
        output.WriteMessage(Sepsis);
      }
      // Unknown fields are written last, after the known field, and CalculateSize counts them the
      // same way.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// The total must match exactly what InternalWriteTo writes. Each case adds 1 for its
    /// single-byte tag plus ComputeMessageSize, which counts both the length prefix and the body.
    /// For example, a Pneumonia whose body is 5 bytes costs 1 + (1 + 5) = 7.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (conditionCase_ == ConditionOneofCase.AcuteRespiratoryDistressSyndrome) {
        // The constant 1 holds only while the field number is 15 or lower. Field 16 would need tag
        // 130 (16 << 3 | 2), which takes two bytes as a varint.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AcuteRespiratoryDistressSyndrome);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicAnemia) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChronicAnemia);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicObstructivePulmonaryDisease) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChronicObstructivePulmonaryDisease);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicPericardialEffusion) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChronicPericardialEffusion);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicRenalStenosis) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChronicRenalStenosis);
      }
      if (conditionCase_ == ConditionOneofCase.ChronicVentricularSystolicDysfunction) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChronicVentricularSystolicDysfunction);
      }
      if (conditionCase_ == ConditionOneofCase.ConsumeMeal) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ConsumeMeal);
      }
      if (conditionCase_ == ConditionOneofCase.Dehydration) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Dehydration);
      }
      if (conditionCase_ == ConditionOneofCase.ImpairedAlveolarExchange) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ImpairedAlveolarExchange);
      }
      if (conditionCase_ == ConditionOneofCase.Pneumonia) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Pneumonia);
      }
      if (conditionCase_ == ConditionOneofCase.PulmonaryFibrosis) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PulmonaryFibrosis);
      }
      if (conditionCase_ == ConditionOneofCase.PulmonaryShunt) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(PulmonaryShunt);
      }
      if (conditionCase_ == ConditionOneofCase.Sepsis) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Sepsis);
      }
      // Adds the encoded size of every unknown field, so a round-tripped message keeps its full
      // length.
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// A null other leaves this instance unchanged. When other's case matches this one, the held
    /// submessage is merged field by field in place. When the cases differ, the getter returns
    /// null, so a fresh empty submessage is set first; that switches the case and discards the
    /// previous kind. When other is None, nothing in the switch runs and this instance keeps its
    /// condition.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AnyPatientConditionData other) {
      if (other == null) {
        return;
      }
      switch (other.ConditionCase) {
        case ConditionOneofCase.AcuteRespiratoryDistressSyndrome:
          // The setter stored the caller's reference without copying it, so merging here mutates
          // that same object wherever else it is referenced.
          if (AcuteRespiratoryDistressSyndrome == null) {
            AcuteRespiratoryDistressSyndrome = new global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeData();
          }
          // Calling the getter again after the null check returns the object just assigned,
          // because the setter moved the case to this kind.
          AcuteRespiratoryDistressSyndrome.MergeFrom(other.AcuteRespiratoryDistressSyndrome);
          break;
        case ConditionOneofCase.ChronicAnemia:
          if (ChronicAnemia == null) {
            ChronicAnemia = new global::pulse.cdm.bind.ChronicAnemiaData();
          }
          ChronicAnemia.MergeFrom(other.ChronicAnemia);
          break;
        case ConditionOneofCase.ChronicObstructivePulmonaryDisease:
          if (ChronicObstructivePulmonaryDisease == null) {
            ChronicObstructivePulmonaryDisease = new global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseData();
          }
          ChronicObstructivePulmonaryDisease.MergeFrom(other.ChronicObstructivePulmonaryDisease);
          break;
        case ConditionOneofCase.ChronicPericardialEffusion:
          if (ChronicPericardialEffusion == null) {
            ChronicPericardialEffusion = new global::pulse.cdm.bind.ChronicPericardialEffusionData();
          }
          ChronicPericardialEffusion.MergeFrom(other.ChronicPericardialEffusion);
          break;
        case ConditionOneofCase.ChronicRenalStenosis:
          if (ChronicRenalStenosis == null) {
            ChronicRenalStenosis = new global::pulse.cdm.bind.ChronicRenalStenosisData();
          }
          ChronicRenalStenosis.MergeFrom(other.ChronicRenalStenosis);
          break;
        case ConditionOneofCase.ChronicVentricularSystolicDysfunction:
          if (ChronicVentricularSystolicDysfunction == null) {
            ChronicVentricularSystolicDysfunction = new global::pulse.cdm.bind.ChronicVentricularSystolicDysfunctionData();
          }
          ChronicVentricularSystolicDysfunction.MergeFrom(other.ChronicVentricularSystolicDysfunction);
          break;
        case ConditionOneofCase.ConsumeMeal:
          if (ConsumeMeal == null) {
            ConsumeMeal = new global::pulse.cdm.bind.ConsumeMealData();
          }
          ConsumeMeal.MergeFrom(other.ConsumeMeal);
          break;
        case ConditionOneofCase.Dehydration:
          if (Dehydration == null) {
            Dehydration = new global::pulse.cdm.bind.DehydrationData();
          }
          Dehydration.MergeFrom(other.Dehydration);
          break;
        case ConditionOneofCase.ImpairedAlveolarExchange:
          if (ImpairedAlveolarExchange == null) {
            ImpairedAlveolarExchange = new global::pulse.cdm.bind.ImpairedAlveolarExchangeData();
          }
          ImpairedAlveolarExchange.MergeFrom(other.ImpairedAlveolarExchange);
          break;
        case ConditionOneofCase.Pneumonia:
          if (Pneumonia == null) {
            Pneumonia = new global::pulse.cdm.bind.PneumoniaData();
          }
          Pneumonia.MergeFrom(other.Pneumonia);
          break;
        case ConditionOneofCase.PulmonaryFibrosis:
          if (PulmonaryFibrosis == null) {
            PulmonaryFibrosis = new global::pulse.cdm.bind.PulmonaryFibrosisData();
          }
          PulmonaryFibrosis.MergeFrom(other.PulmonaryFibrosis);
          break;
        case ConditionOneofCase.PulmonaryShunt:
          if (PulmonaryShunt == null) {
            PulmonaryShunt = new global::pulse.cdm.bind.PulmonaryShuntData();
          }
          PulmonaryShunt.MergeFrom(other.PulmonaryShunt);
          break;
        case ConditionOneofCase.Sepsis:
          if (Sepsis == null) {
            Sepsis = new global::pulse.cdm.bind.SepsisData();
          }
          Sepsis.MergeFrom(other.Sepsis);
          break;
      }

      // Unknown fields from other are added to this instance's set, whether or not a known case
      // was merged.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// This merges rather than replaces. Parsing into a non-empty instance combines the bytes with
    /// what the instance already holds, following the rules in InternalMergeFrom.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }
    /// <summary>
    /// Reads tags until ReadTag returns 0, which marks the end of the input or of the current
    /// length-limited submessage. Repeated occurrences of the same field merge into one submessage,
    /// while a field of a different case replaces the held one. For example, input carrying tag 82
    /// and then tag 106 leaves only Sepsis set.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0)
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      } else {
      // The switch matches the whole tag, field number and wire type together. A known field
      // number arriving with another wire type, such as tag 8 for field 1 as a varint, therefore
      // falls to default like any unlisted tag.
      switch(tag) {
          default:
            // Any unlisted tag, for example 114 for a field 14 (14 << 3 | 2), is stored with its
            // value in _unknownFields instead of failing the parse. InternalWriteTo writes it back
            // out.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A fresh builder is filled with the currently held submessage only when that case is
            // already active, and the wire bytes are then merged over it. Building a new object
            // this way leaves the previously held instance unmodified, unlike
            // MergeFrom(AnyPatientConditionData), which mutates it in place.
            global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeData subBuilder = new global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeData();
            if (conditionCase_ == ConditionOneofCase.AcuteRespiratoryDistressSyndrome) {
              subBuilder.MergeFrom(AcuteRespiratoryDistressSyndrome);
            }
            // ReadMessage reads the length prefix and parses only that many bytes into subBuilder.
            input.ReadMessage(subBuilder);
            // Assigning through the setter switches the case even when a different condition was
            // held before this tag.
            AcuteRespiratoryDistressSyndrome = subBuilder;
            break;
          }
          case 18: {
            global::pulse.cdm.bind.ChronicAnemiaData subBuilder = new global::pulse.cdm.bind.ChronicAnemiaData();
            if (conditionCase_ == ConditionOneofCase.ChronicAnemia) {
              subBuilder.MergeFrom(ChronicAnemia);
            }
            // When the held case is not ChronicAnemia, the builder starts empty, so any earlier
            // condition of another kind is dropped once the setter runs.
            input.ReadMessage(subBuilder);
            ChronicAnemia = subBuilder;
            break;
          }
          case 26: {
            global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseData subBuilder = new global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseData();
            if (conditionCase_ == ConditionOneofCase.ChronicObstructivePulmonaryDisease) {
              subBuilder.MergeFrom(ChronicObstructivePulmonaryDisease);
            }
            input.ReadMessage(subBuilder);
            ChronicObstructivePulmonaryDisease = subBuilder;
            break;
          }
          case 34: {
            global::pulse.cdm.bind.ChronicPericardialEffusionData subBuilder = new global::pulse.cdm.bind.ChronicPericardialEffusionData();
            if (conditionCase_ == ConditionOneofCase.ChronicPericardialEffusion) {
              subBuilder.MergeFrom(ChronicPericardialEffusion);
            }
            input.ReadMessage(subBuilder);
            ChronicPericardialEffusion = subBuilder;
            break;
          }
          case 42: {
            global::pulse.cdm.bind.ChronicRenalStenosisData subBuilder = new global::pulse.cdm.bind.ChronicRenalStenosisData();
            if (conditionCase_ == ConditionOneofCase.ChronicRenalStenosis) {
              subBuilder.MergeFrom(ChronicRenalStenosis);
            }
            input.ReadMessage(subBuilder);
            ChronicRenalStenosis = subBuilder;
            break;
          }
          case 50: {
            global::pulse.cdm.bind.ChronicVentricularSystolicDysfunctionData subBuilder = new global::pulse.cdm.bind.ChronicVentricularSystolicDysfunctionData();
            if (conditionCase_ == ConditionOneofCase.ChronicVentricularSystolicDysfunction) {
              subBuilder.MergeFrom(ChronicVentricularSystolicDysfunction);
            }
            input.ReadMessage(subBuilder);
            ChronicVentricularSystolicDysfunction = subBuilder;
            break;
          }
          // Tag 58 carries field 7. A ConsumeMeal arriving after another condition replaces it
          // instead of merging with it.
          case 58: {
            global::pulse.cdm.bind.ConsumeMealData subBuilder = new global::pulse.cdm.bind.ConsumeMealData();
            if (conditionCase_ == ConditionOneofCase.ConsumeMeal) {
              subBuilder.MergeFrom(ConsumeMeal);
            }
            input.ReadMessage(subBuilder);
            ConsumeMeal = subBuilder;
            break;
          }
          case 66: {
            global::pulse.cdm.bind.DehydrationData subBuilder = new global::pulse.cdm.bind.DehydrationData();
            if (conditionCase_ == ConditionOneofCase.Dehydration) {
              subBuilder.MergeFrom(Dehydration);
            }
            input.ReadMessage(subBuilder);
            Dehydration = subBuilder;
            break;
          }
          case 74: {
            global::pulse.cdm.bind.ImpairedAlveolarExchangeData subBuilder = new global::pulse.cdm.bind.ImpairedAlveolarExchangeData();
            if (conditionCase_ == ConditionOneofCase.ImpairedAlveolarExchange) {
              subBuilder.MergeFrom(ImpairedAlveolarExchange);
            }
            input.ReadMessage(subBuilder);
            ImpairedAlveolarExchange = subBuilder;
            break;
          }
          case 82: {
            global::pulse.cdm.bind.PneumoniaData subBuilder = new global::pulse.cdm.bind.PneumoniaData();
            if (conditionCase_ == ConditionOneofCase.Pneumonia) {
              subBuilder.MergeFrom(Pneumonia);
            }
            input.ReadMessage(subBuilder);
            Pneumonia = subBuilder;
            break;
          }
          case 90: {
            global::pulse.cdm.bind.PulmonaryFibrosisData subBuilder = new global::pulse.cdm.bind.PulmonaryFibrosisData();
            if (conditionCase_ == ConditionOneofCase.PulmonaryFibrosis) {
              subBuilder.MergeFrom(PulmonaryFibrosis);
            }
            input.ReadMessage(subBuilder);
            PulmonaryFibrosis = subBuilder;
            break;
          }
          case 98: {
            global::pulse.cdm.bind.PulmonaryShuntData subBuilder = new global::pulse.cdm.bind.PulmonaryShuntData();
            if (conditionCase_ == ConditionOneofCase.PulmonaryShunt) {
              subBuilder.MergeFrom(PulmonaryShunt);
            }
            input.ReadMessage(subBuilder);
            PulmonaryShunt = subBuilder;
            break;
          }
          // Tag 106 carries field 13, the highest field number this reader knows. Higher field
          // numbers go to default.
          case 106: {
            global::pulse.cdm.bind.SepsisData subBuilder = new global::pulse.cdm.bind.SepsisData();
            if (conditionCase_ == ConditionOneofCase.Sepsis) {
              subBuilder.MergeFrom(Sepsis);
            }
            input.ReadMessage(subBuilder);
            Sepsis = subBuilder;
            break;
          }
        }
      }
    }

  }

  #endregion

}

#endregion Designer generated code
