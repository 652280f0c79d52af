/*
 * Shows a question panel whose answer options are toggles: either pooled checkboxes or toggles
 * that already exist inside the model. Setup must run first, because both parsing and checking
 * read the name-to-toggle map it builds. ParseMultiselect fills the options in the order Shuffle
 * yields and shows one of two check buttons wired to CheckMultiselect. Checking grades every
 * active toggle into the report as 1 or -1 and colours the results in Training and Learning modes.
 * It then locks the toggles and turns the same button into a retry that hides the panel and calls
 * prepareAction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Books;
using Core.Common;
using Core.Signals;
using Core.Skin;
using Core.UI;
using ModestTree;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Core.Manipulation
{
    public class ManipulationMultiselect : MonoBehaviour
    {
        /// <summary>
        /// The pool grows by cloning its first entry, so at least one checkbox must be assigned.
        /// </summary>
        [SerializeField] private List<Toggle> checkboxes;
        /// <summary>
        /// Index 0 is used when the options are plain checkboxes and index 1 when model toggles are
        /// used.
        /// </summary>
        [SerializeField] private TextButton[] checkMultiselectButton;
        [SerializeField] protected GameObject questionRoot;

        /// <summary>
        /// Index 0 is the selection and outline colour, and Awake replaces it. Indices 1 and 2 mark
        /// correct and incorrect plain checkboxes, and indices 3 and 4 mark correct and incorrect
        /// TogglePort toggles.
        /// </summary>
        private readonly Color[] _colors = {
            new Color(0.6352941f,0f,0.8235294f, 1f), // Purple_500
            new Color(0f, 0.4811321f , 0.2074883f, 1f), // Green_500
            new Color(0.735849f , 0f, 0.1664818f, 1f), // Red_500
            new Color(0f , 1f, 0f, 1f), // Green
            new Color(1f , 0f, 0f, 1f), // Red
        };
        
        protected void Awake()
        {
            _colors[0] = ColorManager.GetNewColor(_colors[0]);
            ShowQuestionPanel(false);
        }

        private Dictionary<string, Toggle> _existingToggleByName;

        public void Setup(ManipulationModel model)
        {
            // Toggle names under the model must be unique, because ToDictionary throws on a
            // duplicate key.
            _existingToggleByName = model
                .GetComponentsInChildren<Toggle>(true)
                .ToDictionary(x => x.name, x => x);
        }

        public void ParseMultiselect(
            ManipulationRuntimeDataItem currentAction,
            CaseMode mode,
            ManipulationModel model,
            Action prepareAction,
            ContextData<ManipulationRuntimeDataItem> runtimeData,
            Action<string> finishOnCriticalError)
        {
            if (!currentAction.AnswerType.IsSome(out var at))
            {
                throw new Exception(currentAction.Heading + " has undefined AnswerType");
            }
            
            var answers = currentAction.Answers;
            var values = new string[answers.Count];
            var toggles = new Toggle[answers.Count];
            
            var hasToggles = false;

            // Each answer is paired with its position in the enumerated order, so values[i] and
            // toggles[i] describe the same option.
            foreach (var (answerData, i) in answers.Shuffle().Select((a, i) => (a, i)))
            {
                values[i] = answerData.Answer;

                // Other answer types leave every slot null, so all options become pooled
                // checkboxes and hasToggles stays false.
                if (at == AnswerType.ButtonGroup || at == AnswerType.Button3DPointer)
                {
                    // If UiElement names no toggle, the slot stays null and SetAnswerOptions falls
                    // back to a plain checkbox. Button3DPointer then leaves that checkbox where it
                    // is.
                    _existingToggleByName.TryGetValue(answerData.UiElement, out var toggle);
                    toggles[i] = toggle;
                    
                    hasToggles = true;
                    
                    if(at == AnswerType.Button3DPointer)
                    {
                        // The toggle is placed at the screen projection of the named child.
                        // Nothing moves if either the child or the toggle is missing.
                        var objectTransform = model.FindChild(answerData.Object);
                        if( objectTransform != null && toggle != null )
                            toggle.transform.position = model.WorldToScreenPoint(objectTransform.position);
                    }
                }
            }

            SetAnswerOptions(values, toggles);
            // For example, a ButtonGroup question with four answers sets hasToggles to true, which
            // shows button 1 and hides button 0.
            checkMultiselectButton[0].gameObject.SetActive(!hasToggles);
            checkMultiselectButton[1].gameObject.SetActive(hasToggles);
            var checkButton = checkMultiselectButton[hasToggles ? 1 : 0];
            checkButton.tmp.text = TextData.Get(TextRepo.CHEMISTRY_CHECKING);
            // Old listeners are cleared so that only the current action's check runs when the
            // button is pressed.
            checkButton.btn.onClick.RemoveAllListeners();
            checkButton.btn.onClick.AddListener(() =>
            {
                CheckMultiselect(currentAction, mode, prepareAction, runtimeData, finishOnCriticalError);
            });
            
            ShowQuestionPanel(true);
        }

        private void CheckMultiselect(
            ManipulationRuntimeDataItem currentAction, 
            CaseMode mode, 
            Action prepareAction, 
            ContextData<ManipulationRuntimeDataItem> runtimeData,
            Action<string> finishOnCriticalError)
        {
            // This picks whichever button ParseMultiselect made visible.
            var button = checkMultiselectButton[0].isActiveAndEnabled ? checkMultiselectButton[0] : checkMultiselectButton[1];
            button.tmp.text = TextData.Get(TextRepo.RETRY_COUNT);
            button.btn.onClick.RemoveAllListeners();
            button.btn.onClick.AddListener(() =>
            {
                ShowQuestionPanel(false);
                prepareAction();
            });
            // Both the active pooled checkboxes and the active model toggles are graded.
            var itemsToProcess = checkboxes.Where(x => x.isActiveAndEnabled).ToList();
            itemsToProcess.AddRange(_existingToggleByName.Values.Where(x => x.isActiveAndEnabled));
            // The score starts at 1 and drops to -1 on the first mismatch. The check at the top of
            // the loop keeps it at -1 after that.
            runtimeData.reportInfo.answers[runtimeData.currentActionIndex] = 1;
            
            foreach (var checkbox in itemsToProcess)
            {
                // Listeners are removed first so that forcing isOn below does not fire the outline
                // handler.
                checkbox.onValueChanged.RemoveAllListeners();
                var answerText = checkbox.GetComponentInChildren<TextMeshProUGUI>(true).text;
                // Correctness is found by matching label text. A label that matches no answer
                // counts as incorrect, and with duplicate answer texts the first match decides.
                var isCorrect = currentAction.Answers.FirstOrDefault(a => a.Answer == answerText)?.IsCorrect ?? false;
                // Only multiselect questions are coloured. Training and Learning reveal
                // correctness, while the other modes show the selection colour.
                if (currentAction.IsMultiselect)
                {
                    if (checkbox.gameObject.name.Contains("TogglePort"))
                    {
                        var img = checkbox.image.gameObject.GetComponent<Image>();
                        if (img != null)
                        {
                            if ((mode == CaseMode.Training || mode == CaseMode.Learning))
                            {
                                var newColor = isCorrect ? 3 : 4;
                                img.color = _colors[newColor];
                            }
                            else
                            {
                                img.color = _colors[0];
                            }
                        }
                    }
                    else
                    {
                        var img = checkbox.image.gameObject.GetComponent<Image>();
                        if (img != null)
                        {
                            if ((mode == CaseMode.Training || mode == CaseMode.Learning))
                            {
                                var newColor = isCorrect ? 1 : 2;
                                img.color = _colors[newColor];
                            }
                            else
                            {
                                img.color = _colors[0];
                            }
                        }
                    }
                }

                
                if (runtimeData.reportInfo.answers[runtimeData.currentActionIndex] == 1)
                {
                    
                // A mismatch is a selected wrong answer or an unselected right one. For example,
                // with correct answers {A, B} and picks A and C, C is selected but wrong, so the
                // score becomes -1.
                if (checkbox.isOn && !isCorrect ||
                    !checkbox.isOn && isCorrect)
                    
                    runtimeData.reportInfo.answers[runtimeData.currentActionIndex] = -1;
                }
                
                // Every graded toggle ends switched on and locked, whatever the user picked.
                checkbox.isOn = true;
                checkbox.interactable = false;
            }

            // A wrong critical answer ends through finishOnCriticalError and skips the automatic
            // retry below.
            if (runtimeData.reportInfo.answers[runtimeData.currentActionIndex] == -1 && currentAction.IsCritical)
            {
                finishOnCriticalError(currentAction.CriticalComment);
                return;
            }

            // In Localization mode the retry handler runs immediately.
            if (mode == CaseMode.Localization)
                button.btn.onClick?.Invoke();
        }

        private void SetAnswerOptions(string[] names, Toggle[] toggles)
        {
            // CheckItems grows the pool to the needed size and hides every pooled checkbox. The
            // loop then reactivates only the ones it uses.
            CheckItems(names.Length);

            // Assign the names and text
            for (var i = 0; i < names.Length; i++)
            {
                // A model toggle takes priority. Otherwise pooled checkbox i is used, which
                // CheckItems guarantees exists.
                var checkbox = toggles[i] != null ? toggles[i] : checkboxes[i];
                var outline = checkbox.image.gameObject.GetComponent<Outline>();
                // The Outline is added once and reused. Its offset is 4 when the image's parent
                // name contains "Checkbox" and 3 otherwise.
                if (outline == null) 
                {
                    outline = checkbox.image.gameObject.AddComponent<Outline>();
                    
                    if(checkbox.image.gameObject.transform.parent.name.Contains("Checkbox")){
                        outline.effectDistance = new Vector2(4, -4);
                    }else{
                        outline.effectDistance = new Vector2(3, -3);
                    }
                }

                var img = checkbox.image.gameObject.GetComponent<Image>();
                if (img != null)
                {
                    // Alpha is restored to full while the existing colour is kept.
                    var tempColor = img.color;
                    tempColor.a = 1f;
                    img.color = tempColor;
                }
      
                outline.enabled = false;

                checkbox.onValueChanged.RemoveAllListeners();
                // The outline appears in the selection colour while the toggle is on.
                checkbox.onValueChanged.AddListener(val =>
                {
                    outline.enabled = val;
                    outline.effectColor = _colors[0];
                });

                // A white disabled colour leaves the graphic untinted once the toggles are locked
                // after checking.
                var colorBlock = ColorBlock.defaultColorBlock;
                colorBlock.disabledColor = Color.white;
                checkbox.colors = colorBlock;


                    // The check mark is made transparent, so the outline alone shows the
                    // selection.
                    checkbox.graphic.color = new Color(0,0,0,0);
                
                checkbox.isOn = false;
                checkbox.interactable = true;

                checkbox.GetComponentInChildren<TextMeshProUGUI>(true).text = names[i];
                checkbox.gameObject.SetActive(true);
            }
        }
        
        private void CheckItems(int requiredSize)
        {
            var currentSize = checkboxes.Count;
            if (requiredSize > currentSize)
            {
                // For example, a pool of 3 with 5 answers gets 2 clones of the first checkbox
                // under the same parent.
                var parent = checkboxes[0].transform.parent;
                var template = checkboxes[0].gameObject;
                for (int i = 0; i < requiredSize - currentSize; i++)
                {
                    var c = Instantiate(template, parent).GetComponent<Toggle>();
                    checkboxes.Add(c);
                }
            }

            foreach (var checkbox in checkboxes)
            {
                checkbox.graphic.color = _colors[0];
                checkbox.isOn = false;
                checkbox.interactable = true;
                checkbox.gameObject.SetActive(false);
            }
        }

        public void ShowQuestionPanel(bool val)
        {
            // The panel is repositioned relative to the camera on every call, whether it is being
            // shown or hidden.
            Supyrb.Signals.Get<MoveObjectRelativeToCameraLockXAxisSignal>().Dispatch(new MoveObjectRelativeToCameraLockXAxisSignal.Config
            {
                objectTransform = questionRoot.transform,
                forward = 0.7f,
                up = 0.45f
            });
            
            questionRoot.SetActive(val);
        }
        
        public void ResetColors()
        {
            // Failures are logged instead of thrown.
            try
            {
                foreach (var checkbox in checkboxes)
                {
                    if (checkbox == null || !checkbox.gameObject.activeSelf) continue;
                    
                    // The first child's Image of each visible pooled checkbox goes back to black.
                    // After that, the TogglePort images are set to white.
                    var image = checkbox.transform.GetChild(0);
                    if (image == null) continue;

                    var imgComponent = image.GetComponent<Image>();
                    if (imgComponent != null) imgComponent.color = Color.black;
                }
                
                var itemsToProcess = checkboxes.Where(x => x.isActiveAndEnabled).ToList();
                itemsToProcess.AddRange(_existingToggleByName.Values.Where(x => x.isActiveAndEnabled));
                
                foreach (var checkbox in itemsToProcess)
                {
                    if (checkbox.gameObject.name.Contains("TogglePort"))
                    {
                        var img = checkbox.image.gameObject.GetComponent<Image>();
                        if (img != null)
                        {
                            img.color = Color.white;
                        }
                    }
                }
                
                var itemsToProcessTwo = checkboxes.Where(x => x.isActiveAndEnabled).ToList();
                itemsToProcessTwo.AddRange(_existingToggleByName.Values.Where(x => x.isActiveAndEnabled));
                
                foreach (var checkbox in itemsToProcessTwo)
                {
                    if (checkbox.gameObject.name.Contains("TogglePort"))
                    {
                        var img = checkbox.image.gameObject.GetComponent<Image>();
                        if (img != null)
                        {
                            img.color = Color.white;
                        }
                    }
                }
            }   
            catch (Exception e)
            {
                Debug.LogError("[ManipulationMultiselect] Failed to ResetColors: " + e.Message);
            }

        }

        public void ResetExistingToggles()
        {
            // Toggles whose objects have been destroyed are skipped. All the others are hidden.
            foreach (var toggle in _existingToggleByName.Values.Where(toggle => toggle != null && toggle.gameObject != null))
            {
                toggle.gameObject.SetActive(false);
            }
        }
    }
}
