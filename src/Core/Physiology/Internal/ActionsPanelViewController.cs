/*
 * Lists actions as buttons sorted by name and republishes either a button press or a lookup by Id
 * as the same OnActionButtonClicked event. Launch rebuilds both the buttons and the model list
 * that RequestSpecificAction searches, so Launch has to run before any lookup. ToggleVisibility
 * shows or hides the panel and reports the new state, and the close button routes through it with
 * false.
 */
using Core.Physiology.Internal.Models.Action;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Physiology.Internal
{
    public class ActionsPanelViewController : MonoBehaviour
    {
        [SerializeField] private GameObject root;
        [SerializeField] private ActionButton actionButtonPrefab;
        [SerializeField] private Transform contentRoot;

        [SerializeField] private Button closeButton;

        public event Action<bool> OnChangeVisibility;
        public event Action<ComplexActionModel> OnActionButtonClicked;

        private List<ComplexActionModel> _actionModels;

        private void Awake()
        {
            closeButton.onClick.AddListener(() => { ToggleVisibility(false); });
        }

        public void Launch(IEnumerable<ComplexActionModel> actions)
        {
            // Destroy is deferred to the end of the frame, so the old buttons stay in the
            // hierarchy alongside the new ones until then.
            for (var i = contentRoot.childCount - 1; i >= 0; --i)
            {
                Destroy(contentRoot.GetChild(i).gameObject);
            }

            _actionModels = new List<ComplexActionModel>();

            foreach (var model in actions.OrderBy(a => a.Name))
            {
                _actionModels.Add(model);
                InitializeActionButton(model);
            }
        }

        public void ToggleVisibility(bool visible)
        {
            root.SetActive(visible);

            OnChangeVisibility?.Invoke(visible);
        }

        private void InitializeActionButton(ComplexActionModel actionModel)
        {
            var button = Instantiate(actionButtonPrefab, contentRoot, false);

            button.Init(actionModel.Name, () => { OnActionButtonClicked?.Invoke(actionModel); });
        }

        public void RequestSpecificAction(string actionType)
        {
            // Matches on Id, not on the displayed Name; if two models share an Id, the first in
            // name order wins.
            var model = _actionModels.FirstOrDefault(model => model.Id == actionType);

            if (model == null)
            {
                throw new Exception("[ActionsPanelViewController] Cannot request specific action, type not found: " + actionType);
            }

            OnActionButtonClicked?.Invoke(model);
        }
    }
}
