/*
 * Declares the view that a Type3Controller works through. It receives the controller in Init and
 * can be toggled on or off. It shows and hides hints, button options and selection questions, and
 * it shows exam details and check-up hints.
 */
using System;
using System.Collections.Generic;
using Core.Common;
using Modules.Type3.Interactables;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Modules.Type3.View
{
    public interface IType3View
    {
        void Init(Type3Controller controller);
        void Toggle(bool value);
        void ShowHint(string text, object source, Transform anchor);
        void HideHint(object source);
        
        /// <summary>
        /// Each option pairs its label with the System.Action to run for it.
        /// </summary>
        void ShowButtons(IEnumerable<(string text, Action action)> options, Interactable source);
        void HideButtons();
        
        void ShowSelect(string questionText, IEnumerable<(string text, Action action)> options, Interactable source, bool firstStage);
        void HideSelect();
        
        void ShowExam(string header, string description, Opt<(string type, Object value)> media);
        
        void ShowCheckUpHint(IEnumerable<string> texts);
    }
}
