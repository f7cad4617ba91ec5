namespace TELNELIN.Core.Bridge;

/// <summary>
/// What one liveness sample saw of the editor process: whether it was still running, the processor
/// time it had used, and whether that time moved since the sample before.
/// </summary>
public sealed record EditorLivenessReading(
    bool Running,
    TimeSpan ProcessorTime,
    bool Advanced)
{
    /// <summary>The reading before any sample was taken.</summary>
    public static EditorLivenessReading None { get; } = new(false, TimeSpan.Zero, false);
}
