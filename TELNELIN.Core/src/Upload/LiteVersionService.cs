using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Upload;

/// <summary>
/// UI-free half of the Lite Version contract (see <see cref="LiteVersionPlan"/>). The copy
/// itself is the shared importer's <c>CopyAsync</c>, with the plan applied to the copy.
/// </summary>
public sealed class LiteVersionService : ILiteVersionService
{
    private readonly IAvatarProjectImporter importer;

    /// <summary>
    /// Any copy is created through the shared importer, so it follows the same import and progress
    /// path as other copies.
    /// </summary>
    public LiteVersionService(IAvatarProjectImporter importer) => this.importer = importer;

    /// <inheritdoc />
    public Task<AvatarImportResult> CreateAsync(
        Guid sourceId, string name, LiteRank rank, string sourceRank,
        IProgress<AvatarImportProgress>? progress = null, CancellationToken cancellationToken = default) =>
        importer.CopyAsync(
            sourceId, name, copy => LiteVersionPlan.Apply(copy, rank, sourceId, sourceRank), progress, cancellationToken);
}
