using TELNELIN.App.Services;

namespace TELNELIN.App.ViewModels;

/// <summary>Resolves a <see cref="ReasonKey"/> to the localized text a UI surface shows.</summary>
public static class ReasonText
{
    /// <summary>Returns <c>null</c> for a <c>null</c> reason.</summary>
    public static string? Of(ReasonKey? reason, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(strings);
        // The overload follows how many arguments are set. Argument2 is ignored when Argument is
        // null.
        return reason is { } r
            ? r.Argument is null ? strings[r.Key] : r.Argument2 is null ? strings.Format(r.Key, r.Argument) : strings.Format(r.Key, r.Argument, r.Argument2)
            : null;
    }
}
