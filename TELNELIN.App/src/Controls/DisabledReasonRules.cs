namespace TELNELIN.App.Controls;

/// <summary>
/// The pure rule behind "why is this control disabled?". Toggle and Button each
/// carry their own <c>DisabledReason</c>; a disabled <c>LinkButton</c>
/// should say <i>why</i>, but when that reason lives on a wrapped control the
/// answer has to come from outside — and "outside" may or may not still hold it.
/// This resolves that one question: the control's own reason wins, then what the
/// host has in force.
/// </summary>
internal static class DisabledReasonRules
{
    /// <summary>
    /// <paramref name="ownThenOutward"/> in precedence order — own first, then outward.
    /// Null and empty both mean unset, so the caller decides what unset means
    /// (a missing outward reason, or falling back to the other side).
    /// </summary>
    public static string? Effective(IEnumerable<string?> ownThenOutward)
    {
        // The first non-empty entry wins and later ones are ignored, so ("", "Busy", "Offline")
        // gives "Busy"; an empty sequence, or one holding only null and empty entries, gives null.
        string? chosen = null;
        foreach (var r in ownThenOutward)
            if (chosen is null && !string.IsNullOrEmpty(r))
                chosen = r;
        return chosen;
    }
}
