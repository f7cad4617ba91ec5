using System.Diagnostics;
using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Application stop policy, registered as <see cref="IEditorStopSave"/>.
///
/// The save runs on its own thread under a budget shorter than the wrapped
/// stop call — on any outcome other than <c>saved</c> the flags stay marked,
/// which is the correct reading: the scene is still owed.
/// </summary>
public sealed class SceneCloseSave(
    IAvatarProjectRepository projects,
    IUnityBridgeClient bridge,
    UnsavedSceneTracker tracker,
    ISessionJournal? journal = null,
    IEditorBusyTracker? editorBusy = null) : IEditorStopSave
{
    /// <summary>Default save budget. Must stay comfortably below
    /// <c>EditorLifecycleSupervisor.StopGracePeriodMilliseconds</c>.</summary>
    public static readonly TimeSpan DefaultBudget = TimeSpan.FromSeconds(5);

    /// <summary>
    /// Tests or callers may shorten this, but it must stay below the stop call it wraps, or the
    /// stop path waits on a save it has already given up on.
    /// </summary>
    internal TimeSpan Budget { get; init; } = DefaultBudget;

    public void SaveBeforeStop(
        string projectPath,
        int processId,
        bool editorAlive,
        EditorStopReason reason)
    {
        // A save that throws must never reach the use case: the supervisor
        // would skip its stop path and cleanup, which is exactly what the
        // decorator exists to not do.
        try
        {
            // Any exception is swallowed here, so the stop path and cleanup always run even when
            // saving throws.
            Save(projectPath, processId, editorAlive, reason);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>Synchronous core: callable without the supervisor's adapter.
    /// Returns null when nothing is owed for this Unity project.</summary>
    internal SceneCloseSaveOutcome? Save(
        string projectPath,
        int processId,
        bool editorAlive,
        EditorStopReason reason)
    {
        // Only projects that are flagged, still stored and tied to this Unity project count; an
        // empty list means no RPC and no journal entry.
        var owed = Owed(projectPath);
        if (owed.Count == 0)
            return null;

        // Per-project generations captured before the RPC, so a project edited
        // during the attempt is not marked saved.
        var generations = owed.ToDictionary(p => p.Id, p => tracker.Generation(p.Id));
        // Union of every owed project's areas, e.g. Avatar on one and Materials on another gives
        // Avatar | Materials for the journal.
        var dirtyAreas = owed.Aggregate(SceneEditAreas.None, (all, p) => all | p.UnsavedSceneEdits);

        var stopwatch = Stopwatch.GetTimestamp();
        var outcome = !editorAlive
            ? SceneCloseSaveOutcome.EditorGone
            // An in-flight intent keeps exclusive authority: our own scene.save
            // would be rejected as busy, and client-exit would abandon that
            // operation's mid-scene cleanup. Leaving the flags marked is safe —
            // the in-flight operation writes the scene itself before returning
            // and clears them then.
            : editorBusy?.IsBusy == true
                ? SceneCloseSaveOutcome.Busy
                : SaveBounded(processId);
        var elapsed = Stopwatch.GetElapsedTime(stopwatch);

        if (outcome == SceneCloseSaveOutcome.Saved)
            foreach (var owedProject in owed)
            {
                // Careful read: the exit session can mutate on its own thread
                // (scene panel etc.) while this runs.
                var project = projects.Find(owedProject.Id);
                // MarkSaved gets the generation captured before the save, so edits that landed
                // during the attempt keep the flags set and the scene stays owed.
                if (project is not null && tracker.MarkSaved(project, generations[owedProject.Id]))
                    projects.Upsert(project);
            }

        // Every attempt that got as far as an owed project is journalled, whatever the outcome, so
        // a timeout or a busy editor is recorded too.
        journal?.Record(JournalEventKind.Milestone, "SceneSavedForClose", new Dictionary<string, string>
        {
            ["outcome"] = OutcomeName(outcome),
            ["elapsedMs"] = ((long)elapsed.TotalMilliseconds).ToString(CultureInfo.InvariantCulture),
            ["reason"] = reason == EditorStopReason.AppExit ? "appExit" : "projectClosed",
            // Which families this close-save covered (Avatar, Materials, ...).
            ["areas"] = SceneEditAreasNames.JournalNames(dirtyAreas),
        });
        return outcome;
    }

    /// <summary>
    /// Any value not listed, including EditorGone, maps to "editorGone".
    /// </summary>
    public static string OutcomeName(SceneCloseSaveOutcome outcome) => outcome switch
    {
        SceneCloseSaveOutcome.Saved => "saved",
        SceneCloseSaveOutcome.Timeout => "timeout",
        SceneCloseSaveOutcome.Failed => "failed",
        SceneCloseSaveOutcome.Busy => "busy",
        _ => "editorGone",
    };

    /// <summary>Projects in this unity project whose flags are still set.
    /// Each id in <see cref="UnsavedSceneTracker.MarkedProjects"/> is re-read
    /// from the repository and kept only if its flags are set and it belongs
    /// to this Unity project.</summary>
    private List<AvatarProject> Owed(string projectPath)
    {
        var owed = new List<AvatarProject>();
        foreach (var projectId in tracker.MarkedProjects)
        {
            var project = projects.Find(projectId);
            if (project is null || project.UnsavedSceneEdits == SceneEditAreas.None)
                continue;
            var unityPath = project.UnityProjectPath;
            if (unityPath is null || !SamePath(unityPath, projectPath))
                continue;
            owed.Add(project);
        }
        return owed;
    }

    /// <summary>
    /// Both paths are made absolute and lose any trailing separator before an ordinal
    /// case-insensitive compare, so "C:\P\" and "c:\p" match.
    /// </summary>
    private static bool SamePath(string a, string b) => string.Equals(
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(a)),
        Path.TrimEndingDirectorySeparator(Path.GetFullPath(b)),
        StringComparison.OrdinalIgnoreCase);

    /// <summary>Runs the attempt on its own thread under <see cref="Budget"/>.
    /// A hung save leaks that thread for the remainder of the process — an
    /// acceptable price on a path the app is already exiting through.</summary>
    private SceneCloseSaveOutcome SaveBounded(int processId)
    {
        var budget = new CancellationTokenSource(Budget);
        var run = Task.Run(() => SaveAsync(processId, budget.Token));
        // The extra 250 ms lets a cancellation raised by the token come back as its own Timeout
        // result before the wait gives up on the thread.
        if (!run.Wait(Budget + TimeSpan.FromMilliseconds(250)))
        {
            // Cancelling asks a hung save to stop, but the task is not awaited; it may finish
            // later with no effect on the flags.
            budget.Cancel();
            return SceneCloseSaveOutcome.Timeout;
        }
        return run.Result;
    }

    private async Task<SceneCloseSaveOutcome> SaveAsync(int processId, CancellationToken cancellationToken)
    {
        try
        {
            var hello = await bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
            // A bridge answering from a different process is a new editor, so the old one counts
            // as gone and nothing is saved into the wrong scene.
            if (hello.ProcessId != processId)
                return SceneCloseSaveOutcome.EditorGone;
            return (await bridge.SaveSceneAsync(cancellationToken).ConfigureAwait(false)).Saved
                ? SceneCloseSaveOutcome.Saved
                : SceneCloseSaveOutcome.Failed;
        }
        catch (Exception) when (cancellationToken.IsCancellationRequested)
        {
            return SceneCloseSaveOutcome.Timeout;
        }
        catch (BridgeException exception) when (exception.Code == BridgeErrorCode.Timeout)
        {
            return SceneCloseSaveOutcome.Timeout;
        }
        catch (BridgeException exception) when (
            exception.Code is BridgeErrorCode.BridgeFailed
            or BridgeErrorCode.Disconnected)
        {
            return SceneCloseSaveOutcome.EditorGone;
        }
        catch (Exception)
        {
            return SceneCloseSaveOutcome.Failed;
        }
    }
}
