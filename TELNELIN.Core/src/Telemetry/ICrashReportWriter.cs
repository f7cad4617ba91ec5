namespace TELNELIN.Core.Telemetry;

/// <summary>Writes a crash record to disk for a later upload.</summary>
public interface ICrashReportWriter
{
    /// <summary>Records one crash.</summary>
    void Record(string message, Exception? exception);
}
