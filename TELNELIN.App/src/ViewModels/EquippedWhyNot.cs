namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why an Equipped page row's toggle is out of reach.
/// </summary>
public static class EquippedWhyNot
{
    public const string PieceRemovedKey = "DisabledReason_EquippedPieceToggleRemoved";
    public const string PieceDrivenFormatKey = "DisabledReason_EquippedPieceToggleDrivenFormat";
    public const string PieceCreatorSwitchFormatKey = "DisabledReason_EquippedPieceToggleCreatorSwitchFormat";
    public const string PieceCreatorFolderFormatKey = "DisabledReason_EquippedPieceToggleCreatorFolderFormat";

    /// <summary>
    /// What is holding a piece's on/off: a piece that is no longer included is removed; otherwise
    /// its link wins, then its outfit's own Creator switch (named from the folder read when
    /// <paramref name="creatorFolderOnly"/> is set).
    /// </summary>
    public static ReasonKey? PieceToggle(bool included, string? drivenBy, string? creatorSwitch, bool creatorFolderOnly = false)
    {
        // A removed piece outranks its link and its Creator switch.
        if (!included) return new ReasonKey(PieceRemovedKey);
        // The driving link's name fills the format key.
        if (drivenBy != null) return new ReasonKey(PieceDrivenFormatKey, drivenBy);
        if (creatorSwitch != null)
            return new ReasonKey(creatorFolderOnly ? PieceCreatorFolderFormatKey : PieceCreatorSwitchFormatKey, creatorSwitch);
        return null;
    }
}
