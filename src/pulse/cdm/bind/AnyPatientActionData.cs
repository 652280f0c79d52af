/*
 * Keeps at most one of 37 patient action messages in a single slot and moves it to and from the
 * protobuf wire format. Every typed property reads or replaces the shared pair action_ and
 * actionCase_, so assigning one action discards whichever was held and assigning null empties the
 * holder. Copying, equality, hashing, sizing, writing and both merge paths branch on actionCase_
 * and touch only the payload it names, plus any unrecognised fields kept from parsing. Writes run
 * from WriteTo into InternalWriteTo, reads run from Parser or MergeFrom(CodedInputStream) into
 * InternalMergeFrom, and CalculateSize must count exactly the bytes InternalWriteTo emits.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {

  /// <summary>AnyPatientAction message</summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed class AnyPatientActionData : pb::IMessage<AnyPatientActionData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// One parser shared by all callers. Its factory hands out a blank instance (case None, no
    /// unknown fields) that parsing then fills through InternalMergeFrom, so input that contains no
    /// known field yields a holder whose ActionCase is None.
    /// </summary>
    private static readonly pb::MessageParser<AnyPatientActionData> _parser = new pb::MessageParser<AnyPatientActionData>(() => new AnyPatientActionData());
    /// <summary>
    /// Collects fields whose tags match no case in InternalMergeFrom, so they can be written back
    /// after the known field and survive a read-then-write round trip. It starts null and stays
    /// null until such a field arrives, which is why hashing, sizing and writing test it for null
    /// before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;

    /// <summary>
    /// Static entry point for parsing; it returns the shared _parser instead of building a new one
    /// on each call.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<AnyPatientActionData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // The metadata is taken from position 0 of the message list in the PatientActionsReflection
      // file descriptor, so this lookup depends on this message being listed first there.
      get { return global::pulse.cdm.bind.PatientActionsReflection.Descriptor.MessageTypes[0]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      // Lets code that holds only an IMessage reference reach the same static metadata as the
      // Descriptor property.
      get { return Descriptor; }
    }

    /// <summary>
    /// Leaves action_ null, actionCase_ None and _unknownFields null, the blank state that the
    /// parser factory and the copy constructor both start from.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AnyPatientActionData() {
    }

    /// <summary>
    /// Deep copy: starts from the blank state, then clones only the payload that other's case
    /// names, along with other's unknown fields, so later edits to the copy's nested message never
    /// show up in other.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AnyPatientActionData(AnyPatientActionData other) : this() {
      // At most one branch runs. For None nothing matches and the copy stays empty. Each branch
      // assigns through a property setter, which also sets actionCase_, so the copy ends on the
      // same case as other without touching the field directly.
      switch (other.ActionCase) {
        case ActionOneofCase.Assessment:
          // Clone instead of plain assignment, so the two holders never share one nested object
          // and mutating one cannot change the other.
          Assessment = other.Assessment.Clone();
          break;
        case ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation:
          AcuteRespiratoryDistressSyndromeExacerbation = other.AcuteRespiratoryDistressSyndromeExacerbation.Clone();
          break;
        case ActionOneofCase.AcuteStress:
          AcuteStress = other.AcuteStress.Clone();
          break;
        case ActionOneofCase.AirwayObstruction:
          AirwayObstruction = other.AirwayObstruction.Clone();
          break;
        case ActionOneofCase.Arrhythmia:
          Arrhythmia = other.Arrhythmia.Clone();
          break;
        case ActionOneofCase.AsthmaAttack:
          AsthmaAttack = other.AsthmaAttack.Clone();
          break;
        case ActionOneofCase.BrainInjury:
          BrainInjury = other.BrainInjury.Clone();
          break;
        case ActionOneofCase.Bronchoconstriction:
          Bronchoconstriction = other.Bronchoconstriction.Clone();
          break;
        case ActionOneofCase.CardiovascularMechanicsModification:
          CardiovascularMechanicsModification = other.CardiovascularMechanicsModification.Clone();
          break;
        case ActionOneofCase.ChestCompression:
          ChestCompression = other.ChestCompression.Clone();
          break;
        case ActionOneofCase.ChestCompressionAutomated:
          ChestCompressionAutomated = other.ChestCompressionAutomated.Clone();
          break;
        case ActionOneofCase.ChestCompressionInstantaneous:
          ChestCompressionInstantaneous = other.ChestCompressionInstantaneous.Clone();
          break;
        case ActionOneofCase.ChestOcclusiveDressing:
          ChestOcclusiveDressing = other.ChestOcclusiveDressing.Clone();
          break;
        case ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation:
          ChronicObstructivePulmonaryDiseaseExacerbation = other.ChronicObstructivePulmonaryDiseaseExacerbation.Clone();
          break;
        case ActionOneofCase.ConsciousRespiration:
          ConsciousRespiration = other.ConsciousRespiration.Clone();
          break;
        case ActionOneofCase.ConsumeNutrients:
          ConsumeNutrients = other.ConsumeNutrients.Clone();
          break;
        case ActionOneofCase.Dyspnea:
          Dyspnea = other.Dyspnea.Clone();
          break;
        case ActionOneofCase.Exercise:
          Exercise = other.Exercise.Clone();
          break;
        case ActionOneofCase.Hemorrhage:
          Hemorrhage = other.Hemorrhage.Clone();
          break;
        case ActionOneofCase.Hemothorax:
          Hemothorax = other.Hemothorax.Clone();
          break;
        case ActionOneofCase.ImpairedAlveolarExchangeExacerbation:
          ImpairedAlveolarExchangeExacerbation = other.ImpairedAlveolarExchangeExacerbation.Clone();
          break;
        case ActionOneofCase.Intubation:
          Intubation = other.Intubation.Clone();
          break;
        case ActionOneofCase.MechanicalVentilation:
          MechanicalVentilation = other.MechanicalVentilation.Clone();
          break;
        case ActionOneofCase.NeedleDecompression:
          NeedleDecompression = other.NeedleDecompression.Clone();
          break;
        case ActionOneofCase.PericardialEffusion:
          PericardialEffusion = other.PericardialEffusion.Clone();
          break;
        case ActionOneofCase.PneumoniaExacerbation:
          PneumoniaExacerbation = other.PneumoniaExacerbation.Clone();
          break;
        case ActionOneofCase.PulmonaryShuntExacerbation:
          PulmonaryShuntExacerbation = other.PulmonaryShuntExacerbation.Clone();
          break;
        case ActionOneofCase.RespiratoryFatigue:
          RespiratoryFatigue = other.RespiratoryFatigue.Clone();
          break;
        case ActionOneofCase.RespiratoryMechanicsConfiguration:
          RespiratoryMechanicsConfiguration = other.RespiratoryMechanicsConfiguration.Clone();
          break;
        case ActionOneofCase.RespiratoryMechanicsModification:
          RespiratoryMechanicsModification = other.RespiratoryMechanicsModification.Clone();
          break;
        case ActionOneofCase.SubstanceBolus:
          SubstanceBolus = other.SubstanceBolus.Clone();
          break;
        case ActionOneofCase.SubstanceCompoundInfusion:
          SubstanceCompoundInfusion = other.SubstanceCompoundInfusion.Clone();
          break;
        case ActionOneofCase.SubstanceInfusion:
          SubstanceInfusion = other.SubstanceInfusion.Clone();
          break;
        case ActionOneofCase.SupplementalOxygen:
          SupplementalOxygen = other.SupplementalOxygen.Clone();
          break;
        case ActionOneofCase.TensionPneumothorax:
          TensionPneumothorax = other.TensionPneumothorax.Clone();
          break;
        case ActionOneofCase.TubeThoracostomy:
          TubeThoracostomy = other.TubeThoracostomy.Clone();
          break;
        case ActionOneofCase.Urinate:
          Urinate = other.Urinate.Clone();
          break;
      }

      // Copies the unrecognised fields too, so writing the copy emits the same trailing bytes as
      // writing other would.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    /// <summary>
    /// Returns a deep copy made by the copy constructor; the result is independent of this
    /// instance.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public AnyPatientActionData Clone() {
      return new AnyPatientActionData(this);
    }

    /// <summary>Field number for the "Assessment" field.</summary>
    public const int AssessmentFieldNumber = 1;
    /// <summary>
    /// Member for field 1 of the action oneof. The getter returns the payload only while
    /// actionCase_ is Assessment and null otherwise, so reading it never throws when another action
    /// is held. The setter writes the shared slot and the case together; assigning null sets None
    /// whatever was active, e.g. Assessment = null while Exercise is held clears Exercise as well.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PatientAssessmentRequestData Assessment {
      // The cast cannot fail: whenever the case is Assessment, action_ was stored by this
      // property's setter and so has this type.
      get { return actionCase_ == ActionOneofCase.Assessment ? (global::pulse.cdm.bind.PatientAssessmentRequestData) action_ : null; }
      set {
        action_ = value;
        // Case and slot change in the same setter so they never disagree; a null value maps to
        // None rather than to an Assessment case with an empty slot.
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Assessment;
      }
    }

    /// <summary>Field number for the "AcuteRespiratoryDistressSyndromeExacerbation" field.</summary>
    public const int AcuteRespiratoryDistressSyndromeExacerbationFieldNumber = 2;
    /// <summary>
    /// Field 2, tag 18 on the wire. Same shared-slot rule as field 1: setting it replaces any held
    /// action, and setting null clears the holder whatever case it was in.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeExacerbationData AcuteRespiratoryDistressSyndromeExacerbation {
      get { return actionCase_ == ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation ? (global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeExacerbationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation;
      }
    }

    /// <summary>Field number for the "AcuteStress" field.</summary>
    public const int AcuteStressFieldNumber = 3;
    /// <summary>
    /// Field 3, tag 26. Its getter yields null unless AcuteStress is the held case, so callers may
    /// test for null instead of reading ActionCase first.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.AcuteStressData AcuteStress {
      get { return actionCase_ == ActionOneofCase.AcuteStress ? (global::pulse.cdm.bind.AcuteStressData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.AcuteStress;
      }
    }

    /// <summary>Field number for the "AirwayObstruction" field.</summary>
    public const int AirwayObstructionFieldNumber = 4;
    /// <summary>
    /// Field 4, tag 34. Reading it while another case is held gives null, never the other payload
    /// cast to the wrong type.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.AirwayObstructionData AirwayObstruction {
      get { return actionCase_ == ActionOneofCase.AirwayObstruction ? (global::pulse.cdm.bind.AirwayObstructionData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.AirwayObstruction;
      }
    }

    /// <summary>Field number for the "Arrhythmia" field.</summary>
    public const int ArrhythmiaFieldNumber = 5;
    /// <summary>
    /// Field 5, tag 42. Assigning a value here while field 4 is held switches the case to
    /// Arrhythmia and drops the field 4 payload from the slot.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ArrhythmiaData Arrhythmia {
      get { return actionCase_ == ActionOneofCase.Arrhythmia ? (global::pulse.cdm.bind.ArrhythmiaData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Arrhythmia;
      }
    }

    /// <summary>Field number for the "AsthmaAttack" field.</summary>
    public const int AsthmaAttackFieldNumber = 6;
    /// <summary>
    /// Field 6; written on the wire under tag 50 and matched under the same number when parsed
    /// back.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.AsthmaAttackData AsthmaAttack {
      get { return actionCase_ == ActionOneofCase.AsthmaAttack ? (global::pulse.cdm.bind.AsthmaAttackData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.AsthmaAttack;
      }
    }

    /// <summary>Field number for the "BrainInjury" field.</summary>
    public const int BrainInjuryFieldNumber = 7;
    /// <summary>
    /// Field 7; tag 58, a single byte on the wire because the field number is below 16.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.BrainInjuryData BrainInjury {
      get { return actionCase_ == ActionOneofCase.BrainInjury ? (global::pulse.cdm.bind.BrainInjuryData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.BrainInjury;
      }
    }

    /// <summary>Field number for the "Bronchoconstriction" field.</summary>
    public const int BronchoconstrictionFieldNumber = 8;
    /// <summary>
    /// Field 8, tag 66; same getter and setter pattern, with null returned for every other held
    /// case.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.BronchoconstrictionData Bronchoconstriction {
      get { return actionCase_ == ActionOneofCase.Bronchoconstriction ? (global::pulse.cdm.bind.BronchoconstrictionData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Bronchoconstriction;
      }
    }

    /// <summary>Field number for the "CardiovascularMechanicsModification" field.</summary>
    public const int CardiovascularMechanicsModificationFieldNumber = 9;
    /// <summary>
    /// Field 9, tag 74. When held, CalculateSize adds one tag byte plus the length-prefixed body
    /// for it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.CardiovascularMechanicsModificationData CardiovascularMechanicsModification {
      get { return actionCase_ == ActionOneofCase.CardiovascularMechanicsModification ? (global::pulse.cdm.bind.CardiovascularMechanicsModificationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.CardiovascularMechanicsModification;
      }
    }

    /// <summary>Field number for the "ChestCompression" field.</summary>
    public const int ChestCompressionFieldNumber = 10;
    /// <summary>
    /// Field 10, tag 82; setting it discards whatever action the holder carried before.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChestCompressionData ChestCompression {
      get { return actionCase_ == ActionOneofCase.ChestCompression ? (global::pulse.cdm.bind.ChestCompressionData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ChestCompression;
      }
    }

    /// <summary>Field number for the "ChestCompressionAutomated" field.</summary>
    public const int ChestCompressionAutomatedFieldNumber = 11;
    /// <summary>
    /// Field 11, tag 90. It is a separate case from ChestCompression and
    /// ChestCompressionInstantaneous, so setting any one of these three drops the other two.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChestCompressionAutomatedData ChestCompressionAutomated {
      get { return actionCase_ == ActionOneofCase.ChestCompressionAutomated ? (global::pulse.cdm.bind.ChestCompressionAutomatedData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ChestCompressionAutomated;
      }
    }

    /// <summary>Field number for the "ChestCompressionInstantaneous" field.</summary>
    public const int ChestCompressionInstantaneousFieldNumber = 12;
    /// <summary>
    /// Field 12, tag 98; null from the getter whenever the held case is a different one.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChestCompressionInstantaneousData ChestCompressionInstantaneous {
      get { return actionCase_ == ActionOneofCase.ChestCompressionInstantaneous ? (global::pulse.cdm.bind.ChestCompressionInstantaneousData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ChestCompressionInstantaneous;
      }
    }

    /// <summary>Field number for the "ChestOcclusiveDressing" field.</summary>
    public const int ChestOcclusiveDressingFieldNumber = 13;
    /// <summary>
    /// Field 13, tag 106; assigning null here resets the holder to None even if another action was
    /// held.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChestOcclusiveDressingData ChestOcclusiveDressing {
      get { return actionCase_ == ActionOneofCase.ChestOcclusiveDressing ? (global::pulse.cdm.bind.ChestOcclusiveDressingData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ChestOcclusiveDressing;
      }
    }

    /// <summary>Field number for the "ChronicObstructivePulmonaryDiseaseExacerbation" field.</summary>
    public const int ChronicObstructivePulmonaryDiseaseExacerbationFieldNumber = 14;
    /// <summary>
    /// Field 14, tag 114; still a one-byte tag on the wire.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseExacerbationData ChronicObstructivePulmonaryDiseaseExacerbation {
      get { return actionCase_ == ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation ? (global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseExacerbationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation;
      }
    }

    /// <summary>Field number for the "ConsciousRespiration" field.</summary>
    public const int ConsciousRespirationFieldNumber = 15;
    /// <summary>
    /// Field 15, the last field whose tag (122) fits in one byte; from field 16 on, every tag in
    /// this type takes two bytes.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ConsciousRespirationData ConsciousRespiration {
      get { return actionCase_ == ActionOneofCase.ConsciousRespiration ? (global::pulse.cdm.bind.ConsciousRespirationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ConsciousRespiration;
      }
    }

    /// <summary>Field number for the "ConsumeNutrients" field.</summary>
    public const int ConsumeNutrientsFieldNumber = 16;
    /// <summary>
    /// Field 16, the first field with a two-byte tag: written as bytes 130 and 1, read back as the
    /// single decoded number 130.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ConsumeNutrientsData ConsumeNutrients {
      get { return actionCase_ == ActionOneofCase.ConsumeNutrients ? (global::pulse.cdm.bind.ConsumeNutrientsData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ConsumeNutrients;
      }
    }

    /// <summary>Field number for the "Dyspnea" field.</summary>
    public const int DyspneaFieldNumber = 17;
    /// <summary>
    /// Field 17; tag value 138, written as bytes 138 and 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.DyspneaData Dyspnea {
      get { return actionCase_ == ActionOneofCase.Dyspnea ? (global::pulse.cdm.bind.DyspneaData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Dyspnea;
      }
    }

    /// <summary>Field number for the "Exercise" field.</summary>
    public const int ExerciseFieldNumber = 18;
    /// <summary>
    /// Field 18; its case value 18 is the number GetHashCode mixes in when this action is held.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ExerciseData Exercise {
      get { return actionCase_ == ActionOneofCase.Exercise ? (global::pulse.cdm.bind.ExerciseData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Exercise;
      }
    }

    /// <summary>Field number for the "Hemorrhage" field.</summary>
    public const int HemorrhageFieldNumber = 19;
    /// <summary>
    /// Field 19; tag value 154, written as bytes 154 and 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.HemorrhageData Hemorrhage {
      get { return actionCase_ == ActionOneofCase.Hemorrhage ? (global::pulse.cdm.bind.HemorrhageData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Hemorrhage;
      }
    }

    /// <summary>Field number for the "Hemothorax" field.</summary>
    public const int HemothoraxFieldNumber = 20;
    /// <summary>
    /// Field 20; tag value 162, two bytes on the wire.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.HemothoraxData Hemothorax {
      get { return actionCase_ == ActionOneofCase.Hemothorax ? (global::pulse.cdm.bind.HemothoraxData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Hemothorax;
      }
    }

    /// <summary>Field number for the "ImpairedAlveolarExchangeExacerbation" field.</summary>
    public const int ImpairedAlveolarExchangeExacerbationFieldNumber = 21;
    /// <summary>
    /// Field 21; tag value 170, two bytes, the first equal to the value itself.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ImpairedAlveolarExchangeExacerbationData ImpairedAlveolarExchangeExacerbation {
      get { return actionCase_ == ActionOneofCase.ImpairedAlveolarExchangeExacerbation ? (global::pulse.cdm.bind.ImpairedAlveolarExchangeExacerbationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.ImpairedAlveolarExchangeExacerbation;
      }
    }

    /// <summary>Field number for the "Intubation" field.</summary>
    public const int IntubationFieldNumber = 22;
    /// <summary>
    /// Field 22; tag value 178. Setting it replaces any other held action in the shared slot.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.IntubationData Intubation {
      get { return actionCase_ == ActionOneofCase.Intubation ? (global::pulse.cdm.bind.IntubationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Intubation;
      }
    }

    /// <summary>Field number for the "MechanicalVentilation" field.</summary>
    public const int MechanicalVentilationFieldNumber = 23;
    /// <summary>
    /// Field 23; tag value 186. The getter returns null unless this is the held case.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.MechanicalVentilationData MechanicalVentilation {
      get { return actionCase_ == ActionOneofCase.MechanicalVentilation ? (global::pulse.cdm.bind.MechanicalVentilationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.MechanicalVentilation;
      }
    }

    /// <summary>Field number for the "NeedleDecompression" field.</summary>
    public const int NeedleDecompressionFieldNumber = 24;
    /// <summary>
    /// Field 24; tag value 194. Null assignment resets the holder to None.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.NeedleDecompressionData NeedleDecompression {
      get { return actionCase_ == ActionOneofCase.NeedleDecompression ? (global::pulse.cdm.bind.NeedleDecompressionData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.NeedleDecompression;
      }
    }

    /// <summary>Field number for the "PericardialEffusion" field.</summary>
    public const int PericardialEffusionFieldNumber = 25;
    /// <summary>
    /// Field 25; tag value 202, written as bytes 202 and 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PericardialEffusionData PericardialEffusion {
      get { return actionCase_ == ActionOneofCase.PericardialEffusion ? (global::pulse.cdm.bind.PericardialEffusionData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.PericardialEffusion;
      }
    }

    /// <summary>Field number for the "PneumoniaExacerbation" field.</summary>
    public const int PneumoniaExacerbationFieldNumber = 26;
    /// <summary>
    /// Field 26; tag value 210, written as bytes 210 and 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PneumoniaExacerbationData PneumoniaExacerbation {
      get { return actionCase_ == ActionOneofCase.PneumoniaExacerbation ? (global::pulse.cdm.bind.PneumoniaExacerbationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.PneumoniaExacerbation;
      }
    }

    /// <summary>Field number for the "PulmonaryShuntExacerbation" field.</summary>
    public const int PulmonaryShuntExacerbationFieldNumber = 27;
    /// <summary>
    /// Field 27; tag value 218, written as bytes 218 and 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.PulmonaryShuntExacerbationData PulmonaryShuntExacerbation {
      get { return actionCase_ == ActionOneofCase.PulmonaryShuntExacerbation ? (global::pulse.cdm.bind.PulmonaryShuntExacerbationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.PulmonaryShuntExacerbation;
      }
    }

    /// <summary>Field number for the "RespiratoryFatigue" field.</summary>
    public const int RespiratoryFatigueFieldNumber = 28;
    /// <summary>
    /// Field 28; tag value 226, written as bytes 226 and 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.RespiratoryFatigueData RespiratoryFatigue {
      get { return actionCase_ == ActionOneofCase.RespiratoryFatigue ? (global::pulse.cdm.bind.RespiratoryFatigueData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.RespiratoryFatigue;
      }
    }

    /// <summary>Field number for the "RespiratoryMechanicsConfiguration" field.</summary>
    public const int RespiratoryMechanicsConfigurationFieldNumber = 29;
    /// <summary>
    /// Field 29, tag 234. A separate case from RespiratoryMechanicsModification (field 30), so
    /// holding one excludes the other.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.RespiratoryMechanicsConfigurationData RespiratoryMechanicsConfiguration {
      get { return actionCase_ == ActionOneofCase.RespiratoryMechanicsConfiguration ? (global::pulse.cdm.bind.RespiratoryMechanicsConfigurationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.RespiratoryMechanicsConfiguration;
      }
    }

    /// <summary>Field number for the "RespiratoryMechanicsModification" field.</summary>
    public const int RespiratoryMechanicsModificationFieldNumber = 30;
    /// <summary>
    /// Field 30; tag value 242, written as bytes 242 and 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.RespiratoryMechanicsModificationData RespiratoryMechanicsModification {
      get { return actionCase_ == ActionOneofCase.RespiratoryMechanicsModification ? (global::pulse.cdm.bind.RespiratoryMechanicsModificationData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.RespiratoryMechanicsModification;
      }
    }

    /// <summary>Field number for the "SubstanceBolus" field.</summary>
    public const int SubstanceBolusFieldNumber = 31;
    /// <summary>
    /// Field 31, the last field whose tag (250) has a second byte of 1.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.SubstanceBolusData SubstanceBolus {
      get { return actionCase_ == ActionOneofCase.SubstanceBolus ? (global::pulse.cdm.bind.SubstanceBolusData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.SubstanceBolus;
      }
    }

    /// <summary>Field number for the "SubstanceCompoundInfusion" field.</summary>
    public const int SubstanceCompoundInfusionFieldNumber = 32;
    /// <summary>
    /// Field 32; its tag 258 passes 256, so the second varint byte becomes 2 and the bytes are 130,
    /// 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.SubstanceCompoundInfusionData SubstanceCompoundInfusion {
      get { return actionCase_ == ActionOneofCase.SubstanceCompoundInfusion ? (global::pulse.cdm.bind.SubstanceCompoundInfusionData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.SubstanceCompoundInfusion;
      }
    }

    /// <summary>Field number for the "SubstanceInfusion" field.</summary>
    public const int SubstanceInfusionFieldNumber = 33;
    /// <summary>
    /// Field 33; tag value 266, written as bytes 138 and 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.SubstanceInfusionData SubstanceInfusion {
      get { return actionCase_ == ActionOneofCase.SubstanceInfusion ? (global::pulse.cdm.bind.SubstanceInfusionData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.SubstanceInfusion;
      }
    }

    /// <summary>Field number for the "SupplementalOxygen" field.</summary>
    public const int SupplementalOxygenFieldNumber = 34;
    /// <summary>
    /// Field 34; tag value 274, written as bytes 146 and 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.SupplementalOxygenData SupplementalOxygen {
      get { return actionCase_ == ActionOneofCase.SupplementalOxygen ? (global::pulse.cdm.bind.SupplementalOxygenData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.SupplementalOxygen;
      }
    }

    /// <summary>Field number for the "TensionPneumothorax" field.</summary>
    public const int TensionPneumothoraxFieldNumber = 35;
    /// <summary>
    /// Field 35; tag value 282, written as bytes 154 and 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.TensionPneumothoraxData TensionPneumothorax {
      get { return actionCase_ == ActionOneofCase.TensionPneumothorax ? (global::pulse.cdm.bind.TensionPneumothoraxData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.TensionPneumothorax;
      }
    }

    /// <summary>Field number for the "TubeThoracostomy" field.</summary>
    public const int TubeThoracostomyFieldNumber = 36;
    /// <summary>
    /// Field 36; tag value 290, written as bytes 162 and 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.TubeThoracostomyData TubeThoracostomy {
      get { return actionCase_ == ActionOneofCase.TubeThoracostomy ? (global::pulse.cdm.bind.TubeThoracostomyData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.TubeThoracostomy;
      }
    }

    /// <summary>Field number for the "Urinate" field.</summary>
    public const int UrinateFieldNumber = 37;
    /// <summary>
    /// Field 37, the highest field number in this type; tag value 298, written as bytes 170 and 2.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.UrinateData Urinate {
      get { return actionCase_ == ActionOneofCase.Urinate ? (global::pulse.cdm.bind.UrinateData) action_ : null; }
      set {
        action_ = value;
        actionCase_ = value == null ? ActionOneofCase.None : ActionOneofCase.Urinate;
      }
    }

    /// <summary>
    /// Single storage slot shared by all 37 properties. Its runtime type matches actionCase_
    /// because only the property setters and ClearAction write it, and each sets both together.
    /// </summary>
    private object action_;
    /// <summary>Enum of possible cases for the "action" oneof.</summary>
    public enum ActionOneofCase {
      /// <summary>
      /// Zero, which is also the default of actionCase_, so a new holder, one cleared by
      /// ClearAction and one given null through any setter all report None.
      /// </summary>
      None = 0,
      /// <summary>
      /// Each case value equals its field number (Assessment is 1, as is AssessmentFieldNumber), so
      /// the integer that GetHashCode mixes in is the field number of the held action.
      /// </summary>
      Assessment = 1,
      AcuteRespiratoryDistressSyndromeExacerbation = 2,
      AcuteStress = 3,
      AirwayObstruction = 4,
      Arrhythmia = 5,
      AsthmaAttack = 6,
      BrainInjury = 7,
      Bronchoconstriction = 8,
      CardiovascularMechanicsModification = 9,
      ChestCompression = 10,
      ChestCompressionAutomated = 11,
      ChestCompressionInstantaneous = 12,
      ChestOcclusiveDressing = 13,
      ChronicObstructivePulmonaryDiseaseExacerbation = 14,
      ConsciousRespiration = 15,
      ConsumeNutrients = 16,
      Dyspnea = 17,
      Exercise = 18,
      Hemorrhage = 19,
      Hemothorax = 20,
      ImpairedAlveolarExchangeExacerbation = 21,
      Intubation = 22,
      MechanicalVentilation = 23,
      NeedleDecompression = 24,
      PericardialEffusion = 25,
      PneumoniaExacerbation = 26,
      PulmonaryShuntExacerbation = 27,
      RespiratoryFatigue = 28,
      RespiratoryMechanicsConfiguration = 29,
      RespiratoryMechanicsModification = 30,
      SubstanceBolus = 31,
      SubstanceCompoundInfusion = 32,
      SubstanceInfusion = 33,
      SupplementalOxygen = 34,
      TensionPneumothorax = 35,
      TubeThoracostomy = 36,
      /// <summary>
      /// Closes the list at 37. A case added to this enum needs its own branch in every switch and
      /// if-chain in this type, or it would be skipped in copying, hashing, sizing, writing and
      /// merging.
      /// </summary>
      Urinate = 37,
    }
    /// <summary>
    /// The discriminator every branching method reads; it starts at None and changes only through
    /// the setters and ClearAction.
    /// </summary>
    private ActionOneofCase actionCase_ = ActionOneofCase.None;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ActionOneofCase ActionCase {
      // Read-only to callers, who can switch on it before reading the one property that is
      // non-null.
      get { return actionCase_; }
    }

    /// <summary>
    /// Resets the holder to None and drops the payload reference in one step; unknown fields are
    /// left as they are.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void ClearAction() {
      actionCase_ = ActionOneofCase.None;
      action_ = null;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      // The as cast yields null for objects of other types and for null, which the typed overload
      // reports as unequal.
      return Equals(other as AnyPatientActionData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(AnyPatientActionData other) {
      // A null argument is never equal, not even to an empty holder.
      if (ReferenceEquals(other, null)) {
        return false;
      }
      // Same instance means equal without comparing any field.
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Comparing all 37 properties works although at most one is set: getters return null for
      // cases not held and object.Equals counts two nulls as equal, so only held payloads are
      // compared by value. If the holders carry different cases, one side of the first differing
      // check is null and the method returns false there.
      if (!object.Equals(Assessment, other.Assessment)) return false;
      if (!object.Equals(AcuteRespiratoryDistressSyndromeExacerbation, other.AcuteRespiratoryDistressSyndromeExacerbation)) return false;
      if (!object.Equals(AcuteStress, other.AcuteStress)) return false;
      if (!object.Equals(AirwayObstruction, other.AirwayObstruction)) return false;
      if (!object.Equals(Arrhythmia, other.Arrhythmia)) return false;
      if (!object.Equals(AsthmaAttack, other.AsthmaAttack)) return false;
      if (!object.Equals(BrainInjury, other.BrainInjury)) return false;
      if (!object.Equals(Bronchoconstriction, other.Bronchoconstriction)) return false;
      if (!object.Equals(CardiovascularMechanicsModification, other.CardiovascularMechanicsModification)) return false;
      if (!object.Equals(ChestCompression, other.ChestCompression)) return false;
      if (!object.Equals(ChestCompressionAutomated, other.ChestCompressionAutomated)) return false;
      if (!object.Equals(ChestCompressionInstantaneous, other.ChestCompressionInstantaneous)) return false;
      if (!object.Equals(ChestOcclusiveDressing, other.ChestOcclusiveDressing)) return false;
      if (!object.Equals(ChronicObstructivePulmonaryDiseaseExacerbation, other.ChronicObstructivePulmonaryDiseaseExacerbation)) return false;
      if (!object.Equals(ConsciousRespiration, other.ConsciousRespiration)) return false;
      if (!object.Equals(ConsumeNutrients, other.ConsumeNutrients)) return false;
      if (!object.Equals(Dyspnea, other.Dyspnea)) return false;
      if (!object.Equals(Exercise, other.Exercise)) return false;
      if (!object.Equals(Hemorrhage, other.Hemorrhage)) return false;
      if (!object.Equals(Hemothorax, other.Hemothorax)) return false;
      if (!object.Equals(ImpairedAlveolarExchangeExacerbation, other.ImpairedAlveolarExchangeExacerbation)) return false;
      if (!object.Equals(Intubation, other.Intubation)) return false;
      if (!object.Equals(MechanicalVentilation, other.MechanicalVentilation)) return false;
      if (!object.Equals(NeedleDecompression, other.NeedleDecompression)) return false;
      if (!object.Equals(PericardialEffusion, other.PericardialEffusion)) return false;
      if (!object.Equals(PneumoniaExacerbation, other.PneumoniaExacerbation)) return false;
      if (!object.Equals(PulmonaryShuntExacerbation, other.PulmonaryShuntExacerbation)) return false;
      if (!object.Equals(RespiratoryFatigue, other.RespiratoryFatigue)) return false;
      if (!object.Equals(RespiratoryMechanicsConfiguration, other.RespiratoryMechanicsConfiguration)) return false;
      if (!object.Equals(RespiratoryMechanicsModification, other.RespiratoryMechanicsModification)) return false;
      if (!object.Equals(SubstanceBolus, other.SubstanceBolus)) return false;
      if (!object.Equals(SubstanceCompoundInfusion, other.SubstanceCompoundInfusion)) return false;
      if (!object.Equals(SubstanceInfusion, other.SubstanceInfusion)) return false;
      if (!object.Equals(SupplementalOxygen, other.SupplementalOxygen)) return false;
      if (!object.Equals(TensionPneumothorax, other.TensionPneumothorax)) return false;
      if (!object.Equals(TubeThoracostomy, other.TubeThoracostomy)) return false;
      if (!object.Equals(Urinate, other.Urinate)) return false;
      // Both holders must also report the same case; with both in None every check above passes
      // and this one does too, leaving the unknown fields to decide.
      if (ActionCase != other.ActionCase) return false;
      // Unknown fields count as well: equal actions with different unrecognised bytes are unequal.
      // The static two-argument Equals handles either side being null.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starting value 1: an empty holder with no unknown fields hashes to 1 ^ 0 = 1.
      int hash = 1;
      // At most one of these lines contributes, since actionCase_ holds a single value; equal
      // payloads give equal hashes, which keeps this consistent with Equals.
      if (actionCase_ == ActionOneofCase.Assessment) hash ^= Assessment.GetHashCode();
      if (actionCase_ == ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation) hash ^= AcuteRespiratoryDistressSyndromeExacerbation.GetHashCode();
      if (actionCase_ == ActionOneofCase.AcuteStress) hash ^= AcuteStress.GetHashCode();
      if (actionCase_ == ActionOneofCase.AirwayObstruction) hash ^= AirwayObstruction.GetHashCode();
      if (actionCase_ == ActionOneofCase.Arrhythmia) hash ^= Arrhythmia.GetHashCode();
      if (actionCase_ == ActionOneofCase.AsthmaAttack) hash ^= AsthmaAttack.GetHashCode();
      if (actionCase_ == ActionOneofCase.BrainInjury) hash ^= BrainInjury.GetHashCode();
      if (actionCase_ == ActionOneofCase.Bronchoconstriction) hash ^= Bronchoconstriction.GetHashCode();
      if (actionCase_ == ActionOneofCase.CardiovascularMechanicsModification) hash ^= CardiovascularMechanicsModification.GetHashCode();
      if (actionCase_ == ActionOneofCase.ChestCompression) hash ^= ChestCompression.GetHashCode();
      if (actionCase_ == ActionOneofCase.ChestCompressionAutomated) hash ^= ChestCompressionAutomated.GetHashCode();
      if (actionCase_ == ActionOneofCase.ChestCompressionInstantaneous) hash ^= ChestCompressionInstantaneous.GetHashCode();
      if (actionCase_ == ActionOneofCase.ChestOcclusiveDressing) hash ^= ChestOcclusiveDressing.GetHashCode();
      if (actionCase_ == ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation) hash ^= ChronicObstructivePulmonaryDiseaseExacerbation.GetHashCode();
      if (actionCase_ == ActionOneofCase.ConsciousRespiration) hash ^= ConsciousRespiration.GetHashCode();
      if (actionCase_ == ActionOneofCase.ConsumeNutrients) hash ^= ConsumeNutrients.GetHashCode();
      if (actionCase_ == ActionOneofCase.Dyspnea) hash ^= Dyspnea.GetHashCode();
      if (actionCase_ == ActionOneofCase.Exercise) hash ^= Exercise.GetHashCode();
      if (actionCase_ == ActionOneofCase.Hemorrhage) hash ^= Hemorrhage.GetHashCode();
      if (actionCase_ == ActionOneofCase.Hemothorax) hash ^= Hemothorax.GetHashCode();
      if (actionCase_ == ActionOneofCase.ImpairedAlveolarExchangeExacerbation) hash ^= ImpairedAlveolarExchangeExacerbation.GetHashCode();
      if (actionCase_ == ActionOneofCase.Intubation) hash ^= Intubation.GetHashCode();
      if (actionCase_ == ActionOneofCase.MechanicalVentilation) hash ^= MechanicalVentilation.GetHashCode();
      if (actionCase_ == ActionOneofCase.NeedleDecompression) hash ^= NeedleDecompression.GetHashCode();
      if (actionCase_ == ActionOneofCase.PericardialEffusion) hash ^= PericardialEffusion.GetHashCode();
      if (actionCase_ == ActionOneofCase.PneumoniaExacerbation) hash ^= PneumoniaExacerbation.GetHashCode();
      if (actionCase_ == ActionOneofCase.PulmonaryShuntExacerbation) hash ^= PulmonaryShuntExacerbation.GetHashCode();
      if (actionCase_ == ActionOneofCase.RespiratoryFatigue) hash ^= RespiratoryFatigue.GetHashCode();
      if (actionCase_ == ActionOneofCase.RespiratoryMechanicsConfiguration) hash ^= RespiratoryMechanicsConfiguration.GetHashCode();
      if (actionCase_ == ActionOneofCase.RespiratoryMechanicsModification) hash ^= RespiratoryMechanicsModification.GetHashCode();
      if (actionCase_ == ActionOneofCase.SubstanceBolus) hash ^= SubstanceBolus.GetHashCode();
      if (actionCase_ == ActionOneofCase.SubstanceCompoundInfusion) hash ^= SubstanceCompoundInfusion.GetHashCode();
      if (actionCase_ == ActionOneofCase.SubstanceInfusion) hash ^= SubstanceInfusion.GetHashCode();
      if (actionCase_ == ActionOneofCase.SupplementalOxygen) hash ^= SupplementalOxygen.GetHashCode();
      if (actionCase_ == ActionOneofCase.TensionPneumothorax) hash ^= TensionPneumothorax.GetHashCode();
      if (actionCase_ == ActionOneofCase.TubeThoracostomy) hash ^= TubeThoracostomy.GetHashCode();
      if (actionCase_ == ActionOneofCase.Urinate) hash ^= Urinate.GetHashCode();
      // Mixes in the case number; e.g. with Exercise held and no unknown fields, hash = 1 ^
      // Exercise.GetHashCode() ^ 18.
      hash ^= (int) actionCase_;
      // Unknown fields enter the hash only when present, matching their part in Equals.
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message through the library's diagnostic JSON formatter; the DebuggerDisplay
      // attribute on the class shows this string in the debugger.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // Hands the stream to WriteRawMessage, which reaches InternalWriteTo below through the
      // IBufferMessage interface.
      output.WriteRawMessage(this);
    }

    /// <summary>
    /// Emits the held payload as a tag followed by WriteMessage's length prefix and body, then any
    /// unknown fields. A holder in None writes only its unknown fields, and nothing at all if it
    /// has none.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      if (actionCase_ == ActionOneofCase.Assessment) {
        // A tag is (field << 3) | wire type, with wire type 2 meaning length-delimited; field 1
        // gives 8 + 2 = 10, one byte because it is below 128.
        output.WriteRawTag(10);
        // WriteMessage writes the body's length as a varint and then the body itself.
        output.WriteMessage(Assessment);
      }
      if (actionCase_ == ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation) {
        // Field 2: (2 << 3) | 2 = 18.
        output.WriteRawTag(18);
        output.WriteMessage(AcuteRespiratoryDistressSyndromeExacerbation);
      }
      if (actionCase_ == ActionOneofCase.AcuteStress) {
        // Field 3: (3 << 3) | 2 = 26.
        output.WriteRawTag(26);
        output.WriteMessage(AcuteStress);
      }
      if (actionCase_ == ActionOneofCase.AirwayObstruction) {
        // Field 4: (4 << 3) | 2 = 34.
        output.WriteRawTag(34);
        output.WriteMessage(AirwayObstruction);
      }
      if (actionCase_ == ActionOneofCase.Arrhythmia) {
        // Field 5: (5 << 3) | 2 = 42.
        output.WriteRawTag(42);
        output.WriteMessage(Arrhythmia);
      }
      if (actionCase_ == ActionOneofCase.AsthmaAttack) {
        // Field 6: (6 << 3) | 2 = 50.
        output.WriteRawTag(50);
        output.WriteMessage(AsthmaAttack);
      }
      if (actionCase_ == ActionOneofCase.BrainInjury) {
        // Field 7: (7 << 3) | 2 = 58.
        output.WriteRawTag(58);
        output.WriteMessage(BrainInjury);
      }
      if (actionCase_ == ActionOneofCase.Bronchoconstriction) {
        // Field 8: (8 << 3) | 2 = 66.
        output.WriteRawTag(66);
        output.WriteMessage(Bronchoconstriction);
      }
      if (actionCase_ == ActionOneofCase.CardiovascularMechanicsModification) {
        // Field 9: (9 << 3) | 2 = 74.
        output.WriteRawTag(74);
        output.WriteMessage(CardiovascularMechanicsModification);
      }
      if (actionCase_ == ActionOneofCase.ChestCompression) {
        // Field 10: (10 << 3) | 2 = 82.
        output.WriteRawTag(82);
        output.WriteMessage(ChestCompression);
      }
      if (actionCase_ == ActionOneofCase.ChestCompressionAutomated) {
        // Field 11: (11 << 3) | 2 = 90.
        output.WriteRawTag(90);
        output.WriteMessage(ChestCompressionAutomated);
      }
      if (actionCase_ == ActionOneofCase.ChestCompressionInstantaneous) {
        // Field 12: (12 << 3) | 2 = 98.
        output.WriteRawTag(98);
        output.WriteMessage(ChestCompressionInstantaneous);
      }
      if (actionCase_ == ActionOneofCase.ChestOcclusiveDressing) {
        // Field 13: (13 << 3) | 2 = 106.
        output.WriteRawTag(106);
        output.WriteMessage(ChestOcclusiveDressing);
      }
      if (actionCase_ == ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation) {
        // Field 14: (14 << 3) | 2 = 114.
        output.WriteRawTag(114);
        output.WriteMessage(ChronicObstructivePulmonaryDiseaseExacerbation);
      }
      if (actionCase_ == ActionOneofCase.ConsciousRespiration) {
        // Field 15: (15 << 3) | 2 = 122, the largest tag here that fits in one byte.
        output.WriteRawTag(122);
        output.WriteMessage(ConsciousRespiration);
      }
      if (actionCase_ == ActionOneofCase.ConsumeNutrients) {
        // Field 16 gives 130, above 127, so it is varint-encoded in two bytes: the low seven bits
        // (2) plus the continuation bit make 130, then 130 >> 7 = 1. For any tag from 128 to 255
        // the first byte equals the tag value itself.
        output.WriteRawTag(130, 1);
        output.WriteMessage(ConsumeNutrients);
      }
      if (actionCase_ == ActionOneofCase.Dyspnea) {
        // Field 17: 138, so bytes 138 and 1.
        output.WriteRawTag(138, 1);
        output.WriteMessage(Dyspnea);
      }
      if (actionCase_ == ActionOneofCase.Exercise) {
        // Field 18: 146, so bytes 146 and 1.
        output.WriteRawTag(146, 1);
        output.WriteMessage(Exercise);
      }
      if (actionCase_ == ActionOneofCase.Hemorrhage) {
        // Field 19: 154, so bytes 154 and 1.
        output.WriteRawTag(154, 1);
        output.WriteMessage(Hemorrhage);
      }
      if (actionCase_ == ActionOneofCase.Hemothorax) {
        // Field 20: 162, so bytes 162 and 1.
        output.WriteRawTag(162, 1);
        output.WriteMessage(Hemothorax);
      }
      if (actionCase_ == ActionOneofCase.ImpairedAlveolarExchangeExacerbation) {
        // Field 21: 170, so bytes 170 and 1.
        output.WriteRawTag(170, 1);
        output.WriteMessage(ImpairedAlveolarExchangeExacerbation);
      }
      if (actionCase_ == ActionOneofCase.Intubation) {
        // Field 22: 178, so bytes 178 and 1.
        output.WriteRawTag(178, 1);
        output.WriteMessage(Intubation);
      }
      if (actionCase_ == ActionOneofCase.MechanicalVentilation) {
        // Field 23: 186, so bytes 186 and 1.
        output.WriteRawTag(186, 1);
        output.WriteMessage(MechanicalVentilation);
      }
      if (actionCase_ == ActionOneofCase.NeedleDecompression) {
        // Field 24: 194, so bytes 194 and 1.
        output.WriteRawTag(194, 1);
        output.WriteMessage(NeedleDecompression);
      }
      if (actionCase_ == ActionOneofCase.PericardialEffusion) {
        // Field 25: 202, so bytes 202 and 1.
        output.WriteRawTag(202, 1);
        output.WriteMessage(PericardialEffusion);
      }
      if (actionCase_ == ActionOneofCase.PneumoniaExacerbation) {
        // Field 26: 210, so bytes 210 and 1.
        output.WriteRawTag(210, 1);
        output.WriteMessage(PneumoniaExacerbation);
      }
      if (actionCase_ == ActionOneofCase.PulmonaryShuntExacerbation) {
        // Field 27: 218, so bytes 218 and 1.
        output.WriteRawTag(218, 1);
        output.WriteMessage(PulmonaryShuntExacerbation);
      }
      if (actionCase_ == ActionOneofCase.RespiratoryFatigue) {
        // Field 28: 226, so bytes 226 and 1.
        output.WriteRawTag(226, 1);
        output.WriteMessage(RespiratoryFatigue);
      }
      if (actionCase_ == ActionOneofCase.RespiratoryMechanicsConfiguration) {
        // Field 29: 234, so bytes 234 and 1.
        output.WriteRawTag(234, 1);
        output.WriteMessage(RespiratoryMechanicsConfiguration);
      }
      if (actionCase_ == ActionOneofCase.RespiratoryMechanicsModification) {
        // Field 30: 242, so bytes 242 and 1.
        output.WriteRawTag(242, 1);
        output.WriteMessage(RespiratoryMechanicsModification);
      }
      if (actionCase_ == ActionOneofCase.SubstanceBolus) {
        // Field 31: 250, so bytes 250 and 1, the last tag below 256.
        output.WriteRawTag(250, 1);
        output.WriteMessage(SubstanceBolus);
      }
      if (actionCase_ == ActionOneofCase.SubstanceCompoundInfusion) {
        // Field 32 gives 258: the low seven bits are 2, plus the continuation bit that is 130, and
        // 258 >> 7 = 2, so the bytes are 130, 2, sharing the first byte with field 16 and
        // differing in the second.
        output.WriteRawTag(130, 2);
        output.WriteMessage(SubstanceCompoundInfusion);
      }
      if (actionCase_ == ActionOneofCase.SubstanceInfusion) {
        // Field 33: 266 has low seven bits 10, so bytes 138 and 2.
        output.WriteRawTag(138, 2);
        output.WriteMessage(SubstanceInfusion);
      }
      if (actionCase_ == ActionOneofCase.SupplementalOxygen) {
        // Field 34: 274 has low seven bits 18, so bytes 146 and 2.
        output.WriteRawTag(146, 2);
        output.WriteMessage(SupplementalOxygen);
      }
      if (actionCase_ == ActionOneofCase.TensionPneumothorax) {
        // Field 35: 282 has low seven bits 26, so bytes 154 and 2.
        output.WriteRawTag(154, 2);
        output.WriteMessage(TensionPneumothorax);
      }
      if (actionCase_ == ActionOneofCase.TubeThoracostomy) {
        // Field 36: 290 has low seven bits 34, so bytes 162 and 2.
        output.WriteRawTag(162, 2);
        output.WriteMessage(TubeThoracostomy);
      }
      if (actionCase_ == ActionOneofCase.Urinate) {
        // Field 37: 298 has low seven bits 42, so bytes 170 and 2.
        output.WriteRawTag(170, 2);
        output.WriteMessage(Urinate);
      }
      // Unknown fields go last, after the known field, so a parse and rewrite keeps them in the
      // output.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    /// <summary>
    /// Returns the byte count InternalWriteTo will produce; enclosing messages use it for length
    /// prefixes, so the two must change together. For a held Exercise whose body is 5 bytes: 2 tag
    /// bytes + 1 length byte + 5 = 8.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (actionCase_ == ActionOneofCase.Assessment) {
        // The 1 is the tag width for fields 1 to 15, whose tags 10 to 122 fit in one varint byte;
        // ComputeMessageSize adds the length varint and the body.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Assessment);
      }
      if (actionCase_ == ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AcuteRespiratoryDistressSyndromeExacerbation);
      }
      if (actionCase_ == ActionOneofCase.AcuteStress) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AcuteStress);
      }
      if (actionCase_ == ActionOneofCase.AirwayObstruction) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AirwayObstruction);
      }
      if (actionCase_ == ActionOneofCase.Arrhythmia) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Arrhythmia);
      }
      if (actionCase_ == ActionOneofCase.AsthmaAttack) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(AsthmaAttack);
      }
      if (actionCase_ == ActionOneofCase.BrainInjury) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(BrainInjury);
      }
      if (actionCase_ == ActionOneofCase.Bronchoconstriction) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Bronchoconstriction);
      }
      if (actionCase_ == ActionOneofCase.CardiovascularMechanicsModification) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CardiovascularMechanicsModification);
      }
      if (actionCase_ == ActionOneofCase.ChestCompression) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChestCompression);
      }
      if (actionCase_ == ActionOneofCase.ChestCompressionAutomated) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChestCompressionAutomated);
      }
      if (actionCase_ == ActionOneofCase.ChestCompressionInstantaneous) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChestCompressionInstantaneous);
      }
      if (actionCase_ == ActionOneofCase.ChestOcclusiveDressing) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChestOcclusiveDressing);
      }
      if (actionCase_ == ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ChronicObstructivePulmonaryDiseaseExacerbation);
      }
      if (actionCase_ == ActionOneofCase.ConsciousRespiration) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(ConsciousRespiration);
      }
      if (actionCase_ == ActionOneofCase.ConsumeNutrients) {
        // From field 16 the tag needs two bytes, and would stay at two up to field 2047, whose tag
        // 16378 is still below 16384.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ConsumeNutrients);
      }
      if (actionCase_ == ActionOneofCase.Dyspnea) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Dyspnea);
      }
      if (actionCase_ == ActionOneofCase.Exercise) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Exercise);
      }
      if (actionCase_ == ActionOneofCase.Hemorrhage) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Hemorrhage);
      }
      if (actionCase_ == ActionOneofCase.Hemothorax) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Hemothorax);
      }
      if (actionCase_ == ActionOneofCase.ImpairedAlveolarExchangeExacerbation) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(ImpairedAlveolarExchangeExacerbation);
      }
      if (actionCase_ == ActionOneofCase.Intubation) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Intubation);
      }
      if (actionCase_ == ActionOneofCase.MechanicalVentilation) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(MechanicalVentilation);
      }
      if (actionCase_ == ActionOneofCase.NeedleDecompression) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(NeedleDecompression);
      }
      if (actionCase_ == ActionOneofCase.PericardialEffusion) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(PericardialEffusion);
      }
      if (actionCase_ == ActionOneofCase.PneumoniaExacerbation) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(PneumoniaExacerbation);
      }
      if (actionCase_ == ActionOneofCase.PulmonaryShuntExacerbation) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(PulmonaryShuntExacerbation);
      }
      if (actionCase_ == ActionOneofCase.RespiratoryFatigue) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(RespiratoryFatigue);
      }
      if (actionCase_ == ActionOneofCase.RespiratoryMechanicsConfiguration) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(RespiratoryMechanicsConfiguration);
      }
      if (actionCase_ == ActionOneofCase.RespiratoryMechanicsModification) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(RespiratoryMechanicsModification);
      }
      if (actionCase_ == ActionOneofCase.SubstanceBolus) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(SubstanceBolus);
      }
      if (actionCase_ == ActionOneofCase.SubstanceCompoundInfusion) {
        // Field 32's tag 258 also takes two bytes (130, 2), so the same 2 applies through field
        // 37.
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(SubstanceCompoundInfusion);
      }
      if (actionCase_ == ActionOneofCase.SubstanceInfusion) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(SubstanceInfusion);
      }
      if (actionCase_ == ActionOneofCase.SupplementalOxygen) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(SupplementalOxygen);
      }
      if (actionCase_ == ActionOneofCase.TensionPneumothorax) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(TensionPneumothorax);
      }
      if (actionCase_ == ActionOneofCase.TubeThoracostomy) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(TubeThoracostomy);
      }
      if (actionCase_ == ActionOneofCase.Urinate) {
        size += 2 + pb::CodedOutputStream.ComputeMessageSize(Urinate);
      }
      if (_unknownFields != null) {
        // Unknown fields add their own encoded size, matching the bytes written after the known
        // field.
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    /// <summary>
    /// Merges instead of replacing. With the same case held, other's fields are layered onto the
    /// existing payload. With a different case held, the getter gives null, a new empty payload is
    /// assigned (discarding the old case) and other's payload is merged into it. A source in None
    /// leaves the action untouched; unknown fields are merged whenever other is non-null.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(AnyPatientActionData other) {
      // A null source is ignored rather than rejected.
      if (other == null) {
        return;
      }
      switch (other.ActionCase) {
        case ActionOneofCase.Assessment:
          // This null test also catches a different held case, since the getter returns null
          // whenever Assessment is not the current case.
          if (Assessment == null) {
            Assessment = new global::pulse.cdm.bind.PatientAssessmentRequestData();
          }
          // The payload's own MergeFrom decides how its fields combine with what is already there.
          Assessment.MergeFrom(other.Assessment);
          break;
        case ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation:
          if (AcuteRespiratoryDistressSyndromeExacerbation == null) {
            AcuteRespiratoryDistressSyndromeExacerbation = new global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeExacerbationData();
          }
          AcuteRespiratoryDistressSyndromeExacerbation.MergeFrom(other.AcuteRespiratoryDistressSyndromeExacerbation);
          break;
        case ActionOneofCase.AcuteStress:
          if (AcuteStress == null) {
            AcuteStress = new global::pulse.cdm.bind.AcuteStressData();
          }
          AcuteStress.MergeFrom(other.AcuteStress);
          break;
        case ActionOneofCase.AirwayObstruction:
          if (AirwayObstruction == null) {
            AirwayObstruction = new global::pulse.cdm.bind.AirwayObstructionData();
          }
          AirwayObstruction.MergeFrom(other.AirwayObstruction);
          break;
        case ActionOneofCase.Arrhythmia:
          if (Arrhythmia == null) {
            Arrhythmia = new global::pulse.cdm.bind.ArrhythmiaData();
          }
          Arrhythmia.MergeFrom(other.Arrhythmia);
          break;
        case ActionOneofCase.AsthmaAttack:
          if (AsthmaAttack == null) {
            AsthmaAttack = new global::pulse.cdm.bind.AsthmaAttackData();
          }
          AsthmaAttack.MergeFrom(other.AsthmaAttack);
          break;
        case ActionOneofCase.BrainInjury:
          if (BrainInjury == null) {
            BrainInjury = new global::pulse.cdm.bind.BrainInjuryData();
          }
          BrainInjury.MergeFrom(other.BrainInjury);
          break;
        case ActionOneofCase.Bronchoconstriction:
          if (Bronchoconstriction == null) {
            Bronchoconstriction = new global::pulse.cdm.bind.BronchoconstrictionData();
          }
          Bronchoconstriction.MergeFrom(other.Bronchoconstriction);
          break;
        case ActionOneofCase.CardiovascularMechanicsModification:
          if (CardiovascularMechanicsModification == null) {
            CardiovascularMechanicsModification = new global::pulse.cdm.bind.CardiovascularMechanicsModificationData();
          }
          CardiovascularMechanicsModification.MergeFrom(other.CardiovascularMechanicsModification);
          break;
        case ActionOneofCase.ChestCompression:
          if (ChestCompression == null) {
            ChestCompression = new global::pulse.cdm.bind.ChestCompressionData();
          }
          ChestCompression.MergeFrom(other.ChestCompression);
          break;
        case ActionOneofCase.ChestCompressionAutomated:
          if (ChestCompressionAutomated == null) {
            ChestCompressionAutomated = new global::pulse.cdm.bind.ChestCompressionAutomatedData();
          }
          ChestCompressionAutomated.MergeFrom(other.ChestCompressionAutomated);
          break;
        case ActionOneofCase.ChestCompressionInstantaneous:
          if (ChestCompressionInstantaneous == null) {
            ChestCompressionInstantaneous = new global::pulse.cdm.bind.ChestCompressionInstantaneousData();
          }
          ChestCompressionInstantaneous.MergeFrom(other.ChestCompressionInstantaneous);
          break;
        case ActionOneofCase.ChestOcclusiveDressing:
          if (ChestOcclusiveDressing == null) {
            ChestOcclusiveDressing = new global::pulse.cdm.bind.ChestOcclusiveDressingData();
          }
          ChestOcclusiveDressing.MergeFrom(other.ChestOcclusiveDressing);
          break;
        case ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation:
          if (ChronicObstructivePulmonaryDiseaseExacerbation == null) {
            ChronicObstructivePulmonaryDiseaseExacerbation = new global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseExacerbationData();
          }
          ChronicObstructivePulmonaryDiseaseExacerbation.MergeFrom(other.ChronicObstructivePulmonaryDiseaseExacerbation);
          break;
        case ActionOneofCase.ConsciousRespiration:
          if (ConsciousRespiration == null) {
            ConsciousRespiration = new global::pulse.cdm.bind.ConsciousRespirationData();
          }
          ConsciousRespiration.MergeFrom(other.ConsciousRespiration);
          break;
        case ActionOneofCase.ConsumeNutrients:
          if (ConsumeNutrients == null) {
            ConsumeNutrients = new global::pulse.cdm.bind.ConsumeNutrientsData();
          }
          ConsumeNutrients.MergeFrom(other.ConsumeNutrients);
          break;
        case ActionOneofCase.Dyspnea:
          if (Dyspnea == null) {
            Dyspnea = new global::pulse.cdm.bind.DyspneaData();
          }
          Dyspnea.MergeFrom(other.Dyspnea);
          break;
        case ActionOneofCase.Exercise:
          if (Exercise == null) {
            Exercise = new global::pulse.cdm.bind.ExerciseData();
          }
          Exercise.MergeFrom(other.Exercise);
          break;
        case ActionOneofCase.Hemorrhage:
          if (Hemorrhage == null) {
            Hemorrhage = new global::pulse.cdm.bind.HemorrhageData();
          }
          Hemorrhage.MergeFrom(other.Hemorrhage);
          break;
        case ActionOneofCase.Hemothorax:
          if (Hemothorax == null) {
            Hemothorax = new global::pulse.cdm.bind.HemothoraxData();
          }
          Hemothorax.MergeFrom(other.Hemothorax);
          break;
        case ActionOneofCase.ImpairedAlveolarExchangeExacerbation:
          if (ImpairedAlveolarExchangeExacerbation == null) {
            ImpairedAlveolarExchangeExacerbation = new global::pulse.cdm.bind.ImpairedAlveolarExchangeExacerbationData();
          }
          ImpairedAlveolarExchangeExacerbation.MergeFrom(other.ImpairedAlveolarExchangeExacerbation);
          break;
        case ActionOneofCase.Intubation:
          if (Intubation == null) {
            Intubation = new global::pulse.cdm.bind.IntubationData();
          }
          Intubation.MergeFrom(other.Intubation);
          break;
        case ActionOneofCase.MechanicalVentilation:
          if (MechanicalVentilation == null) {
            MechanicalVentilation = new global::pulse.cdm.bind.MechanicalVentilationData();
          }
          MechanicalVentilation.MergeFrom(other.MechanicalVentilation);
          break;
        case ActionOneofCase.NeedleDecompression:
          if (NeedleDecompression == null) {
            NeedleDecompression = new global::pulse.cdm.bind.NeedleDecompressionData();
          }
          NeedleDecompression.MergeFrom(other.NeedleDecompression);
          break;
        case ActionOneofCase.PericardialEffusion:
          if (PericardialEffusion == null) {
            PericardialEffusion = new global::pulse.cdm.bind.PericardialEffusionData();
          }
          PericardialEffusion.MergeFrom(other.PericardialEffusion);
          break;
        case ActionOneofCase.PneumoniaExacerbation:
          if (PneumoniaExacerbation == null) {
            PneumoniaExacerbation = new global::pulse.cdm.bind.PneumoniaExacerbationData();
          }
          PneumoniaExacerbation.MergeFrom(other.PneumoniaExacerbation);
          break;
        case ActionOneofCase.PulmonaryShuntExacerbation:
          if (PulmonaryShuntExacerbation == null) {
            PulmonaryShuntExacerbation = new global::pulse.cdm.bind.PulmonaryShuntExacerbationData();
          }
          PulmonaryShuntExacerbation.MergeFrom(other.PulmonaryShuntExacerbation);
          break;
        case ActionOneofCase.RespiratoryFatigue:
          if (RespiratoryFatigue == null) {
            RespiratoryFatigue = new global::pulse.cdm.bind.RespiratoryFatigueData();
          }
          RespiratoryFatigue.MergeFrom(other.RespiratoryFatigue);
          break;
        case ActionOneofCase.RespiratoryMechanicsConfiguration:
          if (RespiratoryMechanicsConfiguration == null) {
            RespiratoryMechanicsConfiguration = new global::pulse.cdm.bind.RespiratoryMechanicsConfigurationData();
          }
          RespiratoryMechanicsConfiguration.MergeFrom(other.RespiratoryMechanicsConfiguration);
          break;
        case ActionOneofCase.RespiratoryMechanicsModification:
          if (RespiratoryMechanicsModification == null) {
            RespiratoryMechanicsModification = new global::pulse.cdm.bind.RespiratoryMechanicsModificationData();
          }
          RespiratoryMechanicsModification.MergeFrom(other.RespiratoryMechanicsModification);
          break;
        case ActionOneofCase.SubstanceBolus:
          if (SubstanceBolus == null) {
            SubstanceBolus = new global::pulse.cdm.bind.SubstanceBolusData();
          }
          SubstanceBolus.MergeFrom(other.SubstanceBolus);
          break;
        case ActionOneofCase.SubstanceCompoundInfusion:
          if (SubstanceCompoundInfusion == null) {
            SubstanceCompoundInfusion = new global::pulse.cdm.bind.SubstanceCompoundInfusionData();
          }
          SubstanceCompoundInfusion.MergeFrom(other.SubstanceCompoundInfusion);
          break;
        case ActionOneofCase.SubstanceInfusion:
          if (SubstanceInfusion == null) {
            SubstanceInfusion = new global::pulse.cdm.bind.SubstanceInfusionData();
          }
          SubstanceInfusion.MergeFrom(other.SubstanceInfusion);
          break;
        case ActionOneofCase.SupplementalOxygen:
          if (SupplementalOxygen == null) {
            SupplementalOxygen = new global::pulse.cdm.bind.SupplementalOxygenData();
          }
          SupplementalOxygen.MergeFrom(other.SupplementalOxygen);
          break;
        case ActionOneofCase.TensionPneumothorax:
          if (TensionPneumothorax == null) {
            TensionPneumothorax = new global::pulse.cdm.bind.TensionPneumothoraxData();
          }
          TensionPneumothorax.MergeFrom(other.TensionPneumothorax);
          break;
        case ActionOneofCase.TubeThoracostomy:
          if (TubeThoracostomy == null) {
            TubeThoracostomy = new global::pulse.cdm.bind.TubeThoracostomyData();
          }
          TubeThoracostomy.MergeFrom(other.TubeThoracostomy);
          break;
        case ActionOneofCase.Urinate:
          if (Urinate == null) {
            Urinate = new global::pulse.cdm.bind.UrinateData();
          }
          Urinate.MergeFrom(other.Urinate);
          break;
      }

      // Appends other's unrecognised fields to this holder's, creating the set when this holder
      // had none.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    /// <summary>
    /// Goes through ReadRawMessage into InternalMergeFrom; content already in this holder is kept
    /// unless the input overrides it.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    /// <summary>
    /// Reads tags until the input ends or an end-group tag appears, routing each known tag to its
    /// case and every other tag into _unknownFields. When several different action fields occur in
    /// one input, the last one read decides the held case.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
    #pragma warning disable CS0162
      uint tag;
      // ReadTag returns 0 at the end of input, which ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits of a tag are its wire type; 4 is end-group, which closes a group this
      // message was read from, so the remaining bytes belong to the caller.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Unrecognised tags, including a known field number sent with another wire type (field
            // 1 as a varint would be tag 8, not 10), are kept so they can be written back.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // Tags are compared as decoded numbers, so field 1 appears as 10, and the two-byte tags
          // written by InternalWriteTo appear further down as single values such as 130.
          case 10: {
            // Fresh payload first, then fold in the current one only when it is the same case,
            // read the wire bytes on top, and assign through the setter: repeated field 1 entries
            // merge together, while a different action field read afterwards replaces this one.
            global::pulse.cdm.bind.PatientAssessmentRequestData subBuilder = new global::pulse.cdm.bind.PatientAssessmentRequestData();
            if (actionCase_ == ActionOneofCase.Assessment) {
              subBuilder.MergeFrom(Assessment);
            }
            input.ReadMessage(subBuilder);
            // The setter also sets actionCase_, so any earlier action of another case is dropped
            // at this point.
            Assessment = subBuilder;
            break;
          }
          // 18 = (2 << 3) | 2, field 2; same fold-then-read rule as field 1.
          case 18: {
            global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeExacerbationData subBuilder = new global::pulse.cdm.bind.AcuteRespiratoryDistressSyndromeExacerbationData();
            if (actionCase_ == ActionOneofCase.AcuteRespiratoryDistressSyndromeExacerbation) {
              subBuilder.MergeFrom(AcuteRespiratoryDistressSyndromeExacerbation);
            }
            input.ReadMessage(subBuilder);
            AcuteRespiratoryDistressSyndromeExacerbation = subBuilder;
            break;
          }
          // 26 = (3 << 3) | 2, field 3.
          case 26: {
            global::pulse.cdm.bind.AcuteStressData subBuilder = new global::pulse.cdm.bind.AcuteStressData();
            if (actionCase_ == ActionOneofCase.AcuteStress) {
              subBuilder.MergeFrom(AcuteStress);
            }
            input.ReadMessage(subBuilder);
            AcuteStress = subBuilder;
            break;
          }
          // 34 = (4 << 3) | 2, field 4.
          case 34: {
            global::pulse.cdm.bind.AirwayObstructionData subBuilder = new global::pulse.cdm.bind.AirwayObstructionData();
            if (actionCase_ == ActionOneofCase.AirwayObstruction) {
              subBuilder.MergeFrom(AirwayObstruction);
            }
            input.ReadMessage(subBuilder);
            AirwayObstruction = subBuilder;
            break;
          }
          // 42 = (5 << 3) | 2, field 5.
          case 42: {
            global::pulse.cdm.bind.ArrhythmiaData subBuilder = new global::pulse.cdm.bind.ArrhythmiaData();
            if (actionCase_ == ActionOneofCase.Arrhythmia) {
              subBuilder.MergeFrom(Arrhythmia);
            }
            input.ReadMessage(subBuilder);
            Arrhythmia = subBuilder;
            break;
          }
          // 50 = (6 << 3) | 2, field 6.
          case 50: {
            global::pulse.cdm.bind.AsthmaAttackData subBuilder = new global::pulse.cdm.bind.AsthmaAttackData();
            if (actionCase_ == ActionOneofCase.AsthmaAttack) {
              subBuilder.MergeFrom(AsthmaAttack);
            }
            input.ReadMessage(subBuilder);
            AsthmaAttack = subBuilder;
            break;
          }
          // 58 = (7 << 3) | 2, field 7.
          case 58: {
            global::pulse.cdm.bind.BrainInjuryData subBuilder = new global::pulse.cdm.bind.BrainInjuryData();
            if (actionCase_ == ActionOneofCase.BrainInjury) {
              subBuilder.MergeFrom(BrainInjury);
            }
            input.ReadMessage(subBuilder);
            BrainInjury = subBuilder;
            break;
          }
          // 66 = (8 << 3) | 2, field 8.
          case 66: {
            global::pulse.cdm.bind.BronchoconstrictionData subBuilder = new global::pulse.cdm.bind.BronchoconstrictionData();
            if (actionCase_ == ActionOneofCase.Bronchoconstriction) {
              subBuilder.MergeFrom(Bronchoconstriction);
            }
            input.ReadMessage(subBuilder);
            Bronchoconstriction = subBuilder;
            break;
          }
          // 74 = (9 << 3) | 2, field 9.
          case 74: {
            global::pulse.cdm.bind.CardiovascularMechanicsModificationData subBuilder = new global::pulse.cdm.bind.CardiovascularMechanicsModificationData();
            if (actionCase_ == ActionOneofCase.CardiovascularMechanicsModification) {
              subBuilder.MergeFrom(CardiovascularMechanicsModification);
            }
            input.ReadMessage(subBuilder);
            CardiovascularMechanicsModification = subBuilder;
            break;
          }
          // 82 = (10 << 3) | 2, field 10.
          case 82: {
            global::pulse.cdm.bind.ChestCompressionData subBuilder = new global::pulse.cdm.bind.ChestCompressionData();
            if (actionCase_ == ActionOneofCase.ChestCompression) {
              subBuilder.MergeFrom(ChestCompression);
            }
            input.ReadMessage(subBuilder);
            ChestCompression = subBuilder;
            break;
          }
          // 90 = (11 << 3) | 2, field 11.
          case 90: {
            global::pulse.cdm.bind.ChestCompressionAutomatedData subBuilder = new global::pulse.cdm.bind.ChestCompressionAutomatedData();
            if (actionCase_ == ActionOneofCase.ChestCompressionAutomated) {
              subBuilder.MergeFrom(ChestCompressionAutomated);
            }
            input.ReadMessage(subBuilder);
            ChestCompressionAutomated = subBuilder;
            break;
          }
          // 98 = (12 << 3) | 2, field 12.
          case 98: {
            global::pulse.cdm.bind.ChestCompressionInstantaneousData subBuilder = new global::pulse.cdm.bind.ChestCompressionInstantaneousData();
            if (actionCase_ == ActionOneofCase.ChestCompressionInstantaneous) {
              subBuilder.MergeFrom(ChestCompressionInstantaneous);
            }
            input.ReadMessage(subBuilder);
            ChestCompressionInstantaneous = subBuilder;
            break;
          }
          // 106 = (13 << 3) | 2, field 13.
          case 106: {
            global::pulse.cdm.bind.ChestOcclusiveDressingData subBuilder = new global::pulse.cdm.bind.ChestOcclusiveDressingData();
            if (actionCase_ == ActionOneofCase.ChestOcclusiveDressing) {
              subBuilder.MergeFrom(ChestOcclusiveDressing);
            }
            input.ReadMessage(subBuilder);
            ChestOcclusiveDressing = subBuilder;
            break;
          }
          // 114 = (14 << 3) | 2, field 14.
          case 114: {
            global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseExacerbationData subBuilder = new global::pulse.cdm.bind.ChronicObstructivePulmonaryDiseaseExacerbationData();
            if (actionCase_ == ActionOneofCase.ChronicObstructivePulmonaryDiseaseExacerbation) {
              subBuilder.MergeFrom(ChronicObstructivePulmonaryDiseaseExacerbation);
            }
            input.ReadMessage(subBuilder);
            ChronicObstructivePulmonaryDiseaseExacerbation = subBuilder;
            break;
          }
          // 122 = (15 << 3) | 2, field 15, the last tag read from a single byte.
          case 122: {
            global::pulse.cdm.bind.ConsciousRespirationData subBuilder = new global::pulse.cdm.bind.ConsciousRespirationData();
            if (actionCase_ == ActionOneofCase.ConsciousRespiration) {
              subBuilder.MergeFrom(ConsciousRespiration);
            }
            input.ReadMessage(subBuilder);
            ConsciousRespiration = subBuilder;
            break;
          }
          // 130 = (16 << 3) | 2, decoded from the bytes 130, 1; the first tag here that took two
          // bytes on the wire.
          case 130: {
            global::pulse.cdm.bind.ConsumeNutrientsData subBuilder = new global::pulse.cdm.bind.ConsumeNutrientsData();
            if (actionCase_ == ActionOneofCase.ConsumeNutrients) {
              subBuilder.MergeFrom(ConsumeNutrients);
            }
            input.ReadMessage(subBuilder);
            ConsumeNutrients = subBuilder;
            break;
          }
          // 138 = (17 << 3) | 2, field 17.
          case 138: {
            global::pulse.cdm.bind.DyspneaData subBuilder = new global::pulse.cdm.bind.DyspneaData();
            if (actionCase_ == ActionOneofCase.Dyspnea) {
              subBuilder.MergeFrom(Dyspnea);
            }
            input.ReadMessage(subBuilder);
            Dyspnea = subBuilder;
            break;
          }
          // 146 = (18 << 3) | 2, field 18.
          case 146: {
            global::pulse.cdm.bind.ExerciseData subBuilder = new global::pulse.cdm.bind.ExerciseData();
            if (actionCase_ == ActionOneofCase.Exercise) {
              subBuilder.MergeFrom(Exercise);
            }
            input.ReadMessage(subBuilder);
            Exercise = subBuilder;
            break;
          }
          // 154 = (19 << 3) | 2, field 19.
          case 154: {
            global::pulse.cdm.bind.HemorrhageData subBuilder = new global::pulse.cdm.bind.HemorrhageData();
            if (actionCase_ == ActionOneofCase.Hemorrhage) {
              subBuilder.MergeFrom(Hemorrhage);
            }
            input.ReadMessage(subBuilder);
            Hemorrhage = subBuilder;
            break;
          }
          // 162 = (20 << 3) | 2, field 20.
          case 162: {
            global::pulse.cdm.bind.HemothoraxData subBuilder = new global::pulse.cdm.bind.HemothoraxData();
            if (actionCase_ == ActionOneofCase.Hemothorax) {
              subBuilder.MergeFrom(Hemothorax);
            }
            input.ReadMessage(subBuilder);
            Hemothorax = subBuilder;
            break;
          }
          // 170 = (21 << 3) | 2, field 21.
          case 170: {
            global::pulse.cdm.bind.ImpairedAlveolarExchangeExacerbationData subBuilder = new global::pulse.cdm.bind.ImpairedAlveolarExchangeExacerbationData();
            if (actionCase_ == ActionOneofCase.ImpairedAlveolarExchangeExacerbation) {
              subBuilder.MergeFrom(ImpairedAlveolarExchangeExacerbation);
            }
            input.ReadMessage(subBuilder);
            ImpairedAlveolarExchangeExacerbation = subBuilder;
            break;
          }
          // 178 = (22 << 3) | 2, field 22.
          case 178: {
            global::pulse.cdm.bind.IntubationData subBuilder = new global::pulse.cdm.bind.IntubationData();
            if (actionCase_ == ActionOneofCase.Intubation) {
              subBuilder.MergeFrom(Intubation);
            }
            input.ReadMessage(subBuilder);
            Intubation = subBuilder;
            break;
          }
          // 186 = (23 << 3) | 2, field 23.
          case 186: {
            global::pulse.cdm.bind.MechanicalVentilationData subBuilder = new global::pulse.cdm.bind.MechanicalVentilationData();
            if (actionCase_ == ActionOneofCase.MechanicalVentilation) {
              subBuilder.MergeFrom(MechanicalVentilation);
            }
            input.ReadMessage(subBuilder);
            MechanicalVentilation = subBuilder;
            break;
          }
          // 194 = (24 << 3) | 2, field 24.
          case 194: {
            global::pulse.cdm.bind.NeedleDecompressionData subBuilder = new global::pulse.cdm.bind.NeedleDecompressionData();
            if (actionCase_ == ActionOneofCase.NeedleDecompression) {
              subBuilder.MergeFrom(NeedleDecompression);
            }
            input.ReadMessage(subBuilder);
            NeedleDecompression = subBuilder;
            break;
          }
          // 202 = (25 << 3) | 2, field 25.
          case 202: {
            global::pulse.cdm.bind.PericardialEffusionData subBuilder = new global::pulse.cdm.bind.PericardialEffusionData();
            if (actionCase_ == ActionOneofCase.PericardialEffusion) {
              subBuilder.MergeFrom(PericardialEffusion);
            }
            input.ReadMessage(subBuilder);
            PericardialEffusion = subBuilder;
            break;
          }
          // 210 = (26 << 3) | 2, field 26.
          case 210: {
            global::pulse.cdm.bind.PneumoniaExacerbationData subBuilder = new global::pulse.cdm.bind.PneumoniaExacerbationData();
            if (actionCase_ == ActionOneofCase.PneumoniaExacerbation) {
              subBuilder.MergeFrom(PneumoniaExacerbation);
            }
            input.ReadMessage(subBuilder);
            PneumoniaExacerbation = subBuilder;
            break;
          }
          // 218 = (27 << 3) | 2, field 27.
          case 218: {
            global::pulse.cdm.bind.PulmonaryShuntExacerbationData subBuilder = new global::pulse.cdm.bind.PulmonaryShuntExacerbationData();
            if (actionCase_ == ActionOneofCase.PulmonaryShuntExacerbation) {
              subBuilder.MergeFrom(PulmonaryShuntExacerbation);
            }
            input.ReadMessage(subBuilder);
            PulmonaryShuntExacerbation = subBuilder;
            break;
          }
          // 226 = (28 << 3) | 2, field 28.
          case 226: {
            global::pulse.cdm.bind.RespiratoryFatigueData subBuilder = new global::pulse.cdm.bind.RespiratoryFatigueData();
            if (actionCase_ == ActionOneofCase.RespiratoryFatigue) {
              subBuilder.MergeFrom(RespiratoryFatigue);
            }
            input.ReadMessage(subBuilder);
            RespiratoryFatigue = subBuilder;
            break;
          }
          // 234 = (29 << 3) | 2, field 29.
          case 234: {
            global::pulse.cdm.bind.RespiratoryMechanicsConfigurationData subBuilder = new global::pulse.cdm.bind.RespiratoryMechanicsConfigurationData();
            if (actionCase_ == ActionOneofCase.RespiratoryMechanicsConfiguration) {
              subBuilder.MergeFrom(RespiratoryMechanicsConfiguration);
            }
            input.ReadMessage(subBuilder);
            RespiratoryMechanicsConfiguration = subBuilder;
            break;
          }
          // 242 = (30 << 3) | 2, field 30.
          case 242: {
            global::pulse.cdm.bind.RespiratoryMechanicsModificationData subBuilder = new global::pulse.cdm.bind.RespiratoryMechanicsModificationData();
            if (actionCase_ == ActionOneofCase.RespiratoryMechanicsModification) {
              subBuilder.MergeFrom(RespiratoryMechanicsModification);
            }
            input.ReadMessage(subBuilder);
            RespiratoryMechanicsModification = subBuilder;
            break;
          }
          // 250 = (31 << 3) | 2, field 31.
          case 250: {
            global::pulse.cdm.bind.SubstanceBolusData subBuilder = new global::pulse.cdm.bind.SubstanceBolusData();
            if (actionCase_ == ActionOneofCase.SubstanceBolus) {
              subBuilder.MergeFrom(SubstanceBolus);
            }
            input.ReadMessage(subBuilder);
            SubstanceBolus = subBuilder;
            break;
          }
          // 258 = (32 << 3) | 2, decoded from the bytes 130, 2; the first label above 255.
          case 258: {
            global::pulse.cdm.bind.SubstanceCompoundInfusionData subBuilder = new global::pulse.cdm.bind.SubstanceCompoundInfusionData();
            if (actionCase_ == ActionOneofCase.SubstanceCompoundInfusion) {
              subBuilder.MergeFrom(SubstanceCompoundInfusion);
            }
            input.ReadMessage(subBuilder);
            SubstanceCompoundInfusion = subBuilder;
            break;
          }
          // 266 = (33 << 3) | 2, field 33.
          case 266: {
            global::pulse.cdm.bind.SubstanceInfusionData subBuilder = new global::pulse.cdm.bind.SubstanceInfusionData();
            if (actionCase_ == ActionOneofCase.SubstanceInfusion) {
              subBuilder.MergeFrom(SubstanceInfusion);
            }
            input.ReadMessage(subBuilder);
            SubstanceInfusion = subBuilder;
            break;
          }
          // 274 = (34 << 3) | 2, field 34.
          case 274: {
            global::pulse.cdm.bind.SupplementalOxygenData subBuilder = new global::pulse.cdm.bind.SupplementalOxygenData();
            if (actionCase_ == ActionOneofCase.SupplementalOxygen) {
              subBuilder.MergeFrom(SupplementalOxygen);
            }
            input.ReadMessage(subBuilder);
            SupplementalOxygen = subBuilder;
            break;
          }
          // 282 = (35 << 3) | 2, field 35.
          case 282: {
            global::pulse.cdm.bind.TensionPneumothoraxData subBuilder = new global::pulse.cdm.bind.TensionPneumothoraxData();
            if (actionCase_ == ActionOneofCase.TensionPneumothorax) {
              subBuilder.MergeFrom(TensionPneumothorax);
            }
            input.ReadMessage(subBuilder);
            TensionPneumothorax = subBuilder;
            break;
          }
          // 290 = (36 << 3) | 2, field 36.
          case 290: {
            global::pulse.cdm.bind.TubeThoracostomyData subBuilder = new global::pulse.cdm.bind.TubeThoracostomyData();
            if (actionCase_ == ActionOneofCase.TubeThoracostomy) {
              subBuilder.MergeFrom(TubeThoracostomy);
            }
            input.ReadMessage(subBuilder);
            TubeThoracostomy = subBuilder;
            break;
          }
          // 298 = (37 << 3) | 2, field 37, the last case; any larger tag falls to the default
          // branch.
          case 298: {
            global::pulse.cdm.bind.UrinateData subBuilder = new global::pulse.cdm.bind.UrinateData();
            if (actionCase_ == ActionOneofCase.Urinate) {
              subBuilder.MergeFrom(Urinate);
            }
            input.ReadMessage(subBuilder);
            Urinate = subBuilder;
            break;
          }
        }
      }
      #pragma warning restore CS0162
    }

  }

}

#endregion Designer generated code
