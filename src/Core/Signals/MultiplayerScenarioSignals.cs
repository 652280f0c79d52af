using Supyrb;

namespace Core.Signals
{
    /// <summary>
    /// Signal sent when a scenario is selected in multiplayer mode.
    /// </summary>
    public class ScenarioSelectedSignal : Signal<ScenarioSelectedSignal.Config>
    {
        /// <summary>
        /// A struct of two ids; the default value leaves both strings null.
        /// </summary>
        public struct Config
        {
            /// <summary>
            /// The mode travels as a string, unlike DeepLinkCaseLaunchConfig's enum.
            /// </summary>
            public readonly string CaseMode;
            public readonly string CaseId;

            public Config(string caseMode, string caseId)
            {
                CaseMode = caseMode;
                CaseId = caseId;
            }
        }
    }

    /// <summary>
    /// The string identifies the scenario that failed.
    /// </summary>
    public class ScenarioFailedToLoadSignal : Signal<string> { }
}
