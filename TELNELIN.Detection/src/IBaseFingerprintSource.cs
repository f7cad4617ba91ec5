namespace TELNELIN.Detection;

/// <summary>
/// Hands out the fingerprint database in force right now.
/// </summary>
public interface IBaseFingerprintSource
{
    /// <summary>
    /// The current database; a reader takes it once and keeps that one for its whole task.
    /// </summary>
    BaseFingerprintDatabase Current { get; }
}
