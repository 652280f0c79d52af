/*
 * Inspector-assigned prefabs for report headings, subheadings and row kinds, plus icons for result
 * states and a list of bar sprites; other code reaches them through the controller's
 * reportUiResources field.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core.ReportViewer
{
    public class ReportUiResources : MonoBehaviour
    {
        [SerializeField] public GameObject headingSummaryPrefab;
        [SerializeField] public GameObject headingDetailedReportPrefab;
        
        [SerializeField] public Transform aiSummaryPrefab;
        
        [SerializeField] public GameObject subheadingActionsPrefab;
        [SerializeField] public GameObject subheadingAiDialogPrefab;
        
        [SerializeField] public Row rowPrefab;
        [SerializeField] public RowHeader rowHeaderPrefab;
        [SerializeField] public RowHeader rowHeaderSummaryPrefab;
        [SerializeField] public Transform rowLinePrefab;
        [SerializeField] public RowAction rowActionPrefab;
        
        /// <summary>
        /// Result icons for pass, fail, wrong answer and out of time; which one a row uses is
        /// decided elsewhere.
        /// </summary>
        [SerializeField] public Sprite iconPass;
        [SerializeField] public Sprite iconFail;
        [SerializeField] public Sprite iconWrongAnswer;
        [SerializeField] public Sprite iconOutOfTime;

        [SerializeField] public List<Sprite> bars;
    }
}
