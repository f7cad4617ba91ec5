namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why the Wardrobe's buttons are waiting. The busy reason names what is running when a stage is
/// known, instead of "Working on it" for the whole write session; the piece-specific reasons
/// speak the piece's own state.
/// </summary>
public static class WardrobeWhyNot
{
    public const string BusyKey = "DisabledReason_WardrobeBusy";
    public const string BusyFormatKey = "DisabledReason_WardrobeBusyFormat";
    public const string PieceWornKey = "DisabledReason_WardrobePieceWorn";
    public const string RetexSlotKey = "DisabledReason_WardrobeRetexSlot";
    public const string RetexSaveKey = "DisabledReason_WardrobeRetexSave";

    /// <summary>
    /// A blank stage gives the plain busy wording; otherwise the trimmed stage fills the format.
    /// </summary>
    public static ReasonKey? WhileBusy(bool busy, string? stage) =>
        busy ? (string.IsNullOrWhiteSpace(stage) ? new ReasonKey(BusyKey) : new ReasonKey(BusyFormatKey, stage.Trim())) : null;

    /// <summary>
    /// A worn piece gets a reason; a piece that is not worn is left enabled.
    /// </summary>
    public static ReasonKey? Piece(bool worn) => worn ? new ReasonKey(PieceWornKey) : null;

    /// <summary>What dims the slot strip while a material is picked.</summary>
    public static ReasonKey? RetexSlot(bool materialPicked) => materialPicked ? new ReasonKey(RetexSlotKey) : null;

    public static ReasonKey? RetexSave(bool materialPicked) => materialPicked ? new ReasonKey(RetexSaveKey) : null;
}
