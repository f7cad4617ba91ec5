namespace TELNELIN.App.Services;

/// <summary>
/// The app's localized strings, looked up by resource key (Strings/en/Resources.resw).
/// </summary>
public interface ILocalizedStrings
{
    /// <summary>The text stored under <paramref name="key"/>.</summary>
    string this[string key] { get; }

    /// <summary>The text stored under <paramref name="key"/>, its placeholders filled with <paramref name="arguments"/>.</summary>
    string Format(string key, params object[] arguments);
}
