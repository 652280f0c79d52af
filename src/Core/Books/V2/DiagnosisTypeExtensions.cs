/*
 * Maps diagnosis types to localized labels and lists the sets of types that count as secondary and
 * as valid.
 */
using System;
using System.Collections.Generic;

namespace Core.Books.V2
{
    public static class DiagnosisTypeExtensions
    {
        public static string GetTextData(this DiagnosisType type)
        {
            // Only the four listed types have labels; any other value throws
            // ArgumentOutOfRangeException.
            return type switch
            {
                DiagnosisType.Underlying => TextData.Get(OldTextData.Key.Diagnosis_Underlying),
                DiagnosisType.Concomitant => TextData.Get(OldTextData.Key.Diagnosis_Concomitant),
                DiagnosisType.Background => TextData.Get(OldTextData.Key.Diagnosis_Background),
                DiagnosisType.Complication => TextData.Get(OldTextData.Key.Diagnosis_Complication),
                _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
            };
        }

        /// <summary>
        /// Every type except Underlying. A new list is returned on each call, so callers may change
        /// it.
        /// </summary>
        public static List<DiagnosisType> AllSecondary() => new List<DiagnosisType>
        {
            DiagnosisType.Concomitant,
            DiagnosisType.Background,
            DiagnosisType.Complication
        };

        public static List<DiagnosisType> AllValid() => new List<DiagnosisType>
        {
            DiagnosisType.Underlying,
            DiagnosisType.Concomitant,
            DiagnosisType.Background,
            DiagnosisType.Complication
        };
    }
}
