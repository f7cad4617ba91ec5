using System.Globalization;
using Microsoft.Windows.Globalization;

namespace TELNELIN.App.Services;

/// <summary>
/// Whether to show the Japanese translation, answered in one place.
/// </summary>
public static class AppLanguage
{
    /// <summary>
    /// True when the Japanese translation should be shown: the user's language
    /// override names it, or it's absent and the system culture is Japanese.
    /// Evaluated at each point that needs it rather than cached for the process
    /// lifetime, since the override can change while the app is running.
    /// </summary>
    public static bool IsJapanese
    {
        get
        {
            // An empty override means none was chosen, so the system UI culture decides; "ja" as a
            // prefix also matches regional tags such as "ja-JP".
            var primaryOverride = ApplicationLanguages.PrimaryLanguageOverride;
            return !string.IsNullOrEmpty(primaryOverride)
                ? primaryOverride.StartsWith("ja", StringComparison.OrdinalIgnoreCase)
                : CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ja";
        }
    }
}
