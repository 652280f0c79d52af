/*
 * Defines two protobuf message classes for electrical compartment state. The first holds a
 * compartment plus current-in, current-out, voltage and charge submessages; the second holds a
 * compartment link plus a current. To serialize, each class walks its fields in field-number
 * order, writing a tag and a length-delimited body for every non-null submessage, then any unknown
 * fields kept from parsing. CalculateSize repeats that same walk so the computed sizes match the
 * bytes written. Parsing runs the reverse path: a tag loop creates a submessage the first time its
 * tag appears and merges into it on later occurrences, while unrecognized tags go into the
 * unknown-field set. Clone, MergeFrom, Equals and GetHashCode hand each submessage to its own
 * methods of the same name.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace pulse.cdm.bind {
  /// <summary>
  /// <para>ElectricalCompartment Data</para>
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class ElectricalCompartmentData : pb::IMessage<ElectricalCompartmentData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory lambda builds a fresh empty instance for every parse, so parsed
    /// messages never share state.
    /// </summary>
    private static readonly pb::MessageParser<ElectricalCompartmentData> _parser = new pb::MessageParser<ElectricalCompartmentData>(() => new ElectricalCompartmentData());
    /// <summary>
    /// Holds fields whose tags this class does not recognize, so they survive a parse and
    /// re-serialize round trip; it stays null until one is met, and each method below checks for
    /// null before using it.
    /// </summary>
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ElectricalCompartmentData> Parser { get { return _parser; } }

    /// <summary>
    /// Looks this message up by its position in the message list of the shared
    /// CompartmentReflection descriptor; the index must match where this message sits in that list.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      get { return global::pulse.cdm.bind.CompartmentReflection.Descriptor.MessageTypes[15]; }
    }

    /// <summary>
    /// Forwards the interface property to the static descriptor, so code holding only an IMessage
    /// reference reaches the same descriptor.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ElectricalCompartmentData() {
      // Calls a partial hook; if no part of this partial class implements OnConstruction, the
      // language drops the call entirely.
      OnConstruction();
    }

    partial void OnConstruction();

    /// <summary>
    /// Builds a deep copy: each present submessage is cloned rather than shared, so later edits to
    /// the copy's submessages do not reach the source.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ElectricalCompartmentData(ElectricalCompartmentData other) : this() {
      compartment_ = other.compartment_ != null ? other.compartment_.Clone() : null;
      currentIn_ = other.currentIn_ != null ? other.currentIn_.Clone() : null;
      currentOut_ = other.currentOut_ != null ? other.currentOut_.Clone() : null;
      voltage_ = other.voltage_ != null ? other.voltage_.Clone() : null;
      charge_ = other.charge_ != null ? other.charge_.Clone() : null;
      // Unknown fields are copied as well, so re-serializing the copy emits the same extra bytes
      // as the source.
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ElectricalCompartmentData Clone() {
      return new ElectricalCompartmentData(this);
    }

    /// <summary>Field number for the "compartment" field.</summary>
    public const int CompartmentFieldNumber = 1;
    /// <summary>
    /// A null reference means the field is absent; InternalWriteTo and CalculateSize then skip it
    /// entirely.
    /// </summary>
    private global::pulse.cdm.bind.CompartmentData compartment_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.CompartmentData Compartment {
      get { return compartment_; }
      // Stores the given reference as is, with no copy and no null check, so setting null clears
      // the field and a caller's later mutations of the object show through.
      set {
        compartment_ = value;
      }
    }

    /// <summary>Field number for the "current_in" field.</summary>
    public const int CurrentInFieldNumber = 2;
    private global::pulse.cdm.bind.ScalarElectricCurrentData currentIn_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarElectricCurrentData CurrentIn {
      get { return currentIn_; }
      set {
        currentIn_ = value;
      }
    }

    /// <summary>Field number for the "current_out" field.</summary>
    public const int CurrentOutFieldNumber = 3;
    private global::pulse.cdm.bind.ScalarElectricCurrentData currentOut_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarElectricCurrentData CurrentOut {
      get { return currentOut_; }
      set {
        currentOut_ = value;
      }
    }

    /// <summary>Field number for the "voltage" field.</summary>
    public const int VoltageFieldNumber = 4;
    private global::pulse.cdm.bind.ScalarElectricPotentialData voltage_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarElectricPotentialData Voltage {
      get { return voltage_; }
      set {
        voltage_ = value;
      }
    }

    /// <summary>Field number for the "charge" field.</summary>
    public const int ChargeFieldNumber = 5;
    private global::pulse.cdm.bind.ScalarElectricChargeData charge_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarElectricChargeData Charge {
      get { return charge_; }
      set {
        charge_ = value;
      }
    }

    /// <summary>
    /// Casting with "as" turns an object of any other type into null, which the typed overload
    /// answers with false.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ElectricalCompartmentData);
    }

    /// <summary>
    /// Compares field by field after the null and same-reference shortcuts, returning at the first
    /// mismatch.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ElectricalCompartmentData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // object.Equals treats two nulls as equal and one null as unequal, and otherwise calls the
      // submessage's own Equals.
      if (!object.Equals(Compartment, other.Compartment)) return false;
      if (!object.Equals(CurrentIn, other.CurrentIn)) return false;
      if (!object.Equals(CurrentOut, other.CurrentOut)) return false;
      if (!object.Equals(Voltage, other.Voltage)) return false;
      if (!object.Equals(Charge, other.Charge)) return false;
      // Unknown fields take part in equality, so two messages with identical known fields but
      // different unknown bytes compare unequal.
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      // Starts at 1 and XORs in the hash of each present field, so equal messages yield equal
      // hashes; absent fields contribute nothing.
      int hash = 1;
      if (compartment_ != null) hash ^= Compartment.GetHashCode();
      if (currentIn_ != null) hash ^= CurrentIn.GetHashCode();
      if (currentOut_ != null) hash ^= CurrentOut.GetHashCode();
      if (voltage_ != null) hash ^= Voltage.GetHashCode();
      if (charge_ != null) hash ^= Charge.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      // Renders the message as JSON text for debugging; the DebuggerDisplay attribute on the class
      // shows this string.
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      // WriteRawMessage routes back into InternalWriteTo through the IBufferMessage interface.
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Fields are written in ascending field-number order, each as a one-byte tag followed by the
      // submessage's length and body.
      if (compartment_ != null) {
        // Tag 10 is field number 1 shifted left three bits with wire type 2 (length-delimited):
        // 1*8+2 = 10.
        output.WriteRawTag(10);
        output.WriteMessage(Compartment);
      }
      if (currentIn_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(CurrentIn);
      }
      if (currentOut_ != null) {
        output.WriteRawTag(26);
        output.WriteMessage(CurrentOut);
      }
      if (voltage_ != null) {
        output.WriteRawTag(34);
        output.WriteMessage(Voltage);
      }
      if (charge_ != null) {
        // Field 5 gives 5*8+2 = 42, still below 128, so the tag fits in one varint byte.
        output.WriteRawTag(42);
        output.WriteMessage(Charge);
      }
      // Unknown fields are written last, after all known fields.
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      // Must add up exactly what InternalWriteTo emits, because the result becomes this message's
      // length prefix when it is nested in another message.
      int size = 0;
      if (compartment_ != null) {
        // The 1 is the single tag byte; ComputeMessageSize counts the length prefix plus the body,
        // so a 3-byte body adds 1+1+3 = 5.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Compartment);
      }
      if (currentIn_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CurrentIn);
      }
      if (currentOut_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(CurrentOut);
      }
      if (voltage_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Voltage);
      }
      if (charge_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Charge);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ElectricalCompartmentData other) {
      // A null source is ignored and leaves this message unchanged.
      if (other == null) {
        return;
      }
      // A present source field is merged into the existing submessage rather than replacing it, so
      // fields set only here survive; an absent destination is created first so MergeFrom has a
      // target.
      if (other.compartment_ != null) {
        if (compartment_ == null) {
          Compartment = new global::pulse.cdm.bind.CompartmentData();
        }
        Compartment.MergeFrom(other.Compartment);
      }
      if (other.currentIn_ != null) {
        if (currentIn_ == null) {
          CurrentIn = new global::pulse.cdm.bind.ScalarElectricCurrentData();
        }
        CurrentIn.MergeFrom(other.CurrentIn);
      }
      if (other.currentOut_ != null) {
        if (currentOut_ == null) {
          CurrentOut = new global::pulse.cdm.bind.ScalarElectricCurrentData();
        }
        CurrentOut.MergeFrom(other.CurrentOut);
      }
      if (other.voltage_ != null) {
        if (voltage_ == null) {
          Voltage = new global::pulse.cdm.bind.ScalarElectricPotentialData();
        }
        Voltage.MergeFrom(other.Voltage);
      }
      if (other.charge_ != null) {
        if (charge_ == null) {
          Charge = new global::pulse.cdm.bind.ScalarElectricChargeData();
        }
        Charge.MergeFrom(other.Charge);
      }
      // Combines this message's unknown fields with the source's.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      // ReadRawMessage routes back into InternalMergeFrom, so parsing into an existing instance
      // merges with what it already holds.
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      // Reads tags until ReadTag returns 0, which signals the end of the current message or input.
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        // The low three bits of a tag hold the wire type, and wire type 4 marks an end group.
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Any tag not listed below, including known field numbers sent with an unexpected wire
            // type, is stored as an unknown field instead of failing.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          // When a field appears more than once in the input, the later copy is read into the same
          // instance, so the occurrences merge rather than the last one winning outright.
          case 10: {
            if (compartment_ == null) {
              Compartment = new global::pulse.cdm.bind.CompartmentData();
            }
            // Reads a length prefix and then parses exactly that many bytes into the submessage.
            input.ReadMessage(Compartment);
            break;
          }
          case 18: {
            if (currentIn_ == null) {
              CurrentIn = new global::pulse.cdm.bind.ScalarElectricCurrentData();
            }
            input.ReadMessage(CurrentIn);
            break;
          }
          case 26: {
            if (currentOut_ == null) {
              CurrentOut = new global::pulse.cdm.bind.ScalarElectricCurrentData();
            }
            input.ReadMessage(CurrentOut);
            break;
          }
          case 34: {
            if (voltage_ == null) {
              Voltage = new global::pulse.cdm.bind.ScalarElectricPotentialData();
            }
            input.ReadMessage(Voltage);
            break;
          }
          case 42: {
            if (charge_ == null) {
              Charge = new global::pulse.cdm.bind.ScalarElectricChargeData();
            }
            input.ReadMessage(Charge);
            break;
          }
        }
      }
    }
  }

  /// <summary>
  /// <para>Electrical CompartmentLink Data</para>
  /// </summary>
  [global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
  public sealed partial class ElectricalCompartmentLinkData : pb::IMessage<ElectricalCompartmentLinkData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Same factory-based parser pattern as the compartment message, producing fresh link
    /// instances.
    /// </summary>
    private static readonly pb::MessageParser<ElectricalCompartmentLinkData> _parser = new pb::MessageParser<ElectricalCompartmentLinkData>(() => new ElectricalCompartmentLinkData());
    private pb::UnknownFieldSet _unknownFields;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pb::MessageParser<ElectricalCompartmentLinkData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Looks this message up at the next position in the same shared descriptor's message list.
      get { return global::pulse.cdm.bind.CompartmentReflection.Descriptor.MessageTypes[16]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ElectricalCompartmentLinkData() {
      OnConstruction();
    }

    partial void OnConstruction();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ElectricalCompartmentLinkData(ElectricalCompartmentLinkData other) : this() {
      // Clones the link and current submessages so the copy owns independent instances.
      link_ = other.link_ != null ? other.link_.Clone() : null;
      current_ = other.current_ != null ? other.current_.Clone() : null;
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public ElectricalCompartmentLinkData Clone() {
      return new ElectricalCompartmentLinkData(this);
    }

    /// <summary>Field number for the "link" field.</summary>
    public const int LinkFieldNumber = 1;
    /// <summary>
    /// Null means no link was set; the field is then neither written nor counted in the size.
    /// </summary>
    private global::pulse.cdm.bind.CompartmentLinkData link_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.CompartmentLinkData Link {
      get { return link_; }
      set {
        link_ = value;
      }
    }

    /// <summary>Field number for the "current" field.</summary>
    public const int CurrentFieldNumber = 2;
    private global::pulse.cdm.bind.ScalarElectricCurrentData current_;
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public global::pulse.cdm.bind.ScalarElectricCurrentData Current {
      get { return current_; }
      set {
        // Assigns the reference directly; the message and the caller then share one current
        // object.
        current_ = value;
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as ElectricalCompartmentLinkData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(ElectricalCompartmentLinkData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // Both submessages must match, with null equal only to null, before unknown fields are
      // compared.
      if (!object.Equals(Link, other.Link)) return false;
      if (!object.Equals(Current, other.Current)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      // XOR-combines only present fields, matching Equals: messages that compare equal also hash
      // equal.
      if (link_ != null) hash ^= Link.GetHashCode();
      if (current_ != null) hash ^= Current.GetHashCode();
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
      // Writes link as tag 10 and current as tag 18 (2*8+2), both length-delimited, followed by
      // any unknown fields.
      if (link_ != null) {
        output.WriteRawTag(10);
        output.WriteMessage(Link);
      }
      if (current_ != null) {
        output.WriteRawTag(18);
        output.WriteMessage(Current);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (link_ != null) {
        // Each present field costs one tag byte plus its length-prefixed body, mirroring
        // InternalWriteTo above.
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Link);
      }
      if (current_ != null) {
        size += 1 + pb::CodedOutputStream.ComputeMessageSize(Current);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(ElectricalCompartmentLinkData other) {
      if (other == null) {
        return;
      }
      // Merges recursively into any existing link, creating one first if absent; a null source
      // field leaves the destination untouched.
      if (other.link_ != null) {
        if (link_ == null) {
          Link = new global::pulse.cdm.bind.CompartmentLinkData();
        }
        Link.MergeFrom(other.Link);
      }
      if (other.current_ != null) {
        if (current_ == null) {
          Current = new global::pulse.cdm.bind.ScalarElectricCurrentData();
        }
        Current.MergeFrom(other.Current);
      }
      // Keeps unknown fields from both messages, so no extra data is lost in the merge.
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute, global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // Same tag loop as the compartment message: it ends at tag 0 or an end-group tag.
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          // Abort on any end group tag.
          return;
        }
        switch(tag) {
          default:
            // Unrecognized tags are preserved so InternalWriteTo can emit them again after the
            // known fields.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // A repeated link tag reuses the existing instance, merging its fields instead of
            // discarding earlier ones.
            if (link_ == null) {
              Link = new global::pulse.cdm.bind.CompartmentLinkData();
            }
            input.ReadMessage(Link);
            break;
          }
          case 18: {
            if (current_ == null) {
              Current = new global::pulse.cdm.bind.ScalarElectricCurrentData();
            }
            input.ReadMessage(Current);
            break;
          }
        }
      }
    }
  }

}
#endregion
