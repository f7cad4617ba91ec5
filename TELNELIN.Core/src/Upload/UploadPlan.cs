using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Which upload path to take, decided before the worker exists so the same decision serves the wizard,
/// the details refresh and the diagnostic report without standing one up.
///
/// <para>Either the details-only upload, which resends the avatar's details against the bundle
/// already on the platform, or the full build and upload that every refusal falls back to.</para>
/// </summary>
public sealed record UploadPlan(bool DetailsOnly, UploadPlanReason Reason, IReadOnlyList<string> Changed)
{
    /// <summary>Packages this program cannot fetch on its own; null unless set.</summary>
    public IReadOnlyList<string>? PackagesTelnelinCannotFetch { get; init; }

    /// <summary>The agreed reason token the diagnostic report carries, one per refusal branch.</summary>
    public string ReasonToken => Reason switch
    {
        UploadPlanReason.NothingBuiltChanged => "nothingBuiltChanged",
        UploadPlanReason.NeverUploaded => "neverUploaded",
        UploadPlanReason.NotStamped => "notStamped",
        UploadPlanReason.Unsynced => "unsynced",
        UploadPlanReason.Unreadable => "unreadable",
        UploadPlanReason.Changed => "changed",
        UploadPlanReason.SceneNamesAnother => "sceneNamesAnother",
        _ => "unknown",
    };

    /// A full build is the fallback every refusal lands on.
    public static UploadPlan Full(UploadPlanReason reason, IReadOnlyList<string>? changed = null) => new(false, reason, changed ?? []);
}

/// <summary>
/// Decides the upload path for one avatar, reading only the project and the build it would produce.
///
/// <para>Every refusal names a reason, and the reason lands in the report.</para>
/// </summary>
public static class UploadPlanner
{
    /// Whether the shown plan runs as the details-only upload rather than a full
    /// build.
    /// <param name="shown">The tier the wizard settled on, null when nothing is uploaded yet.</param>
    /// <param name="rebuildTicked">Whether the creator asked for a fresh build anyway.</param>
    /// <returns>Whether the details-only upload runs this time.</returns>
    public static bool RunsDetailsOnly(UploadPlan? shown, bool rebuildTicked) => shown is { DetailsOnly: true } && !rebuildTicked;

    /// <param name="project">The project carrying the record the producing build was compared against.</param>
    /// <param name="current">The fingerprint of the build about to run, null when its files cannot be read.</param>
    /// <param name="sceneBlueprints">The blueprint id on each descriptor in the build that would run -- more than one is a build no tier can rebuild in place.</param>
    /// <param name="unsynced">Items still waiting to reach the CDN -- one that has not reached it must not stay on the details-only path.</param>
    /// <returns>The plan, and the reason it is not a cheaper one.</returns>
    public static UploadPlan Decide(
        AvatarProject project,
        string? current,
        IReadOnlyList<string> sceneBlueprints,
        IReadOnlyList<string> unsynced)
    {
        // A null list would fail later on Count, so all three inputs are checked before any
        // refusal branch is taken.
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(sceneBlueprints);
        ArgumentNullException.ThrowIfNull(unsynced);

        var blueprintId = project.BlueprintId;
        // An empty id counts as never uploaded, the same as null. This check comes first, so a
        // project with no blueprint always reports neverUploaded, even when it is also unstamped
        // or unsynced.
        if (string.IsNullOrEmpty(blueprintId))
        {
            return UploadPlan.Full(UploadPlanReason.NeverUploaded);
        }

        // Without a recorded fingerprint there is nothing to compare the coming build against, so
        // no later check can allow the details-only path.
        var recorded = project.UploadBuildFingerprint;
        if (string.IsNullOrEmpty(recorded))
        {
            // Uploaded before the fingerprint existed, or with a build that could not be read.
            return UploadPlan.Full(UploadPlanReason.NotStamped);
        }

        // This is checked before the current fingerprint is read, so a pending item reports
        // unsynced even when the build files are also unreadable.
        if (unsynced.Count > 0)
        {
            // An item still waiting to reach the CDN must not stay on the details-only path.
            return UploadPlan.Full(UploadPlanReason.Unsynced);
        }

        // A null current means the files could not be read. It is kept apart from a mismatch so
        // the report can tell "could not compare" from "compared and differed".
        if (current is null)
        {
            // The files of the build about to run could not be read.
            return UploadPlan.Full(UploadPlanReason.Unreadable);
        }

        // Only a non-empty list refuses. A null or empty result both fall through to the scene
        // check.
        var changed = UploadBuildFingerprint.Differences(recorded, current);
        if (changed is { Count: > 0 })
        {
            // The differences travel with the plan so the report can list what changed.
            return UploadPlan.Full(UploadPlanReason.Changed, changed);
        }

        // This needs exactly one descriptor, matched ordinally against the project's id. An empty
        // list refuses as well, and so does an id differing only in case.
        if (sceneBlueprints.Count != 1 || !string.Equals(sceneBlueprints[0], blueprintId, StringComparison.Ordinal))
        {
            // Two scene descriptors carrying two ids, or a build that names someone else's
            // blueprint, cannot be updated in place -- rebuild rather than guess which one the
            // platform means.
            return UploadPlan.Full(UploadPlanReason.SceneNamesAnother);
        }

        // This is reached only when every refusal above passed, so it is the one place that builds
        // a details-only plan.
        return new UploadPlan(true, UploadPlanReason.NothingBuiltChanged, []);
    }
}
