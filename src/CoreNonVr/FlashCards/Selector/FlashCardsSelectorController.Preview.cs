using Core.Books.V2;
using Core.Books.V2.Source;
using Core.Common;
using Core.Signals;
using Cysharp.Threading.Tasks;
using Supyrb;

namespace CoreNonVr.FlashCards.Selector
{
    public partial class FlashCardsSelectorController
    {
        /// <summary>
        /// Shows the detail popup of a card set: name, description and preview.
        /// </summary>
        public void OpenPreviewPopup(FlashCardsBundle bundle)
        {
            if (bundle == null)
            {
                return;
            }

            _selectedFlashCardsBundle = bundle;
            SetPreview("PVFC" + bundle.Id);
            _currentView.SetPopUpInfo(bundle);

            Signals.Get<MainMenuAddPopupSignal>().Dispatch(new MainMenuAddPopupSignal.Config(
                MainMenuPopupId.FlashCardsDetails, _currentView.SetActivePopUp, _currentView.popUpRoot.transform));
            Signals.Get<MainMenuShowPopupSignal>().Dispatch(MainMenuPopupId.FlashCardsDetails);
        }

        /// <summary>
        /// Makes this selector the active one (stopping whatever ran before) and hands back the
        /// card data, which is ready once the sets and questions are loaded.
        /// </summary>
        private async UniTask<FlashCardsRef> LoadFlashCards(FlashCardsBundle bundle)
        {
            _selectedFlashCardsBundle = bundle;

            if (ISelectorController.LastActiveController != null)
            {
                await ISelectorController.LastActiveController.Interrupt();
            }

            ISelectorController.LastActiveController = this;
            return _flashCardsRef;
        }
    }
}
