/*
 * Central table of check-up ids used by the diagnostic rules, plus research root ids read from
 * JSON. Constants are compile-time, so they can serve as switch labels, as in
 * DiagnosticData.SelectCheckUp. Root ids compared with CheckUpRef.Id are strings, while
 * CheckUpNameToId holds ints matched against IdInt.
 */
using System;
using System.Linq;
using Core.Common;
using Newtonsoft.Json;

namespace Core.Abcde.Diagnostic
{
    public class Status
    {
        /// <summary>
        /// Group root ids are ints, unlike most root ids below, which are strings compared with
        /// CheckUpRef.Id.
        /// </summary>
        public const int GroupARootCheckUpId = 9943;
        public const int GroupBRootCheckUpId = 9944;
        public const int GroupCRootCheckUpId = 9945;
        public const int GroupDRootCheckUpId = 9946;
        public const int GroupERootCheckUpId = 9947;
        public const string GroupResearchesRootCheckUpId = "10163";
        public const string DisplayMonitorTempParentCheckUpId = "10019";
        public const string ComplaintRootCheckUpId = "10032";
        public const string PupillaryPhotoreactionRootId = "10158";
        public const string PupillaryPhotoreactionBothNarrow = "10159";
        public const string PupillaryPhotoreactionRightNarrow = "10160";
        public const string PupillaryPhotoreactionLeftNarrow = "10161";
        public const string PupillaryPhotoreactionBothWide = "10162";
        public const string AssessmentOfRespiratoryMovements = "10292";
        public const string LungAuscultationCheckUpRootId = "10049";
        public const string LungPercussionCheckUpRootId = "10062";
        public const string HeartAuscultationCheckUpRootId = "10074";
        public const string SkinVisualExamCheckUpRootId = "10104";
        public const string PulsePalpationCheckUpRootId = "9956";
        public const string EyesVisualExamCheckUpRootId = "10015";
        public const string MusclePalpationCheckUpRootId = "10106";
        public const string BackVisualExamCheckUpRootId = "10109";
        public const string LegVisualExamCheckUpRootId = "10107";
        public const string BellyPalpationCheckUpRootId = "10086";
        public const string TracheaExamCheckUpRootID = "10272";
        public const string CapillaryFillingCheckUpRootID = "10274";
        public const string VenousAccessProvisionCheckUpRootID = "10276";
        // Параклинические группы. их корни
        public const string EcgResearchRootId = "10012";
        public const string GlucoseResearchRootId = "10018";
        public const string TermometryResearchRootId = "10019";
        
        public static readonly int[] GroupRootCheckUpIds =
        {
            GroupARootCheckUpId,
            GroupBRootCheckUpId,
            GroupCRootCheckUpId,
            GroupDRootCheckUpId,
            GroupERootCheckUpId
        };

        /// <summary>
        /// Physical examination roots as strings, in the form the string-array IsDescendantOf
        /// overload takes.
        /// </summary>
        public static readonly string[] PhysicalExamRootIds =
        {
            AssessmentOfRespiratoryMovements,
            LungAuscultationCheckUpRootId,
            LungPercussionCheckUpRootId,
            HeartAuscultationCheckUpRootId,
            SkinVisualExamCheckUpRootId,
            PulsePalpationCheckUpRootId,
            EyesVisualExamCheckUpRootId,
            MusclePalpationCheckUpRootId,
            BackVisualExamCheckUpRootId,
            LegVisualExamCheckUpRootId,
            BellyPalpationCheckUpRootId,
            TracheaExamCheckUpRootID,
            CapillaryFillingCheckUpRootID
        };
        
        /// <summary>
        /// Int ids matched against CheckUpRef.IdInt, for example the first child's id in
        /// DiagnosticData.SelectCheckUp.
        /// </summary>
        public static class CheckUpNameToId
        {
            public const int ShowImageOnce = 10100;
            public const int DisplayMonitorTemp = 10041;
            public const int ShowMonitorRr = 10048;
            public const int ShowMonitorSaturation = 10034;
            public const int ShowMonitorBp = 10038;
            public const int ShowMonitorEcg = 10039;
        }
        
        /// <summary>
        /// Filled from JSON under the property name given in the attribute, which differs from the
        /// field name.
        /// </summary>
        [JsonProperty("DiseaseHistoryResearchRootIds")]
        public int[] DhResearchRootIds;
        
        [JsonProperty("LabResearchRootCheckUpIds")]
        public int[] LabResearchRootCheckUpIds;
        
        [JsonProperty("InstrumentalResearchRootCheckUpIds")]
        public int[] InstrumentalResearchRootCheckUpIds;

        private int[] _researchRootCheckUpIds;
        /// <summary>
        /// Lazily joins lab then instrumental ids and caches the result on first read, so later
        /// changes to either array are not reflected. Both arrays must be set by then, as
        /// Enumerable.Concat throws on a null source. DiagnosticData passes this to the int-array
        /// IsDescendantOf overload to lock research results.
        /// </summary>
        public int[] ResearchRootCheckUpIds =>
            _researchRootCheckUpIds ??=
                LabResearchRootCheckUpIds
                    .Concat(InstrumentalResearchRootCheckUpIds)
                    .ToArray();

        public const string ActionIdGloves = "Gloves";

        /// <summary>
        /// A deserialisation exception is returned as an error result instead of propagating, and a
        /// parsed Status is converted to a success result implicitly.
        /// </summary>
        public static Res<Status> FromJson(string json)
        {
            try
            {
                return JsonConvert.DeserializeObject<Status>(json);
            }
            catch (Exception ex)
            {
                return (Res<Status>)ex;
            }
        }
    }
}
