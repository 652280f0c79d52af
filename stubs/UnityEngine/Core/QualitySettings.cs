// Stand-in for UnityEngine.QualitySettings: a plain stand-in written from this program's callers.
namespace UnityEngine
{
    public static class QualitySettings
    {
        private static readonly string[] Levels = { "Very Low", "Low", "Medium", "High", "Very High", "Ultra" };
        private static int _level = 3;

        public static string[] names { get { return (string[])Levels.Clone(); } }
        public static int vSyncCount { get; set; } = 1;
        public static int antiAliasing { get; set; }
        public static float shadowDistance { get; set; } = 150f;
        public static float lodBias { get; set; } = 1f;
        public static int pixelLightCount { get; set; } = 4;
        public static int globalTextureMipmapLimit { get; set; }
        public static int GetQualityLevel() { return _level; }
        public static void SetQualityLevel(int index) { SetQualityLevel(index, true); }
        public static void SetQualityLevel(int index, bool applyExpensiveChanges) { _level = Mathf.Clamp(index, 0, Levels.Length - 1); }
        public static void IncreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(_level + 1); }
        public static void DecreaseLevel(bool applyExpensiveChanges = false) { SetQualityLevel(_level - 1); }
    }
}
