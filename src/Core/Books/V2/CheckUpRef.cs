/*
 * Represents one check-up finding as a node of a tree, built from a Cu source row and serialized
 * with JSON. From resolves the row's ids against the state, contact point group and contact point
 * name lookups, picks unit values for the current unit type and creates a node with an empty
 * Children list. Children are attached afterwards through AddChild and ordered by SortChildren.
 * Only then does SetRootAndLevelRecursive stamp RootId and Level on the subtree, since the
 * constructor leaves both unset. GetCopyWithoutChildren gives a detached node that keeps those two
 * stamped values.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;
using Core.Common;
using Newtonsoft.Json;
using PF.Api.EditorCustomAttributes;

namespace Core.Books.V2
{
    public class CheckUpRef
    {
        /// <summary>
        /// Id is the string form of IdInt; both come from the same constructor argument.
        /// </summary>
        [JsonProperty(PropertyName = "Id")]
        [PreserveSerialization]
        public readonly string Id;
        [JsonProperty(PropertyName = "IdInt")]
        [PreserveSerialization]
        public readonly int IdInt;

        [JsonProperty(PropertyName = "Name")]
        [PreserveSerialization]
        public readonly string Name;

        [JsonProperty(PropertyName = "ParentId")]
        [PreserveSerialization]
        public readonly Opt<string> ParentId;

        /// <summary>
        /// Set by SetRootAndLevelRecursive to the Id of the top node of this node's tree; null
        /// until then.
        /// </summary>
        [JsonProperty(PropertyName = "RootId")]
        [PreserveSerialization]
        public string RootId { get; private set; }

        [JsonProperty(PropertyName = "ContactPointGroupId")]
        [PreserveSerialization]
        public readonly Opt<string> ContactPointGroupId;
        
        [JsonProperty(PropertyName = "State")]
        [PreserveSerialization]
        public readonly Opt<CheckUpStateRef> State;

        [JsonProperty(PropertyName = "IsNorm")]
        [PreserveSerialization]
        public readonly bool IsNorm;

        [JsonProperty(PropertyName = "IsDefault")]
        [PreserveSerialization]
        public readonly bool IsDefault;

        [JsonProperty(PropertyName = "MediaFile")]
        [PreserveSerialization]
        public readonly Opt<MediaFileRef> MediaFile;

        [JsonProperty(PropertyName = "ContactPointNames")]
        [PreserveSerialization]
        public readonly List<string> ContactPointNames;

        [JsonProperty(PropertyName = "Details")]
        [PreserveSerialization]
        public readonly Opt<string> Details;

        [JsonProperty(PropertyName = "Children")]
        [PreserveSerialization]
        public readonly List<CheckUpRef> Children;

        /// <summary>
        /// Depth in the tree, with the root at 1; 0 until SetRootAndLevelRecursive runs.
        /// </summary>
        [JsonProperty(PropertyName = "Level")]
        [PreserveSerialization]
        public int Level { get; private set; }

        [JsonProperty(PropertyName = "CriticalError")]
        [PreserveSerialization]
        public readonly Opt<string> CriticalError;

        [JsonProperty(PropertyName = "UnitDataReference")]
        [PreserveSerialization]
        public readonly Opt<Source.UnitDataReference> UnitDataReference;

        [JsonProperty(PropertyName = "UnitData")]
        [PreserveSerialization]
        public readonly Opt<Source.UnitData> UnitData;
        
        /// <summary>
        /// Walks the subtree depth first, giving every node the same rootId and a level one higher
        /// than its parent's, so a root, its child and its grandchild get 1, 2 and 3. Call it after
        /// all children are attached, because nodes added later are not stamped.
        /// </summary>
        public void SetRootAndLevelRecursive(string rootId, int level = 1)
        {
            RootId = rootId;
            Level = level;
            foreach (var child in Children)
            {
                child.SetRootAndLevelRecursive(rootId, level + 1);
            }
        }

        [JsonConstructor, PreserveSerialization]
        private CheckUpRef()
        {
        }
        
        public CheckUpRef(int id, string name, Opt<string> contactPointGroupId, Opt<CheckUpStateRef> state,
            bool isNorm, bool isDefault, Opt<MediaFileRef> mediaFile, List<string> contactPoints, Opt<string> details, 
            Opt<string> parentId, Opt<string> criticalError, Opt<Source.UnitDataReference> unitDataReference, 
            Opt<Source.UnitData> unitData)
        {
            Id = id.ToString();
            IdInt = id;
            Name = name;
            ContactPointGroupId = contactPointGroupId;
            State = state;
            IsNorm = isNorm;
            IsDefault = isDefault;
            MediaFile = mediaFile;
            ContactPointNames = contactPoints;
            Details = details;
            // Always starts empty; AddChild links the tree later.
            Children = new List<CheckUpRef>();
            ParentId = parentId;
            CriticalError = criticalError;
            UnitDataReference = unitDataReference;
            UnitData = unitData;
        }
        
        /// <summary>
        /// Builds the finding from its source row: state, contact point group and names, media and the unit
        /// values of the user's unit type (falling back to the default type when the row has none of it).
        /// Children are linked afterwards.
        /// </summary>
        public static CheckUpRef From(Cu cu, List<CuState> states, Dictionary<int, string> contactPointNamesById,
            List<Cpg> cpgList, int currentUnitTypeId, List<Source.Unit> units)
        {
            // A state is attached only when StateId is set and states has a row with that id;
            // otherwise the finding has no state instead of failing.
            var state = cu.StateId is int stateId && states.FirstOrDefault(s => s.Id == stateId) is { } cuState
                ? Opt<CheckUpStateRef>.Some(new CheckUpStateRef(cuState.Id, cuState.State))
                : Opt<CheckUpStateRef>.None();
            // The group id is kept only if it names a group that exists in cpgList.
            var groupId = cu.GroupId is int g && cpgList.Any(c => c.Id == g) ? Opt<string>.Some(g.ToString()) : Opt<string>.None();
            // The media file is keyed by the finding's own id.
            var media = string.IsNullOrWhiteSpace(cu.Preview)
                ? Opt<MediaFileRef>.None()
                : Opt<MediaFileRef>.Some(new MediaFileRef(cu.Preview, cu.Id.ToString()));
            // A null id list counts as empty, and ids missing from the name lookup are dropped, so
            // the names keep the row's order without unknown points.
            var contactPoints = (cu.ContactPointIds ?? new List<int>())
                .Where(contactPointNamesById.ContainsKey)
                .Select(id => contactPointNamesById[id])
                .ToList();

            // Each of the two lists can resolve to null on its own, and a null becomes None below.
            var referenceRaw = PickUnitType(cu.UnitDataReferenceV2, r => r.UnitTypeId, currentUnitTypeId);
            var dataRaw = PickUnitType(cu.UnitDataV2, d => d.UnitTypeId, currentUnitTypeId);

            // A null IsNorm or IsDefault reads as false, and a blank Details or
            // CriticalErrorMessage becomes None.
            return new CheckUpRef(cu.Id, cu.Name, groupId, state, cu.IsNorm ?? false, cu.IsDefault ?? false, media,
                contactPoints,
                string.IsNullOrWhiteSpace(cu.Details) ? Opt<string>.None() : Opt<string>.Some(cu.Details),
                cu.ParentId.HasValue ? Opt<string>.Some(cu.ParentId.Value.ToString()) : Opt<string>.None(),
                string.IsNullOrWhiteSpace(cu.CriticalErrorMessage) ? Opt<string>.None() : Opt<string>.Some(cu.CriticalErrorMessage),
                referenceRaw == null ? Opt<Source.UnitDataReference>.None() : Opt<Source.UnitDataReference>.Some(new Source.UnitDataReference(referenceRaw, units)),
                dataRaw == null ? Opt<Source.UnitData>.None() : Opt<Source.UnitData>.Some(new Source.UnitData(dataRaw.UnitId, dataRaw.Indicator, units)));
        }

        /// <summary>
        /// Returns the value whose unit type equals unitTypeId, else the one with
        /// UnitType.DefaultUnitTypeId, else null; a null or empty list also gives null. For
        /// example, with entries for the default type and for type 2, asking for 2 gives the type 2
        /// entry and asking for 5 gives the default entry. When several entries share a type, the
        /// first one wins.
        /// </summary>
        private static T PickUnitType<T>(List<T> values, System.Func<T, int> unitTypeOf, int unitTypeId) where T : class
        {
            if (values == null || values.Count == 0)
                return null;
            return values.FirstOrDefault(v => unitTypeOf(v) == unitTypeId)
                   ?? values.FirstOrDefault(v => unitTypeOf(v) == UnitType.DefaultUnitTypeId);
        }

        public void AddChild(CheckUpRef child)
        {
            Children.Add(child);
        }

        public void SortChildren()
        {
            // Orders children by numeric id, ascending, so 2 comes before 10, which a string sort
            // on Id would reverse.
            Children.Sort((a, b) => a.IdInt.CompareTo(b.IdInt));
        }
        
        /// <summary>
        /// The copy gets the same ContactPointNames list but a new, empty Children list. RootId and
        /// Level are copied in the initializer because the constructor does not set them.
        /// </summary>
        public CheckUpRef GetCopyWithoutChildren()
        {
            return new CheckUpRef(IdInt, Name, ContactPointGroupId, State, IsNorm, IsDefault, MediaFile, 
                ContactPointNames, Details, ParentId, CriticalError, UnitDataReference, UnitData)
                { RootId = RootId, Level = Level };
        }
    }
}
