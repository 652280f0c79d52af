/*
 * A recycled list cell that shows one bundle's name and, when clicked, passes that bundle to the
 * callback supplied by ConfigureCell.
 */
using Core.Books;
using Core.Books.V2.Source;
using Core.UI.RecyclingListView;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CoreNonVr.FlashCards.Selector
{ 
    public class FlashCardsSelectorPreview : RecyclingListViewItem
    {
        public TextMeshProUGUI bundleName;
        public Button          button;
        public Image           background;

        private FlashCardsBundle       _flashCardsBundle;
        private Action<FlashCardsBundle> _openPopupAction;

        private void Awake()
        {
            // Added once per cell; because cells are reused, ConfigureCell swaps the bundle and
            // callback that this listener reads.
            button.onClick.AddListener(ButtonListener);
        }

        public void ConfigureCell(FlashCardsBundle flashCardsBundle, Action<FlashCardsBundle> openPopupAction)
        {
            _openPopupAction =  openPopupAction;
            
            _flashCardsBundle = flashCardsBundle;
            bundleName.text   = flashCardsBundle.Name;
            Color colorPanel      = background.color;
            // Keeps the background's RGB and sets only its alpha to 0.25.
            colorPanel.a      = .25f;
            background.color =  colorPanel;
            bundleName.color  = Color.black;
        }

        private void ButtonListener()
        {
            _openPopupAction?.Invoke(_flashCardsBundle);
        }
    }
}
