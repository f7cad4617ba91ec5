/*
 * Asks asynchronously, with cancellation, for an answer to a disk shortfall.
 */
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Bridge;

public interface IEditorLowDiskPrompt
{
    Task<EditorLowDiskAnswer> AskAsync(DiskShortfall shortfall, CancellationToken cancellationToken);

}
