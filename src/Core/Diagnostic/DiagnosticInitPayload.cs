/*
 * Immutable bundle of a Res value and two flags; all three fields are readonly, so only the
 * constructor sets them and no receiver can change them later.
 */
using Core.Common;

namespace Core.Diagnostic
{
    public class DiagnosticInitPayload
    {
        public readonly Res LanguagePackageProcessRes;
        public readonly bool IsPatientWithParent;
        public readonly bool OlympiadMode;

        public DiagnosticInitPayload(Res languagePackageProcessRes, bool isPatientWithParent, bool olympiadMode)
        {
            LanguagePackageProcessRes = languagePackageProcessRes;
            IsPatientWithParent = isPatientWithParent;
            OlympiadMode = olympiadMode;
        }
    }
}
