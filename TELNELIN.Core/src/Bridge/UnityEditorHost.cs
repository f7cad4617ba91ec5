/*
 * Keeps one tracked editor session per project and decides, on each start request, whether to
 * reuse it, restart it, adopt an editor whose bridge already answers for the project, or launch a
 * new one. A launch runs FindEditorAsync, ConfirmDiskRoomAsync, an optional bridge package
 * install, the process launch and then WaitForBridgeAsync. WaitForBridgeAsync polls the editor's
 * log and the bridge until the bridge answers or a failure rule fires. The dictionary of Tracked
 * records is the shared state: Track writes it, and the stop, restart and package paths remove
 * entries and dispose their window supervision. Each narration goes to the caller's IProgress and
 * to the shared EditorStartupStatus.
 */
using System.Collections.Concurrent;
using System.Globalization;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Starts, adopts, supervises and stops the Unity editors TELNELIN works through, one per
/// project. A launch runs the known-good editor on the project with its log sent to the project's
/// Logs folder, follows that log for the narration, and is done when the bridge in the editor
/// answers for this project. It fails when the editor exits first, or shows no progress and no
/// bridge for the stall timeout, or runs past the hard timeout.
/// </summary>
public sealed class UnityEditorHost : IUnityEditorHost
{
    /// <summary>A main thread that ticked within this long counts as busy rather than stuck.</summary>
    public static readonly TimeSpan BusySignalThreshold = TimeSpan.FromSeconds(10);

    private readonly IUnityLocator _locator;
    private readonly KnownGoodVersions _versions;
    private readonly IUnityBridgeClient _bridge;
    private readonly IEditorProcessFactory _processes;
    private readonly IEditorLivenessProbeFactory _liveness;
    private readonly EditorStartupStatus _status;
    private readonly IHubWindowGuard _hubGuard;
    private readonly IEditorWindowSupervisor _windows;
    private readonly IEditorStartupDialogProbe _dialogs;
    private readonly IBridgePackageInstaller _bridgeInstaller;
    private readonly IProjectDoctor _doctor;
    private readonly TimeProvider _time;
    /// <summary>
    /// May be null; when it is, no save runs before an editor is killed.
    /// </summary>
    private readonly IEditorStopSave? _stopSave;
    /// <summary>
    /// May be null; every journal write goes through ?. so a host without a journal records nothing
    /// and still works.
    /// </summary>
    private readonly ISessionJournal? _journal;
    /// <summary>
    /// When null, a missing or broken editor fails the start with no reinstall or repair attempt.
    /// </summary>
    private readonly IUnityMissingRecovery? _recovery;
    /// <summary>
    /// When null, ConfirmDiskRoomAsync returns at once and no free-space check is made before a
    /// launch.
    /// </summary>
    private readonly IEditorLowDiskPrompt? _lowDiskPrompt;
    private readonly IFreeSpaceReader _freeSpace;

    /// <summary>
    /// Keyed by Key(projectPath) and compared ignoring case, so "C:\Proj\" and "c:\proj" share one
    /// entry and one session.
    /// </summary>
    private readonly ConcurrentDictionary<string, Tracked> _sessions = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>A tracked editor: its session and what supervises its window.</summary>
    private sealed record Tracked(UnityEditorSession Session, IDisposable? Supervision);

    public UnityEditorHost(
        IUnityLocator locator,
        KnownGoodVersions versions,
        IUnityBridgeClient bridge,
        IEditorProcessFactory processes,
        IEditorLivenessProbeFactory liveness,
        EditorStartupStatus status,
        IHubWindowGuard hubGuard,
        IEditorWindowSupervisor windows,
        IEditorStartupDialogProbe dialogs,
        IBridgePackageInstaller bridgeInstaller,
        IProjectDoctor doctor,
        TimeProvider? time = null,
        IEditorStopSave? stopSave = null,
        ISessionJournal? journal = null,
        IUnityMissingRecovery? recovery = null,
        IEditorLowDiskPrompt? lowDiskPrompt = null,
        IFreeSpaceReader? freeSpace = null)
    {
        _locator = locator;
        _versions = versions;
        _bridge = bridge;
        _processes = processes;
        _liveness = liveness;
        _status = status;
        _hubGuard = hubGuard;
        _windows = windows;
        _dialogs = dialogs;
        _bridgeInstaller = bridgeInstaller;
        _doctor = doctor;
        // This clock drives every wait and timeout in the host: the health-probe delay, the poll
        // interval, and the stall and hard timeouts.
        _time = time ?? TimeProvider.System;
        _stopSave = stopSave;
        _journal = journal;
        _recovery = recovery;
        _lowDiskPrompt = lowDiskPrompt;
        _freeSpace = freeSpace ?? DriveSpace.Default;
    }

    /// <inheritdoc />
    public async Task<UnityEditorSession> StartAsync(
        string projectPath,
        UnityLaunchOptions? options = null,
        IProgress<EditorStartupNarration>? progress = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        options ??= new UnityLaunchOptions();
        // The normalized key is used for every lookup and write, so differently spelled paths to
        // one folder find the same tracked editor.
        var key = Key(projectPath);

        // A tracked editor is reused while it answers, and restarted in place when it died or is stuck.
        if (_sessions.TryGetValue(key, out var tracked))
        {
            // Reuse needs both a live process and a hello naming this project. A live editor whose
            // bridge is silent goes through the health check, which can still keep it when the
            // process shows activity.
            if (tracked.Session.IsProcessAlive && await AnswersForAsync(projectPath, cancellationToken).ConfigureAwait(false) is not null)
                Narrate(progress, EditorNarrationStep.ReusingRunningEditor);
            else
                await EnsureSessionHealthyAsync(tracked.Session, options, progress, cancellationToken).ConfigureAwait(false);
            // The same session object is returned in both branches, because a restart reattaches a
            // new process to it instead of creating a new session.
            return tracked.Session;
        }

        // With nothing tracked, an editor already running whose bridge answers for this project is
        // taken over instead of launching a second one on it.
        if (await TryAdoptCoreAsync(projectPath, options, cancellationToken).ConfigureAwait(false) is { } adopted)
        {
            Narrate(progress, EditorNarrationStep.ReusingRunningEditor);
            return adopted;
        }

        // A null restart marks a first launch, so narration says StartingUnity rather than
        // RestartingEditor.
        var process = await LaunchAsync(projectPath, options, progress, restart: null, cancellationToken).ConfigureAwait(false);
        var session = new UnityEditorSession(this, options, projectPath, process);
        Track(projectPath, session, options);
        return session;
    }

    /// <inheritdoc />
    public async Task<bool> TryAdoptAsync(string projectPath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        // Unlike StartAsync, a tracked session only needs a live process here; the bridge is not
        // asked.
        if (_sessions.TryGetValue(Key(projectPath), out var tracked) && tracked.Session.IsProcessAlive)
            return true;
        return await TryAdoptCoreAsync(projectPath, new UnityLaunchOptions(), cancellationToken).ConfigureAwait(false) is not null;
    }

    /// <inheritdoc />
    public void StopTrackedEditors()
    {
        // The keys are copied first because StopTrackedEditor removes entries while the loop runs.
        foreach (var projectPath in _sessions.Keys.ToList())
            StopTrackedEditor(projectPath, EditorStopReason.AppExit);
    }

    /// <inheritdoc />
    public bool TryRevealEditor(string projectPath)
    {
        if (!_sessions.TryGetValue(Key(projectPath), out var tracked) || !tracked.Session.IsProcessAlive)
            return false;
        // On other platforms nothing is shown, yet the call still returns true for a live tracked
        // editor.
        if (OperatingSystem.IsWindows())
            EditorWindowControl.Reveal(tracked.Session.ProcessId);
        return true;
    }

    /// <inheritdoc />
    public void MinimizeEditor(string projectPath)
    {
        if (_sessions.TryGetValue(Key(projectPath), out var tracked) && tracked.Session.IsProcessAlive && OperatingSystem.IsWindows())
            EditorWindowControl.Minimize(tracked.Session.ProcessId);
    }

    /// <inheritdoc />
    public bool IsTrackedEditorAlive(string projectPath) =>
        _sessions.TryGetValue(Key(projectPath), out var tracked) && tracked.Session.IsProcessAlive;

    /// <inheritdoc />
    public void StopTrackedEditor(string projectPath, EditorStopReason reason = EditorStopReason.ProjectClosed)
    {
        // Untracked projects are left alone, so an editor this host never launched or adopted is
        // not stopped here.
        if (!_sessions.TryGetValue(Key(projectPath), out var tracked))
            return;
        var process = tracked.Session.Process;
        // The journal records a stop only when a live process was killed; the session record is
        // cleared either way.
        if (StopOwnEditor(process, reason))
            JournalEditorStopped(process.ProcessId, reason);
        ClearSessionRecord(projectPath);
    }

    /// <inheritdoc />
    /// <remarks>The editor is stopped while vrc-get writes the packages and launched again after.</remarks>
    public async Task<bool> EnsurePackagesAsync(
        string projectPath,
        IReadOnlyDictionary<string, string> packages,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        var missing = _doctor.MissingPackages(projectPath, packages);
        // Nothing missing means the editor keeps running untouched, and false tells the caller no
        // install happened.
        if (missing.Count == 0)
            return false;

        // Options are read before StopTrackedEditor clears the record, so the relaunch keeps the
        // earlier minimized flag, extra arguments and timeouts.
        var options = _sessions.TryGetValue(Key(projectPath), out var tracked) ? tracked.Session.Options : new UnityLaunchOptions();
        StopTrackedEditor(projectPath, EditorStopReason.PackageInstall);
        await _doctor.InstallPackagesAsync(projectPath, missing, cancellationToken).ConfigureAwait(false);
        // With the record cleared, StartAsync first tries adoption and otherwise launches a new
        // editor.
        await StartAsync(projectPath, options, null, cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Alive and answering. An editor whose bridge stays silent twice is still healthy while its
    /// process shows activity, since a long import or compile keeps the bridge quiet.
    /// </summary>
    internal async Task<bool> IsSessionHealthyAsync(UnityEditorSession session, CancellationToken cancellationToken)
    {
        if (!session.IsProcessAlive)
            return false;
        // Two hellos in a row are tried before falling back to the process liveness probe.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            if (await AnswersForAsync(session.ProjectPath, cancellationToken).ConfigureAwait(false) is not null)
                return true;
        }
        using var probe = _liveness.Create(session.ProcessId, session.ProjectPath);
        // The first sample's result is discarded; only the sample taken one second later decides
        // the health result.
        probe.SampleShowsActivity();
        await Task.Delay(TimeSpan.FromSeconds(1), _time, cancellationToken).ConfigureAwait(false);
        return probe.SampleShowsActivity();
    }

    /// <summary>Restarts the session's editor in place when it is dead or stuck.</summary>
    internal async Task EnsureSessionHealthyAsync(
        UnityEditorSession session,
        UnityLaunchOptions options,
        IProgress<EditorStartupNarration>? progress,
        CancellationToken cancellationToken)
    {
        if (await IsSessionHealthyAsync(session, cancellationToken).ConfigureAwait(false))
            return;

        // A live but unhealthy process is journaled as unresponsive, a dead one as SessionStopped.
        var reason = session.IsProcessAlive ? EditorStopReason.EditorUnresponsive : EditorStopReason.SessionStopped;
        if (StopOwnEditor(session.Process, reason))
            JournalEditorStopped(session.ProcessId, reason);
        // The old entry and its window supervision go before the relaunch, since supervision
        // follows the old process ID; Track adds a fresh entry afterwards.
        if (_sessions.TryRemove(Key(session.ProjectPath), out var old))
            old.Supervision?.Dispose();

        // This path always passes attempt 1 out of options.MaxRestarts, which reaches the
        // narration of each launch step.
        var process = await LaunchAsync(session.ProjectPath, options, progress,
            new EditorRestartAttempt(1, options.MaxRestarts), cancellationToken).ConfigureAwait(false);
        // Reattaching keeps the caller's session object valid with the new process.
        session.Reattach(process);
        Track(session.ProjectPath, session, options);
    }

    /// <summary>
    /// Saves what the editor can keep, then kills it. False when the process was already gone.
    /// </summary>
    internal bool StopOwnEditor(IEditorProcessHandle process, EditorStopReason reason)
    {
        var alive = process.IsAlive;
        // The project is found by process ID among tracked sessions, so the save hook only runs
        // while the entry still exists; both stop paths call this before removing it.
        var projectPath = _sessions.Values.FirstOrDefault(t => t.Session.ProcessId == process.ProcessId)?.Session.ProjectPath;
        // The save hook also runs for a process that is already gone, with alive passed as false.
        if (projectPath is not null)
            _stopSave?.SaveBeforeStop(projectPath, process.ProcessId, alive, reason);
        if (!alive)
            return false;
        process.Kill();
        return true;
    }

    /// <summary>
    /// The process ID is formatted with the invariant culture and the reason as its enum name, so
    /// entries read the same on any locale.
    /// </summary>
    internal void JournalEditorStopped(int processId, EditorStopReason reason) =>
        _journal?.Record(JournalEventKind.Editor, "EditorStopped", new Dictionary<string, string>
        {
            ["pid"] = processId.ToString(CultureInfo.InvariantCulture),
            ["reason"] = reason.ToString(),
        });

    internal void ClearSessionRecord(string projectPath)
    {
        if (_sessions.TryRemove(Key(projectPath), out var tracked))
            tracked.Supervision?.Dispose();
    }

    private async Task<UnityEditorSession?> TryAdoptCoreAsync(string projectPath, UnityLaunchOptions options, CancellationToken cancellationToken)
    {
        // Adoption needs a hello naming this project; the process handle is opened from the
        // process ID in that hello, and no handle means no adoption.
        if (await AnswersForAsync(projectPath, cancellationToken).ConfigureAwait(false) is not { } hello)
            return null;
        var process = _processes.FromProcessId(hello.ProcessId);
        if (process is null)
            return null;
        var session = new UnityEditorSession(this, options, projectPath, process);
        Track(projectPath, session, options);
        _journal?.Record(JournalEventKind.Editor, "EditorAdopted", new Dictionary<string, string>
        {
            ["pid"] = hello.ProcessId.ToString(CultureInfo.InvariantCulture),
        });
        return session;
    }

    /// <summary>The bridge's hello when it answers for this project; null when it is down or serves another.</summary>
    private async Task<BridgeHello?> AnswersForAsync(string projectPath, CancellationToken cancellationToken)
    {
        try
        {
            var hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
            // A bridge that answers for another project counts as silent, so that project's editor
            // is never reused, adopted or taken as a finished launch.
            return ProjectOwnership.OwnsProject(hello.ProjectName, projectPath) ? hello : null;
        }
        catch (BridgeException)
        {
            // Only BridgeException is turned into null; exceptions of any other type reach the
            // caller.
            return null;
        }
    }

    private void Track(string projectPath, UnityEditorSession session, UnityLaunchOptions options)
    {
        // Only minimized launches get window supervision; otherwise the tracked entry holds null.
        var supervision = options.Minimized ? _windows.Supervise(session.ProcessId) : null;
        // Any earlier supervision for the key is disposed before the entry is overwritten, so a
        // re-track leaves no supervisor of an old process running.
        if (_sessions.TryGetValue(Key(projectPath), out var old) && !ReferenceEquals(old.Supervision, supervision))
            old.Supervision?.Dispose();
        _sessions[Key(projectPath)] = new Tracked(session, supervision);
    }

    /// <summary>Launches the known-good editor on the project and waits for its bridge.</summary>
    private async Task<IEditorProcessHandle> LaunchAsync(
        string projectPath,
        UnityLaunchOptions options,
        IProgress<EditorStartupNarration>? progress,
        EditorRestartAttempt? restart,
        CancellationToken cancellationToken)
    {
        // Both checks run before any process starts; when either throws, the start ends before the
        // try block below and the status is not cleared here.
        var editor = await FindEditorAsync(progress, restart, cancellationToken).ConfigureAwait(false);
        await ConfirmDiskRoomAsync(projectPath, cancellationToken).ConfigureAwait(false);

        if (_bridgeInstaller.NeedsInstall(projectPath))
        {
            Narrate(progress, EditorNarrationStep.UpdatingBridge, restart: restart);
            _bridgeInstaller.EnsureInstalled(projectPath);
        }

        // The log path goes first in the arguments with the extra arguments after it, and the
        // monitor later reads that same file.
        var logFile = EditorStartupLogMonitor.PrepareLogFile(projectPath);
        Narrate(progress, restart is null ? EditorNarrationStep.StartingUnity : EditorNarrationStep.RestartingEditor, restart: restart);
        // Editor prefs the SDK and VRCFury read at start (Windows registry; no-op elsewhere).
        VrcSdkFirstRunPrefs.EnsureSeeded();
        VrcFuryCompressorPrefs.PinToCompress();
        var process = _processes.Launch(editor.EditorExecutable, projectPath, options.Minimized,
            ["-logFile", logFile, .. options.ExtraArguments]);
        // The hub guard gets the new process ID at once, before the wait for the bridge begins.
        _hubGuard.OnEditorLaunched(process.ProcessId);
        _journal?.Record(JournalEventKind.Editor, "EditorLaunched", new Dictionary<string, string>
        {
            ["pid"] = process.ProcessId.ToString(CultureInfo.InvariantCulture),
            ["version"] = editor.Version,
        });

        try
        {
            await WaitForBridgeAsync(projectPath, process, logFile, options, progress, restart, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException e)
        {
            _journal?.Record(JournalEventKind.Failure, "EditorStartFailed", new Dictionary<string, string>
            {
                ["reason"] = e.Reason ?? e.JournalCode,
            });
            // A failure marked EditorKept leaves the editor running; otherwise a still-live editor
            // is killed before the exception is rethrown, so a failed start leaves no editor of
            // its own behind.
            if (process.IsAlive && !e.EditorKept)
                process.Kill();
            throw;
        }
        finally
        {
            // Runs on success and failure alike, so the status never keeps showing a dialog or
            // progress from a finished wait.
            _status.ReportDialog(null, null);
            _status.ReportProgress(null);
        }

        // Hub windows are swept only after the bridge answered, once the editor has finished
        // starting.
        _hubGuard.SweepEditorSpawnedHubWindows(process.ProcessId);
        _journal?.Record(JournalEventKind.Milestone, "EditorStartSucceeded");
        Narrate(progress, EditorNarrationStep.UnityReady, restart: restart);
        return process;
    }

    /// <summary>
    /// The known-good editor. A missing one is offered to the recovery for a reinstall, and one missing a
    /// part it needs for a repair, once each, and looked for again after a fix; without a recovery, or
    /// when it makes no fix, a missing editor fails the start as before.
    /// </summary>
    private async Task<UnityInstallation> FindEditorAsync(
        IProgress<EditorStartupNarration>? progress,
        EditorRestartAttempt? restart,
        CancellationToken cancellationToken)
    {
        // Each recovery step runs at most once per call. A reinstalled editor is still checked for
        // a missing part, so one call can reinstall and then repair.
        var editor = _locator.FindRequired(_versions);
        if (editor is null && _recovery is not null)
        {
            Narrate(progress, EditorNarrationStep.WaitingOnUnityRepair, restart: restart);
            if (await _recovery.TryReinstallAsync(cancellationToken).ConfigureAwait(false))
                editor = _locator.FindRequired(_versions);
        }
        if (editor is not null && _recovery is not null && UnityEditorIntegrity.MissingPart(editor) is { } missingPart)
        {
            Narrate(progress, EditorNarrationStep.WaitingOnUnityRepair, restart: restart);
            if (await _recovery.TryRepairBrokenAsync(editor, missingPart, cancellationToken).ConfigureAwait(false))
                editor = _locator.FindRequired(_versions);
        }
        // The message names the required version whether the editor was absent all along or
        // recovery made no fix.
        return editor ?? throw Failed(EditorStartReason.UnityMissing, $"Unity {_versions.Unity.Version} is not installed");
    }

    /// <summary>
    /// With a low-disk prompt, asks it while the project's drive has less room than the editor needs to
    /// open the project: Try again checks again, Open anyway goes on, any other answer fails the start.
    /// The App's dialog answers its Try again and Open anyway buttons as ClearAndContinue and
    /// ContinueWithoutRecording.
    /// </summary>
    private async Task ConfirmDiskRoomAsync(string projectPath, CancellationToken cancellationToken)
    {
        if (_lowDiskPrompt is null)
            return;
        // The needed size is worked out once; each retry only reads the free space again.
        var neededBytes = EditorDiskCheck.NeededBytes(projectPath);
        var shortfall = DriveSpace.Shortfall(_freeSpace, projectPath, neededBytes);
        // Loops until the shortfall clears or an answer ends it; answering Try again twice on a
        // still-full drive asks three times in all.
        while (shortfall is not null)
        {
            switch (await _lowDiskPrompt.AskAsync(shortfall, cancellationToken).ConfigureAwait(false))
            {
                case EditorLowDiskAnswer.TryAgain or EditorLowDiskAnswer.ClearAndContinue:
                    shortfall = DriveSpace.Shortfall(_freeSpace, projectPath, neededBytes);
                    break;
                case EditorLowDiskAnswer.OpenAnyway or EditorLowDiskAnswer.ContinueWithoutRecording:
                    return;
                // Any other answer, including values not listed above, fails with LowDisk and
                // carries the shortfall for the caller to show.
                default:
                    throw Failed(EditorStartReason.LowDisk,
                        $"The drive {shortfall.Drive} has {shortfall.FreeBytes} bytes free; Unity needs {shortfall.NeededBytes} to open the project",
                        lowDisk: shortfall);
            }
        }
    }

    private async Task WaitForBridgeAsync(
        string projectPath,
        IEditorProcessHandle process,
        string logFile,
        UnityLaunchOptions options,
        IProgress<EditorStartupNarration>? progress,
        EditorRestartAttempt? restart,
        CancellationToken cancellationToken)
    {
        using var monitor = new EditorStartupLogMonitor(logFile);
        var started = _time.GetTimestamp();
        var lastMotion = started;
        // Starting at zero makes the first log output count as motion; until any is read, quiet
        // time is measured from the launch.
        var lastBytes = 0L;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (monitor.Poll() is { } update)
            {
                // The with-expression stamps the restart attempt onto the monitor's narration,
                // which the monitor itself does not know.
                Narrate(progress, update.Narration with { Restart = restart });
                _status.ReportProgress(update.Progress);
            }
            // Any growth of the log resets the stall clock, whether or not the new lines produced
            // a narration.
            if (monitor.BytesRead != lastBytes)
            {
                lastBytes = monitor.BytesRead;
                lastMotion = _time.GetTimestamp();
            }

            // Checked on every poll after the log is read, so the last log lines are narrated
            // before success returns.
            if (await AnswersForAsync(projectPath, cancellationToken).ConfigureAwait(false) is not null)
                return;

            if (!process.IsAlive)
            {
                // A license failure in the log wins over an exit with a package failure, which
                // wins over a plain exit; a null exit code reads as "unknown".
                throw monitor.LicenseFailureDetected
                    ? Failed(EditorStartReason.NoLicense, "Unity closed: it found no valid license")
                    : Failed(monitor.PackageFailure is null ? EditorStartReason.EditorExited : EditorStartReason.PackagesUnresolved,
                        $"Unity closed before its bridge answered (exit {process.ExitCode?.ToString(CultureInfo.InvariantCulture) ?? "unknown"})",
                        packageFailure: monitor.PackageFailure);
            }

            var quiet = _time.GetElapsedTime(lastMotion);
            // Probing starts once the quiet time passes StartupDialogProbeAfter and repeats on
            // every later poll while the stall clock keeps running.
            if (OperatingSystem.IsWindows() && quiet >= options.StartupDialogProbeAfter)
                ReportBlockingDialog(process.ProcessId);

            // With a 30 second probe delay and a 5 minute stall timeout, a log silent for 40
            // seconds is probed on each poll, and at 5 minutes the start fails as DialogBlocked if
            // a dialog was reported, else as Stalled.
            if (quiet >= options.StartupStallTimeout)
                throw Failed(_status.DialogToken is null ? EditorStartReason.Stalled : EditorStartReason.DialogBlocked,
                    $"Unity showed no progress for {options.StartupStallTimeout.TotalMinutes:F0} minutes", dialog: _status.DialogToken,
                    dialogContent: _status.DialogContent);
            // Counted from the launch regardless of log motion, so steady log output cannot extend
            // the wait past the hard timeout.
            if (_time.GetElapsedTime(started) >= options.StartupHardTimeout)
                throw Failed(EditorStartReason.TimedOut, $"Unity did not open the project within {options.StartupHardTimeout.TotalMinutes:F0} minutes");

            // Cancellation during this delay ends the wait with an exception, in addition to the
            // check at the top of the loop.
            await Task.Delay(options.StartupPollInterval, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>Shows the dialog holding the launch up and answers the one kind that is safe to answer alone.</summary>
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private void ReportBlockingDialog(int editorProcessId)
    {
        // Only the first dialog found for the process is reported or answered.
        var dialog = _dialogs.Find(editorProcessId).FirstOrDefault();
        // Reported even when none is found, which clears a dialog that was reported earlier and
        // has since closed.
        _status.ReportDialog(dialog, _dialogs, dialog is null ? null : _dialogs.Describe(dialog));
        // Journaled only when EditorDialogAnswer gives an answer for this dialog and the probe
        // reports that answering it worked.
        if (dialog is not null && EditorDialogAnswer.For(dialog, editorProcessId) is { } answer && _dialogs.Answer(dialog, answer))
        {
            _journal?.Record(JournalEventKind.Decision, "EditorDialogAnswered", new Dictionary<string, string>
            {
                ["dialog"] = dialog.Token,
                ["button"] = answer.Label,
            });
        }
    }

    private void Narrate(IProgress<EditorStartupNarration>? progress, EditorNarrationStep step, int count = 0, EditorRestartAttempt? restart = null) =>
        Narrate(progress, new EditorStartupNarration(step, count, restart));

    private void Narrate(IProgress<EditorStartupNarration>? progress, EditorStartupNarration narration)
    {
        // The shared status gets every narration even when the caller passed no progress.
        progress?.Report(narration);
        _status.ReportMessage(narration);
    }

    /// <summary>
    /// Every start failure shares the EditorStartFailed code; the reason string and the optional
    /// dialog, package and disk details tell them apart.
    /// </summary>
    private static BridgeException Failed(string reason, string message, string? dialog = null,
        EditorDialogContent? dialogContent = null, string? packageFailure = null, DiskShortfall? lowDisk = null) =>
        new(BridgeErrorCode.EditorStartFailed, message, reason: reason, dialog: dialog, dialogContent: dialogContent,
            packageFailure: packageFailure, lowDisk: lowDisk);

    /// <summary>
    /// GetFullPath resolves a relative path against the current directory, so one relative path
    /// used from two working directories gives two keys.
    /// </summary>
    private static string Key(string projectPath) => Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectPath));
}
