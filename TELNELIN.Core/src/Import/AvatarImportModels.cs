using TELNELIN.Core.Domain;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Import;

/// <summary>
/// Progress reported while an avatar project is copied.
/// </summary>
/// <param name="Done">Work completed so far.</param>
/// <param name="Total">The total amount of work.</param>
public readonly record struct AvatarImportProgress(int Done, int Total);

/// <summary>
/// The outcome of an avatar-project import.
/// </summary>
public sealed record AvatarImportResult(
    AvatarImportOutcome Outcome,
    AvatarProject? Project,
    IReadOnlyList<MissingAssetReference> MissingAssets,
    ProjectDiagnosis? Diagnosis,
    bool BlueprintDetached = false)
{
    /// <summary>An outcome with no project and nothing to report.</summary>
    internal static AvatarImportResult Refused(AvatarImportOutcome outcome)
        => new(outcome, null, Array.Empty<MissingAssetReference>(), null);
}

/// <summary>A copied footprint measured before committing.</summary>
public sealed record AvatarCopyEstimate(
    long Bytes, int FileCount, long? FreeBytes,
    long RebuildBytes = 0)
{
    /// <summary>Bytes the copy needs: the sources plus what it rebuilds.</summary>
    public long NeededBytes => Bytes + RebuildBytes;

    /// <summary>
    /// <see langword="true"/> when no knowable disk lacks room for the
    /// copy.
    /// </summary>
    public bool FitsOnDisk => FreeBytes is not { } free || free > NeededBytes;
}

/// <summary>
/// Raised when an avatar-project write is refused. Carries a
/// <see cref="AvatarCopyRefusal"/> so callers branch without parsing text.
/// </summary>
public sealed class AvatarCopyException : Exception
{
    /// <summary>Creates the exception.</summary>
    public AvatarCopyException(AvatarCopyRefusal reason, string message) : base(message) => Reason = reason;

    /// <summary>Why the write was refused.</summary>
    public AvatarCopyRefusal Reason { get; }
}
