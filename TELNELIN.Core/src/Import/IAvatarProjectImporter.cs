using TELNELIN.Core.Domain;
using TELNELIN.Core.Export;

namespace TELNELIN.Core.Import;

/// <summary>What a bundle holds, read before anything is written: its outcome and, when it is a
/// readable bundle, its manifest.</summary>
public sealed record AvatarBundleInspection(AvatarImportOutcome Outcome, AvatarExportManifest? Manifest);

/// <summary>
/// Brings avatar projects in: a <c>.lasavatar</c> bundle that <see cref="IAvatarProjectExporter"/>
/// wrote, or a copy of a project already in the catalog.
/// </summary>
public interface IAvatarProjectImporter
{
    /// <summary>Reads the bundle's manifest without writing anything.</summary>
    AvatarBundleInspection Inspect(string bundlePath);

    /// <summary>Unpacks the bundle into a new project folder and adds the project to the catalog.</summary>
    Task<AvatarImportResult> ImportAsync(string bundlePath, IProgress<AvatarImportProgress>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>Measures what copying the project would take, before anything is written.</summary>
    AvatarCopyEstimate EstimateCopy(Guid sourceId, string name);

    /// <summary>Copies the project's folder into a new project under <paramref name="name"/>.</summary>
    Task<AvatarImportResult> CopyAsync(Guid sourceId, string name, IProgress<AvatarImportProgress>? progress = null, CancellationToken cancellationToken = default);

    /// <summary>Copies the project, letting <paramref name="prepare"/> change the new record before it is saved.</summary>
    Task<AvatarImportResult> CopyAsync(Guid sourceId, string name, Action<AvatarProject>? prepare, IProgress<AvatarImportProgress>? progress = null, CancellationToken cancellationToken = default);
}
