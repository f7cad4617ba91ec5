namespace TELNELIN.Core.Toggles;

/// <summary>How <see cref="OutfitSwitch.SettleLeftPieces"/> settles the pieces no toggle holds any more.</summary>
public enum LeftRest
{
    /// <summary>The remembered rest is put back, or the override dropped.</summary>
    Restore,
    /// <summary>The pieces are shown.</summary>
    Show,
    /// <summary>The pieces stay hidden.</summary>
    KeepHidden,
}
