using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The upload's shared-Blueprint question: the other projects in the catalog still carrying
/// the same <see cref="AvatarProject.BlueprintId"/> in a different Unity project. Projects in the same
/// Unity project are not here: those are one avatar, not two avatars sharing an identity.
/// <see cref="Others"/> are sorted by name so the wizard renders them deterministically.
/// </summary>
public sealed record SharedBlueprintQuestion(
    string BlueprintId,
    IReadOnlyList<AvatarProject> Others);

/// <summary>
/// The three answers of the shared-Blueprint decision. Keep-updating is the safe default:
/// the project stays linked, and — because the other projects still carry the id — the trust check is
/// vacuously satisfied (0.10.0 multi-trust extension). New-Blueprint severs the project from the shared
/// identity: fresh id, fresh upload gate, its own history scope.
/// </summary>
public interface ISharedBlueprintService
{
    /// <summary>Other projects sharing this project's Blueprint identity in a different Unity project;
    /// null when none, or when the user already chose to keep updating with exactly this set.</summary>
    SharedBlueprintQuestion Find(AvatarProject project);

    /// <summary>Keep updating: the project stays linked to the shared identity. The chosen set is
    /// remembered (<see cref="AvatarProject.KeptSharedBlueprint"/>) so the question re-asks only when
    /// another project starts sharing the identity later (0.10.0 multi-trust extension).</summary>
    void KeepUpdating(AvatarProject project, SharedBlueprintQuestion question);

    /// <summary>New Blueprint: detach from the shared identity — drop the id, the upload timestamp and
    /// the kept set, auto-save — and leave a journal event. The prior *local history* of the shared
    /// project is NOT removed (histories are project-scoped and this one is fresh).</summary>
    void MakeNew(AvatarProject project, SharedBlueprintQuestion question);

    /// <summary>Neutral dismissal (Esc): nothing changes — the gate stays closed, the user chose
    /// nothing — and the parting is journalled like the publish wizard's cancel.</summary>
    void Dismissed(SharedBlueprintQuestion question);
}

/// <summary>The shared-Blueprint question's service. Saves go through the committer — never the
/// catalog directly.</summary>
public sealed class SharedBlueprintService : ISharedBlueprintService
{
    private readonly IAvatarProjectRepository _projects;
    private readonly IProjectCommitter _committer;
    private readonly IUnityEditorHost _editorHost;
    private readonly ISessionJournal _journal;
    private readonly IProjectLockProbe _lockProbe;

    /// <summary>Production wiring.</summary>
    public SharedBlueprintService(
        IAvatarProjectRepository projects,
        IProjectCommitter committer,
        IUnityEditorHost editorHost,
        ISessionJournal journal = null,
        IProjectLockProbe lockProbe = null)
    {
        _projects = projects;
        _committer = committer;
        _editorHost = editorHost;
        _journal = journal;
        _lockProbe = lockProbe;
    }

    /// <inheritdoc />
    public SharedBlueprintQuestion Find(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var id = project.BlueprintId;
        // Null or empty id means the project has never been given an identity, so there is nothing
        // to share.
        if (id is not { Length: > 0 })
        {
            return null;
        }

        // Same-Unity-project copies are excluded because they are one avatar; ordinal id match,
        // current-culture name order for stable rendering.
        var others = _projects.GetAll()
            .Where(p => p.Id != project.Id
                        && string.Equals(p.BlueprintId, id, StringComparison.Ordinal)
                        && !IsSameUnityProject(p, project))
            .OrderBy(p => p.Name, StringComparer.CurrentCulture)
            .ToList();
        if (others.Count == 0)
        {
            return null;
        }

        // A decision the user already made (keep updating with exactly this shared set) is not asked again
        // — opening another project doesn't question this project's own choice. A grown set re-asks.
        var kept = project.KeptSharedBlueprint;
        // Asks again only when some current sharer is missing from the kept set; a smaller set,
        // for example after another project left, stays silent. A null SharedWith counts as not
        // kept.
        if (kept is not null
            && string.Equals(kept.BlueprintId, id, StringComparison.Ordinal)
            && others.All(p => kept.SharedWith?.Contains(p.Id) ?? false))
        {
            return null;
        }

        return new SharedBlueprintQuestion(id, others);
    }

    /// <inheritdoc />
    public void KeepUpdating(AvatarProject project, SharedBlueprintQuestion question)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(question);

        // Keep updating = stay linked & remember which projects share the identity at the moment of the
        // choice, so the question re-asks only when another project starts sharing later (0.10.0).
        project.KeptSharedBlueprint = new KeptSharedBlueprint
        {
            BlueprintId = question.BlueprintId,
            SharedWith = question.Others.Select(p => p.Id).ToList(),
        };
        // The kept set is committed before journalling, so a recorded "update" answer always
        // follows a save.
        _committer.CommitQuietly(project);
        Journal("update", question);
    }

    /// <inheritdoc />
    public void MakeNew(AvatarProject project, SharedBlueprintQuestion question)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(question);

        // Detach fully: a fresh identity has never been uploaded, so both gates reopen and this
        // project's next upload mints its own Blueprint id.
        project.BlueprintId = null;
        project.LastUploadedAt = null;
        project.KeptSharedBlueprint = null;
        _committer.CommitQuietly(project);

        // The shared Blueprint's data in this project's Unity project goes with the "New Blueprint" act.
        // Best-effort and never blocking: with a live editor the clear goes behind the open scene, a
        // Unity project that moved just skips it.
        var staleIds = new[] { question.BlueprintId };

        // Does a live editor still hold the Unity project open? Either the tracked editor is alive, or
        // the project lock is held. Unknown lock state (no probe) counts as not held.
        string unityPath = project.UnityProjectPath;
        // An empty path can never be held; a missing probe compares as not Held, so only a live
        // tracked editor counts then.
        bool editorHoldsTarget = unityPath is { Length: > 0 }
            && (_editorHost.IsTrackedEditorAlive(unityPath)
                || _lockProbe?.Probe(unityPath) == ProjectLockState.Held);

        var journalExtra = new Dictionary<string, string>
        {
            ["editorRunning"] = editorHoldsTarget ? "true" : "false",
        };
        try
        {
            // A path that no longer exists clears nothing and records zero; a live editor routes
            // the clear behind the open scene instead of touching files directly.
            var cleared = unityPath is { Length: > 0 } && Directory.Exists(unityPath)
                ? editorHoldsTarget
                    ? SceneBlueprints.ClearBehindScene(unityPath, staleIds)
                    : SceneBlueprints.Clear(unityPath, staleIds)
                : 0;
            // The count is written invariantly so the journal reads the same under any culture.
            journalExtra["filesCleared"] = cleared.ToString(CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Cleanup is a nicety — the detach above already happened.
            journalExtra["filesCleared"] = "failed";
            // Only IO and access failures are absorbed here; the detach was already committed, so
            // the journal still records "new" with the failure noted.
            journalExtra["errorType"] = ex.GetType().Name;
        }

        Journal("new", question, journalExtra);
    }

    /// <inheritdoc />
    public void Dismissed(SharedBlueprintQuestion question)
    {
        ArgumentNullException.ThrowIfNull(question);
        Journal("none", question);
    }

    private void Journal(
        string answer,
        SharedBlueprintQuestion question,
        Dictionary<string, string> extra = null)
    {
        // The caller's extra dictionary is reused and gets answer and sharedWith written into it,
        // overwriting any same-named keys.
        var data = extra ?? new Dictionary<string, string>();
        data["answer"] = answer;
        data["sharedWith"] = question.Others.Count.ToString(CultureInfo.InvariantCulture);
        // With no journal supplied the event is silently skipped; the answers still take effect.
        _journal?.Record(
            JournalEventKind.Action,
            "UploadSharedBlueprintAnswered",
            data);
    }

    // A project pointing at the SAME Unity project as the current one carries the same avatar, not a
    // separate avatar that merely shares the identity — so it is not "sharing". PathScope.AreSame handles
    // the equal-path and relocated-copy cases; a project with no path reads as a different one.
    private static bool IsSameUnityProject(AvatarProject candidate, AvatarProject project)
        => candidate.UnityProjectPath is { Length: > 0 }
           && project.UnityProjectPath is { Length: > 0 }
           && PathScope.AreSame(candidate.UnityProjectPath, project.UnityProjectPath);
}
