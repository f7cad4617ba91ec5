using TELNELIN.Core.Bridge;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Changing outfits as an ordinary project edit.
/// </summary>
public sealed class OutfitSwapper
{
    private readonly IWardrobeService _wardrobe;
    private readonly IProjectRestoreService _restore;
    private readonly IProjectHistories _histories;
    private readonly IAvatarProjectRepository _projects;

    public OutfitSwapper(
        IWardrobeService wardrobe,
        IProjectRestoreService restore,
        IProjectHistories histories,
        IAvatarProjectRepository projects)
    {
        _wardrobe = wardrobe;
        _restore = restore;
        _histories = histories;
        _projects = projects;
    }

    /// <summary>
    /// Opens the history group a swap records into.
    /// </summary>
    public HistoryGroup Begin(Guid projectId, string wearName, IReadOnlyList<string> takeOffNames)
    {
        ArgumentNullException.ThrowIfNull(takeOffNames);
        // Takes the one worn name and a comma-joined list of removed names, so an empty take-off
        // list leaves that part as an empty string.
        return _histories.HistoryOf(projectId).Group(new HistoryStep(
            HistoryStepKind.OutfitSwapped, wearName, string.Join(", ", takeOffNames)));
    }

    /// <summary>
    /// Takes the outfits in <paramref name="takeOff"/> off, runs <paramref name="afterTakeOff"/>, then wears
    /// each prefab of <paramref name="assetId"/> in order, all inside <paramref name="step"/>. A failure goes
    /// back to where the group began; when that fails too the swap is reported as
    /// <see cref="WardrobeError.SwapIncomplete"/> with the first failure inside.
    /// </summary>
    public async Task<IReadOnlyList<WornOutfit>> SwapAsync(
        Guid projectId,
        HistoryGroup step,
        IReadOnlyList<Guid> takeOff,
        Guid assetId,
        IReadOnlyList<string> prefabPaths,
        Func<Task> afterTakeOff,
        IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(step);
        ArgumentNullException.ThrowIfNull(takeOff);
        ArgumentNullException.ThrowIfNull(prefabPaths);
        ArgumentNullException.ThrowIfNull(afterTakeOff);
        var worn = new List<WornOutfit>();
        try
        {
            foreach (var off in takeOff)
                await _wardrobe.RemoveOutfitAsync(projectId, off, progress, cancellationToken).ConfigureAwait(false);
            await afterTakeOff().ConfigureAwait(false);
            foreach (var path in prefabPaths)
                worn.Add(await _wardrobe.ApplyOutfitAsync(projectId, assetId, path, progress, cancellationToken).ConfigureAwait(false));
            return worn;
        }
        catch (Exception failure) when (failure is WardrobeException or BridgeException)
        {
            if (step.Before is { } before && !await RestoreAsync(projectId, before, progress, CancellationToken.None).ConfigureAwait(false))
                throw new WardrobeException(WardrobeError.SwapIncomplete, $"the swap stopped ({failure.Message}) and going back failed", failure);
            throw;
        }
    }

    /// <summary>
    /// Goes back to <paramref name="index"/> and reports whether the project's history ended up there.
    /// </summary>
    private async Task<bool> RestoreAsync(
        Guid projectId,
        int index,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        try
        {
            // A success is not taken on its word; the result below is read from the history
            // cursor.
            await _restore.RestoreAsync(
                projectId,
                index,
                progress,
                cancellationToken).ConfigureAwait(false);
        }
        // A configuration apply raised as its own exception type, where a save or the
        // repository raises ordinary ones.
        catch (Exception ex) when (ex is WardrobeException or BridgeException or ArgumentOutOfRangeException) { }

        // Reached after a success or a swallowed failure. A failure that partly moved the history
        // shows as false unless the cursor still ended on the target index.
        return _histories.HistoryOf(projectId).Cursor == index;
    }

}
