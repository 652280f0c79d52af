using System.IO;
using UnityEngine;

namespace Core.Common
{
    /// <summary>
    /// The program's local folders, all under the persistent data path. Folder paths end with '/'
    /// so a file name can be appended; reading a folder property creates the folder. Per-user
    /// data lives under Users/&lt;language&gt;/&lt;user&gt;/, where a signed-out or anonymous user
    /// (null id) is "anonymous".
    /// </summary>
    public static class DirectoryPath
    {
        private const string AnonymousUser = "anonymous";

        public static string Root => Folder(Application.persistentDataPath);

        public static string DB => Folder(Root + "DB");
        public static string Books => Folder(Root + "Books");
        public static string GeneralBooks => Folder(Root + "GeneralBooks");
        public static string Statuses => Folder(Root + "Statuses");
        public static string PhysiologyFiles => Folder(Root + "Physiology");
        public static string PhysiologyGeneralFiles => Folder(Root + "PhysiologyGeneral");
        public static string CheckUpMedia => Folder(Root + "CheckUpMedia");
        public static string FlashCardsMedia => Folder(Root + "FlashCardsMedia");
        public static string ExpoMedia => Folder(Root + "ExpoMedia");
        public static string Screenshots => Folder(Root + "Screenshots");
        public static string Previews => Folder(Root + "Previews");
        public static string Points => Folder(Root + "Points");
        public static string LocalAudioRoot => Folder(Root + "Audio");
        public static string LocalAudioDir => Folder(LocalAudioRoot + "Speech");
        public static string LivePalpAudioLocalDir => Folder(LocalAudioRoot + "LivePalp");
        public static string BraydenImages => Folder(Root + "Brayden");

        /// <summary>
        /// The language and user the per-user folders were last switched to.
        /// </summary>
        public static string CurrentLanguageCode { get; private set; }
        public static string CurrentUserId { get; private set; }

        public static void CheckDirectory(string path)
        {
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path)) Directory.CreateDirectory(path);
        }

        public static void CheckGeneralBooksDirectory() => CheckDirectory(GeneralBooks);

        /// <summary>
        /// Makes the given user (null for a signed-out or anonymous one) the current one and
        /// creates that user's folders.
        /// </summary>
        public static void SwitchToUser(LanguageModel language, string userId)
        {
            CurrentLanguageCode = language?.LanguageCode;
            CurrentUserId = userId;
            GetStatisticsFolder(language, userId);
            GetFlashCardsFolder(language, userId);
            GetReportsPathDefaultFolder(language, userId);
        }

        public static string GetStatisticsFolder(LanguageModel language, string userId = null) =>
            Folder(UserFolder(language, userId) + "Statistics");

        public static string GetFlashCardsFolder(LanguageModel language, string userId = null) =>
            Folder(UserFolder(language, userId) + "FlashCards");

        public static string GetReportsPathDefaultFolder(LanguageModel language, string userId = null) =>
            Folder(UserFolder(language, userId) + "Reports");

        public static string GetLivePalpScreenshotPath() => Screenshots + "LivePalp.png";

        public static string GetBraydenCycleVisualizerPathByIndex(int index) => BraydenImages + $"cycle_{index}.png";

        public static void ClearBraydenImagesFolder()
        {
            foreach (var file in Directory.GetFiles(BraydenImages)) File.Delete(file);
        }

        private static string UserFolder(LanguageModel language, string userId) =>
            Folder(Root + "Users/" + (language?.LanguageCode ?? "default") + "/" + (string.IsNullOrEmpty(userId) ? AnonymousUser : userId));

        private static string Folder(string path)
        {
            var folder = path.Replace('\\', '/').TrimEnd('/') + "/";
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
