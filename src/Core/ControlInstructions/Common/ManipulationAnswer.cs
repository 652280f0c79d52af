/*
 * Lays out a set of answer buttons in a ring around an open button and reveals them one by one
 * when that button is clicked. Each click rewires the open button between ShowButtons and
 * HideButtons, so it toggles the ring. Opening one answer first hides every other answer in
 * otherAnswers, so only one ring is shown at a time. ActivateHorizontalLayout is a separate mode:
 * a layout group arranges the buttons in a row, and they all get the same height.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Core.Signals;
using Core.UI;
using Supyrb;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace Core.ControlInstructions.Common {
    public class ManipulationAnswer : MonoBehaviour {
        public TextButton answerPrefab;
        public Button openButton;
        public List<TextButton> txtButtons;
        public List<ManipulationAnswer> otherAnswers;
        /// <summary>
        /// Index 0 is the closed colour and index 1 the open colour, so at least two entries are
        /// needed.
        /// </summary>
        public Color[] openBtncolors;
        public HorizontalLayoutGroup layoutGroup;
        public ContentSizeFitter contentSizeFitter;

        private bool _isAnimInProgress;

        /// <summary>
        /// Reorder calls this to move each button; replacing it changes how buttons are placed, and
        /// setting it to null leaves buttons in place while their pivots are still updated.
        /// </summary>
        public Action<Transform, Vector3> SetPositionOnReorder = (t, p) => t.position = p;

        /// <summary>
        /// Only the first click is wired here; after that, ShowButtons and HideButtons rewire the
        /// button.
        /// </summary>
        private void Awake() {
            openButton.onClick.AddListener(() => StartCoroutine(ShowButtons()));
        }

        // Изменение высоты рамки путем добавления отступов сверху и снизу
        private void RecalculateButtonsHeight() {
            // Вычисляем максимальную высоту одной кнопки
            var maxHeight = txtButtons.Select(btn => btn.GetComponent<RectTransform>().sizeDelta.y)
                .Prepend(0)
                .Max();

            // Добавляем отступы сверху и снизу
            maxHeight += 20;

            // Обновляем размер всех кнопок с одинаковым отступом сверху и снизу
            foreach (var btn in txtButtons) {
                // Prepend(0) keeps Max from throwing on an empty list; for example, heights 30 and
                // 45 make every button 65 tall.
                btn.GetComponent<RectTransform>().sizeDelta = new Vector2(
                    btn.GetComponent<RectTransform>().sizeDelta.x,
                    maxHeight
                );
            }
        }

        // Что бы кнопки ответов не наслаивались и не перекрывали разные ответы
        public IEnumerator ShowButtons() {
            Debug.Log($"[{nameof(ManipulationAnswer)}] Show buttons...");

            // While a reveal is running, a second click exits here instead of starting a parallel
            // reveal.
            if (_isAnimInProgress) yield break;

            _isAnimInProgress = true;

            Debug.Log($"[{nameof(ManipulationAnswer)}] Checking and hide buttons");
            // Other answers close without animation; the filter lets the list include this answer
            // itself.
            foreach (var otherAnswer in otherAnswers.Where(otherAnswer => otherAnswer != this))
                otherAnswer.HideButtons();

            Debug.Log($"[{nameof(ManipulationAnswer)}] Update OpenButton image color");

            openButton.image.color = openBtncolors[1];

            Reorder();

            // Being last among its siblings makes Unity UI draw this answer's ring above the
            // sibling answers.
            transform.SetAsLastSibling();

            Debug.Log($"[{nameof(ManipulationAnswer)}] Activate TxtButtons");

            // A button appears every 0.06 s; the check is repeated after the wait because a button
            // can be destroyed while the coroutine is suspended.
            foreach (var button in txtButtons.Where(x => x != null && x.gameObject != null)) {
                yield return new WaitForSeconds(0.06f);
                if (button == null || button.gameObject == null)
                    continue;
                button.gameObject.SetActive(true);
            }

            _isAnimInProgress = false;

            Debug.Log($"[{nameof(ManipulationAnswer)}] Reset OpenButton Listeners");

            // The button switches to closing only after the reveal ends, so a click during the
            // reveal still reaches ShowButtons and is dropped by the flag.
            openButton.onClick.RemoveAllListeners();
            openButton.onClick.AddListener(HideButtons);

            yield return new WaitForEndOfFrame();

            Supyrb.Signals.Get<ToggleCursorSignal>().Dispatch(true);

            Debug.Log($"[{nameof(ManipulationAnswer)}] Buttons successful updated.");
        }

        /// <summary>
        /// Undoes ShowButtons: restores the closed colour, makes the next click open again and
        /// deactivates every text button.
        /// </summary>
        private void HideButtons() {
            openButton.image.color = openBtncolors[0];
            openButton.onClick.RemoveAllListeners();
            openButton.onClick.AddListener(() => { StartCoroutine(ShowButtons()); });
            foreach (var button in txtButtons) {
                button.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Places buttons on a circle around this object; with four buttons, countBy is 4 and the
        /// angles are 0, 90, 180 and 270 degrees. Odd counts use count + 1 steps: five buttons step
        /// by 60 degrees with the last moved to 270, and seven step by 45 degrees with the last
        /// moved from 270 to 315.
        /// </summary>
        private void Reorder() {
            var count = txtButtons.Count;
            var center = transform.position;
            // The radius grows by 40 per button within 160 to 400, so 6 buttons give 240; a single
            // button uses 70 instead.
            var radius = Mathf.Clamp(40f * count, 160f, 400f) * 1f;
            var countBy = count % 2 == 0 ? count : count + 1;
            var index = 0;

            if (count == 1)
                radius = 70;

            for (var i = 0; i < count; i++) {
                var angle = count switch {
                    5 => index == 4
                        ? 270 *
                          Mathf.Deg2Rad // Измените угол для 5-й кнопки (0-индексированная, так что это 4-я позиция)
                        : index * 360f / countBy *
                          Mathf.Deg2Rad, // Рассчитываем угол для каждой кнопки относительно countBy
                    7 => index == 6
                        ? (index + 1) * 360f / countBy *
                          Mathf.Deg2Rad // Измените угол для 7-й кнопки (0-индексированная, так что это 6-я позиция)
                        : index * 360f / countBy *
                          Mathf.Deg2Rad, // Рассчитываем угол для каждой кнопки относительно countBy
                    _ => index * 360f / countBy * Mathf.Deg2Rad // Рассчитываем угол для каждой кнопки относительно countBy
                };

                var position = center + new Vector3(
                    Mathf.Cos(angle) * radius,
                    Mathf.Sin(angle) * radius,
                    0
                );

                // The pivot sits on the side facing the centre, so each button grows outward.
                // Buttons on the right half (below 90 or above 270 degrees) get a left pivot, and
                // those on the left half get a right pivot. At exactly 90 or 270 degrees, within
                // 0.01 rad, the pivot is centred.
                var pivotX = Math.Abs(angle - Mathf.PI / 2) < 0.01f ? 0.5f
                    : Math.Abs(angle - 270 * Mathf.Deg2Rad) < 0.01f ? 0.5f
                    : angle < Mathf.PI / 2 || angle > 270 * Mathf.Deg2Rad
                        ? 0
                        : 1;

                txtButtons[i].GetComponent<RectTransform>().pivot = new Vector2(pivotX, 0.5f);

                SetPositionOnReorder?.Invoke(txtButtons[i].transform, position);

                index++;
            }

            transform.position = center;
        }

        /// <summary>
        /// Turning off childControlHeight stops the group from overriding the heights that
        /// RecalculateButtonsHeight sets next.
        /// </summary>
        public void ActivateHorizontalLayout() {
            layoutGroup.childControlHeight = false;
            layoutGroup.enabled = true;
            contentSizeFitter.enabled = true;
            RecalculateButtonsHeight();
        }
    }
}
