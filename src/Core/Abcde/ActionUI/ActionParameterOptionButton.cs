/*
 * A clickable option in an action parameter list. Init stores the title, shows it on the label,
 * wires the click callback and keeps an optional second callback that ClickExternal forwards a
 * user name to. Each time the button is enabled, it resizes its layout height to fit its text two
 * frames later.
 */
using System;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Abcde.ActionUI
{
    public class ActionParameterOptionButton: MonoBehaviour
    {
        [SerializeField]
        public Button btn;
        [SerializeField]
        public TMPro.TextMeshProUGUI tmp;
        [SerializeField]
        private LayoutElement layoutElement;
        
        private Action<string> _clickExternal;
        public string Title { get; private set; }

        public ActionParameterOptionButton Init(string titleText, Action onClick, Action<string> onClickExternal = null)
        {
            Title = titleText;
            tmp.text = titleText;
            // The lambda calls onClick only if it was given, so a null onClick leaves the button
            // doing nothing on click.
            btn.onClick.AddListener(() => onClick?.Invoke());
            _clickExternal = onClickExternal;
            
            return this;
        }

        public void ClickExternal(string userName)
        {
            _clickExternal?.Invoke(userName);
        }
        
        private void OnEnable()
        {
            SetHeightAfterDelay().Forget();
        }
        
        private async UniTaskVoid SetHeightAfterDelay()
        {
            await UniTask.DelayFrame(2);
            // The fields are checked again here because the delay gives them time to be destroyed
            // or never assigned.
            if (layoutElement == null || tmp == null)
                return;
            // The preferred height is the text height plus 40, so text needing 60 units gets a
            // height of 100.
            layoutElement.preferredHeight = tmp.GetPreferredValues().y + 40f;
        }
    }
}
