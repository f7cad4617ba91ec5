namespace TELNELIN.Core.Telemetry;

/// <summary>Builds the support report archive a user can send by hand.</summary>
public interface ISupportReportBuilder
{
    /// <summary>True when there is anything to put in a report.</summary>
    bool HasCapturedData { get; }

    /// <summary>Writes the report archive to <paramref name="destinationZip"/>.</summary>
    Task<SupportReportOutcome> BuildAsync(string destinationZip, string appVersion, CancellationToken cancellationToken = default);

    /// <summary>True when the archive is a support report this builder made.</summary>
    bool IsSupportReport(string archivePath);
}
