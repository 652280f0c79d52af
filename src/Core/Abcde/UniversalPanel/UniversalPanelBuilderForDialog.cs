/*
 * Runs a spoken question-and-answer flow over a check-up tree where questions hold answers and
 * answers hold follow-up questions. A question counts as answered once all its answer children are
 * locked. An unanswered root plays its dialog at once. Otherwise the panel lists the unanswered
 * follow-ups, and each one plays its dialog when clicked. When a dialog finishes, its answers are
 * selected and BuildDialog runs again from the root, either rebuilding the list or calling
 * onBackFromPanel once nothing remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Abcde.Diagnostic;
using Core.Books;
using Core.Books.V2;
using Core.Common;
using Core.SpeechKit;
using Core.UI;
using Supyrb;
using UnityEngine;

namespace Core.Abcde.UniversalPanel
{
	public static class UniversalPanelBuilderForDialog
	{
		public static void BuildDialog(this UniversalPanelViewController vc, CheckUpRef rootQuestion,
			Action onBackFromPanel, Action onPanelExternalClose)
		{
			// The dialog plays without showing the panel. Reenter rebuilds once it ends.
			if (!QuestionAnswered(vc, rootQuestion))
			{
				PlayDialog(vc, rootQuestion, Reenter);
			}
			else
			{
				var unansweredQuestions = GetUnansweredQuestions(vc, rootQuestion);

				if (!unansweredQuestions.Any())
				{
					onBackFromPanel?.Invoke();
					return;
				}

				vc.NavigateTo(null);
				// The back button and the footer button both route to "back", which the navigation
				// map sends to onBackFromPanel. The footer button also dispatches its signal.
				vc.ShowBegin(onBackButtonPressed: () => vc.NavigateTo("back"),
					footerLeftButtonConfig: new TextButtonConfig(TextData.Get(76),
						() =>
						{
							vc.NavigateTo("back");
							Supyrb.Signals.Get<Core.Signals.UniversalPanelFooterButtonSignal>().Dispatch(true);
						}, () => vc.NavigateTo("back")),
					onPanelExternalClose: () => { onPanelExternalClose?.Invoke(); }, onPanelNavigation: new Dictionary<string, Action>
					{
						{ "back", onBackFromPanel },
					});

				foreach (var question in unansweredQuestions)
				{
					AddQuestion(vc, question, Reenter);
				}

				vc.ShowEnd();
			}

			// Re-running from the root after each dialog re-reads the locked state, so newly
			// answered questions drop out of the list.
			void Reenter()
			{
				BuildDialog(vc, rootQuestion, onBackFromPanel, onPanelExternalClose);
			}
		}

		private static void AddQuestion(this UniversalPanelViewController vc, CheckUpRef question, Action reenter)
		{
			var button = vc.InstantiateInContent(vc.textButtonPrefab);
			button.tmp.text = question.Name;

			button.btn.onClick.AddListener(delegate
			{
				PlayDialog(vc, question, reenter);
			});
		}

		private static bool QuestionAnswered(this UniversalPanelViewController vc, CheckUpRef question)
		{
			// All returns true on an empty list, so a question without answers counts as answered.
			return question.Children.All(a =>
				vc.ScenarioState.DiagnosticData.LockedCheckupIds.Contains(a.Id));
		}

		/// <summary>
		/// Stops at the first unanswered question on each path and does not descend further. For
		/// example, if the root is answered and its answer has follow-ups Q1 (unanswered) and Q2
		/// (answered, leading to an unanswered Q3), the result is [Q1, Q3].
		/// </summary>
		public static List<CheckUpRef> GetUnansweredQuestions(this UniversalPanelViewController vc, CheckUpRef question)
		{
			if (!QuestionAnswered(vc, question))
			{
				return new List<CheckUpRef> { question };
			}

			var nextQuestions = new List<CheckUpRef>();
			foreach (var child in question.Children)
			{
				foreach (var subChild in child.Children)
				{
					nextQuestions.AddRange(vc.GetUnansweredQuestions(subChild));
				}
			}

			return nextQuestions;
		}

		private static void PlayDialog(this UniversalPanelViewController vc, CheckUpRef question, Action onDialogFinished)
		{
			var entries = new List<Phrase>
				{
					new Phrase(question.Details.OrElse(string.Empty), CharacterType.Player)
				};
			var answers = question.Children;
			entries.AddRange(answers.Select(answer => new Phrase(answer.Details.OrElse(string.Empty), CharacterType.AI)));

			Supyrb.Signals.Get<AbcdeSignals.AudioManagerPlayDialogSignal>().Dispatch(entries, () =>
			{
				// Counted across the whole complaint tree before this question's answers are
				// selected. A count of 1 means this is the last open question, so its answers are
				// locked.
				bool isLastQuestion = vc.GetTotalUnansweredQuestionsCount() == 1;
				foreach (var answer in answers)
				{
					vc.ScenarioState.DiagnosticData.SelectCheckUp(answer, Opt<DhType>.None(), forceLockAfterSelection: isLastQuestion);
				}

				onDialogFinished.Invoke();
			});
		}

		private static int GetTotalUnansweredQuestionsCount(this UniversalPanelViewController vc)
		{
			var notQuestion = vc.ScenarioState.DiagnosticData.ScenarioRuntimeData.CheckUpsById[Status.ComplaintRootCheckUpId];
			return notQuestion.Children.Sum(q => vc.GetTotalUnansweredQuestionsCountRecursive(q));
		}
		private static int GetTotalUnansweredQuestionsCountRecursive(this UniversalPanelViewController vc,
			CheckUpRef question)
		{
			// Unlike GetUnansweredQuestions, this keeps descending below unanswered questions and
			// counts nested ones too.
			int count = vc.QuestionAnswered(question) ? 0 : 1;

			foreach (var child in question.Children)
			{
				foreach (var subChild in child.Children)
				{
					count += vc.GetTotalUnansweredQuestionsCountRecursive(subChild);
				}
			}

			return count;
		}
	}
}
