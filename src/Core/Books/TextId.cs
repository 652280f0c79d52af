namespace Core.Books
{
    /// <summary>
    /// Keys of the localized texts that the code names rather than numbers. Where the same text is read
    /// elsewhere by its number, the key is that number; the others are looked up under their name, and
    /// TextData gives an empty string while the loaded table has no such key.
    /// </summary>
    public static class TextId
    {
        public const string BODY_HEIGHT = "91";
        public const string BODY_WEIGHT = "93";
        public const string BMI = "95";
        public const string Loading_Message = "357";
        public const string VITAL_DATA = nameof(VITAL_DATA);
        public const string REPORT_TITLE = "289";
        public const string ALGO_REPORT_TITLE = "610";
        public const string WARNING_DEEP_LINK_CASE_NOT_FOUND = nameof(WARNING_DEEP_LINK_CASE_NOT_FOUND);
        public const string WARNING_OUTDATED_VERSION = nameof(WARNING_OUTDATED_VERSION);
        public const string WARNING_OUTDATED_VERSION_NOT_VR = nameof(WARNING_OUTDATED_VERSION_NOT_VR);
        public const string Countdown_Reminder = nameof(Countdown_Reminder);
        public const string AlertCopiedToClipboard = nameof(AlertCopiedToClipboard);
        public const string AlertResetConfirm = nameof(AlertResetConfirm);
        public const string AvailableLanguageDoesNotContainCurrentLanguage = nameof(AvailableLanguageDoesNotContainCurrentLanguage);
        public const string LoadingUpdatingDatabases = nameof(LoadingUpdatingDatabases);
        public const string LoadingClearCache = nameof(LoadingClearCache);
        public const string SettingsDoctorVoiceMale = nameof(SettingsDoctorVoiceMale);
        public const string SettingsDoctorVoiceFemale = nameof(SettingsDoctorVoiceFemale);
    }
}
