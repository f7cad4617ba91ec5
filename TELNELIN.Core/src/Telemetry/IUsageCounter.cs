namespace TELNELIN.Core.Telemetry;

/// <summary>Counts the anonymous usage milestones and uploads, and sends each once.</summary>
public interface IUsageCounter
{
    /// <summary>Notes that a milestone was reached.</summary>
    void MilestoneReached(UsageMilestone milestone);

    /// <summary>Notes one successful upload.</summary>
    void UploadSucceeded(UsageUpload upload);

    /// <summary>Sends what is due now.</summary>
    Task FlushAsync(CancellationToken cancellationToken = default);
}
