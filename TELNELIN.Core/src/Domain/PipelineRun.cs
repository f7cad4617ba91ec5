namespace TELNELIN.Core.Domain;

/// <summary>
/// One run of the import pipeline, recorded so a crash mid-run leaves evidence the boot scan can act on.
/// </summary>
public sealed class PipelineRun : IFormatStamped
{
    /// <see cref="IFormatStamped"/>.CurrentFormat — see its XML comment.
    int IFormatStamped.CurrentFormat => 1;

    public Guid Id { get; set; } = Guid.NewGuid();
    /// <summary>
    /// The format the record was written in, set against IFormatStamped.CurrentFormat.
    /// </summary>
    public int Format { get; set; }

    public Guid ProjectId { get; set; }

    public PipelineStage Stage { get; set; }
    public PipelineStatus Status { get; set; }
    public string? ErrorCode { get; set; }
    public string? ErrorDetail { get; set; }
    /// <summary>
    /// Set in UTC when the record is made; FinishedAt stays null while the run is in progress or
    /// after a crash.
    /// </summary>
    public DateTimeOffset StartedAt { get; set; } = DateTimeOffset.UtcNow;
    public DateTimeOffset? FinishedAt { get; set; }
}
