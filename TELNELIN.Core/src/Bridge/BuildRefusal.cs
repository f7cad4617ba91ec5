using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Why the editor refused to build an avatar, read off the failed build: the pinned
/// <see cref="BuildCause"/>, the packages and files its dialogs name, and, once
/// <see cref="Placed"/>, where the missing files are to be found.
/// </summary>
/// <param name="Cause">A <see cref="BuildCause"/> word, or null when the editor gave none.</param>
/// <param name="MissingPackages">Package ids the refusal's text names.</param>
/// <param name="MissingFiles">The missing-file report's lines that name a file (path or GUID).</param>
/// <param name="MissingFilesComplete">Whether the report was read to its end (no dialog text was cut).</param>
/// <param name="Avatar">The avatar root the build was for, when known.</param>
/// <param name="Place">Where the missing files are, once looked up.</param>
public sealed record BuildRefusal(
    string? Cause,
    IReadOnlyList<string> MissingPackages,
    IReadOnlyList<string> MissingFiles,
    bool MissingFilesComplete,
    string? Avatar = null,
    MissingFilesPlace? Place = null)
{
    /// <summary>
    /// The refusal a failed build deserves, or null when there is nothing to say: no pinned cause
    /// and no package named in the dialogs or the message.
    /// </summary>
    public static BuildRefusal? For(string? cause, IReadOnlyList<BridgeDismissedDialog>? dialogs, string? avatar, string? message = null)
    {
        var lines = BuildCause.LinesOf(dialogs).ToList();
        var packages = BuildCause.PackagesIn(message is null ? lines : lines.Concat(message.Split('\n')));
        if (cause is null && packages.Count == 0)
        {
            return null;
        }

        var files = cause == BuildCause.FuryMissingFiles
            ? lines.Where(l => MissingFileRef.Parse(l) is { IsKnown: true }).ToList()
            : [];
        var complete = dialogs is null || dialogs.All(d => !d.TextTruncated);
        return new BuildRefusal(cause, packages, files, complete, avatar);
    }

    /// <summary>This refusal with the missing files' place filled in.</summary>
    public BuildRefusal Placed(MissingFilesPlace place) => this with { Place = place };

    /// <summary>
    /// The named packages TELNELIN can't install: neither present anyway (<see cref="PayloadPackagePolicy.IsAlwaysPresent"/>)
    /// nor pinned among the optional packages.
    /// </summary>
    public IReadOnlyList<string> PackagesTelnelinCannotFetch(KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(versions);
        return [.. MissingPackages.Where(id =>
            !PayloadPackagePolicy.IsAlwaysPresent(id, versions) && !versions.OptionalVpmPackages.ContainsKey(id))];
    }
}
