using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books.V2.Source;
using Core.Diagnostic.Data.CheckTable;

namespace Core.Diagnostic.Data.Report
{
    /// <summary>
    /// The graded outcome of one check-table action: its report elements (items and groups), the
    /// number of things ordered beyond what the case needed, and whether it was done out of time.
    /// </summary>
    public class ActionEvaluation
    {
        public readonly CheckTableAction CheckTableAction;
        public readonly TrackedCheckTableAction TrackedAction;
        public readonly int SectionIndex;
        public readonly int FirstElementIndex;
        public readonly List<IAssessmentElement> AssessmentElements = new List<IAssessmentElement>();
        public readonly HashSet<string> Attributes = new HashSet<string>();
        public int OverappointedCount { get; private set; }

        public ActionEvaluation(CheckTableAction action, TrackedCheckTableAction trackedAction, int sectionIndex,
            int firstElementIndex)
        {
            CheckTableAction = action;
            TrackedAction = trackedAction;
            SectionIndex = sectionIndex;
            FirstElementIndex = firstElementIndex;
        }

        public int CheckTableActionGrade => CheckTableAction?.Grade.OrElse(0) ?? 0;

        /// <summary>
        /// An ordered action that was carried out, but not in its turn.
        /// </summary>
        public bool NotInTime => CheckTableAction != null && CheckTableAction.Ordered && TrackedAction != null
                                 && !TrackedAction.IsDoneInOrder && TrackedAction.Triggers.Any(t => t.IsDone);

        /// <summary>
        /// The items done correctly but late.
        /// </summary>
        public int NotInTimeCount => NotInTime ? CountItems(i => i.Type == AssessmentItemType.Correct) : 0;

        public int LastElementIndex => FirstElementIndex + AssessmentElements.Count - 1;

        public IEnumerable<AssessmentItem> Items => AssessmentElements.SelectMany(e => e switch
        {
            AssessmentGroup group => group.AssessmentItems,
            AssessmentItem item => new[] { item },
            _ => Enumerable.Empty<AssessmentItem>()
        });

        /// <summary>
        /// The expected items plus everything ordered beyond them.
        /// </summary>
        public int TotalCount => CountItems(i => i.Type != AssessmentItemType.Overappointed) + OverappointedCount
                                 + AssessmentElements.OfType<AssessmentGroup>().Sum(g => g.OverappointedCount);

        public IAssessmentElement AddAssessmentElement(IAssessmentElement element)
        {
            AssessmentElements.Add(element);
            return element;
        }

        public void AddOverappointed(int count = 1)
        {
            OverappointedCount += count;
        }

        public void AddAttribute(string attribute)
        {
            Attributes.Add(attribute);
        }

        public int CountItems(Func<AssessmentItem, bool> predicate) => Items.Count(predicate);

        /// <summary>
        /// Numbers the elements section.element(.item), continuing from FirstElementIndex.
        /// </summary>
        public void IndexElements()
        {
            for (int i = 0; i < AssessmentElements.Count; i++)
            {
                AssessmentElements[i].SetIndices(new[] { SectionIndex, FirstElementIndex + i });
            }
        }
    }
}
