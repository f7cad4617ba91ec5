/*
 * Runs an avatar test session in a Unity editor through a bridge client. StartAsync syncs
 * whichever recipe surfaces are dirty, prepares wardrobe assets and asks the bridge to start. It
 * then polls status until the session is ready, failed or idle, or until the start deadline
 * passes. Every stop path goes through StopCoreAsync, which sends a stop and polls until the
 * editor is out of play mode and idle or failed, re-asking once if residue remains. Cancelling a
 * start launches a background stop held in _cancelStop, and StopIfRunningAsync awaits it before
 * reading status. StartAsync stores the project path in _activeProjectPath so StopAsync's
 * editor-exit checks know which editor to query.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;
using TELNELIN.Core.History;

namespace TELNELIN.Core.AvatarTest;

public sealed class AvatarTestService : IAvatarTestService
{
    /// <summary>
    /// Bounds the readiness polling in WaitForReadyAsync and also the background stop after a
    /// cancelled start, which gets this longer window instead of StopDeadline.
    /// </summary>
    private static readonly TimeSpan StartDeadline = TimeSpan.FromSeconds(240);
    /// <summary>
    /// Deadline for explicit stops and for leaving a foreign play session, counted from after the
    /// first stop request is sent.
    /// </summary>
    private static readonly TimeSpan StopDeadline = TimeSpan.FromSeconds(60);

    private readonly IAvatarProjectRepository _projects;
    private readonly IToggleService _toggles;
    private readonly IUnityBridgeClient _bridge;
    private readonly IUnityEditorHost _editorHost;
    private readonly BridgeClientOptions _options;
    private readonly TimeProvider _time;
    /// <summary>
    /// These five collaborators are optional and each is null-checked before use. A missing
    /// wardrobe, syncer, busy tracker or missing-file lookup skips that step, and a missing journal
    /// just records nothing.
    /// </summary>
    private readonly ISessionJournal? _journal;
    private readonly IWardrobeService? _wardrobe;
    private readonly IRecipeSyncer? _recipeSyncer;
    private readonly IEditorBusyTracker? _busyTracker;
    private readonly IMissingFileLookup? _missingFiles;

    /// <summary>
    /// Set by StartAsync before any work, so it stays set even when the start fails. While it is
    /// null, ThrowIfEditorExited never throws, and transient bridge errors simply keep polling
    /// until the deadline.
    /// </summary>
    private string? _activeProjectPath;

    /// <summary>The in-flight start-cancel stop, if any. Tests await it; never a public API shape.</summary>
    internal Task? CancelStop => _cancelStop;
    /// <summary>
    /// Written by BeginCancelStop on the cancelling caller's path and read by
    /// WaitForCancelStopAsync, possibly on another thread. Volatile makes each read see the latest
    /// task reference. A new cancel replaces the previous reference.
    /// </summary>
    private volatile Task? _cancelStop;

    public AvatarTestService(
        IAvatarProjectRepository projects,
        IToggleService toggles,
        IUnityBridgeClient bridge,
        IUnityEditorHost editorHost,
        BridgeClientOptions? bridgeOptions = null,
        TimeProvider? timeProvider = null,
        ISessionJournal? journal = null,
        IWardrobeService? wardrobe = null,
        IRecipeSyncer? recipeSyncer = null,
        IEditorBusyTracker? busyTracker = null,
        IMissingFileLookup? missingFiles = null)
    {
        _projects = projects;
        _toggles = toggles;
        _bridge = bridge;
        _editorHost = editorHost;
        _journal = journal;
        _wardrobe = wardrobe;
        _recipeSyncer = recipeSyncer;
        _busyTracker = busyTracker;
        _missingFiles = missingFiles;
        // Missing options and clock fall back to defaults, so PollInterval and deadline arithmetic
        // always have values.
        _options = bridgeOptions ?? new BridgeClientOptions();
        _time = timeProvider ?? TimeProvider.System;
    }

    public async Task<BridgeBootDefaultsSummary?> StartAsync(
        Guid projectId,
        IProgress<AvatarTestStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Throws ProjectNotProvisioned for an unknown id before any path is recorded. That
        // exception passes through the outer catch, so it is journaled as a start failure.
        var project = RequireProject(projectId);
        // The path is asserted non-null, not checked, and then used for editor start and
        // editor-exit checks.
        var projectPath = project.UnityProjectPath!;
        _activeProjectPath = projectPath;
        try
        {
            // Runs outside the inner try. Recipe sync failures therefore skip the bridge-specific
            // catches, and a cancellation during sync does not trigger the background cancel stop.
            await SyncRecipeAsync(projectId, project, projectPath, progress, cancellationToken).ConfigureAwait(false);
            progress?.Report(AvatarTestStage.Starting);

            BridgeBootDefaultsSummary? bootDefaults;
            try
            {
                // The relay exists only when the caller wants progress, and it forwards just the
                // package-install stages.
                IProgress<WardrobeStage>? packageProgress = progress is null
                    ? null
                    : new PackageStageRelay(progress);
                // CheckingLibrary is reported only when a wardrobe is present, because only then
                // is there a library step.
                if (_wardrobe is not null) progress?.Report(AvatarTestStage.CheckingLibrary);
                var forTest = _wardrobe is null
                    ? null
                    : await _wardrobe.PrepareForTestAsync(projectId, packageProgress, cancellationToken).ConfigureAwait(false);
                var avatarRoot = _recipeSyncer is null
                    ? null
                    : await _recipeSyncer.EffectiveAvatarRootAsync(projectId, cancellationToken).ConfigureAwait(false);
                // Without a wardrobe, both asset lists are sent as null. Without a syncer, the
                // avatar root is null. The building stage id and label travel with the request.
                var start = await _bridge.StartAvatarTestAsync(
                    new BridgeTestStartRequest(
                        UsedAssetKeys: forTest?.UsedAssetKeys,
                        AvatarRoot: avatarRoot,
                        IgnoredAssetPaths: forTest?.MissingLeafPaths,
                        GestureDebounceMode: AvatarTestDebounce.Token(project.GestureDebounceMode),
                        StageId: AvatarTestStage.BuildingAvatar.ToString(),
                        StageLabel: AvatarTestStage.BuildingAvatar.Label()),
                    cancellationToken).ConfigureAwait(false);
                // The start call does not mean the avatar is built. Readiness, failure or timeout
                // is learned only by polling in WaitForReadyAsync.
                bootDefaults = await WaitForReadyAsync(projectPath, avatarRoot, progress, cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException e) when (BuildCause.Pin(e.Detail) is { } misconfigured)
            {
                // A project-scope misconfiguration is a per-project answer, not an editor health sample.
                var misconfiguredRefusal = BuildRefusal.For(misconfigured, null, null, e.Message);
                // Project-scope causes attempt no status read, so the exception carries an empty
                // dialog list.
                throw new AvatarTestException(AvatarTestError.BuildBlocked, e.Message, e,
                    [], misconfiguredRefusal);
            }
            catch (BridgeException e) when (BuildRefusal.For(
                BuildCause.Pin(e.Detail), Array.Empty<BridgeDismissedDialog>(), null, e.Message) is { } editorRefusal)
            {
                // An editor-scope refusal: the editor connection stays live, only the start failed.
                // Its auto-dismissed record is read best-effort, once.
                IReadOnlyList<BridgeDismissedDialog>? raced = null;
                // If this follow-up read fails, the failure is swallowed so the original start
                // error is what surfaces, and raced stays null.
                try { raced = (await _bridge.GetAvatarTestStatusAsync(cancellationToken).ConfigureAwait(false)).AutoDismissedDialogs; }
                catch (BridgeException) { }
                // With no dialogs read, the refusal built in the filter is reused. Otherwise it is
                // rebuilt so it also carries the auto-dismissed dialogs.
                throw new AvatarTestException(AvatarTestError.StartFailed, e.Message, e,
                    raced, raced is null || raced.Count == 0 ? editorRefusal :
                    BuildRefusal.For(BuildCause.Pin(e.Detail), raced, null, e.Message));
            }
            catch (OperationCanceledException)
            {
                // Caller abandoned the wait; the editor-side test session must not leak — stop it in the background.
                OnStartCancelled(projectPath);
                // The outer catch only handles AvatarTestException, so a cancelled start is
                // journaled as TestModeStartCancelled and not as a start failure.
                throw;
            }

            return bootDefaults;
        }
        catch (AvatarTestException e)
        {
            // Only StartFailed gets a detail: the pinned reason first, then the phase. For
            // example, the idle case sets StartReason "ended", giving failedReason "ended"; other
            // errors record "none".
            var failedReason = e.Error == AvatarTestError.StartFailed
                ? e.StartReason ?? e.StartPhase
                : null;
            _journal?.Record(JournalEventKind.Milestone, "TestModeStartFailed", new Dictionary<string, string>
            {
                ["reason"] = e.Error.ToString(),
                ["failedReason"] = failedReason ?? "none",
                ["message"] = e.Message,
            });
            // Rethrows the same exception after journaling, so callers still see its error code
            // and refusal.
            throw;
        }
    }

    private void OnStartCancelled(string projectPath)
    {
        _journal?.Record(JournalEventKind.Action, "TestModeStartCancelled");
        // Returns at once; the stop runs on the thread pool while the caller's cancellation
        // proceeds.
        BeginCancelStop(projectPath);
    }

    /// <summary>Syncs every dirty surface before the test; a customization failure surfaces as a recipe sync failure.</summary>
    private async Task SyncRecipeAsync(
        Guid projectId,
        AvatarProject project,
        string projectPath,
        IProgress<AvatarTestStage>? progress,
        CancellationToken cancellationToken)
    {
        try
        {
            await SyncRecipeCoreAsync(projectId, project, projectPath, progress, cancellationToken).ConfigureAwait(false);
        }
        catch (CustomizationException e)
        {
            // Only CustomizationException is wrapped as RecipeSyncFailed; bridge, editor and
            // cancellation exceptions pass through unchanged.
            throw new AvatarTestException(AvatarTestError.RecipeSyncFailed,
                $"the recipe did not sync before the test: {e.Message}", e);
        }
    }

    private async Task SyncRecipeCoreAsync(
        Guid projectId,
        AvatarProject project,
        string projectPath,
        IProgress<AvatarTestStage>? progress,
        CancellationToken cancellationToken)
    {
        // When abilities are dirty, the toggle sync runs instead of the explicit editor start in
        // the else branch.
        if (project.AbilitiesDirty)
        {
            progress?.Report(AvatarTestStage.SyncingToggles);
            await _toggles.SyncAsync(projectId, cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        else
        {
            progress?.Report(AvatarTestStage.StartingEditor);
            await _editorHost.StartAsync(projectPath, cancellationToken: cancellationToken).ConfigureAwait(false);
        }
        // TransformsDirty is read from the snapshot taken when the start began.
        if (_recipeSyncer is not null && project.TransformsDirty)
        {
            progress?.Report(AvatarTestStage.SyncingTransforms);
            await _recipeSyncer.SyncTransformsAsync(projectId, cancellationToken).ConfigureAwait(false);
        }
        if (_recipeSyncer is not null)
        {
            // Re-reads the project so BuiltInsDirty reflects stored state after the earlier sync
            // steps. A project that has since disappeared skips this step.
            var current = _projects.Find(projectId);
            if (current is not null && current.BuiltInsDirty)
            {
                progress?.Report(AvatarTestStage.SyncingParts);
                await _recipeSyncer.SyncBuiltInsAsync(projectId, cancellationToken).ConfigureAwait(false);
            }
        }
        if (_recipeSyncer is not null)
        {
            var current = _projects.Find(projectId);
            // Each surface is compared by revision counters. For example, MaterialsRevision 5
            // against MaterialsSyncedRevision 4 marks materials as needing a sync, while equal
            // counters skip that surface.
            if (current is not null && (current.MaterialsRevision != current.MaterialsSyncedRevision
                    || current.BlendshapesRevision != current.BlendshapesSyncedRevision
                    || current.PhysBonesRevision != current.PhysBonesSyncedRevision))
            {
                progress?.Report(AvatarTestStage.SyncingCustomizations);
                // Each surface owns its dirty flag — a PhysBones change rebakes only physbones.
                if (current.MaterialsRevision != current.MaterialsSyncedRevision)
                    await _recipeSyncer.SyncMaterialsAsync(projectId, cancellationToken).ConfigureAwait(false);
                if (current.BlendshapesRevision != current.BlendshapesSyncedRevision)
                    await _recipeSyncer.SyncBlendshapesAsync(projectId, cancellationToken).ConfigureAwait(false);
                if (current.PhysBonesRevision != current.PhysBonesSyncedRevision)
                    await _recipeSyncer.SyncPhysBonesAsync(projectId, cancellationToken).ConfigureAwait(false);
                // Re-reads after the customization syncs. If AbilitiesDirty is now true, toggles
                // sync again, even if they already synced at the top of this method.
                current = _projects.Find(projectId);
                if (current is not null && current.AbilitiesDirty)
                {
                    progress?.Report(AvatarTestStage.SyncingToggles);
                    await _toggles.SyncAsync(projectId, cancellationToken: cancellationToken).ConfigureAwait(false);
                }
            }
        }
    }

    /// <summary>Leaves a foreign play session and records the attributed milestone. Returns false
    /// when no foreign play session was visible; stop failures rethrow.</summary>
    public Task<bool> LeavePlayModeAsync(Guid projectId, CancellationToken cancellationToken = default)
        => LeavePlayModeCoreAsync(_projects.Find(projectId)?.UnityProjectPath,
            PlayModeLeaveVia.Notice, null, cancellationToken);

    /// <summary>One foreign stop seam: liveness check, journal milestone, stop.</summary>
    private async Task<bool> LeavePlayModeCoreAsync(
        string? projectPath,
        string via,
        IProgress<AvatarTestStage>? progress,
        CancellationToken cancellationToken)
    {
        // Ends as "foreign", "session" or "unread" and is written to the journal in the finally
        // block.
        string status;
        try
        {
            var current = await _bridge.GetAvatarTestStatusAsync(cancellationToken).ConfigureAwait(false);
            // No play mode means nothing to leave: returns false before any journal entry.
            if (!current.PlayMode) return false;
            status = ForeignPlayMode.IsForeign(current) ? "foreign" : "session";
        }
        catch (BridgeException e) when (IsTransient(e))
        {
            // The editor dying is the same seam as a dead wire in StopCoreAsync.
            ThrowIfEditorExited(projectPath, "the Unity editor exited before it left play mode");
            // A transient error while the tracked editor is still alive, or its path is unknown,
            // is recorded as "unread" and does not stop the attempt.
            status = "unread";
        }
        // The notice route acts only on a confirmed foreign session. A tool-owned session or an
        // unreadable status returns false without stopping anything.
        if (via == PlayModeLeaveVia.Notice && status != "foreign")
            return false;
        progress?.Report(AvatarTestStage.LeavingPlayMode);
        var started = _time.GetUtcNow();
        string outcome = "error";
        try
        {
            // Residue is not verified here, so this path can fail with StopFailed or EditorExited
            // but never with ResidueDetected.
            await StopCoreAsync(projectPath, StopDeadline, cancellationToken, verifyResidue: false).ConfigureAwait(false);
            outcome = "left";
            return true;
        }
        catch (AvatarTestException e) when (e.Error == AvatarTestError.StopFailed)
        {
            outcome = "timeout";
            // A stop timeout is rethrown as PlayModeExitFailed, with the stop failure kept as the
            // inner exception.
            throw new AvatarTestException(AvatarTestError.PlayModeExitFailed,
                $"the editor did not leave play mode: {e.Message}", e);
        }
        catch (AvatarTestException e) when (e.Error == AvatarTestError.EditorExited)
        {
            outcome = "editorExited";
            // Any other exception, such as cancellation or a non-transient bridge error, leaves
            // the outcome as "error".
            throw;
        }
        finally
        {
            // Runs on success and on every failure, so each attempt that reached the stop logs
            // exactly one milestone with its elapsed milliseconds.
            _journal?.Record(JournalEventKind.Milestone, "ForeignPlayModeLeft", new Dictionary<string, string>
            {
                ["via"] = via,
                ["status"] = status,
                ["outcome"] = outcome,
                ["elapsedMs"] = ((long)(_time.GetUtcNow() - started).TotalMilliseconds)
                    .ToString(System.Globalization.CultureInfo.InvariantCulture),
            });
        }
    }

    private async Task<BridgeBootDefaultsSummary?> WaitForReadyAsync(
        string projectPath,
        string? avatarRoot,
        IProgress<AvatarTestStage>? progress,
        CancellationToken cancellationToken)
    {
        // Uses the injected TimeProvider, so a fake clock can drive the deadline without real
        // waiting.
        var deadline = _time.GetUtcNow() + StartDeadline;
        bool reportedBuilding = false;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            BridgeTestStatus? status = null;
            try
            {
                status = await _bridge.GetAvatarTestStatusAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException e) when (IsTransient(e))
            {
                // When the error is transient and the editor is alive, status stays null. No case
                // matches, and the loop falls through to the deadline check and delay.
                ThrowIfEditorExited(projectPath, "the Unity editor exited during the test start");
            }

            // A Starting state or a null status matches no case and keeps polling.
            switch (status?.State)
            {
                case BridgeTestState.Ready:
                    _journal?.Record(JournalEventKind.Milestone, "TestModeReady", ReadyJournalData(status));
                    // The boot defaults may be null; the caller receives them unchanged.
                    return status.BootDefaults;
                case BridgeTestState.Building:
                    // BuildingAvatar is reported once, however many Building polls follow.
                    if (!reportedBuilding)
                    {
                        reportedBuilding = true;
                        progress?.Report(AvatarTestStage.BuildingAvatar);
                    }
                    break;
                case BridgeTestState.Failed:
                    // Only the "buildFailed" reason becomes BuildFailed with a build refusal. Any
                    // other failed reason becomes StartFailed carrying the pinned reason, phase
                    // and timings.
                    if (status.ErrorReason == "buildFailed")
                    {
                        throw new AvatarTestException(AvatarTestError.BuildFailed, status.Error ?? "the test session failed to start",
                            TELNELIN.Core.Bridge.BuildRefusal.For(TELNELIN.Core.Bridge.BuildCause.Pin(status.ErrorCause),
                                status.AutoDismissedDialogs, avatarRoot), status.AutoDismissedDialogs, status.NdmfReport);
                    }
                    // Carry the wire pin and phase timings off the still-readable marker.
                    throw new AvatarTestException(AvatarTestError.StartFailed,
                        status.Error ?? "the test session failed to start", null)
                    {
                        StartReason = TestStartFailure.PinReason(status.ErrorReason),
                        StartPhase = TestStartFailure.PinPhase(status.ErrorReason, status.ErrorCause),
                        PlayEnteredMs = status.PlayEnteredMs,
                        PlayBuildStartedMs = status.PlayBuildStartedMs,
                    };
                // Idle while waiting for readiness means the session ended on the editor side,
                // reported with reason "ended".
                case BridgeTestState.Idle:
                    throw new AvatarTestException(AvatarTestError.StartFailed,
                        "the test session ended before it became ready", null)
                    { StartReason = "ended" };
            }

            // Checked after the state switch, so a Ready status read just past the deadline still
            // returns successfully.
            if (_time.GetUtcNow() >= deadline)
                throw new AvatarTestException(AvatarTestError.Timeout,
                    $"the test session did not become ready within {StartDeadline.TotalSeconds:F0}s", null);

            // A cancelled token throws from this delay, which StartAsync turns into a background
            // stop.
            await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task StopAsync(IProgress<AvatarTestStage>? progress = null, CancellationToken cancellationToken = default)
    {
        _journal?.Record(JournalEventKind.Action, "TestModeStopRequested");
        progress?.Report(AvatarTestStage.Stopping);
        // Uses the path from the last StartAsync, which may be null. In that case an editor that
        // died only produces a timeout.
        await StopCoreAsync(_activeProjectPath, StopDeadline, cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> StopIfRunningAsync(IProgress<AvatarTestStage>? progress = null, CancellationToken cancellationToken = default)
    {
        // An in-flight background start-cancel stop must land before this read, or it would
        // report "nothing running" while a played session is still being torn down.
        await WaitForCancelStopAsync(progress, cancellationToken).ConfigureAwait(false);
        BridgeTestStatus? status;
        try
        {
            // Any bridge error here, transient or not, is taken as "no session".
            status = await _bridge.GetAvatarTestStatusAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            return false; // nothing listening; the read itself says there is no session
        }
        // For example, PlayMode false with state Idle returns false without sending a stop, while
        // PlayMode true with state Idle still counts as live.
        if (!IsLive(status))
            return false;
        // Goes through StopAsync, so the stop-requested journal entry and Stopping progress are
        // emitted here too.
        await StopAsync(progress, cancellationToken).ConfigureAwait(false);
        return true;
    }

    // A session that is loaded, running or being torn down — anything with stop work left to do.
    private static bool IsLive(BridgeTestStatus status) =>
        status.PlayMode || status.State
            is BridgeTestState.Building or BridgeTestState.Ready
                or BridgeTestState.Starting or BridgeTestState.Stopping;

    private async Task StopCoreAsync(string? projectPath, TimeSpan stopDeadline, CancellationToken cancellationToken,
        bool verifyResidue = true)
    {
        // The first stop is sent before the deadline is computed, so a slow initial request does
        // not consume the stop window.
        await SendStopAsync(cancellationToken).ConfigureAwait(false);

        var deadline = _time.GetUtcNow() + stopDeadline;

        // One corrective re-ask when the first stop left residue behind.
        bool reapAsked = false;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            BridgeTestStatus? status = null;
            try
            {
                status = await _bridge.GetAvatarTestStatusAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException e) when (IsTransient(e))
            {
                ThrowIfEditorExited(projectPath, "the Unity editor exited while the test was stopping");
            }

            // Finished only when the editor has left play mode and the session is Idle or Failed;
            // Stopping keeps polling.
            if (status is not null && !status.PlayMode
                && status.State is BridgeTestState.Idle or BridgeTestState.Failed)
            {
                if (status.State == BridgeTestState.Failed)
                {
                    // A Failed session is acknowledged with a stop. Errors here are ignored
                    // because the state is already terminal.
                    try { await _bridge.StopAvatarTestAsync(cancellationToken).ConfigureAwait(false); }
                    catch (BridgeException) { /* terminal — acknowledgment is enough */ }
                }
                // Example: the first finished poll shows residue ["Rig"], so the stop is re-sent
                // and the loop polls again. If "Rig" is still listed on the next finished poll,
                // ResidueDetected is thrown.
                if (verifyResidue && status.Residue.Count > 0)
                {
                    if (!reapAsked)
                    {
                        reapAsked = true;
                        await SendStopAsync(cancellationToken).ConfigureAwait(false);
                        await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
                        continue;
                    }
                    throw new AvatarTestException(AvatarTestError.ResidueDetected,
                        $"test objects are still in the scene after stopping: {string.Join(", ", status.Residue)}", null);
                }
                return;
            }

            // Still starting, building or ready — ask again.
            if (status is not null && status.State
                is BridgeTestState.Starting or BridgeTestState.Building or BridgeTestState.Ready)
                await SendStopAsync(cancellationToken).ConfigureAwait(false);

            // Checked after any re-ask. The message says whether no status was read at all or
            // which state the session was stuck in.
            if (_time.GetUtcNow() >= deadline)
                throw new AvatarTestException(AvatarTestError.StopFailed,
                    status is null
                        ? $"the editor did not answer within {stopDeadline.TotalSeconds:F0}s while stopping — teardown could not be verified"
                        : $"the test session did not stop within {stopDeadline.TotalSeconds:F0}s (state {status.State})", null);

            // A cancelled token throws OperationCanceledException here and ends the stop attempt.
            await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task SendStopAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Only transient errors are swallowed; a non-transient bridge error propagates out of
            // every stop path.
            await _bridge.StopAvatarTestAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException e) when (IsTransient(e))
        {
            // The status poll that follows decides the outcome.
        }
    }

    private void BeginCancelStop(string? projectPath)
    {
        // The editor is busy from here until the background stop settles.
        var busy = _busyTracker?.Begin();
        // Task.Run keeps the cancelling caller from waiting on the stop. The stored task lets
        // later calls and tests await it.
        _cancelStop = Task.Run(() => RunCancelStopAsync(projectPath, busy));
    }

    private async Task RunCancelStopAsync(string? projectPath, IDisposable? busy)
    {
        var started = _time.GetUtcNow();
        string outcome = "stopped";
        try
        {
            // Uses CancellationToken.None, because the caller's token is already cancelled and
            // would abort the teardown at once. The longer StartDeadline applies.
            await StopCoreAsync(projectPath, StartDeadline, CancellationToken.None).ConfigureAwait(false);
        }
        catch (AvatarTestException e) when (e.Error == AvatarTestError.StopFailed)
        {
            // A stop timeout is recorded as "timeout". Other failures become "error", so the
            // outcome string carries the failure instead of the task.
            outcome = "timeout";
        }
        catch (Exception)
        {
            outcome = "error";
        }
        finally
        {
            try
            {
                _journal?.Record(JournalEventKind.Milestone, "TestModeCancelStopped", new Dictionary<string, string>
                {
                    ["outcome"] = outcome,
                    ["elapsedMs"] = ((long)(_time.GetUtcNow() - started).TotalMilliseconds).ToString(System.Globalization.CultureInfo.InvariantCulture),
                });
            }
            finally
            {
                busy?.Dispose(); // after the journal line — the settle record belongs inside the interval
            }
        }
    }

    private async Task WaitForCancelStopAsync(IProgress<AvatarTestStage>? progress, CancellationToken cancellationToken)
    {
        // The volatile field is read once, so the null check and the await act on the same task.
        var stop = _cancelStop;
        if (stop is null || stop.IsCompleted)
            return;
        progress?.Report(AvatarTestStage.Stopping);
        // WaitAsync cancels only this wait, not the background stop, which continues to
        // completion.
        await stop.WaitAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// These status, menu and control methods forward directly to the bridge. They neither wait for
    /// a pending cancel stop nor use _activeProjectPath.
    /// </summary>
    public Task<BridgeTestStatus> GetStatusAsync(CancellationToken cancellationToken = default) =>
        _bridge.GetAvatarTestStatusAsync(cancellationToken);

    public Task<IReadOnlyList<BridgeTestMenuItem>> GetMenuAsync(CancellationToken cancellationToken = default) =>
        _bridge.GetAvatarTestMenuAsync(cancellationToken);

    public Task<BridgeTestControlResult> FireControlAsync(string address, double? value = null, CancellationToken cancellationToken = default) =>
        _bridge.FireAvatarTestControlAsync(address, value, cancellationToken);

    public Task<BridgeTestControlResult> CloseRadialAsync(string address, CancellationToken cancellationToken = default) =>
        _bridge.CloseAvatarTestRadialAsync(address, cancellationToken);

    public Task<BridgeTestControlResult> SetParameterAsync(string parameterName, double value, CancellationToken cancellationToken = default) =>
        _bridge.SetAvatarTestParameterAsync(parameterName, value, cancellationToken);

    public Task<BridgeTestControlResult> SetGestureAsync(BridgeGestureHand hand, int gesture, CancellationToken cancellationToken = default) =>
        _bridge.SetAvatarTestGestureAsync(hand, gesture, cancellationToken);

    /// <summary>
    /// These codes mean the wire is down or busy, not that the session failed. Polling loops retry
    /// on them unless the tracked editor is gone.
    /// </summary>
    private static bool IsTransient(BridgeException e) =>
        e.Code is BridgeErrorCode.EditorNotRunning or BridgeErrorCode.EditorNotResponding or BridgeErrorCode.Timeout
            or BridgeErrorCode.Reloading; // a script reload while waiting, not a failed build

    /// <summary>Nothing live at <paramref name="projectPath"/> while the wire is
    /// down → the editor died, and the operation must fail honestly. A path that
    /// was never known does not trigger this.</summary>
    private void ThrowIfEditorExited(string? projectPath, string message)
    {
        // Example: path "P" with no live tracked editor throws EditorExited; a null path returns,
        // so the caller keeps polling.
        if (projectPath is not null && !_editorHost.IsTrackedEditorAlive(projectPath))
            throw new AvatarTestException(AvatarTestError.EditorExited, message, null);
    }

    /// <summary>Journal trailer: counts always (zero included); skipped parameter names only
    /// when non-empty, `;`-joined.</summary>
    private static Dictionary<string, string>? BootDefaultsJournalData(BridgeBootDefaultsSummary? summary)
    {
        // No summary yields no dictionary, so ReadyJournalData can still add timings or return
        // null.
        if (summary is null) return null;
        var data = new Dictionary<string, string>
        {
            ["bootDefaultsDerived"] = summary.Derived.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["bootDefaultsMatched"] = summary.Matched.ToString(System.Globalization.CultureInfo.InvariantCulture),
            ["bootDefaultsSkipped"] = summary.Skipped.ToString(System.Globalization.CultureInfo.InvariantCulture),
        };
        // Entries A skipped, B matched and C skipped give "A;C". With no skipped entries the
        // string is empty and the key is left out.
        var skippedNames = string.Join(";", summary.Entries
            .Where(e => e.Verdict == "skipped")
            .Select(e => e.Parameter));
        if (skippedNames.Length > 0) data["bootDefaultsSkippedParameters"] = skippedNames;
        return data;
    }

    /// <summary>Ready journal plus the build's own phase timings, read off the live status.</summary>
    private static Dictionary<string, string>? ReadyJournalData(BridgeTestStatus status)
    {
        // The dictionary is created only when something needs recording. With no boot defaults and
        // PlayEnteredMs 1200, it holds just playEnteredMs.
        var data = BootDefaultsJournalData(status.BootDefaults);
        if (status.PlayEnteredMs is { } playEntered)
            (data ??= new())["playEnteredMs"] = playEntered.ToString(System.Globalization.CultureInfo.InvariantCulture);
        if (status.PlayBuildStartedMs is { } playBuild)
            (data ??= new())["playBuildStartedMs"] = playBuild.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return data;
    }

    /// <summary>Forwards package-install stages onto the test progress.</summary>
    private sealed class PackageStageRelay : IProgress<WardrobeStage>
    {
        private readonly IProgress<AvatarTestStage>? _inner;
        public PackageStageRelay(IProgress<AvatarTestStage>? inner) => _inner = inner;

        public void Report(WardrobeStage value)
        {
            // Other wardrobe stages are dropped, so the test progress shows a single
            // InstallingPackages stage for both install and import.
            if (value is WardrobeStage.InstallingPackages or WardrobeStage.ImportingPackage)
                _inner?.Report(AvatarTestStage.InstallingPackages);
        }
    }

    /// <summary>
    /// A missing project fails with ProjectNotProvisioned and includes the id in the message.
    /// </summary>
    private AvatarProject RequireProject(Guid projectId) =>
        _projects.Find(projectId)
            ?? throw new AvatarTestException(AvatarTestError.ProjectNotProvisioned, $"avatar project {projectId} does not exist", null);

    /// <summary>
    /// These values are compared against the via argument in LeavePlayModeCoreAsync and written as
    /// the journal's "via" field.
    /// </summary>
    private static class PlayModeLeaveVia
    {
        public const string TryIt = "tryIt";
        public const string Notice = "notice";
    }
}
