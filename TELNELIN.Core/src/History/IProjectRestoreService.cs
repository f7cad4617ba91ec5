/*
 * Restores a project's history to an index, steps it back or forward, or switches its base
 * edition. Each call is awaited with an optional WardrobeStage progress sink and cancellation, and
 * the service exposes a Restored event carrying ProjectRestoredEventArgs.
 */
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.History;

public interface IProjectRestoreService
{
    event EventHandler<ProjectRestoredEventArgs> Restored;

    Task<RestoreResult> RestoreAsync(Guid projectId, int index, IProgress<WardrobeStage> progress = null, CancellationToken cancellationToken = default);

    Task<RestoreResult> UndoAsync(Guid projectId, IProgress<WardrobeStage> progress = null, CancellationToken cancellationToken = default);

    Task<RestoreResult> RedoAsync(Guid projectId, IProgress<WardrobeStage> progress = null, CancellationToken cancellationToken = default);

    Task<RestoreResult> SwitchBaseEditionAsync(Guid projectId, BaseVersionRow edition, IProgress<WardrobeStage> progress = null, CancellationToken cancellationToken = default);
}
