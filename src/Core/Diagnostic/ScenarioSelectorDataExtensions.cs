using Core.Books.V2;

namespace Core.Diagnostic
{
    /// <summary>
    /// Расширения для работы с данными диагностики.
    /// Обеспечивает удобный доступ к состоянию сценария.
    /// </summary>
    public static class ScenarioSelectorDataExtensions
    {
        /// <summary>
        /// Проверяет, находится ли сценарий в табличном режиме.
        /// </summary>
        /// <param name="data">Данные выбора сценария</param>
        /// <returns>True если в табличном режиме, иначе false</returns>
        public static bool IsTableMode(this ScenarioSelectorData data)
        {
            // Only ScenarioType 5 counts as table mode. A null data throws.
            return data.ScenarioType == 5;
        }
    }
}
