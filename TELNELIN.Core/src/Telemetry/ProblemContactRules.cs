namespace TELNELIN.Core.Telemetry;

/// <summary>
/// The contact-details rules for a problem follow-up: one bounded email
/// address (254 characters) and an optional note (500 characters).
/// </summary>
public static class ProblemContactRules
{
    public const int MaxNoteLength = 500;
    public const int MaxEmailLength = 254;

    /// <summary>One local@domain: no whitespace, a single at-sign with a
    /// non-empty local part, and at least two dot-separated non-empty domain
    /// labels. It does NOT resolve MX records or deliverability, and a dotless
    /// or trailing-dot domain is rejected. A non-ASCII multi-label domain
    /// passes this check.</summary>
    public static bool IsValidEmail(string? email)
    {
        if (email is null)
        {
            return false;
        }

        email = email.Trim();
        // The length is checked after trimming, so surrounding spaces never count toward the
        // 254-character limit.
        if (email.Length > MaxEmailLength || email.Length == 0 || email.Any(char.IsWhiteSpace))
        {
            return false;
        }

        var at = email.IndexOf('@');
        // Rejects a missing at-sign, one at position 0 (an empty local part), and more than one
        // at-sign.
        if (at <= 0 || at != email.LastIndexOf('@'))
        {
            return false;
        }

        var domain = email[(at + 1)..].Split('.');
        // Split keeps empty labels, so a@b., a@.b and a@b..c all fail here, and so does the
        // dotless a@b.
        return domain.Length >= 2 && domain.All(label => label.Length > 0);
    }

    /// <summary>A note is valid when it is absent or at most
    /// <see cref="MaxNoteLength"/> characters once trimmed.</summary>
    public static bool IsValidNote(string? note) => (note?.Trim().Length ?? 0) <= MaxNoteLength;
}
