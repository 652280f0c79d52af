/*
 * Drives the scenario screen. Init links each toolbar button to opening or closing a panel and
 * subscribes to every panel's visibility event. ScenarioLaunch binds the data, sets the question
 * buttons, shows the canvas and starts at 1x, and ScenarioFinish undoes this. Init must run before
 * ScenarioLaunch, because SetSpeed calls the stored controller and the question buttons read the
 * stored question list. Panels are kept mutually exclusive: when one becomes visible, its handler
 * passes a ToggleGroup mask to DisableGroup, which closes the others, and those closures can raise
 * further visibility events that switch off their own buttons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Physiology.Internal.Models.DataRequest;
using Core.Physiology.Internal.Models.Questions;
using Core.UI;
using Core.UI.DiseaseHistoryTablet;
using Cysharp.Threading.Tasks;
using Pulse.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal {
  public class PhysiologyView : MonoBehaviour {
    [Header("UI")]
    [SerializeField]
    public GameObject canvas;
    [SerializeField]
    private VSMViewController vsmViewController;
    [SerializeField]
    private ActionsPanelViewController actionsPanelViewController;
    [SerializeField]
    private DataRequestViewController dataRequestViewController;
    [SerializeField]
    private SingleActionPanelViewController actionPanelViewController;
    [SerializeField]
    private QuestionsPanelViewController questionsPanelViewController;
    [SerializeField]
    private DiseaseHistoryPanelViewController diseaseHistoryPanelViewController;
    [Header("Top Buttons")]
    [SerializeField]
    private Button homeButton;
    [SerializeField]
    private Button slowDownButton;
    [SerializeField]
    private TextMeshProUGUI speedDisplay;
    [SerializeField]
    private Button speedUpButton;
    [SerializeField]
    private Button finishScenarioButton;
    [Header("Left Buttons")]
    [SerializeField]
    private ToggleButton monitorButton;
    [SerializeField]
    private ToggleButton diseaseHistoryButton;
    [Header("Bottom Buttons")]
    [SerializeField]
    private ToggleButton actionsButton;
    [SerializeField]
    private ToggleButton dataRequestsButton;
    [SerializeField]
    private ToggleButton substanceBolusButton;
    [SerializeField]
    private ToggleButton infussionButton;
    [SerializeField]
    private ToggleButton oxygenButton;
    [SerializeField]
    private ToggleButton compressionButton;
    [SerializeField]
    private ToggleButton diagnosesButton;
    [SerializeField]
    private ToggleButton finishButton;
    private PhysiologyController _controller;
    /// <summary>
    /// Speed multipliers chosen by _currentSimulationSpeedIndex; index 1 (1x) is the speed that
    /// ScenarioLaunch and ScenarioFinish set.
    /// </summary>
    private static readonly float[] SimulationSpeeds = { 0, 1, 2, 4 };
    private int _currentSimulationSpeedIndex;
    private List<QuestionModel> _questionModels;

    public IEnumerable<DataRequestModel> LastActiveDataRequests => dataRequestViewController.LastActiveDataRequests;

    public void Init(PhysiologyController controller) {
      _controller = controller;

      finishScenarioButton.onClick.AddListener(() => controller.TriggerClose(true, true));
      homeButton.onClick.AddListener(() => controller.TriggerClose(false, true));

      monitorButton.AssignActions(() => { vsmViewController.Toggle(true, true).Forget(); }, () => {
        vsmViewController
          .Toggle(false, true).Forget();
      });
      // However the monitor closes, the toggle button is switched off so that it matches the
      // panel.
      vsmViewController.OnChangeVisibility += visible => {
        if (!visible) {
          monitorButton.Deactivate(true);
        }
      };

      diseaseHistoryButton.AssignActions(() => {
        diseaseHistoryPanelViewController
          .ToggleVisibility(true);
      }, () => {
        diseaseHistoryPanelViewController
          .ToggleVisibility(false);
      });
      diseaseHistoryPanelViewController.OnChangeVisibility += visible => {
        if (visible) {
          controller.StopSpeakerBriefing();
        }
        else {
          diseaseHistoryButton.Deactivate(true);
        }
      };

      actionsButton.AssignActions(() => {
        actionsPanelViewController
          .ToggleVisibility(true);
      }, () => {
        actionsPanelViewController
          .ToggleVisibility(false);
      });
      actionsPanelViewController.OnChangeVisibility += visible => {
        if (visible) {
          // The mask leaves out AllActions because this is the panel that just opened; each
          // visibility handler below likewise leaves out its own flag so it does not close itself.
          DisableGroup(ToggleGroup.DataRequests | ToggleGroup.Bolus | ToggleGroup.Infussion | ToggleGroup.Oxygen |
                       ToggleGroup.Compression | ToggleGroup.SingleAction | ToggleGroup.Questions);
        }
        else {
          actionsButton.Deactivate(true);
        }
      };

      dataRequestsButton.AssignActions(() => {
        dataRequestViewController.ToggleVisibility(true);
      }, () => {
        dataRequestViewController.ToggleVisibility(false);
      });
      dataRequestViewController.OnChangeVisibility += visible => {
        if (visible) {
          DisableGroup(ToggleGroup.AllActions | ToggleGroup.Bolus | ToggleGroup.Infussion | ToggleGroup.Oxygen |
                       ToggleGroup.Compression | ToggleGroup.SingleAction | ToggleGroup.Questions);
        }
        else {
          dataRequestsButton.Deactivate(true);
        }
      };

      diagnosesButton.AssignActions(() => {
        // Diagnosis questions belong to the diagnoses button and the rest to the finish button;
        // opening one set switches off the other set's button, since both share one panel.
        questionsPanelViewController.Show(_questionModels.Where(q => q.Diagnosis).ToList());
        finishButton.Deactivate(true);
      }, () => { questionsPanelViewController.Hide(); });

      finishButton.AssignActions(() => {
        questionsPanelViewController.Show(_questionModels.Where(q => !q.Diagnosis).ToList());
        diagnosesButton.Deactivate(true);
      }, () => { questionsPanelViewController.Hide(); });

      // Closing the non-diagnosis set acts like the finish-scenario button and ends the scenario
      // through TriggerClose(true, true); the panel raises this event only when the set it showed
      // had no diagnosis question.
      questionsPanelViewController.OnCloseButtonClicked += finishScenarioButton.onClick.Invoke;
      questionsPanelViewController.OnChangeVisibility += visible => {
        if (visible) {
          DisableGroup(ToggleGroup.AllActions | ToggleGroup.DataRequests | ToggleGroup.Bolus | ToggleGroup.Infussion |
                       ToggleGroup.Oxygen | ToggleGroup.Compression | ToggleGroup.SingleAction);
        }
        else {
          // Both buttons are reset because the closed panel may have shown either set.
          diagnosesButton.Deactivate(true);
          finishButton.Deactivate(true);
        }
      };

      // SetSpeed ignores indices outside the table, so a press past either end does nothing.
      speedUpButton.onClick.AddListener(() => { SetSpeed(_currentSimulationSpeedIndex + 1); });
      slowDownButton.onClick.AddListener(() => { SetSpeed(_currentSimulationSpeedIndex - 1); });

      substanceBolusButton.AssignActions(() => {
        actionsPanelViewController.RequestSpecificAction("SubstanceBolus");
        // The mask leaves out this button's own flag and SingleAction, so neither this button nor
        // the single-action panel is switched off; the other three single-action buttons are.
        DisableGroup(ToggleGroup.AllActions | ToggleGroup.DataRequests | ToggleGroup.Infussion | ToggleGroup.Oxygen |
                     ToggleGroup.Compression | ToggleGroup.Questions);
      }, () => { actionPanelViewController.Hide(); });

      infussionButton.AssignActions(() => {
        actionsPanelViewController.RequestSpecificAction("SubstanceCompoundInfusion");
        DisableGroup(ToggleGroup.AllActions | ToggleGroup.DataRequests | ToggleGroup.Bolus | ToggleGroup.Oxygen |
                     ToggleGroup.Compression | ToggleGroup.Questions);
      }, () => { actionPanelViewController.Hide(); });

      oxygenButton.AssignActions(() => {
        actionsPanelViewController.RequestSpecificAction("SupplementalOxygen");
        DisableGroup(ToggleGroup.AllActions | ToggleGroup.DataRequests | ToggleGroup.Bolus | ToggleGroup.Infussion |
                     ToggleGroup.Compression | ToggleGroup.Questions);
      }, () => { actionPanelViewController.Hide(); });

      compressionButton.AssignActions(() => {
        actionsPanelViewController.RequestSpecificAction("ChestCompression");
        DisableGroup(ToggleGroup.AllActions | ToggleGroup.DataRequests | ToggleGroup.Bolus | ToggleGroup.Infussion |
                     ToggleGroup.Oxygen | ToggleGroup.Questions);
      }, () => { actionPanelViewController.Hide(); });

      // Opening the single-action panel closes the other panels; closing it switches off all four
      // single-action buttons, whichever one opened it.
      actionPanelViewController.OnChangeVisibility += visible => {
        if (visible) {
          DisableGroup(ToggleGroup.AllActions | ToggleGroup.DataRequests | ToggleGroup.Questions);
        }
        else {
          DisableGroup(ToggleGroup.Bolus | ToggleGroup.Infussion | ToggleGroup.Oxygen | ToggleGroup.Compression);
        }
      };
    }

    void Start() {
      // The canvas stays hidden until ScenarioLaunch shows it.
      canvas.SetActive(false);
    }

    /// <summary>
    /// True when every bit of element is set in group, e.g. Contains(Bolus | Oxygen, Oxygen) is
    /// true and Contains(Bolus | Oxygen, Questions) is false.
    /// </summary>
    private static bool Contains(ToggleGroup group, ToggleGroup element) => ((group & element) == element);

    /// <summary>
    /// Checks each flag in turn and switches off the matching button, closing its panel where it
    /// has one; flags not in the mask are left alone.
    /// </summary>
    private void DisableGroup(ToggleGroup group) {
      if (Contains(group, ToggleGroup.AllActions)) {
        actionsButton.Deactivate(false);
        actionsPanelViewController.ToggleVisibility(false);
      }

      if (Contains(group, ToggleGroup.DataRequests)) {
        dataRequestsButton.Deactivate(false);
        dataRequestViewController.ToggleVisibility(false);
      }

      if (Contains(group, ToggleGroup.Questions)) {
        finishButton.Deactivate(true);
        diagnosesButton.Deactivate(true);
        // Hide clears the answer buttons and raises the questions panel's visibility event, whose
        // handler in Init deactivates both question buttons again.
        questionsPanelViewController.Hide();
      }

      if (Contains(group, ToggleGroup.Bolus)) {
        substanceBolusButton.Deactivate(true);
      }

      if (Contains(group, ToggleGroup.Infussion)) {
        infussionButton.Deactivate(true);
      }

      if (Contains(group, ToggleGroup.Oxygen)) {
        oxygenButton.Deactivate(true);
      }

      if (Contains(group, ToggleGroup.Compression)) {
        compressionButton.Deactivate(true);
      }

      if (Contains(group, ToggleGroup.SingleAction)) {
        actionPanelViewController.Hide();
      }
    }

    /// <summary>
    /// questions must not be null: it is counted here and filtered later, when a question button is
    /// pressed.
    /// </summary>
    public void ScenarioLaunch(PulseData data, List<DataRequestModel> dataRequestModels, List<QuestionModel> questions) {
      vsmViewController.SetDataSource(data);
      dataRequestViewController.SetDataSource(data, dataRequestModels);
      _questionModels = questions;
      // Each question button gets whether its set has members; e.g. two diagnosis questions and no
      // others pass true to diagnosesButton.Toggle and false to finishButton.Toggle.
      diagnosesButton.Toggle(questions.Count(q => q.Diagnosis) > 0);
      finishButton.Toggle(questions.Count(q => !q.Diagnosis) > 0);
      canvas.SetActive(true);
      // Index 1 is 1x, so each launch starts at that speed whatever the previous scenario was left
      // at.
      SetSpeed(1);
    }

    public void ScenarioFinish() {
      canvas.SetActive(false);
      // Speed goes back to 1x (index 1) when the scenario ends.
      SetSpeed(1);
      vsmViewController.Clear();
      diseaseHistoryPanelViewController.Clear();
      dataRequestViewController.Clear();
      questionsPanelViewController.Clear();
      actionPanelViewController.Hide();
      monitorButton.Deactivate(false);
      diseaseHistoryButton.Deactivate(false);
      actionsButton.Deactivate(false);
      dataRequestsButton.Deactivate(false);
      diagnosesButton.Deactivate(false);
      finishButton.Deactivate(false);
    }

    /// <summary>
    /// Returns without any change for an index below 0 or at or above the table length. For a valid
    /// index it updates both buttons, the display and the controller: e.g. index 3 gives 4x, turns
    /// off speed-up and shows "4x", while index 0 gives 0x and turns off slow-down.
    /// </summary>
    private void SetSpeed(int speedIndex) {
      if (speedIndex < 0) {
        return;
      }

      if (speedIndex >= SimulationSpeeds.Length) {
        return;
      }


      speedUpButton.interactable = speedIndex != SimulationSpeeds.Length - 1;
      slowDownButton.interactable = speedIndex != 0;
      _currentSimulationSpeedIndex = speedIndex;
      var value = SimulationSpeeds[_currentSimulationSpeedIndex];
      // Whole values print without decimals ("2x") and others with one ("0.5x"); every value in
      // the current table is whole.
      speedDisplay.text = value % 1 == 0 ? $"{value:0}x" : $"{value:0.0}x";
      _controller.SetSimulationSpeed(value);
    }

    public void AddToDiseaseHistory(string text) {
      diseaseHistoryPanelViewController.AddContent(text);
    }

    [Flags]
    private enum ToggleGroup {
      AllActions = 1 << 0x00,
      DataRequests = 1 << 0x01,
      Bolus = 1 << 0x02,
      Infussion = 1 << 0x03,
      Oxygen = 1 << 0x04,
      Compression = 1 << 0x05,
      SingleAction = 1 << 0x06,
      Questions = 1 << 0x07,
    }
  }
}
