/*
 * Builds the top-level dialog list in the universal panel and defines the payload that every
 * section builder receives. BuildDialogs checks six sections: the beginning and ending sides by
 * their Present flag, and the other four by whether a root checkup exists. When none is present it
 * shows nothing at all. Otherwise it adds one button per present section in a fixed order, and
 * each button opens that section's own Build with the same payload. DialogSide calls the payload's
 * ReopenDialogs for back navigation and when it has no actions left.
 */
using System;
using Cysharp.Threading.Tasks;

namespace Core.Communication
{
    public static class UniversalPanelBuilderForDialogs
    {
        public static void BuildDialogs(CommunicationModules modules, UniversalPanelDialogBuilderPayload p)
        {
            var beginningPresent = modules.DialogBeginning.Present;
            var complaintsPresent = modules.DialogComplaints.RootCheckUpRef.IsSome();
            var conversationPresent = modules.DialogConversation.CheckUpRoot.IsSome();
            var diseasePresent = modules.DialogDiseaseAnamnesis.RootCheckUpRef.IsSome();
            var lifePresent = modules.DialogLifeAnamnesis.RootCheckUpRef.IsSome();
            var endingPresent = modules.DialogEnding.Present;
            // With no section present the method returns before ShowBegin, so the panel is left
            // untouched.
            if (!beginningPresent && !complaintsPresent && !conversationPresent && !lifePresent && !diseasePresent && !endingPresent)
                return;

            p.Vc.ShowBegin(Books.TextData.Get(361), onPanelHide: p.OnPanelHide);

            if (beginningPresent)
            {
                var btn = p.Vc.InstantiateInContent(p.Vc.textButtonPrefab);
                btn.tmp.text = Books.TextData.Get(360);
                btn.btn.onClick.AddListener(() => modules.DialogBeginning.Build(p));
                // Interactable state is read once at build time, so a section that runs out of
                // items is greyed out only when this list is built again.
                btn.btn.interactable = modules.DialogBeginning.SomeActionsAvailable();
            }

            if (complaintsPresent)
            {
                var btn = p.Vc.InstantiateInContent(p.Vc.textButtonPrefab);
                btn.tmp.text = Books.TextData.Get(107);
                btn.btn.onClick.AddListener(() => modules.DialogComplaints.Build(p));
                btn.btn.interactable = modules.DialogComplaints.SomeQuestionsAvailable();
            }

            if (conversationPresent)
            {
                var btn = p.Vc.InstantiateInContent(p.Vc.textButtonPrefab);
                btn.tmp.text = Books.TextData.Get(769);
                btn.btn.onClick.AddListener(() => modules.DialogConversation.Build(p));
                btn.btn.interactable = modules.DialogConversation.SomeQuestionsAvailable();
            }

            if (diseasePresent)
            {
                var btn = p.Vc.InstantiateInContent(p.Vc.textButtonPrefab);
                btn.tmp.text = Books.TextData.Get(177);
                btn.btn.onClick.AddListener(() => modules.DialogDiseaseAnamnesis.Build(p));
                btn.btn.interactable = modules.DialogDiseaseAnamnesis.SomeQuestionsAvailable();
            }
            
            if (lifePresent)
            {
                var btn = p.Vc.InstantiateInContent(p.Vc.textButtonPrefab);
                btn.tmp.text = Books.TextData.Get(176);
                btn.btn.onClick.AddListener(() => modules.DialogLifeAnamnesis.Build(p));
                btn.btn.interactable = modules.DialogLifeAnamnesis.SomeQuestionsAvailable();
            }

            if (endingPresent)
            {
                var btn = p.Vc.InstantiateInContent(p.Vc.textButtonPrefab);
                btn.tmp.text = Books.TextData.Get(366);
                btn.btn.onClick.AddListener(() => modules.DialogEnding.Build(p));
                btn.btn.interactable = modules.DialogEnding.SomeActionsAvailable();
            }

            p.Vc.ShowEnd();
        }
    }
    
    /// <summary>
    /// Bundles the view controller and two callbacks that pass unchanged into every section's
    /// Build, letting a section hide the panel or go back to the dialog list.
    /// </summary>
    public class UniversalPanelDialogBuilderPayload
    {
        public readonly CommunicationUniversalPanelViewController Vc;
        public readonly Action OnPanelHide;
        public readonly Action ReopenDialogs;

        public UniversalPanelDialogBuilderPayload(CommunicationUniversalPanelViewController vc, Action onPanelHide, Action reopenDialogs)
        {
            Vc = vc;
            OnPanelHide = onPanelHide;
            ReopenDialogs = reopenDialogs;
        }
    }
}
