namespace Core.Common
{
    /// <summary>
    /// The mode a case is launched in. The selector's three launch buttons are learning (0),
    /// exam (1) and self-check (2); the program names learning and self-check in several ways,
    /// so those names share their mode's value. The other members are modes of single modules.
    /// </summary>
    public enum CaseMode
    {
        Learning = 0,
        Learn = Learning,
        Info = Learning,
        Exam = 1,
        Selfcheck = 2,
        Self = Selfcheck,
        Check = Selfcheck,
        Result = Selfcheck,
        Practice = 3,
        Deterministic,
        Preview,
        Free,
        Observer,
        Trainer,
        SimpleScenario,
        ChiefScenario,
        Normal,
        Demonstration,
        Knowledge,
        Localization,
        Mastering,
        Training,
        Algo,
        Study,
        Listening,
    }
}
