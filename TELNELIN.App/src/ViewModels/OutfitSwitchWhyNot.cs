/*
 * Returns the one reason key that blocks offering an outfit switch, checked in order: no project,
 * then CanOffer refusing, then busy; null means it can be offered.
 */
using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

// The one reason a whole-avatar outfit switch cannot be offered.
// Per-look reasons live in OutfitSwitchLookWhyNot.
public static class OutfitSwitchWhyNot
{
    public const string NoAvatarKey = "DisabledReason_OutfitSwitchNoAvatar";
    public const string NoOutfitsKey = "DisabledReason_OutfitSwitchNoOutfits";
    public const string OneOutfitKey = "DisabledReason_OutfitSwitchOneOutfit";
    public const string BusyKey = "DisabledReason_OutfitSwitchBusy";
    public const string BusyFormatKey = "DisabledReason_OutfitSwitchBusyFormat";

    public static ReasonKey? Of(AvatarProject? project, bool busy, string? busyText)
    {
        if (project is null) return new(NoAvatarKey);
        // Zero candidates reports no outfits; any other count reports one outfit.
        if (!OutfitSwitch.CanOffer(project))
            return new(OutfitSwitch.Candidates(project).Count == 0 ? NoOutfitsKey : OneOutfitKey);
        // Blank busy text uses the plain key; otherwise its trimmed text fills the format key.
        if (busy) return string.IsNullOrWhiteSpace(busyText) ? new(BusyKey) : new(BusyFormatKey, busyText.Trim());
        return null;
    }
}
