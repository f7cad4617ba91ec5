using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Replays the scene edits a body reload cleared.
///
/// <see cref="AvatarProject.UnsavedSceneEdits"/> names every area whose edits are not
/// yet in the scene. Restore marks each of those areas unknown, then syncs them back
/// into the scene one by one.
///
/// A failed area stays flagged: restore puts every area it could not place back on
/// the record, so a later pass retries it.
///
/// When Unity's Play Mode or a foreign window refuses the sync, the pass stops and,
/// if a resume action was given, hands the retry to the play-mode hold.
/// </summary>
public sealed class UnsavedSceneRestore
{
    /// <summary>The surface-local diagnosis this restore produces when Play Mode blocks it.</summary>
    public const string PlayModeSurface = "sceneRestore";

    /// <summary>
    /// Holds the ids of projects with a pass in flight, so at most one pass runs per project at a
    /// time. The byte value is never read.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, byte> _running = new();
    private readonly IAvatarProjectRepository _projects;
    private readonly ICustomizationService _customization;
    private readonly ISessionJournal? _journal;

    private readonly PlayModeHold? _playModeHold;

    public UnsavedSceneRestore(
        IAvatarProjectRepository projects,
        ICustomizationService customization,
        ISessionJournal? journal = null,
        PlayModeHold? playModeHold = null)
    {
        _projects = projects;
        _customization = customization;
        _journal = journal;
        _playModeHold = playModeHold;
    }

    /// <param name="resumeAfterPlayMode">
    /// What to do once the blocking state clears. Non-null arms it to recover from
    /// Play Mode; pass null when there is nowhere useful to resume from.
    /// </param>
    public async Task<UnsavedSceneRestoreResult> RestoreAsync(
        Guid projectId,
        Action? resumeAfterPlayMode = null,
        CancellationToken cancellationToken = default)
    {
        var project = _projects.Find(projectId);
        if (project == null || project.UnsavedSceneEdits == SceneEditAreas.None) return UnsavedSceneRestoreResult.Nothing;
        // A second call while a pass is running returns Nothing right away instead of waiting.
        // That caller gets no retry from this pass.
        if (!_running.TryAdd(projectId, 0)) return UnsavedSceneRestoreResult.Nothing;

        try
        {
            // does not depend on whether every area lands, so record it first
            var wantedAreas = project.UnsavedSceneEdits;
            var started = Stopwatch.GetTimestamp();
            // Marks a separately read copy of the record, not the one the check above used. If the
            // record has vanished in between, marking is skipped but the pass still runs.
            var flagged = _projects.Find(projectId);
            if (flagged != null)
            {
                // The -1 markers are persisted before any sync starts. If the pass stops partway,
                // the markers remain and StillUnknown still reports those areas as pending on a
                // later pass.
                MarkUnknown(flagged, wantedAreas);
                _projects.Upsert(flagged);
            }
            var failed = SceneEditAreas.None;
            string? error = null;
            Exception? blocked = null;
            foreach (var area in Each(wantedAreas))
            {
                try
                {
                    // Cancellation is not caught by the filter below. It propagates out, so the
                    // journal entry is skipped and the flags are not re-applied, while the -1
                    // markers stay on the record.
                    await SyncAsync(projectId, area, cancellationToken).ConfigureAwait(false);
                }
                catch (Exception exception) when (exception is CustomizationException or BridgeException)
                {
                    // The refused area is added to failed before the break. Areas after it are
                    // never attempted, but their markers are still -1, so StillUnknown adds them
                    // to pending. Example: wanted Transforms|Materials|PhysBones, with Materials
                    // refused. Transforms syncs, failed is Materials, PhysBones is still -1, so
                    // pending is Materials|PhysBones.
                    failed |= area;
                    // one refusal doesn't condemn the areas that still go through; keep the
                    // first cause so the diagnosis names why there is anything left at all
                    if (ForeignPlayMode.IsRefusal(exception) || ForeignWindow.IsRefusal(exception)) { blocked = exception; break; }
                    error ??= JournalError.Code(exception);
                }
            }
            // fresh read: the syncs persist the record themselves
            var latest = _projects.Find(projectId);
            var pending = failed | (latest == null ? SceneEditAreas.None : StillUnknown(latest, wantedAreas));
            // Only ORs pending areas in and writes only when some are missing, so a record already
            // carrying them is not rewritten. This pass never clears a flag.
            if (latest != null && pending != SceneEditAreas.None && (latest.UnsavedSceneEdits & pending) != pending)
            {
                latest.UnsavedSceneEdits |= pending;
                _projects.Upsert(latest);
            }
            // arm the hold only for a play-mode refusal; anything else has nothing to
            // come back to once it clears
            var held = blocked != null && resumeAfterPlayMode != null
                && (_playModeHold?.TryHold(blocked, PlayModeSurface, resumeAfterPlayMode, latest?.UnityProjectPath) ?? false);
            // leave the refusal's own code on the record when it could not be held
            if (blocked != null && !held) error ??= JournalError.Code(blocked);
            // A refusal that could not be held falls through to Pending, because the refused
            // area is in pending.
            var outcome = held
                ? (ForeignWindow.IsRefusal(blocked!) ? UnsavedSceneRestoreOutcome.HeldForWindow : UnsavedSceneRestoreOutcome.HeldForPlayMode)
                : pending == SceneEditAreas.None ? UnsavedSceneRestoreOutcome.Restored : UnsavedSceneRestoreOutcome.Pending;
            var fields = new Dictionary<string, string>
            {
                ["outcome"] = outcome switch
                    {
                        UnsavedSceneRestoreOutcome.Restored => "restored",
                        UnsavedSceneRestoreOutcome.HeldForPlayMode => "held",
                        UnsavedSceneRestoreOutcome.HeldForWindow => "heldForWindow",
                        _ => "pending",
                    },
                ["areas"] = SceneEditAreasNames.JournalNames(wantedAreas),
                ["pending"] = SceneEditAreasNames.JournalNames(pending),
                ["elapsedMs"] = ((long)Stopwatch.GetElapsedTime(started).TotalMilliseconds).ToString(CultureInfo.InvariantCulture),
            };
            // The error is present only for a non-refusal failure or an unheld refusal. The first
            // such code wins.
            if (error != null) fields["error"] = error;
            _journal?.Record(JournalEventKind.Milestone, "UnsavedSceneRestored", fields);
            return new UnsavedSceneRestoreResult(outcome, wantedAreas, pending);
        }
        finally
        {
            _running.TryRemove(projectId, out _);
        }
    }

    /// <summary>
    /// Yields each set flag in the order Enum.GetValues returns, ascending by value, which fixes
    /// the order the areas are synced in.
    /// </summary>
    private static IEnumerable<SceneEditAreas> Each(SceneEditAreas areas) =>
        Enum.GetValues<SceneEditAreas>().Where(a => a != SceneEditAreas.None && areas.HasFlag(a));

    /// <summary>
    /// Marks every wanted area unknown before the pass starts. Until the restore
    /// proves the scene holds the edit, this is the record's only statement of it.
    /// </summary>
    internal static void MarkUnknown(AvatarProject record, SceneEditAreas areas)
    {
        foreach (var area in Each(areas))
        {
            switch (area)
            {
                case SceneEditAreas.Transforms:
                    // -1 is the unknown marker that StillUnknown tests for. A completed sync is
                    // expected to overwrite it with a real revision.
                    record.TransformsSyncedRevision = -1;
                    break;
                case SceneEditAreas.Materials:
                    record.MaterialsSyncedRevision = -1;
                    break;
                case SceneEditAreas.Blendshapes:
                    record.BlendshapesSyncedRevision = -1;
                    break;
                case SceneEditAreas.BuiltIns:
                    record.BuiltInsSyncedRevision = -1;
                    break;
                case SceneEditAreas.PhysBones:
                    record.PhysBonesSyncedRevision = -1;
                    break;
            }
        }
    }

    /// <summary>
    /// Whether any of <paramref name="pending"/> is still marked unknown on the record.
    /// </summary>
    public static bool IsStillPending(AvatarProject record, SceneEditAreas pending) =>
        StillUnknown(record, pending) != SceneEditAreas.None;

    /// <summary>
    /// The areas <see cref="MarkUnknown"/> would name from this record - a marker the
    /// restore already cleared names none.
    /// </summary>
    private static SceneEditAreas StillUnknown(AvatarProject record, SceneEditAreas areas) =>
        Each(areas).Where(area => area switch
            {
                SceneEditAreas.Transforms => record.TransformsSyncedRevision == -1,
                SceneEditAreas.Materials => record.MaterialsSyncedRevision == -1,
                SceneEditAreas.Blendshapes => record.BlendshapesSyncedRevision == -1,
                SceneEditAreas.BuiltIns => record.BuiltInsSyncedRevision == -1,
                SceneEditAreas.PhysBones => record.PhysBonesSyncedRevision == -1,
                _ => false,
            })
            .Aggregate(SceneEditAreas.None, (all, area) => all | area);

    /// <summary>
    /// An area with no case here completes immediately and so counts as restored.
    /// </summary>
    private Task SyncAsync(Guid projectId, SceneEditAreas area, CancellationToken cancellationToken) => area switch
    {
        SceneEditAreas.Transforms => _customization.SyncTransformsAsync(projectId, saveScene: true, cancellationToken: cancellationToken),
        SceneEditAreas.Materials => _customization.SyncMaterialsAsync(projectId, saveScene: true, cancellationToken: cancellationToken),
        SceneEditAreas.Blendshapes => _customization.SyncBlendshapesAsync(projectId, saveScene: true, cancellationToken: cancellationToken),
        SceneEditAreas.BuiltIns => _customization.SyncBuiltInsAsync(projectId, saveScene: true, cancellationToken: cancellationToken),
        SceneEditAreas.PhysBones => _customization.SyncPhysBonesAsync(projectId, saveScene: true, cancellationToken: cancellationToken),
        _ => Task.CompletedTask,
    };
}
