namespace TELNELIN.Core.Toggles;

/// <summary>Why a built-in switch keeps a piece from being one of a toggle's targets.</summary>
public enum PieceSwitchBlock
{
    /// <summary>The built-in switch is visible in the menu.</summary>
    Visible,
    /// <summary>The switch is hidden only by a folder above it, not by its own hide.</summary>
    FolderOnly,
}
