/*
 * Groups together, immutably, the inputs needed to create a report document: user name, scenario
 * state, grading manager, output path, optional summary text and optional images.
 */
using System.Collections.Generic;
using Core.Abcde.Grading;
using Core.Common;

namespace Core.Abcde.Report
{
    public class DocumentCreatorData
    {
        public readonly string UserName;
        public readonly ScenarioState ScenarioState;
        public readonly GradingManager GradingManager;
        /// <summary>
        /// Each entry pairs JPEG bytes with raw RGBA bytes of an image.
        /// </summary>
        public readonly List<(byte[] jpgImage, byte[] rgbaImageData)> ImageBytes;
        public readonly string ReportPathNoFileExtension;
        public readonly Opt<string> AiSummary;

        public DocumentCreatorData(
            string userName,
            ScenarioState scenarioState,
            GradingManager gradingManager,
            string reportPathNoFileExtension,
            Opt<string> aiSummary,
            List<(byte[] jpgImage, byte[] rgbaImageData)> imageBytes = null)
        {
            UserName = userName;
            ScenarioState = scenarioState;
            GradingManager = gradingManager;
            // Null when the caller omits imageBytes, so readers must handle a missing list.
            ImageBytes = imageBytes;
            ReportPathNoFileExtension = reportPathNoFileExtension;
            AiSummary = aiSummary;
        }
    }
}
