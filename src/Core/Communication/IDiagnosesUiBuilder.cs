/*
 * Contract for filling a communication panel with diagnosis choices.
 */
using System;

namespace Core.Communication
{
    public interface IDiagnosesUiBuilder
    {
        public void Build(CommunicationUniversalPanelViewController vc, Action onPanelHide);
    }
}
