using System.Threading;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Run-scoped access to project meta indices: within one operation,
/// consumers that otherwise rebuild the same project's index — bootstrap reconciliation, decision
/// resolution, placement, per-line guid lookup — get one built index. Builds happen on the
/// consumer's thread, not the task's, so cancellation stops them; a task that leaves scope loses
/// its index and the next builds fresh (the freshness contract holds at every boundary). Outside
/// an operation, <see cref="For"/> resolves through <see cref="ProjectMetaIndexView.Build"/> on every call.
/// </summary>
internal static class OperationMetaIndex
{
    /// <summary>
    /// Keys ignore case. Tasks started in one scope share one dictionary object, so every access
    /// locks it.
    /// </summary>
    private static readonly AsyncLocal<Dictionary<string, ProjectMetaIndexView>?> Current = new();

    /// <summary>
    /// Runs <paramref name="body"/> with an operation scope: projects opened inside share one
    /// build. Nested scopes share the outer scope's table.
    /// </summary>
    public static async Task<T> RunAsync<T>(Func<Task<T>> body)
    {
        ArgumentNullException.ThrowIfNull(body);
        // A nested call leaves the table in place, and only the outermost call clears it.
        if (Current.Value is not null)
        {
            return await body().ConfigureAwait(false);
        }
        Current.Value = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            return await body().ConfigureAwait(false);
        }
        finally
        {
            // This runs on every exit, including when body throws.
            Current.Value = null;
        }
    }

    /// <summary>A factory for <see cref="WardrobeService"/>: the scoped view, or one built outside a scope.</summary>
    public static Func<ProjectMetaIndexView> For(string projectPath) => () =>
    {
        // The scope is read when the factory runs, not when For is called.
        var scope = Current.Value;
        if (scope is null)
        {
            return ProjectMetaIndexView.Build(projectPath);
        }
        // Building under the lock gives one build per project even when scoped tasks resolve at
        // the same time. A build that throws stores nothing, so the next call tries again.
        lock (scope)
        {
            if (!scope.TryGetValue(projectPath, out var view))
            {
                scope[projectPath] = view = ProjectMetaIndexView.Build(projectPath);
            }
            return view;
        }
    };

    /// <summary>Forces the next resolve of <paramref name="projectPath"/> in this scope to rebuild (NFR-2 recheck).</summary>
    public static void Recheck(string projectPath)
    {
        var scope = Current.Value;
        if (scope is null)
        {
            return;
        }
        lock (scope)
        {
            // Outside a scope, or before the project is built, there is nothing to recheck. The
            // view stays cached.
            if (scope.TryGetValue(projectPath, out var view))
            {
                view.Index.Recheck();
            }
        }
    }

    /// <summary>Records the placements a seed import just wrote into this scope's build (see ProjectMetaIndex.Record).</summary>
    public static void Record(string projectPath, IEnumerable<(string Guid, string ProjectAssetPath)> imported)
    {
        // Null is rejected even outside a scope.
        ArgumentNullException.ThrowIfNull(imported);
        var scope = Current.Value;
        if (scope is null)
        {
            return;
        }
        lock (scope)
        {
            if (!scope.TryGetValue(projectPath, out var view))
            {
                return; // the seed running here built no index; the next resolve builds fresh
            }
            foreach (var (guid, asset) in imported)
            {
                // Paths that give no full position are skipped.
                var assetFull = ImportGuard.FullPath(projectPath, asset);
                if (assetFull is not null)
                {
                    view.Index.Add(guid, assetFull + ".meta");
                }
            }
        }
    }
}
