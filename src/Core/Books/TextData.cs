/*
 * Static store of localized strings keyed by text id. Set replaces the table and raises
 * RefreshTranslation, which components such as LocalizeTMP use to redraw. Get returns an empty
 * string before Set or for unknown keys, so callers never get null. Named properties re-read the
 * table on each access.
 */
using System.Collections.Generic;
using Core.Common;

namespace Core.Books
{
    public static class TextData
    {
        /// <summary>
        /// Raised by Set only; Reset does not notify subscribers.
        /// </summary>
        public static System.Action RefreshTranslation;
        private static Dictionary<string, string> _namesById;
        /// <summary>
        /// Each of these properties looks its text up at every read, so they reflect the latest
        /// Set.
        /// </summary>
        public static string _131_НеВыполнено => Get(131);
        public static string _132_ВыполненоВнеПоряка => Get(132);
        public static string _218_НеНазначен => Get(218);
        public static string _216_НазначенИзлишне => Get(216);
        public static string _418_НазначенСОшибкой => Get(418);
        public static string _413_ИзлишнеНазначенныхОтветов => Get(413);
        // Numbers of texts that callers pass to Get themselves.
        public const int _60_Мена = 60, _61_Меня = 61, _323_НеудаетсяСвязатьсяСихСервисом = 323, _360_Автоприветствие = 360;
        /// <summary>
        /// These constants are plain ints that callers pass to Get(int).
        /// </summary>
        public const int _690_ТутименяназываютименаПроизносирезаказанноеимя = 690, _692_НужнопродолжитьЭтотдиалог = 692;

        public static bool IsReady => _namesById != null;

        /// <summary>Named keys, looked up under their names.</summary>
        public static class Key
        {
            /// <summary>
            /// The value equals the constant's own name, which is the key looked up.
            /// </summary>
            public const string Selector_FilterAll = nameof(Selector_FilterAll);
        }

        /// <summary>Text ids: Briefing is the heading that the diagnostic tablet shows over the briefing (449),
        /// Time the label that the reports put before a time (163); the others are looked up under their names.</summary>
        public static class Id
        {
            public const string Briefing = "449";
            public const string Time = "163";
            public const string PleaseWaitForFileToDownload = nameof(PleaseWaitForFileToDownload);
        }

        public static void Set(Dictionary<string, string> data)
        {
            // Keeps a reference to the caller's dictionary rather than a copy, so Reset clears
            // that same object.
            _namesById = data;
            RefreshTranslation?.Invoke();
        }
        
        public static void Reset()
        {
            _namesById?.Clear();
            _namesById = null;
        }
        
        public static string Get(string key)
        {
            // Yields the stored text if the table exists and has the key, otherwise string.Empty.
            return _namesById?.TryGetValue(key, out var localization) ?? false ? localization : string.Empty;
        }
        
        public static string Get(int key)
        {
            // Numeric ids are looked up as their decimal strings, so 131 reads key "131".
            return Get(key.ToString());
        }

        public static string GetLocalizedName(this CaseMode caseMode)
        {
            // Learn, Self and Exam read texts 207, 208 and 209; any other mode returns "".
            return caseMode switch
            {
                CaseMode.Learn => Get(207),
                CaseMode.Exam => Get(209),
                CaseMode.Self => Get(208),
                _ => ""
            };
        }
        
        public static string GetFullLocalizedTitle(this CaseMode caseMode)
        {
            // Joins text 221 and the mode name with ": ", for example "{221}: {207}" for Learn.
            return $"{Get("221")}: {GetLocalizedName(caseMode)}";
        }
    }
}
