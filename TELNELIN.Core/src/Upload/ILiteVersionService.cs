/*
 * Declares one asynchronous call that creates an avatar import from a source ID, a name and ranks,
 * reporting import progress.
 */
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Upload;

public interface ILiteVersionService
{
    Task<AvatarImportResult> CreateAsync(
        Guid sourceId,
        string name,
        LiteRank rank,
        string sourceRank,
        IProgress<AvatarImportProgress>? progress = null,
        CancellationToken cancellationToken = default);
}
