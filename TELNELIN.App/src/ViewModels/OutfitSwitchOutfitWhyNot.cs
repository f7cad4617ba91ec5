using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

/// <summary>Why-not text for an outfit offered to an outfit switch.</summary>
public static class OutfitSwitchOutfitWhyNot
{
    /// <summary>The outfit is claimed by another toggle and can't be adopted.</summary>
    public const string ClaimedKey = "DisabledReason_OutfitSwitchOutfitClaimedFormat";

    /// <summary>The outfit's gate.</summary>
    public static ReasonKey? Of(bool inSwitch, OutfitSwitchClaim? claim) =>
        inSwitch || claim is null || claim.Adoptable ? null : new ReasonKey(ClaimedKey, claim.Toggle.Name);
}
