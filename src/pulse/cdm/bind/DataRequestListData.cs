/*
 * Holds a list of DataRequestData messages as a Protocol Buffers message with one repeated field,
 * number 1, and keeps any fields it does not recognise so they survive a read and rewrite. Parsing
 * enters through MergeFrom(CodedInputStream), which reaches InternalMergeFrom via ReadRawMessage.
 * Writing enters through WriteTo, which reaches InternalWriteTo via WriteRawMessage. Both paths
 * use the same tag-10 codec, and the list plus the unknown-field set are the only state that
 * copying, comparison, sizing and serialization share.
 */
#pragma warning disable 1591, 0612, 3021
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
using scc = System.CodeDom.Compiler;
namespace pulse.cdm.bind {

  [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class DataRequestListData : pb::IMessage<DataRequestListData>
      , pb::IBufferMessage
  {
    /// <summary>
    /// Shared parser whose factory makes a fresh empty instance for each parse.
    /// </summary>
    private static readonly pb::MessageParser<DataRequestListData> _parser = new pb::MessageParser<DataRequestListData>(() => new DataRequestListData());
    private pb::UnknownFieldSet _unknownFields;

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public static pb::MessageParser<DataRequestListData> Parser { get { return _parser; } }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public static pbr::MessageDescriptor Descriptor {
      // Takes the descriptor at index 5 of the engine schema's message types, so reordering
      // messages in that schema would change which descriptor is returned.
      get { return global::pulse.cdm.bind.EngineReflection.Descriptor.MessageTypes[5]; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    pbr::MessageDescriptor pb::IMessage.Descriptor {
      get { return Descriptor; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public DataRequestListData() {
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public DataRequestListData(DataRequestListData other) : this() {
      // Clone gives the copy its own list, so adding to or removing from one instance's list does
      // not affect the other.
      dataRequest_ = other.dataRequest_.Clone();
      _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public DataRequestListData Clone() {
      return new DataRequestListData(this);
    }

    /// <summary>Field number for the "data_request" field.</summary>
    public const int DataRequestFieldNumber = 1;
    /// <summary>
    /// Tag 10 is field number 1 shifted left three bits with wire type 2 (length-delimited): (1
    /// &lt;&lt; 3) | 2 = 10.
    /// </summary>
    private static readonly pb::FieldCodec<global::pulse.cdm.bind.DataRequestData> _repeated_dataRequest_codec
        = pb::FieldCodec.ForMessage(10, global::pulse.cdm.bind.DataRequestData.Parser);
    /// <summary>
    /// Readonly and never null, so callers change the list in place through DataRequest rather than
    /// replacing it.
    /// </summary>
    private readonly pbc::RepeatedField<global::pulse.cdm.bind.DataRequestData> dataRequest_ = new pbc::RepeatedField<global::pulse.cdm.bind.DataRequestData>();

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public pbc::RepeatedField<global::pulse.cdm.bind.DataRequestData> DataRequest {
      get { return dataRequest_; }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as DataRequestListData);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public bool Equals(DataRequestListData other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      // List equality compares the count and each element in order, so the same requests in a
      // different order are unequal.
      if(!dataRequest_.Equals(other.dataRequest_)) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      hash ^= dataRequest_.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public override string ToString() {
      return pb::JsonFormatter.ToDiagnosticString(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public void WriteTo(pb::CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output) {
      // Writes each list entry as its own tag-10 record, then appends the unrecognised fields
      // unchanged.
      dataRequest_.WriteTo(ref output, _repeated_dataRequest_codec);
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      // Must count exactly the bytes InternalWriteTo writes, since a length prefix for this
      // message is taken from this size.
      size += dataRequest_.CalculateSize(_repeated_dataRequest_codec);
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public void MergeFrom(DataRequestListData other) {
      if (other == null) {
        return;
      }
      // Appends the other list's entries after the current ones instead of replacing them: merging
      // two entries into three leaves five.
      dataRequest_.Add(other.dataRequest_);
      _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    public void MergeFrom(pb::CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    [scc::GeneratedCode("protoc", null)]
    void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input) {
      uint tag;
      // A tag of 0 means the input is exhausted and ends the loop.
      while ((tag = input.ReadTag()) != 0) {
      // The low three bits hold the wire type, and type 4 ends a group. For example, tag 12 is
      // field 1 with type 4, so parsing stops and control returns to the caller.
      if ((tag & 7) == 4) {
        // Abort on any end group tag.
        return;
      }
      switch(tag) {
          default:
            // Any tag other than 10 is stored in the unknown-field set rather than dropped, so it
            // is written back out later.
            _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            // Reads one length-delimited DataRequestData per tag-10 record and appends it, so
            // entries accumulate in wire order.
            dataRequest_.AddEntriesFrom(ref input, _repeated_dataRequest_codec);
            break;
          }
        }
      }
    }

  }

}

#endregion Designer generated code
