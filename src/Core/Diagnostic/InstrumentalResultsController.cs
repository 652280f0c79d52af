/*
 * Unity component that turns a question ID from the instrumental research tree into a check table
 * registration on the DiagnosticController found on the same GameObject. It walks checkup "2815"
 * through two levels of children and looks for the question among the children of each node at the
 * lower level. It then passes the parent ID of the match to RegisterTriggerInvoke. Awake must run
 * first so the controller is cached.
 */
using System.Linq;
using UnityEngine;
using Zenject;

namespace Core.Diagnostic
{
    public class InstrumentalResultsController : MonoBehaviour
    {
        [Inject]
        private Books.V2.DbRef _dbRef;

        private DiagnosticController _diagnosticController;

        private void Awake()
        {
            _diagnosticController = GetComponent<DiagnosticController>();
        }

        public void AddToDiseaseHistoryNewUI(string questionId)
        {
            var instrumentalResearchCheckup = _dbRef.CheckUpsRef.CheckUpsById["2815"];
            // If no match carries a parent ID, an empty string is registered; if several match,
            // the last one found wins.
            var parentId = "";
            foreach (var checkupRef in instrumentalResearchCheckup.Children)
            {
                foreach (var checkObject in checkupRef.Children)
                {
                    var targetChild = checkObject.Children.FirstOrDefault(x => x.Id == questionId);
                    if (targetChild != null && !targetChild.ParentId.IsNone())
                        parentId = targetChild.ParentId.Unwrap();
                }
            }

            _diagnosticController.checkTableController.RegisterTriggerInvoke(parentId, true, true, true);
        }

        public void Clean()
        {
        }
    }
}
