/*
 * Defines signals for a case controller's launch and finish, plus two popup-opening signals. Each
 * popup signal's nested Config class carries the target id, a score and a close callback for the
 * listener.
 */
using System;
using Supyrb;

namespace Core.Signals
{
    public class CaseControllerLaunchedSignal: Signal { }
    
    public class CaseControllerFinishedSignal: Signal
    {
        /// <summary>
        /// Get resolves the shared instance from Supyrb.Signals, so Send and every subscriber work
        /// on the same object.
        /// </summary>
        public static CaseControllerFinishedSignal Get() => Supyrb.Signals.Get<CaseControllerFinishedSignal>();
        public static void Send() => Get().Dispatch();
    }

    public class OpenScenarioSelectorPopupExternalSignal : Signal<OpenScenarioSelectorPopupExternalSignal.Config>
    {
        public class Config
        {
            public string CaseId;
            public Action OnClose;
            public int Mode;
            public double Score;
            public bool Interactable;
        }
    }
    
    public class OpenLibrarySelectorPopupExternalSignal : Signal<OpenLibrarySelectorPopupExternalSignal.Config>
    {
        public class Config
        {
            public string LessonId;
            public Action OnClose;
            public double Score;
        }
    }
}
