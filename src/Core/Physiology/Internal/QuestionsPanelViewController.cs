/*
 * Builds a list of questions under one content transform, each title followed by its answers in
 * random order, and keeps at most one answer per question switched on. Show, Hide and the close
 * button all go through ToggleVisibility, which raises OnChangeVisibility. The close button also
 * raises OnCloseButtonClicked, but only when the shown set held no diagnosis question.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Physiology.Internal.Models.Questions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Core.Physiology.Internal {
  public class QuestionsPanelViewController : MonoBehaviour {
    [SerializeField]
    private GameObject panelRoot;
    [SerializeField]
    private Transform content;
    [SerializeField]
    private TextMeshProUGUI questionTitlePrefab;
    [SerializeField]
    private AnswerButton answerButtonPrefab;
    [SerializeField]
    private Button closeButton;

    [Inject]
    private DiContainer _container;
    private bool _isDiagnosesQuestions;

    public event Action<bool> OnChangeVisibility;
    public event Action OnCloseButtonClicked;

    private void Awake() {
      closeButton.onClick.AddListener(() => {
        ToggleVisibility(false);
        if (!_isDiagnosesQuestions) {
          OnCloseButtonClicked?.Invoke();
        }
      });
    }

    public void Show(List<QuestionModel> questions) {
      Clear();
      // If any question in the list is a diagnosis, the whole set counts as diagnosis questions,
      // and closing it will not raise OnCloseButtonClicked.
      _isDiagnosesQuestions = questions.Any(q => q.Diagnosis);
      foreach (var question in questions) {
        var questionTitle = _container.InstantiatePrefabForComponent<TextMeshProUGUI>(questionTitlePrefab);
        questionTitle.transform.SetParent(content, false);
        questionTitle.text = question.Question;
        // Ordering by fresh GUIDs shuffles the answers again on each Show.
        foreach (var answer in question.Answers.OrderBy(_ => Guid.NewGuid())) {
          var answerButton = _container.InstantiatePrefabForComponent<AnswerButton>(answerButtonPrefab);
          answerButton.transform.SetParent(content, false);
          answerButton.gameObject.SetActive(false);
          answerButton.Init(answer);
          answerButton.gameObject.SetActive(true);

          // When an answer turns on, every other answer of the same question is turned off, so
          // each question allows a single choice.
          answer.OnToggled += on => {
            if (on) {
              question.Answers.ForEach(a => {
                if (a != answer) {
                  a.Toggle(false);
                }
              });
            }
          };
        }
      }

      ToggleVisibility(true);
    }

    public void Hide() {
      Clear();
      ToggleVisibility(false);
    }

    private void ToggleVisibility(bool visible) {
      panelRoot.SetActive(visible);
      OnChangeVisibility?.Invoke(visible);
    }

    public void Clear() {
      for (var i = content.childCount - 1; i >= 0; i--) {
        Destroy(content.GetChild(i).gameObject);
      }
    }
  }
}
