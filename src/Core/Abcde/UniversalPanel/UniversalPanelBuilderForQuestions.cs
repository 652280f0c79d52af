/*
 * Builds a question panel. Each question shows its title and a set of answer buttons, and a footer
 * button closes the panel. The answers appear in random order, and an OnToggled handler turns the
 * others off when one is toggled on, so each question takes a single choice. In Practice mode only
 * the answer at the front of each question's original list gets a button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Models.Questions;
using Core.Common;
using Core.Physiology.Internal;
using Core.Physiology.Internal.Models.Questions;
using QuestionModel = Core.Abcde.Models.Questions.QuestionModel;
using Core.Signals;
using Core.UI;
using Supyrb;
using TMPro;
using UnityEngine.Events;

namespace Core.Abcde.UniversalPanel
{
    public static class UniversalPanelBuilderForQuestions
    {
        public static void BuildQuestions(
            this UniversalPanelViewController vc, List<QuestionModel> questions,
            Action onPanelClose,
            CaseMode caseMode,
            UnityAction onSetButtonAdditionalCallback = null)
        { 
            // The footer's main action closes the panel, runs the optional extra callback and
            // dispatches UniversalPanelFooterButtonSignal with true. Its close action does the
            // same except for the signal.
            UnityAction onSetButtonCallback = () =>
            {
                vc.ExternalClose();
                onSetButtonAdditionalCallback?.Invoke();

                Supyrb.Signals.Get<UniversalPanelFooterButtonSignal>().Dispatch(true);
            };

            Action onCloseButtonCallback = () =>
            {
                vc.ExternalClose();
                onSetButtonAdditionalCallback?.Invoke();
            };
            
            // All the content below is instantiated between ShowBegin here and ShowEnd at the end.
            vc.ShowBegin(
                footerRightButtonConfig: new TextButtonConfig(
                    Core.Books.TextData.Get(375),
                    onSetButtonCallback,
                    onCloseButtonCallback),
                onPanelExternalClose: onPanelClose
            );

            var panelAnswersOrder = caseMode == CaseMode.Practice;
            foreach (var question in questions)
            {
                var text = vc.InstantiateInContent(vc.questionTitlePrefab);
                text.text = question.Title;

                // Sorting on fresh Guids shuffles the answers, so each build shows a new order.
                foreach (var answer in question.Answers.OrderBy(_ => Guid.NewGuid()))
                {
                    // IndexOf checks the position in the unshuffled list. In Practice mode, for
                    // example, the first listed answer still gets its button whichever shuffled
                    // position it lands in.
                    if (panelAnswersOrder == false || question.Answers.IndexOf(answer) == 0)
                    {
                        var button = vc.InstantiateInContent(vc.answerButtonPrefab);
                        button.gameObject.SetActive(false);
                        button.Init(answer);
                        button.gameObject.SetActive(true);
                        answer.AssignButtonForMultiplayer(button.ButtonReferenceForMultiplayer);

                        // The handler only reacts when an answer is turned on. Turning one off
                        // leaves the other answers unchanged.
                        answer.OnToggled += on =>
                        {
                            if (on)
                            {
                                question.Answers.ForEach(a =>
                                {
                                    if (a != answer)
                                        a.Toggle(false);
                                });
                            }
                        };
                    }
                }
            }

            vc.ShowEnd();
        }
    }
}
