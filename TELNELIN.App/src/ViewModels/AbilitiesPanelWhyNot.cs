using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Explanations for the panel's controls, read off the state the panel already keeps. "This is
/// off" is state, not a hover, so a greyed control carries its reason where it stands. Each
/// <c>Why</c> is null where nothing is off, so the control's tooltip is the ordinary description.
/// Pure, so it is tested without constructing the page.
/// </summary>
public static class AbilitiesPanelWhyNot
{
    /// <summary>What the GoGoLoco control says while its own work runs.</summary>
    public const string GoGoLocoBusyKey = "DisabledReason_GoGoLocoBusy";

    /// <summary>
    /// What the controls behind any work say, "what" at the end when the work named itself.
    /// </summary>
    public static ReasonKey? WhileBusy(bool busy, string? busyText)
        => busy
            ? (string.IsNullOrWhiteSpace(busyText) ? new ReasonKey("DisabledReason_OutfitSwitchBusy")
                : new ReasonKey("DisabledReason_OutfitSwitchBusyFormat", busyText.Trim()))
            : null;

    /// <summary>
    /// Send to GoGoLoco's rule: no base first, then its own work, then any work, then the
    /// suspension reason.
    /// </summary>
    public static ReasonKey? GoGoLoco(bool previewable, bool goGoLocoBusy, bool busy, string? busyText, ReasonKey? suspended)
    {
        // No base outranks every busy reason: without a base there is nothing to preview, whatever
        // is running.
        if (!previewable) return new ReasonKey("DisabledReason_StudioNoBase");
        // GoGoLoco's own work outranks general work, and the suspension reason is shown only when
        // no work is running at all.
        return goGoLocoBusy ? new(GoGoLocoBusyKey) : WhileBusy(busy, busyText) ?? suspended;
    }

    /// <summary>Test All's rule: no base first, then any work.</summary>
    public static ReasonKey? TestAll(bool previewable, bool busy, string? busyText)
        => previewable ? WhileBusy(busy, busyText) : new ReasonKey("DisabledReason_StudioNoBase");

    /// <summary>Sync from Shipped's rule: no base first, then any work, then GoGoLoco's work, then the suspension reason.</summary>
    public static ReasonKey? Sync(bool hasBase, bool busy, string? busyText, bool goGoLocoBusy, ReasonKey? suspended)
        => hasBase ? WhileBusy(busy, busyText) ?? (goGoLocoBusy ? new ReasonKey(GoGoLocoBusyKey) : suspended)
            : new ReasonKey("DisabledReason_StudioNoBase");
}
