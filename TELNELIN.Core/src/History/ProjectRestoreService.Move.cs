using TELNELIN.Core.Domain;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.History;

public sealed partial class ProjectRestoreService
{
    /// <summary>
    /// Moves the project onto <paramref name="target"/>: the wardrobe first, since every other
    /// domain paints against the surface it leaves; then the recipe's domains are copied onto the
    /// project, committed, and synced into the scene. A re-worn wardrobe brings fresh instances,
    /// so then every domain the project customises is synced, not only the ones that changed.
    /// With <paramref name="foldFailure"/> a failing step is listed in the result and the move
    /// goes on; without it, a failing wardrobe or <paramref name="beforeCopy"/> stops the move
    /// before anything is committed, so the caller can go back.
    /// </summary>
    private async Task<RestoreResult> MoveAsync(Guid projectId, AvatarProject current, AvatarProject target,
        WardrobeChanges wardrobe, Func<AvatarProject, int> commit, bool foldFailure,
        IProgress<WardrobeStage>? progress, CancellationToken cancellationToken,
        Func<AvatarProject, CancellationToken, Task<Exception?>>? beforeCopy = null)
    {
        var domains = RecipeDiff.Compare(current, target);
        var standardSetBefore = current.StandardSocketSet;
        var standardSetChanged = !SameNames(current.StandardSocketSet, target.StandardSocketSet);
        var goGoLocoSync = current.GoGoLoco != target.GoGoLoco;
        var changed = new List<RecipeDomain>();
        var failed = new List<RecipeDomain>();
        Exception? error = null;

        if (wardrobe.ChangesBase) changed.Add(RecipeDomain.Base);
        if (wardrobe.ChangesOutfits) changed.Add(RecipeDomain.Outfits);

        if (!wardrobe.IsEmpty)
        {
            try
            {
                await syncer.SyncWardrobeAsync(projectId, wardrobe, progress, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                if (!foldFailure)
                {
                    return Stopped(projectId, changed, exception);
                }

                failed.AddRange(changed);
                error = exception;
            }
        }

        if (beforeCopy is not null && await beforeCopy(target, cancellationToken).ConfigureAwait(false) is { } refused)
        {
            if (!foldFailure)
            {
                return Stopped(projectId, changed, refused);
            }

            error ??= refused;
        }

        // The wardrobe sync saved its own changes, so the recipe goes onto the stored project.
        var landed = Require(projectId);
        RecipeDiff.Apply(landed, target, domains);
        RecipeDiff.ApplyColorwayMemory(landed, target);
        var index = commit(landed);
        changed.AddRange(domains);

        var scene = wardrobe.Reinstantiates ? domains.Union(SceneDomainsOf(landed)) : domains;
        // Attachments sync with the transforms and menu overrides with the toggles, so each pair
        // is synced once.
        var synced = new HashSet<RecipeDomain>();
        foreach (var domain in scene.Order())
        {
            var pass = domain switch
            {
                RecipeDomain.Attachments => RecipeDomain.Transforms,
                RecipeDomain.MenuOverrides => RecipeDomain.Toggles,
                _ => domain,
            };
            if (!synced.Add(pass))
            {
                continue;
            }

            try
            {
                await SyncAsync(projectId, pass, standardSetBefore ?? new StandardSocketSet(), standardSetChanged, goGoLocoSync, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                failed.Add(domain);
                error ??= exception;
            }
        }

        var result = new RestoreResult(index, changed, failed) { Error = error };
        Restored?.Invoke(this, new ProjectRestoredEventArgs(projectId, result));
        return result;
    }

    /// <summary>A move stopped before anything was committed: the cursor stays where it is.</summary>
    private RestoreResult Stopped(Guid projectId, IReadOnlyList<RecipeDomain> attempted, Exception error) =>
        new(histories.HistoryOf(projectId).Cursor, Array.Empty<RecipeDomain>(), attempted.ToList()) { Error = error };
}
