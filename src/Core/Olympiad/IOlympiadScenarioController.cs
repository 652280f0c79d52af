namespace Core.Olympiad
{
    /// <summary>
    /// Checked by the state manager to delay the Ended state while an olympiad run is active.
    /// </summary>
    public interface IOlympiadScenarioController
    {
        bool IsRunning();
        
        /// <summary>
        /// True when the current scenario was launched in Olympiad mode.
        /// </summary>
        bool IsCurrentScenarioWasLaunchedInOlympiadMode { get; }
    }
}
