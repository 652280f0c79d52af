/*
 * Combines a raw bundle's fields with its question list and a development status value.
 */
using System.Collections.Generic;
using System.Linq;

namespace Core.Books.V2.Source {
    public class FlashCardsBundle : FlashCardsBundleRaw {
        private readonly List<FlashCardsQuestion> _questions;
        public readonly  int                      DevelopmentStatus;

        /// <summary>
        /// Builds a new list of active questions on every read, so changes to the returned list
        /// never reach the stored questions.
        /// </summary>
        public List<FlashCardsQuestion> Questions => _questions.Where(q => q.IsActive).ToList();

        /// <summary>
        /// The specialization and competence lists are shared by reference with the raw bundle, not
        /// copied.
        /// </summary>
        public FlashCardsBundle(FlashCardsBundleRaw bundle, List<FlashCardsQuestion> questions, int developmentStatus) {
            Id                 = bundle.Id;
            Name               = bundle.Name;
            Description        = bundle.Description;
            SpecializationIds  = bundle.SpecializationIds;
            CompetencesIds     = bundle.CompetencesIds;
            DevelopmentStatusId = bundle.DevelopmentStatusId;
            QuestionsPerSession = bundle.QuestionsPerSession;
            _questions          = questions;
            DevelopmentStatus   = developmentStatus;
        }

    }
}
