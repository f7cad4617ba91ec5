using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService
{
    /// <summary>
    /// Judges a package against the project before it is imported (<see cref="ImportGuard"/>) and
    /// returns what to import: the package itself when every entry is new, a copy holding only the
    /// new entries when some are already present, or null when the project already holds all of it.
    /// An entry that would write over the project's own file, or that can't be judged, refuses the
    /// import; a package that can't be read to its end goes through <see cref="UnreadablePackage"/>.
    /// </summary>
    private async Task<string?> GuardAsync(string projectPath, string importPath, string? landing, CancellationToken cancellationToken)
    {
        var plan = await Task.Run(() => ImportGuard.Measure(projectPath, importPath), cancellationToken).ConfigureAwait(false);
        if (!plan.Readable)
        {
            return UnreadablePackage(projectPath, importPath, landing, plan);
        }

        if (plan.Entries.FirstOrDefault(e => e.Verdict is ImportEntryVerdict.Occupied or ImportEntryVerdict.Unknown) is { } blocked)
        {
            throw Blocked(projectPath, blocked, $"'{Path.GetFileName(importPath)}' would write where the project already holds its own file");
        }

        if (plan.WritesAll)
        {
            return importPath;
        }

        var writes = plan.Writes;
        return writes.Count == 0 ? null : GuardedCopy(importPath, writes);
    }
}
