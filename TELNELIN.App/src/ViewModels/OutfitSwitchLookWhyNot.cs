using TELNELIN.Core.Toggles;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Reason keys for pieces and looks in the outfit-switch dialog.
/// </summary>
public static class OutfitSwitchLookWhyNot
{
    /// <summary>
    /// Used when the holder is in the switch; the holder's name fills the format.
    /// </summary>
    public const string InLookKey = "DisabledReason_OutfitSwitchInLookFormat";

    /// <summary>
    /// Used when the holder is outside the switch; it also takes the holder's name.
    /// </summary>
    public const string ShownByKey = "DisabledReason_OutfitSwitchShownByFormat";

    public const string WholeInLookKey = "DisabledReason_OutfitSwitchWholeInLook";

    public const string NameNeededKey = "DisabledReason_OutfitSwitchDialogLookNameNeeded";

    /// <summary>
    /// A format key, so the text takes an argument.
    /// </summary>
    public const string EmptyLookKey = "DisabledReason_OutfitSwitchDialogLookEmptyFormat";

    public const string PiecesReadingKey = "DisabledReason_OutfitSwitchPiecesReading";

    public const string PiecesUnknownKey = "DisabledReason_OutfitSwitchPiecesUnknown";

    public const string OnePieceKey = "DisabledReason_OutfitSwitchOnePiece";

    /// <summary>Null when nothing holds the piece, else the reason naming its holder.</summary>
    public static ReasonKey? Of(OutfitSwitchHolder? holder) =>
        holder is null ? null : new(holder.InSwitch ? InLookKey : ShownByKey, holder.Name);
}
