namespace TELNELIN.Core.Setup;

/// <summary>
/// Where the setup stands: the one shape every consumer of the run renders.
/// </summary>
public sealed record SetupProgress(
    SetupStage Stage,
    double? Percent = null,
    EditorInstallProgress? Editor = null)
{
    public string? LeftoverMovedTo { get; init; }
}

/// <summary>
/// One report from the Unity editor's install: how far it has come and how long is left.
/// </summary>
public sealed record EditorInstallProgress(
    EditorInstallPhase Phase,
    double? Fraction,
    long? DoneBytes,
    long? TotalBytes,
    TimeSpan Elapsed,
    TimeSpan? Remaining)
{
    public EditorInstallStall? Stall { get; init; }

    /// <summary>
    /// Orders reports so a consumer can drop one that arrives after a newer one.
    /// </summary>
    public long Sequence { get; init; }

    public bool ClearsStall { get; init; }

    /// <summary>
    /// One number for the whole install, 0 to 1: downloading fills the first half and installing
    /// the second. Unknown for any other phase.
    /// </summary>
    public double? Overall => Fraction is { } f
        ? Phase switch
        {
            EditorInstallPhase.Downloading => f / 2,
            EditorInstallPhase.Installing => 0.5 + f / 2,
            _ => null,
        }
        : null;
}
