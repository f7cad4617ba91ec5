namespace TELNELIN.Core.Storage;

/// <summary>Checks the stored data for damage and records from a newer format.</summary>
public interface IDataDoctor
{
    /// <summary>Runs one integrity pass at the given depth.</summary>
    Task<DataDoctorReport> RunAsync(DataDoctorDepth depth, CancellationToken cancellationToken = default);
}
