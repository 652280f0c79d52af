/*
 * Fills a shared warning canvas from one of three config kinds and wires up its buttons.
 * ShowWarning first resets everything through HideWarnings, then picks a layout by the config's
 * runtime type: one button, two buttons with an optional image and subheader, or three buttons.
 * Each button click dispatches HideWarningSignal and then runs the config's own callback.
 * HideWarnings strips those listeners so the next warning starts with bare buttons. Init must run
 * once before any show, since it records the inspector font size that serves as the fallback.
 */
using Core.Books;
using Core.Signals;
using Core.UI;
using Supyrb;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Core.Warning
{
    using Signals = Supyrb.Signals;

    public class WarningView : MonoBehaviour
    {
        public GameObject canvas;
        public TextMeshProUGUI warningText;
        public Image warningImage;
        public TextMeshProUGUI warningSubheader;
        public TextButton warningButton1;
        public TextButton warningButton2;
        public TextButton warningButton3;
        
        private float _defaultFontSize;
        
        public void Init()
        {
            // Captured before any config changes the size; a FontSize of 0 or less later restores
            // it, so 0 gives this value while 24 gives 24.
            _defaultFontSize = warningText.fontSize;
            HideWarnings();
        }
        
        public void ShowWarning(WarningConfig config)
        {
            // Clearing first removes the previous warning's listeners; without it, each click
            // would also fire the old callbacks.
            HideWarnings();
            
            canvas.SetActive(true);
            Signals.Get<ToggleCursorSignal>().Dispatch(true);
            
            switch (config)
            {
                case Warning1Config warning1Config:
                    ShowWarning1(warning1Config);
                    return;
                case Warning2Config warning2Config:
                    ShowWarning2(warning2Config);
                    return;
                case Warning3Config warning3Config:
                    ShowWarning3(warning3Config);
                    return;
            }
            
            // Reached only when the config matches none of the three cases, so the canvas is
            // turned off again.
            canvas.SetActive(false);
            Debug.LogError("Warning config is not supported");
        }
        
        private void ShowWarning1(Warning1Config config)
        {
            warningText.text = config.TextConfig.Text;
            warningText.fontSize = config.TextConfig.FontSize <= 0 ? _defaultFontSize : config.TextConfig.FontSize;
            
            warningButton1.gameObject.SetActive(true);
            // Null or empty button text falls back to a TextData entry.
            warningButton1.tmp.text =
                string.IsNullOrEmpty(config.ButtonConfig.Text) ? TextData.Get(187) : config.ButtonConfig.Text;

            // The hide listener is added before the callback, so on click the hide signal is
            // dispatched first.
            warningButton1.btn.onClick.AddListener(HideWarningThroughSignal);
            warningButton1.btn.onClick.AddListener(() =>
            {
                config.ButtonConfig.Call?.Invoke();
            });
        }
        
        private void ShowWarning2(Warning2Config config)
        {
            // The image is shown only when the field is assigned and the config has a sprite; its
            // tint comes from the config and is reset to white on hide.
            if (warningImage != null && config.ImageSprite != null)
            {
                warningImage.gameObject.SetActive(true);
                warningImage.sprite = config.ImageSprite;
                warningImage.color = config.SpriteColor;
            }
            
            // Null, empty or whitespace-only subheader text leaves the subheader hidden.
            if (warningSubheader != null && !string.IsNullOrWhiteSpace(config.SubheaderText))
            {
                warningSubheader.gameObject.SetActive(true);
                warningSubheader.text = config.SubheaderText;
            }
            
            warningText.text = config.TextConfig.Text;
            warningText.fontSize = config.TextConfig.FontSize <= 0 ? _defaultFontSize : config.TextConfig.FontSize;
            
            warningButton1.gameObject.SetActive(true);
            warningButton1.tmp.text =
                string.IsNullOrEmpty(config.Button1Config.Text) ? TextData.Get(5) : config.Button1Config.Text;
            warningButton1.btn.onClick.AddListener(HideWarningThroughSignal);
            warningButton1.btn.onClick.AddListener(() =>
            {
                config.Button1Config.Call?.Invoke();
            });

            warningButton2.gameObject.SetActive(true);
            warningButton2.tmp.text =
                string.IsNullOrEmpty(config.Button2Config.Text) ? TextData.Get(6) : config.Button2Config.Text;
            warningButton2.btn.onClick.AddListener(HideWarningThroughSignal);
            warningButton2.btn.onClick.AddListener(() =>
            {
                config.Button2Config.Call?.Invoke();
            });
        }
        
        private void ShowWarning3(Warning3Config config)
        {
            warningText.text = config.TextConfig.Text;
            warningText.fontSize = config.TextConfig.FontSize <= 0 ? _defaultFontSize : config.TextConfig.FontSize;
            
            warningButton1.gameObject.SetActive(true);
            warningButton1.tmp.text =
                string.IsNullOrEmpty(config.Button1Config.Text) ? TextData.Get(5) : config.Button1Config.Text;
            
            warningButton1.btn.onClick.AddListener(HideWarningThroughSignal);
            warningButton1.btn.onClick.AddListener(() =>
            {
                config.Button1Config.Call?.Invoke();
            });

            warningButton2.gameObject.SetActive(true);
            warningButton2.tmp.text =
                string.IsNullOrEmpty(config.Button2Config.Text) ? TextData.Get(6) : config.Button2Config.Text;
            warningButton2.btn.onClick.AddListener(HideWarningThroughSignal);
            warningButton2.btn.onClick.AddListener(() =>
            {
                config.Button2Config.Call?.Invoke();
            });
            
            // The third button is used only by this layout, and its default label is another
            // TextData entry.
            warningButton3.gameObject.SetActive(true);
            warningButton3.tmp.text =
                string.IsNullOrEmpty(config.Button3Config.Text) ? TextData.Get(10) : config.Button3Config.Text;
            warningButton3.btn.onClick.AddListener(HideWarningThroughSignal);
            warningButton3.btn.onClick.AddListener(() =>
            {
                config.Button3Config.Call?.Invoke();
            });
        }

        /// <summary>
        /// Goes through the signal rather than calling HideWarnings directly, so WarningController
        /// also unblocks input and forgets the shown config.
        /// </summary>
        private static void HideWarningThroughSignal()
        {
            Signals.Get<HideWarningSignal>().Dispatch();
        }

        public void HideWarnings()
        {
            // Called on init, before each show and on every hide, so it returns all buttons, the
            // image and the subheader to their hidden, listener-free state.
            canvas.SetActive(false);

            warningButton1.btn.onClick.RemoveAllListeners();
            warningButton1.gameObject.SetActive(false);
            warningButton2.btn.onClick.RemoveAllListeners();
            warningButton2.gameObject.SetActive(false);
            warningButton3.btn.onClick.RemoveAllListeners();
            warningButton3.gameObject.SetActive(false);

            if (warningImage != null)
            {
                // Restores opaque white so a sprite tint from a Warning2Config does not carry into
                // the next warning that uses the image.
                warningImage.color = new Color(1, 1, 1, 1);
                warningImage.gameObject.SetActive(false);
            }

            if (warningSubheader != null)
            {
                warningSubheader.gameObject.SetActive(false);
            }
        }
    }
}
