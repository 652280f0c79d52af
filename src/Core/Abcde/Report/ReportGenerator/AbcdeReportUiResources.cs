/*
 * Unity component whose public serialized fields hold prefab references set in the inspector.
 * There is one ReportEntryViewController prefab and Transform prefabs for a header, the
 * diagnostic, user action, incomplete, unnecessary, diagnoses and questions roots, and an AI
 * summary.
 */
using Core.Physiology.Internal.Report;
using UnityEngine;

namespace Core.Abcde.Report.ReportGenerator
{
    public class AbcdeReportUiResources : MonoBehaviour
    {
        [SerializeField] public ReportEntryViewController reportEntryPrefab;
        [SerializeField] public Transform                 headerPrefab;
        [SerializeField] public Transform                 diagnosticRootPrefab;
        [SerializeField] public Transform                 userActionsRootPrefab;
        [SerializeField] public Transform                 incompleteActionsRootPrefab;
        [SerializeField] public Transform                 unnecessaryActionsRootPrefab;
        [SerializeField] public Transform                 diagnosesRootPrefab;
        [SerializeField] public Transform                 questionsRootPrefab;
        [SerializeField] public Transform                 aiSummaryPrefab;
    }
}
