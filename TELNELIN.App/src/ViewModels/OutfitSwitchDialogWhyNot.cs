using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// When the outfit-switch box can be opened, and which reason it gives when it cannot. The rule (two
/// holders) is one rule, asked in one place.
/// </summary>
public static class OutfitSwitchDialogWhyNot
{
    /// <summary>Nothing is ticked: the dialog needs two.</summary>
    public const string PickTwoKey = "DisabledReason_OutfitSwitchDialogPickTwo";

    /// <summary>Something is ticked, but one more holder would open the box.</summary>
    public const string PickOneMoreKey = "DisabledReason_OutfitSwitchDialogPickOneMore";

    /// <summary>No outfit is ticked, and the base clothing is on offer but not ticked.</summary>
    public const string PickTwoOrBaseKey = "DisabledReason_OutfitSwitchDialogPickTwoOrBase";

    /// <summary>One outfit is ticked, and the base clothing is on offer but not ticked.</summary>
    public const string PickOneMoreOrBaseKey = "DisabledReason_OutfitSwitchDialogPickOneMoreOrBase";

    /// <summary>One outfit and the base clothing are ticked, but no part rides with the base clothing.</summary>
    public const string PickPartOrOutfitKey = "DisabledReason_OutfitSwitchDialogPickPartOrOutfit";

    /// <summary>The base clothing and nothing else is ticked, and that is no use on its own.</summary>
    public const string PickOutfitAndPartKey = "DisabledReason_OutfitSwitchDialogPickOutfitAndPart";

    /// <summary>True when the base clothing is offered, ticked, and there are parts to ride along.</summary>
    public static bool BasePicked(bool baseOffered, bool baseTicked, int partsTicked) =>
        baseOffered && baseTicked && partsTicked > 0;

    /// <summary>
    /// <c>outfits</c> counts each outfit once, <c>baseTicked</c> whether the base clothing's box is. A
    /// holder is an outfit, or the base clothing once something rides with it. <c>null</c> is "open".
    /// </summary>
    public static ReasonKey? Of(int outfits, bool baseOffered, bool baseTicked, int partsTicked)
    {
        // A ticked base box counts only when offered and a part rides with it, so a bare tick
        // never adds a holder.
        bool basePicked = BasePicked(baseOffered, baseTicked, partsTicked);
        // Two outfits open the box; so do one outfit plus the picked base, e.g. 1 + 1 = 2.
        int holders = outfits + (basePicked ? 1 : 0);
        if (holders >= 2)
            return null;
        // With no base on offer, or the base already counted, the only way forward is more
        // outfits.
        if (!baseOffered || basePicked)
            return new(holders == 0 ? PickTwoKey : PickOneMoreKey);
        // The base is ticked but carries no part, so the message asks for a part or another
        // outfit.
        if (baseTicked)
            return new(outfits == 0 ? PickOutfitAndPartKey : PickPartOrOutfitKey);
        // The base is offered but unticked, so ticking it is named as an alternative.
        return new(outfits == 0 ? PickTwoOrBaseKey : PickOneMoreOrBaseKey);
    }
}
