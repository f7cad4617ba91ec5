namespace TELNELIN.Core.Toggles;

/// <summary>What becomes of the pieces a removed toggle hid at rest (<see cref="IToggleService.RemoveToggle"/>).</summary>
public enum RemovedPieceRest
{
    /// <summary>The pieces stay hidden as they are.</summary>
    KeepHidden,
    /// <summary>The rest-hidden overrides are dropped, so the pieces show again.</summary>
    Show,
}
