/*
 * Runs avatar uploads through a bridge into a single Unity editor, plus two helpers: planning a
 * details-only versus a full upload, and capturing the thumbnail. An upload first checks that the
 * project exists, has a base and a workspace, and has no unapplied changes. It then takes a
 * one-at-a-time lock, installs packages, starts the editor and waits until it answers, and guards
 * against other library projects' VRChat ids. Next it builds a BridgeUploadRequest from the
 * project's optimization switches and polls build status until a terminal state, a fault or an
 * exhausted budget. A details-only attempt can throw a private fallback that RunAsync catches once
 * and reruns as a full upload. The lock flag, the cancel flag and the active workspace path are
 * shared with CancelAsync, which runs on another thread. Results go to the pipeline-run store,
 * onto the project through the committer, and into journal milestones.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.Upload;

/// <summary>Builds the avatar and uploads it under the account of the sign-in in the Unity window.</summary>
public sealed partial class AvatarUploadService : IAvatarUploadService
{
    /// <summary>
    /// Project store. It is read by PlanUpload, EnsureEditorReadyAsync and RunAsync, re-read after
    /// a details fallback, and re-read again when the build fingerprint is stamped.
    /// </summary>
    private readonly IAvatarProjectRepository _projects;
    /// <summary>
    /// Holds the PipelineRun of an attempt: upserted when the run starts and again in FinishRun,
    /// which writes a run only once.
    /// </summary>
    private readonly IPipelineRunRepository _pipelineRuns;
    /// <summary>
    /// Command channel into the editor: build and details starts, status polls, hello probes, scene
    /// reads, material locking and cancels all go through it.
    /// </summary>
    private readonly IUnityBridgeClient _bridge;
    /// <summary>
    /// Starts the editor for a workspace, reports whether the tracked editor process is still
    /// alive, and stops it on cancel, fault or stall.
    /// </summary>
    private readonly IUnityEditorHost _editorHost;
    private readonly AppPaths _paths;
    /// <summary>
    /// Optional. When null, no journal milestones are written, and JournalOptimizationRecord
    /// returns before building its dictionary.
    /// </summary>
    private readonly ISessionJournal? _journal;
    /// <summary>
    /// Optional pinned versions. The bridge version feeds the build fingerprint, and the Avatar
    /// Optimizer pin is compared with versions named in NDMF update notices.
    /// </summary>
    private readonly KnownGoodVersions? _knownGood;
    /// <summary>
    /// Optional. Begin hands out a busy handle that RunAsync either disposes through Release or
    /// passes to SettleAbandonedBuildAsync when a build may still be running.
    /// </summary>
    private readonly IEditorBusyTracker? _busyTracker;
    /// <summary>
    /// Optional. When present, a full upload first ensures the project's packages, and PlanUpload
    /// asks it which packages cannot be fetched.
    /// </summary>
    private readonly IWardrobeService? _wardrobe;
    /// <summary>
    /// Optional. When present, a running avatar test is stopped before an upload builds.
    /// </summary>
    private readonly IAvatarTestService? _testService;
    /// <summary>
    /// Optional. When present, a refusal with cause "furyMissingFiles" is passed through it before
    /// the failure is reported.
    /// </summary>
    private readonly IMissingFileLookup? _missingFiles;
    /// <summary>
    /// Supplies CompileSettleTimeout, PollInterval, the build-progress budget settings and the
    /// main-thread stall tolerance used by the polling loops.
    /// </summary>
    private readonly BridgeClientOptions _options;
    /// <summary>
    /// All timestamps, deadlines and elapsed times go through this provider, so tests can drive the
    /// clock.
    /// </summary>
    private readonly TimeProvider _time;
    /// <summary>
    /// Writes stamped project fields back; both StampProject and StampBuildFingerprint commit
    /// through it.
    /// </summary>
    private readonly IProjectCommitter _committer;

    /// <summary>
    /// Set by the CompareExchange in RunAsync and cleared by Release. While it is 1, a second
    /// RunAsync throws AlreadyRunning before touching any other state.
    /// </summary>
    private int _uploading; // 0 or 1, via Interlocked
    /// <summary>
    /// The workspace of the current upload. Volatile because CancelAsync reads it from another
    /// thread to decide which editor to stop.
    /// </summary>
    private volatile string? _activeProjectPath;
    /// <summary>
    /// Set to 1 by CancelAsync and reset to 0 at the start of each RunAsync. RunLockedAsync reads
    /// it after stopping a live test, and ExecuteAsync reads it when the editor process has gone.
    /// </summary>
    private int _cancelRequested;

    /// <summary>The bridge protocol minor that can clear another avatar's id from the scene.</summary>
    internal const int ForeignBlueprintGuardMinor = 162;

    /// <summary>
    /// Only the first five dependencies are required. Options fall back to a new
    /// BridgeClientOptions, time to the system clock, and the committer to a ProjectCommitter over
    /// the same project repository; the other optional services stay null and their steps are
    /// skipped.
    /// </summary>
    public AvatarUploadService(IAvatarProjectRepository projects, IPipelineRunRepository pipelineRuns,
        IUnityBridgeClient bridge, IUnityEditorHost editorHost, AppPaths paths,
        BridgeClientOptions? bridgeOptions = null, TimeProvider? timeProvider = null,
        ISessionJournal? journal = null, KnownGoodVersions? knownGood = null,
        IEditorBusyTracker? busyTracker = null, IWardrobeService? wardrobe = null,
        IProjectCommitter? committer = null, IAvatarTestService? testService = null,
        IMissingFileLookup? missingFiles = null)
    {
        _projects = projects;
        _pipelineRuns = pipelineRuns;
        _bridge = bridge;
        _editorHost = editorHost;
        _paths = paths;
        _journal = journal;
        _knownGood = knownGood;
        _busyTracker = busyTracker;
        _wardrobe = wardrobe;
        _testService = testService;
        _missingFiles = missingFiles;
        _options = bridgeOptions ?? new BridgeClientOptions();
        _time = timeProvider ?? TimeProvider.System;
        _committer = committer
                     ?? new ProjectCommitter(projects, new ProjectHistories(), timeProvider);
    }

    /// <summary>
    /// A volatile read, so a UI thread sees the lock that RunAsync took with Interlocked on another
    /// thread.
    /// </summary>
    public bool IsUploading => Volatile.Read(ref _uploading) == 1;

    /// <summary>The upload agreement the bridge reports.</summary>
    public Task<BridgeUploadAgreement> GetAgreementAsync(CancellationToken cancellationToken = default)
        => _bridge.GetUploadAgreementAsync(cancellationToken);

    /// <summary>
    /// Captures the avatar's thumbnail through the Unity editor and returns the path of the PNG. The editor
    /// answers from where it wrote the file, so the PNG is copied onto the place upload reads it from, the
    /// file the preview shows.
    /// </summary>
    public async Task<string> CaptureThumbnailAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        // The working capture path, which is the same file the upload reads and the preview shows.
        var path = CapturePathFor(_paths, projectId);
        var framing = await _bridge.CaptureViewportAsync(outputPath: path, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // The editor may write somewhere else or report the same file in another form, so paths
        // are compared after normalisation before anything is copied.
        if (!SamePath(framing.Path, path))
        {
            // Overwrite replaces an earlier capture at the working path.
            File.Copy(framing.Path, path, overwrite: true);
            // The editor's own file is removed once copied; if it cannot be deleted it stays, and
            // the capture still succeeds.
            TryDeleteFile(framing.Path);
        }

        return path;
    }

    /// <summary>
    /// Both sides are resolved to full paths and compared ordinally ignoring case. A relative path
    /// and its absolute form, or two spellings differing only in letter case, count as the same
    /// file.
    /// </summary>
    private static bool SamePath(string path, string other)
        => string.Equals(Path.GetFullPath(path), Path.GetFullPath(other), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Only IOException and UnauthorizedAccessException are swallowed; any other exception from
    /// File.Delete still reaches the caller.
    /// </summary>
    private static void TryDeleteFile(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A file that will not go stays where it is.
        }
    }

    /// <summary>
    /// The working thumbnail of the avatar — what the preview shows and what the upload reads.
    /// </summary>
    public static string CapturePathFor(AppPaths paths, Guid projectId)
        => Path.Combine(paths.UploadThumbnailsDirectory, $"{projectId:N}-capture.png");

    /// <summary>Uploads the avatar. One at a time: the Unity editor is a single instance.</summary>
    public Task<AvatarUploadResult> UploadAsync(Guid projectId, AvatarUploadOptions options,
        IProgress<AvatarUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
        => RunAsync(projectId, options, isMetaOnly: false, progress, cancellationToken);

    /// <summary>
    /// Sends the upload details — name, description, visibility, thumbnail — to VRChat without
    /// building the avatar, through the bridge's update path. Needs the avatar to have been uploaded
    /// before: a first publish has to go through the full upload.
    /// </summary>
    public Task<AvatarUploadResult> UpdateMetadataAsync(Guid projectId, AvatarUploadOptions options,
        IProgress<AvatarUploadProgress>? progress = null,
        CancellationToken cancellationToken = default)
        => RunAsync(projectId, options, isMetaOnly: true, progress, cancellationToken);

    /// <summary>
    /// Decides between a details-only and a full upload and journals one UploadPlanned line.
    /// Neither an unreadable scene nor a failing package query can fail the plan; both only degrade
    /// it.
    /// </summary>
    public UploadPlan PlanUpload(Guid projectId)
    {
        // Start mark for the elapsedMs value journaled below. It covers the project read, the
        // scene read, the fingerprint, the package query and the planner.
        var timestamp = _time.GetTimestamp();
        var project = _projects.Find(projectId)
                      ?? throw new AvatarUploadException(AvatarUploadError.ProjectNotProvisioned,
                          $"avatar project {projectId} does not exist");
        IReadOnlyList<string> previousScene;
        try
        {
            // A project without a workspace path gets the same empty baseline as an unreadable
            // scene, which the comment below says leads to a full upload.
            previousScene = project.UnityProjectPath is { Length: > 0 } ws
                ? SceneBlueprints.ReadWorkspaceScene(ws)
                : [];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A transient file lock must not take the whole Upload action down:
            // no scene baseline just plans a full upload, the safe side.
            previousScene = [];
        }

        // Written by UploadBuildFingerprint.Of through its out parameter; it stays 0 when no
        // fingerprint is computed, and then no rewrittenAsIs key is journaled.
        var minor = 0;
        // A fingerprint is computed only when the project has both a VRChat id and a stored build
        // fingerprint; otherwise null goes to the planner.
        var fingerprint = !string.IsNullOrEmpty(project.BlueprintId)
                          && !string.IsNullOrEmpty(project.UploadBuildFingerprint)
            ? UploadBuildFingerprint.Of(project, _knownGood?.UnityBridge.Version, out minor)
            : null;
        // A faulting package read must not take the planning down; it is recorded below.
        IReadOnlyList<string>? packagesUnfetchable = null;
        string? packagesReadError = null;
        try
        {
            // With no wardrobe service this stays null, and the plan carries no package list.
            packagesUnfetchable = _wardrobe?.PackagesTelnelinCannotFetch(projectId);
        }
        catch (Exception e)
        {
            // Only the exception's type name is kept; the message is not journaled.
            packagesReadError = e.GetType().Name;
        }

        // The planner also receives the unsynced areas. The with expression then overlays the
        // package list onto the returned plan without changing the planner's decision.
        var plan = UploadPlanner.Decide(project, fingerprint, previousScene, UnsyncedAreas(project))
            with { PackagesTelnelinCannotFetch = packagesUnfetchable };
        // One line, every upload.
        var planData = new Dictionary<string, string>
        {
            ["plan"] = plan.DetailsOnly ? "details" : "full",
            ["reason"] = plan.ReasonToken,
            ["elapsedMs"] = ((long)_time.GetElapsedTime(timestamp).TotalMilliseconds)
                .ToString(CultureInfo.InvariantCulture),
        };
        // The optional keys below are added only when they carry information: a changed list, a
        // rewrite minor above zero, a non-empty package list, a failed package read.
        if (plan.Changed.Count > 0)
        {
            planData["changed"] = string.Join(',', plan.Changed);
        }

        if (minor > 0)
        {
            planData["rewrittenAsIs"] = minor.ToString(CultureInfo.InvariantCulture);
        }

        if (plan.PackagesTelnelinCannotFetch is { Count: > 0 } unfetchable)
        {
            planData["packagesNotFetched"] = unfetchable.Count.ToString(CultureInfo.InvariantCulture);
        }

        if (packagesReadError is not null)
        {
            planData["packagesReadFailed"] = packagesReadError;
        }

        // With no journal the plan is still returned; only the log line is lost.
        _journal?.Record(JournalEventKind.Milestone, "UploadPlanned", planData);
        return plan;
    }

    /// <summary>
    /// Requests a cancel of the running upload. The flag is set before the bridge call, so
    /// ExecuteAsync sees the cancel even if the editor dies while this call is in flight.
    /// </summary>
    public async Task CancelAsync(CancellationToken cancellationToken = default)
    {
        Volatile.Write(ref _cancelRequested, 1);
        try
        {
            // On success the build winds down on the editor's side, and the polling loop in
            // ExecuteAsync picks up the resulting Cancelled status.
            await _bridge.CancelBuildAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException e) when (e.Code <= BridgeErrorCode.VersionTooNew)
        {
            // No answer means no build to cancel: the editor is busy reloading, or it is not there at
            // all. Tearing it down is the cancel when an upload is running.
            if (Volatile.Read(ref _uploading) != 1)
            {
                // The catch above takes codes at or below VersionTooNew, the range IsTransient
                // also treats as transient. With no upload holding the lock there is nothing to
                // tear down, so the call just returns.
                return;
            }

            // Stopping the editor makes ExecuteAsync's next transient failure find no live
            // process; with the cancel flag set it then returns a Cancelled status rather than an
            // EditorUnavailable error.
            if (_activeProjectPath is { } projectPath)
            {
                StopEditor(projectPath, EditorStopReason.UploadCancelled);
            }
        }
        catch (BridgeException)
        {
            // The build may have just finished. Let the run settle to whatever the bridge reports.
        }
    }

    /// <summary>Waits until the Unity bridge answers, after an editor start or reload.</summary>
    private async Task WaitForEditorReadyAsync(CancellationToken cancellationToken)
    {
        // The deadline is absolute. For example, with a 90 s settle timeout and a 1 s poll
        // interval, the scene open is tried about ninety times before the Timeout exception.
        var deadline = _time.GetUtcNow() + _options.CompileSettleTimeout;
        // Carries the last transient code into the timeout message; it stays "no answer" only if
        // no attempt failed transiently.
        string lastFailure = "no answer";
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // Opening the scene serves as the readiness probe; the first success ends the
                // wait.
                await _bridge.OpenSceneAsync(cancellationToken).ConfigureAwait(false);
                return;
            }
            catch (BridgeException e) when (IsTransient(e))
            {
                // Only transient codes are retried. Any other BridgeException leaves this method
                // at once, before the deadline matters.
                lastFailure = e.Code.ToString();
            }

            // The deadline is checked after a failed attempt, so at least one attempt is made even
            // with a zero timeout.
            if (_time.GetUtcNow() >= deadline)
            {
                throw new BridgeException(BridgeErrorCode.Timeout,
                    $"the editor did not become ready within {_options.CompileSettleTimeout.TotalSeconds:F0} s "
                    + $"(last seen: {lastFailure})");
            }

            // The delay observes the token, so a cancel during the wait surfaces as
            // OperationCanceledException.
            await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Stops a running avatar test before the upload builds. False when there is no test service or
    /// the stop could not be done; the build surfaces an unreachable editor on its own.
    /// </summary>
    private async Task<bool> StopLiveTestAsync(IProgress<AvatarUploadProgress>? progress,
        CancellationToken cancellationToken)
    {
        // With no test service, false is returned, so RunLockedAsync does not check the cancel
        // flag at this point.
        if (_testService is null)
        {
            return false;
        }

        try
        {
            // The relay forwards only the Stopping stage, as StoppingTest upload progress; the
            // result says whether the stop was done.
            return await _testService
                .StopIfRunningAsync(new TestStageRelay(progress), cancellationToken)
                .ConfigureAwait(false);
        }
        catch (Exception e) when (e is AvatarTestException or BridgeException)
        {
            // Test and bridge failures both read as "not stopped"; the editor readiness wait that
            // follows surfaces a dead editor on its own.
            return false;
        }
    }

    /// <summary>
    /// Starts the project's editor and waits for it to answer, with the same existence checks as an
    /// upload but without the upload lock or any run record.
    /// </summary>
    public async Task EnsureEditorReadyAsync(Guid projectId, CancellationToken cancellationToken = default)
    {
        var project = _projects.Find(projectId)
                      ?? throw new AvatarUploadException(AvatarUploadError.ProjectNotProvisioned,
                          $"avatar project {projectId} does not exist");
        if (project.UnityProjectPath is not { } workspace || !Directory.Exists(workspace))
        {
            throw new AvatarUploadException(AvatarUploadError.ProjectNotProvisioned,
                $"project '{project.Name}' has no Unity project on disk");
        }

        // The host is given the workspace directory checked just above.
        await _editorHost.StartAsync(workspace, cancellationToken: cancellationToken).ConfigureAwait(false);
        // Returns only once the bridge has opened the scene, or throws Timeout or a non-transient
        // bridge error.
        await WaitForEditorReadyAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Any exception from the host is journaled as UploadEditorStopFailed and not rethrown, so
    /// callers on failure paths keep throwing their own exception.
    /// </summary>
    private void StopEditor(string projectPath, EditorStopReason reason)
    {
        try
        {
            _editorHost.StopTrackedEditor(projectPath, reason);
        }
        catch (Exception e)
        {
            _journal?.Record(JournalEventKind.Milestone, "UploadEditorStopFailed",
                new Dictionary<string, string>
                {
                    ["reason"] = reason.ToString(),
                    ["error"] = e.Message,
                });
        }
    }

    /// <summary>
    /// Validates, takes the lock, runs one attempt, and retries once as a full upload on a details
    /// fallback. In every exit the busy handle is either released or handed on.
    /// </summary>
    private async Task<AvatarUploadResult> RunAsync(Guid projectId, AvatarUploadOptions options,
        bool isMetaOnly, IProgress<AvatarUploadProgress>? progress,
        CancellationToken cancellationToken)
    {
        // Each check below runs before the lock is taken, so a refusal never sets the upload flag
        // or opens a busy mark.
        ArgumentNullException.ThrowIfNull(options);
        var project = _projects.Find(projectId)
                      ?? throw new AvatarUploadException(AvatarUploadError.ProjectNotProvisioned,
                          $"avatar project {projectId} does not exist");
        // Without a base instance there is no avatar root to name in the build request.
        if (project.BaseInstanceName is null)
        {
            throw new AvatarUploadException(AvatarUploadError.BaseNotApplied,
                "apply a base before uploading — the upload builds the avatar root");
        }
        // A workspace path stored on the project but missing from disk is refused the same way as
        // no path at all.
        if (project.UnityProjectPath is not { } workspace || !Directory.Exists(workspace))
        {
            throw new AvatarUploadException(AvatarUploadError.ProjectNotProvisioned,
                $"project '{project.Name}' has no Unity project on disk");
        }
        // A details-only send updates an existing record, so it needs a VRChat id from an earlier
        // full upload.
        if (isMetaOnly && string.IsNullOrEmpty(project.BlueprintId))
        {
            throw new AvatarUploadException(AvatarUploadError.NeverUploaded,
                "the avatar has never been uploaded — run a full upload first");
        }
        // Only a full upload checks for unapplied changes here. A details-only run passes the
        // unsynced areas to the planner in ConfirmDetailsOnlyAsync instead.
        if (!isMetaOnly)
        {
            RefuseUnsynced(project);
        }

        // Atomically flips the flag from 0 to 1. If another upload holds it, this call throws
        // AlreadyRunning and touches nothing else.
        if (Interlocked.CompareExchange(ref _uploading, 1, 0) != 0)
        {
            throw new AvatarUploadException(AvatarUploadError.AlreadyRunning, "another upload is already running");
        }

        // The busy handle is null when no tracker was supplied; Release and the hand-off both
        // tolerate that.
        var busy = _busyTracker?.Begin();
        // Clears a cancel left over from an earlier run, so it cannot cancel this one.
        Volatile.Write(ref _cancelRequested, 0);
        // Published for CancelAsync, which stops this editor when the bridge cannot answer.
        _activeProjectPath = project.UnityProjectPath;
        // What the attempt observed of the build — read by the finally below, whichever exit ran.
        var observed = new BuildObservations();
        try
        {
            try
            {
                // The first attempt, run with the caller's choice of details-only or full.
                return await RunLockedAsync(project, projectId, options, isMetaOnly, observed, progress,
                    cancellationToken).ConfigureAwait(false);
            }
            catch (DetailsFallbackException fallback)
            {
                // The fallback's reason and the changed areas are journaled before the retry, so
                // the record shows why a details send became a full upload.
                var fallbackData = new Dictionary<string, string>
                {
                    ["reason"] = fallback.Reason,
                };
                if (fallback.Changed.Count > 0)
                {
                    fallbackData["changed"] = string.Join(',', fallback.Changed);
                }

                _journal?.Record(JournalEventKind.Milestone, "UploadDetailsFallback", fallbackData);
                // The project is re-read, since the first attempt or other code may have changed
                // it; if it has vanished, the copy in hand is used.
                project = _projects.Find(projectId) ?? project;
                // The fresh project may itself be unsynced — that refuses the full upload as well.
                RefuseUnsynced(project);
                // Both fallback throws happen either before a start command is sent or after a
                // terminal status. The observations discarded here therefore never have
                // MayStillBeRunning set.
                observed = new BuildObservations();
                // The retry is a full upload. Fallbacks are thrown only on details-only paths, so
                // a second fallback cannot come from this call.
                return await RunLockedAsync(project, projectId, options, isMetaOnly: false, observed,
                    progress, cancellationToken).ConfigureAwait(false);
            }
        }
        catch (BridgeException e)
        {
            // The bridge's own failures — dead process, broken pipe, unparsable response. This record is
            // where a dead editor pipe is diagnosable.
            _journal?.Record(JournalEventKind.Milestone, "UploadBridgeFailure",
                new Dictionary<string, string>
                {
                    ["code"] = e.Code.ToString(),
                    ["message"] = e.Message,
                    ["stage"] = observed.StartIssued ? "build" : "prepare",
                });
            // Rethrown unchanged after journaling; RunLockedAsync has already turned refusal
            // reasons and timeouts into AvatarUploadException.
            throw;
        }
        finally
        {
            // An upload the editor still has — a cancel that settles in the background, a dropped
            // connection with the build running on — keeps the busy mark past this call.
            if (observed.MayStillBeRunning)
            {
                // The busy handle is passed on instead of being disposed here.
                SettleAbandonedBuildAsync(busy);
            }
            else
            {
                // Nothing can still be building, so the busy handle is disposed and the upload
                // flag cleared at once.
                Release(busy);
            }
        }
    }

    /// <summary>Fresh build observations on every attempt — a details fallback starts clean.</summary>
    private sealed class BuildObservations
    {
        /// <summary>
        /// The first non-empty diagnostic seen during the Optimizing phase. The optimization record
        /// uses it when the terminal status has no Optimizations text.
        /// </summary>
        public string? OptimizationSummary { get; set; }

        // Where the run ended — the run's per-stage durations are measured up to this point.
        public DateTimeOffset? TerminalAt { get; set; }

        /// <summary>
        /// True once a build-start command has been sent. A transport failure during the send may still
        /// have reached the editor, so it stays set then; a refused send clears it.
        /// </summary>
        public bool StartIssued { get; set; }

        /// <summary>True while the editor may still be building: started, no terminal status seen.</summary>
        public bool MayStillBeRunning => StartIssued && TerminalAt is null;

        /// <summary>Last stage observed.</summary>
        public string? LastStage => Transitions.Count > 0 ? Transitions[^1].Stage : null;

        /// <summary>
        /// A stage is appended only when it differs from the last one, so each entry marks a
        /// transition. The stage durations in the optimization record are measured between
        /// consecutive entries.
        /// </summary>
        public List<(string Stage, DateTimeOffset At)> Transitions { get; } = [];

        /// <summary>Last build status observed — failure forensics for the journal record.</summary>
        public BridgeBuildStatus? LastStatus { get; set; }

        /// <summary>The last phase the editor reported.</summary>
        public BridgeBuildPhase? LastPhase { get; set; }

        /// <summary>
        /// The phase name with its first letter lowered, e.g. LockingMaterials becomes
        /// "lockingMaterials"; null before any phase other than None was reported.
        /// </summary>
        public string? LastPhaseToken
            => LastPhase is { } phase ? CamelToken(phase.ToString()) : null;

        /// <summary>When the bytes started flowing — the bundle transfer's own duration, apart from the encode before it.</summary>
        public long? TransferStartedTimestamp { get; set; }

        /// <summary>
        /// Set when a terminal status arrives after a transfer start was seen; otherwise it stays
        /// null.
        /// </summary>
        public TimeSpan? TransferElapsed { get; set; }
    }

    /// <summary>Thrown by a details-only attempt that has to run as a full upload instead.</summary>
    private sealed partial class DetailsFallbackException : Exception
    {
        /// <summary>
        /// Short token journaled as the fallback reason, e.g. "sceneDirty" or "recordFetchFailed",
        /// or the planner's reason token.
        /// </summary>
        public string Reason { get; }

        /// <summary>
        /// The changed areas the plan reported; empty for the scene and record-fetch fallbacks.
        /// </summary>
        public IReadOnlyList<string> Changed { get; }
    }

    /// <summary>Shows the wardrobe's package install steps as the upload's own stage.</summary>
    private sealed class PackageStageRelay : IProgress<WardrobeStage>
    {
        /// <summary>
        /// May be null; reports are then dropped.
        /// </summary>
        private readonly IProgress<AvatarUploadProgress>? _inner;

        public PackageStageRelay(IProgress<AvatarUploadProgress>? inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Every wardrobe stage except InstallingPackages is dropped.
        /// </summary>
        public void Report(WardrobeStage value)
        {
            if (value is WardrobeStage.InstallingPackages)
            {
                _inner?.Report(new AvatarUploadProgress(AvatarUploadStage.InstallingPackages));
            }
        }
    }

    /// <summary>Shows the stopping of a running avatar test as the upload's own stage.</summary>
    private sealed class TestStageRelay : IProgress<AvatarTestStage>
    {
        private readonly IProgress<AvatarUploadProgress>? _inner;

        public TestStageRelay(IProgress<AvatarUploadProgress>? inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Every test stage except Stopping is dropped.
        /// </summary>
        public void Report(AvatarTestStage value)
        {
            if (value == AvatarTestStage.Stopping)
            {
                _inner?.Report(new AvatarUploadProgress(AvatarUploadStage.StoppingTest));
            }
        }
    }

    /// <summary>
    /// The busy handle is disposed before the flag is cleared, so a new upload cannot start while
    /// this one's busy mark is still open.
    /// </summary>
    private void Release(IDisposable? busy)
    {
        busy?.Dispose();
        Volatile.Write(ref _uploading, 0);
    }

    /// <summary>
    /// Cancels whatever the editor is still running, or finds there is nothing left to cancel.
    /// False when the answer could not be obtained — the editor is busy reloading, or not there at
    /// all; true covers both a cancelled build and one that settled on its own just before.
    /// </summary>
    private async Task<bool> TryCancelBuildAsync()
    {
        // Sent without a token, so it is not interrupted by the run's cancellation.
        try
        {
            await _bridge.CancelBuildAsync().ConfigureAwait(false);
            return true;
        }
        catch (BridgeException e) when (IsTransient(e) || e.Code == BridgeErrorCode.DialogBlocked)
        {
            // DialogBlocked counts as "no answer" here along with the transient codes; an editor
            // behind a modal dialog cannot confirm the cancel.
            return false;
        }
        catch (BridgeException)
        {
            // The build may have just finished; the next settle read tells.
            return true;
        }
    }

    /// <summary>One upload attempt. A details upload that finds itself full-only throws a fallback instead.</summary>
    private async Task<AvatarUploadResult> RunLockedAsync(AvatarProject project, Guid projectId,
        AvatarUploadOptions options, bool isMetaOnly, BuildObservations observed,
        IProgress<AvatarUploadProgress>? progress, CancellationToken cancellationToken)
    {
        // Packages are ensured only for a full upload with a wardrobe service; a details-only send
        // skips them.
        if (!isMetaOnly && _wardrobe is not null)
        {
            try
            {
                await _wardrobe.EnsureProjectPackagesAsync(
                        projectId, new PackageStageRelay(progress), cancellationToken)
                    .ConfigureAwait(false);
            }
            catch (WardrobeException e)
            {
                // Wardrobe failures become PackageInstallFailed, with the wardrobe message also
                // kept as the bridge detail.
                throw new AvatarUploadException(AvatarUploadError.PackageInstallFailed, e.Message, e,
                    bridgeDetail: e.Message);
            }
        }

        // Reported before the editor start, which can take a while.
        progress?.Report(new AvatarUploadProgress(AvatarUploadStage.StartingEditor));
        // Start the editor, then stop a running avatar test before anything is built.
        await _editorHost.StartAsync(project.UnityProjectPath!, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // Only a test that was actually stopped leads to the cancel check. A cancel that came in
        // while it was stopping ends the run here, before any PipelineRun is written.
        if (await StopLiveTestAsync(progress, cancellationToken).ConfigureAwait(false)
            && Volatile.Read(ref _cancelRequested) == 1)
        {
            // A cancelled result keeps the project's current id and carries no build data.
            return new AvatarUploadResult(AvatarUploadOutcome.Cancelled, project.BlueprintId, null, null,
                null, null, null, null, null, null, null, null, null);
        }

        // The editor is started above but may still be compiling or reloading; nothing is sent
        // until it opens the scene.
        await WaitForEditorReadyAsync(cancellationToken).ConfigureAwait(false);

        // Can throw DetailsFallbackException, which RunAsync catches to retry as a full upload.
        if (isMetaOnly)
        {
            await ConfirmDetailsOnlyAsync(projectId, cancellationToken).ConfigureAwait(false);
        }

        // Can refuse the upload with ForeignBlueprint. Otherwise it returns the ids to send to the
        // bridge and the set of ids other projects hold.
        var blueprintGuard = await GuardForeignBlueprintsAsync(project, isMetaOnly, cancellationToken)
            .ConfigureAwait(false);
        // Used again after success, so an id another project holds is never stamped onto this
        // project.
        var heldByOthers = blueprintGuard.HeldByOthers;
        var sentVrcIds = blueprintGuard.Sent;
        if (!isMetaOnly)
        {
            // Full uploads lock materials first; a bridge failure there becomes AutoFixFailed.
            await PreLockMaterialsAsync(project.BaseInstanceName, progress, cancellationToken)
                .ConfigureAwait(false);
        }

        // Removal planning runs only for an optimized full upload; otherwise RemovalPlans.None is
        // used and the optimization record shows no plans.
        var plans = !isMetaOnly && project.OptimizeOnUpload
            ? await RemovalPlanning.PlanAsync(_bridge, project, cancellationToken).ConfigureAwait(false)
            : RemovalPlans.None;
        // Yields the off-at-rest switch to send and the paths it must keep; see
        // OffAtRestSpecAsync.
        var (offAtRest, offAtRestKeeps) = await OffAtRestSpecAsync(project, isMetaOnly, cancellationToken)
            .ConfigureAwait(false);
        // Most optimization fields are filled only for an optimized full upload. Fields written as
        // "== false ? false : null" send an explicit false when the project switch is off and null
        // when it is on. DormantPhysBones is false only when trimming is on and dormant removal is
        // off, and null otherwise. NewRecordName is sent only when no name is given.
        var request = new BridgeUploadRequest(project.BaseInstanceName, options.Name, options.Description,
            options.Visibility, options.ThumbnailPath, options.CopyrightAttested, project.OptimizeOnUpload,
            RemovalPlanning.ToRemoveMeshSpecs(plans.Shrink), RemovalPlanning.ToHiddenGeometrySpec(plans.Hidden),
            RemovalPlanning.ToNonSavedSpec(plans.Exemptions, plans.Freeable),
            !isMetaOnly && project.OptimizeOnUpload
                && DecimationPresets.EffectiveTarget(project.DecimationTargetTriangles) is { } decimationTarget
                ? new BridgeDecimationSpec(decimationTarget,
                    DecimationPresets.ToBiasEntries(project.DecimationBiases)) : null,
            PhysBoneMerge: null,
            PhysBoneTrim: project.PhysBoneTrimOnUpload == false ? false : null,
            PhysBoneWeights: !isMetaOnly && project.OptimizeOnUpload && project.PhysBoneTrimOnUpload
                ? PhysBoneWeightPresets.ToWeightEntries(project.PhysBoneWeights, project.PhysBoneSelections)
                : null,
            TextureQuality: !isMetaOnly && project.OptimizeOnUpload
                ? TextureQualityPresets.ToSpec(
                    project.CompressTexturesOnUpload, project.TextureBiases)
                : null,
            TargetHeight: !isMetaOnly && project.TargetHeightMeters is { } targetHeight
                ? new BridgeAvatarHeightSpec(targetHeight, "total") : null,
            SkinnedMeshMerge: project.SkinnedMeshMergeOnUpload == false ? false : null,
            LegacyDpsLights: project.LegacyDpsLightsOnUpload == false ? false : null,
            AudioVariantTrim: project.AudioVariantTrimOnUpload == false ? false : null,
            SocketBudget: project.SocketBudgetOnUpload == false ? false : null,
            SocketWeights: !isMetaOnly && project.OptimizeOnUpload && project.SocketBudgetOnUpload
                ? SocketWeightPresets.ToWeightEntries(project.SocketWeights, project.Sockets)
                : null,
            DormantPhysBones: !project.PhysBoneTrimOnUpload || project.DormantPhysBonesOnUpload ? null : false,
            OffAtRest: offAtRest,
            OffAtRestKeep: offAtRestKeeps,
            ForeignBlueprintIds: sentVrcIds,
            TargetRank: !isMetaOnly && project.OptimizeOnUpload && project.LiteVersion is { } liteVersion
                ? LiteVersionPlan.WireRank(liteVersion.TargetRank) : null,
            NewRecordName: options.Name is null ? options.NewRecordName : null);

        // The run record is written only now, after every refusal above. A refused or fallen-back
        // attempt before this point leaves no run behind.
        var run = new PipelineRun
        {
            ProjectId = projectId,
            Stage = PipelineStage.Upload,
            Status = PipelineStatus.Running,
            StartedAt = _time.GetUtcNow(),
        };
        // First upsert, with Running status; FinishRun writes the final state.
        _pipelineRuns.Upsert(run);
        // Records whether this attempt is details-only; a fallback retry journals a second
        // UploadStarted with "false".
        _journal?.Record(JournalEventKind.Milestone, "UploadStarted",
            new Dictionary<string, string> { ["metaOnly"] = isMetaOnly ? "true" : "false" });

        // Was the avatar already on the VRChat account before this run — the new/update split is read
        // on this pre-run id, not on the bridge's flag alone.
        var priorBlueprintId = project.BlueprintId;
        // Lets the failure handler write the optimization record when the success path did not.
        var recorded = false; // optimization record written?
        try
        {
            // Returns only on a terminal status. Cancels, deaths, faults, stalls and timeouts
            // arrive as exceptions, apart from the editor-stopped cancel, which returns a
            // Cancelled status.
            var status = await ExecuteAsync(project.UnityProjectPath!, request, isMetaOnly, observed,
                    progress, cancellationToken)
                .ConfigureAwait(false);

            // First, while every success field is still in scope — later handling can throw, and a
            // throw must not leave the finished run without its record.
            if (!isMetaOnly)
            {
                // Written before the state checks below, so a Cancelled or Failed terminal status
                // also gets its record.
                JournalOptimizationRecord(request, run, status, observed, plans.Shrink, plans.Hidden,
                    plans.Exemptions, plans.Freeable);
                recorded = true;
            }

            // A cancelled build keeps any id the bridge reported, else the project's own.
            if (status.State == BridgeBuildState.Cancelled)
            {
                FinishRun(run, PipelineStatus.Cancelled, null, null);
                return new AvatarUploadResult(AvatarUploadOutcome.Cancelled,
                    status.BlueprintId ?? project.BlueprintId,
                    null, null, null, null, null, null, null, null, null, null, null);
            }

            // Any terminal state other than Done, which here means Failed.
            if (status.State != BridgeBuildState.Done)
            {
                // Maps the bridge's status code; unknown codes become AvatarUploadError.Unknown.
                var error = MapStatusCode(status.Code);
                // The stage named by the bridge wins; without one, the last stage seen while
                // polling is used.
                var failedStage = status.Stage is { Length: > 0 } bridgeStage ? bridgeStage : observed.LastStage;
                // Upload cause and HTTP-style status are classified only for UploadFailed; other
                // errors leave them null.
                var uploadCause = error == AvatarUploadError.UploadFailed
                    ? UploadCause.Classify(status.UploadCause, status.Detail) : null;
                var uploadStatus = error == AvatarUploadError.UploadFailed
                    ? UploadCause.Status(status.UploadStatus) : null;
                // A refusal is built only for a buildFailed code in the build stage.
                var refusal = Refusal(status, failedStage);
                // The placement can return an updated refusal, which replaces the old one in the
                // run record and the exception.
                if (_missingFiles is not null && refusal?.Cause == "furyMissingFiles")
                {
                    // The missing files are put in place and the refusal is updated before it is reported.
                    refusal = await _missingFiles.PlaceAsync(refusal, project, cancellationToken)
                        .ConfigureAwait(false);
                }

                // Transfer facts are gathered only for UploadFailed errors.
                var transfer = error == AvatarUploadError.UploadFailed
                    ? TransferFacts(status, observed, isMetaOnly) : null;
                // Finishes the run here with the bridge's own code, or "unknown". The FinishRun in
                // the catch below then finds the run finished and changes nothing.
                FinishRun(run, PipelineStatus.Failed, status.Code ?? "unknown", status.Detail,
                    stage: failedStage, uploadCause: uploadCause, uploadStatus: uploadStatus,
                    buildCause: refusal?.Cause, transfer: transfer);
                // A fault answer means the editor is wedged inside one optimizer call — tear it down
                // rather than hand it a new build request.
                string? faultPass = null;
                string? faultPiece = null;
                // Only the "decimationFaulted" code maps to BuildFaulted, which is why the pass is
                // named decimation here.
                if (error == AvatarUploadError.BuildFaulted)
                {
                    faultPass = "decimation";
                    faultPiece = status.Decimation?.FaultedPath;
                    StopEditor(project.UnityProjectPath!, EditorStopReason.BuildFaulted);
                }

                // A details-only upload whose record could not be fetched falls back to the full upload.
                if (isMetaOnly && status.Code == "recordFetchFailed")
                {
                    // The failed details run is already finished and journaled above; the full
                    // retry writes a new PipelineRun.
                    throw new DetailsFallbackException("recordFetchFailed", Array.Empty<string>());
                }

                // An empty or missing detail falls back to a generic message, and the raw detail
                // is still passed as the bridge detail.
                throw new AvatarUploadException(error,
                    status.Detail is { Length: > 0 } detail ? detail : "the upload failed",
                    bridgeDetail: status.Detail,
                    ndmfReport: status.NdmfReport,
                    autoDismissedDialogs: status.AutoDismissedDialogs,
                    buildPass: faultPass, buildPiece: faultPiece)
                {
                    BuildStage = failedStage,
                    BuildPhase = observed.LastPhaseToken,
                    UploadCause = uploadCause,
                    UploadStatus = uploadStatus,
                    Refusal = refusal,
                    Transfer = transfer,
                };
            }

            // Stamps the id, name, thumbnail, description, visibility and upload time, then
            // commits.
            StampProject(project, options, status, isMetaOnly, heldByOthers);
            // The fingerprint is stamped only when the upload landed an id that no other library
            // project holds; otherwise it is cleared.
            if (!isMetaOnly)
            {
                // Nothing won the upload → no evidence the last rule version was ever baked.
                StampBuildFingerprint(project,
                    status.BlueprintId is { Length: > 0 } landed
                    && !heldByOthers.Contains(landed));
            }

            // Compares the id held before the run with the id now on the project. For example,
            // prior "A" and now "A" gives "update", unless the bridge reserved a new record.
            var uploadKind = UploadKind(isMetaOnly, status.Reserved, priorBlueprintId, project.BlueprintId);
            // Transfer facts are recorded on success too, for both full and details sends.
            FinishRun(run, PipelineStatus.Succeeded, null, null, upload: uploadKind,
                transfer: TransferFacts(status, observed, isMetaOnly));

            // Particle budget results are passed only for full uploads.
            return new AvatarUploadResult(AvatarUploadOutcome.Succeeded, project.BlueprintId, status.Perf,
                status.Optimizations, status.Decimation, status.PhysBoneMerge,
                status.PhysBoneTrim, status.SkinnedMeshMerge, status.LegacyDpsLights,
                status.AudioVariantTrim, status.SocketBudget, status.OffAtRest, status.TargetRank,
                NewAvatar: uploadKind == "new", DetailsOnly: isMetaOnly,
                isMetaOnly ? null : status.ParticleBudget);
        }
        catch (AvatarUploadException failure)
        {
            // When the build got as far as building, the failure carries the stage and the phase the
            // editor last reported.
            if (observed.StartIssued)
            {
                // Fills in only what the thrown exception did not already carry.
                failure.BuildStage ??= observed.LastStage;
                failure.BuildPhase ??= observed.LastPhaseToken;
                // Covers failures thrown from inside ExecuteAsync, such as a fault, a stall, a
                // timeout or a dead editor, where no terminal status was seen. An Idle status
                // stands in when nothing was ever polled.
                if (!isMetaOnly && !recorded)
                {
                    // A failure still writes the optimization record, with what the editor last reported.
                    JournalOptimizationRecord(request, run,
                        observed.LastStatus ?? new BridgeBuildStatus(BridgeBuildState.Idle, string.Empty),
                        observed, plans.Shrink, plans.Hidden,
                        plans.Exemptions, plans.Freeable, failure);
                }
            }

            // If the run was already finished on the status path, FinishRun returns at once, so
            // the first error code recorded wins.
            FinishRun(run, PipelineStatus.Failed, errorCode: failure.Error.ToString(),
                errorDetail: failure.Detail ?? failure.Message, stage: failure.BuildStage);
            // The exception, now carrying any added stage and phase, goes on to RunAsync.
            throw;
        }
        catch (BridgeException bridgeFailure)
        {
            // The bridge's reason token is preferred over the bare error code in the run record.
            FinishRun(run, PipelineStatus.Failed, errorCode: bridgeFailure.Reason ?? bridgeFailure.Code.ToString(),
                errorDetail: bridgeFailure.Message);
            // Known refusal reasons become AvatarUploadExceptions; unmapped reasons yield null and
            // fall through.
            if (MapReason(bridgeFailure.Reason) is { } refusal)
            {
                // A test-residue refusal carries the Gesture Manager paths as its detail instead
                // of the raw bridge detail.
                var refusalDetail = refusal == AvatarUploadError.TestResidue
                    ? ForeignGestureManagerDetail(bridgeFailure)
                    : bridgeFailure.Detail;
                throw new AvatarUploadException(refusal, bridgeFailure.Message, bridgeFailure, refusalDetail);
            }

            // Bridge timeouts become AvatarUploadError.Timeout so callers see one timeout error.
            if (bridgeFailure.Code == BridgeErrorCode.Timeout)
            {
                throw new AvatarUploadException(AvatarUploadError.Timeout, bridgeFailure.Message,
                    bridgeFailure, bridgeFailure.Detail);
            }

            // Other bridge failures propagate unchanged to RunAsync, which journals them.
            throw;
        }
        catch (OperationCanceledException)
        {
            // Token cancellation finishes the run as Cancelled and rethrows.
            FinishRun(run, PipelineStatus.Cancelled, null, null);
            throw;
        }
    }

    /// <summary>
    /// Locks the avatar's materials before the build, reporting each material as it goes. A failure
    /// refuses the upload.
    /// </summary>
    private async Task PreLockMaterialsAsync(string avatarRoot, IProgress<AvatarUploadProgress>? progress,
        CancellationToken cancellationToken)
    {
        // Each material the lock step reports becomes a LockingMaterials progress entry that names
        // the file without its extension.
        try
        {
            await MaterialPreLock.RunAsync(_bridge, avatarRoot,
                    materialPath => progress?.Report(new AvatarUploadProgress(
                        AvatarUploadStage.LockingMaterials,
                        new BridgeBuildProgress(BridgeBuildPhase.LockingMaterials,
                            Path.GetFileNameWithoutExtension(materialPath), null, string.Empty))),
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch (BridgeException e) when (e.Code > BridgeErrorCode.InvalidRequest
                                        && e.Code != BridgeErrorCode.Reloading)
        {
            // Only codes above InvalidRequest, other than Reloading, become AutoFixFailed; lower
            // codes and Reloading propagate as BridgeExceptions.
            throw new AvatarUploadException(AvatarUploadError.AutoFixFailed, e.Message, e, bridgeDetail: e.Detail);
        }
    }

    /// <summary>
    /// Sends the start command and polls status until a terminal state. On the way it records
    /// stages, phases and transfer timing, and enforces the progress budget, fault checks and stall
    /// checks.
    /// </summary>
    private async Task<BridgeBuildStatus> ExecuteAsync(string projectPath, BridgeUploadRequest request,
        bool isMetaOnly, BuildObservations observed, IProgress<AvatarUploadProgress>? progress,
        CancellationToken cancellationToken)
    {
        // Anything the bridge says after the command is sent describes a build that may now exist.
        observed.StartIssued = true;
        // A details-only send uses the update command; a full upload uses build-and-upload. Both
        // carry the same request.
        try
        {
            if (isMetaOnly)
            {
                await _bridge.StartUpdateAvatarMetaAsync(request, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await _bridge.StartBuildAndUploadAsync(request, cancellationToken).ConfigureAwait(false);
            }
        }
        // The answer may have been written even though the read back has failed — a transient
        // error is not proof the editor rejected the command.
        catch (BridgeException e) when (!IsTransient(e))
        {
            // A non-transient error means the editor refused the command, so no build exists and
            // the finally in RunAsync can release at once.
            observed.StartIssued = false;
            throw;
        }

        // The budget takes the progress timeout, the tolerance for builds no hello has vouched
        // for, and the start time. It is fed by every status and vouch below.
        var budget = new BuildProgressBudget(_options.BuildProgressTimeout,
            _options.UnvouchedBuildTolerance, _time.GetUtcNow());
        // Remembered so that progress is reported only when the stage or the progress value
        // changes.
        AvatarUploadStage? lastStage = null;
        string? lastDetail = null;
        BridgeBuildProgress? lastProgress = null;
        while (true)
        {
            // Checked at each pass, before a new status read.
            cancellationToken.ThrowIfCancellationRequested();

            BridgeBuildStatus? status = null;
            try
            {
                // Stays null when the read fails transiently or is blocked by a dialog; the vouch
                // and budget checks still run.
                status = await _bridge.GetBuildStatusAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException e) when (IsTransient(e))
            {
                // A transient failure with the editor still alive is waited out. With the process
                // gone, the loop ends here.
                if (!_editorHost.IsTrackedEditorAlive(projectPath))
                {
                    // A terminal time is set, so the finally in RunAsync does not treat the build
                    // as still running.
                    observed.TerminalAt = _time.GetUtcNow();
                    // A process that died after CancelAsync is reported as a Cancelled status, not
                    // an error.
                    if (Volatile.Read(ref _cancelRequested) == 1)
                    {
                        return new BridgeBuildStatus(BridgeBuildState.Cancelled,
                            "upload cancelled: the editor was stopped");
                    }

                    // A cut marker for this project turns the crash into a BuildFaulted error
                    // naming the piece being reduced.
                    if (DecimationCutMarker.TryTake(projectPath) is { } cutPath)
                    {
                        throw new AvatarUploadException(AvatarUploadError.BuildFaulted,
                            "the Unity editor crashed while reducing mesh detail",
                            bridgeDetail: $"decimation crash on '{cutPath}': the editor process exited during the cut",
                            buildPass: "decimation", buildPiece: cutPath);
                    }

                    // Otherwise the editor is simply gone; the last detail the build reported goes
                    // along.
                    throw new AvatarUploadException(AvatarUploadError.EditorUnavailable,
                        "the Unity editor exited during the upload", bridgeDetail: lastDetail);
                }
            }
            catch (BridgeException e) when (e.Code == BridgeErrorCode.DialogBlocked)
            {
                // One of the editor's own windows has taken focus away. Say so instead of showing the
                // stale building step.
                progress?.Report(new AvatarUploadProgress(lastStage ?? AvatarUploadStage.Preparing,
                    new BridgeBuildProgress(BridgeBuildPhase.DialogBlocked,
                        string.Empty, null, Diagnostic: e.Message)));
            }

            // Everything below depends on a status having been read this pass.
            if (status is not null)
            {
                // Each status counts as sign of progress for the budget.
                budget.Observe(status, _time.GetUtcNow());
                // Done, Cancelled and Failed end the loop. The status is returned and
                // RunLockedAsync decides the outcome.
                if (status.State is BridgeBuildState.Done or BridgeBuildState.Cancelled or BridgeBuildState.Failed)
                {
                    // Recorded as the end of the last stage for the duration figures.
                    observed.TerminalAt = _time.GetUtcNow();
                    if (observed.TransferStartedTimestamp is { } transferStarted)
                    {
                        // The transfer time is measured from the first Uploading or UpdatingImage
                        // phase to this terminal status.
                        observed.TransferElapsed = _time.GetElapsedTime(transferStarted);
                    }

                    return status;
                }

                // A status with no stage, or the same stage again, adds no transition.
                if (!string.IsNullOrEmpty(status.Stage) && status.Stage != observed.LastStage)
                {
                    observed.Transitions.Add((status.Stage, _time.GetUtcNow()));
                }

                // Only the first non-empty Optimizing diagnostic is kept.
                if (observed.OptimizationSummary is null
                    && status.Progress is { Phase: BridgeBuildPhase.Optimizing } optimizing
                    && !string.IsNullOrEmpty(optimizing.Diagnostic))
                {
                    observed.OptimizationSummary = status.Progress.Diagnostic;
                }

                // Kept so that a failure after this point can still journal what the editor last
                // said.
                observed.LastStatus = status;
                // A None phase does not overwrite the last real phase.
                if (status.Progress is { Phase: not BridgeBuildPhase.None } phaseWire)
                {
                    observed.LastPhase = phaseWire.Phase;
                }

                // Set once, on the first transfer phase seen.
                if (observed.TransferStartedTimestamp is null
                    && status.Progress?.Phase is BridgeBuildPhase.Uploading or BridgeBuildPhase.UpdatingImage)
                {
                    observed.TransferStartedTimestamp = _time.GetTimestamp();
                }

                // An empty detail does not wipe the last useful one that error messages quote.
                if (status.Detail.Length > 0)
                {
                    lastDetail = status.Detail;
                }

                // A details-only send reports UpdatingDetails throughout; a full upload maps the
                // bridge stage, with unknown stages reported as Preparing.
                var stage = isMetaOnly
                    ? AvatarUploadStage.UpdatingDetails // the editor never builds a details-only upload
                    : MapStage(status.Stage);
                // Reports only changes, so a long build with a steady status does not repeat the
                // same progress.
                if (stage != lastStage || (status.Progress is not null && status.Progress != lastProgress))
                {
                    lastStage = stage;
                    lastProgress = status.Progress;
                    progress?.Report(new AvatarUploadProgress(stage, status.Progress));
                }
            }

            // A hello probe runs only when the budget says one is due.
            if (budget.VouchDue(_time.GetUtcNow()))
            {
                BridgeHello? hello = null;
                try
                {
                    hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
                    // The hello's time since build start tells the budget whether the editor
                    // really has a build in flight.
                    budget.ObserveVouch(hello.MsSinceBuildStarted, _time.GetUtcNow());
                }
                catch (BridgeException)
                {
                    // No vouch this time; the budget ticks down.
                    budget.VouchUnavailable(_time.GetUtcNow());
                }

                // A fault reported by the hello means an optimizer job aborted inside the editor;
                // the editor is stopped before the error is thrown.
                if (hello?.BuildFault is { } fault)
                {
                    StopEditor(projectPath, EditorStopReason.BuildFaulted);
                    observed.TerminalAt = _time.GetUtcNow();
                    throw new AvatarUploadException(AvatarUploadError.BuildFaulted,
                        $"a job the {fault.Pass ?? "build"} pass drove aborted inside the editor",
                        bridgeDetail: FaultDetail(fault),
                        buildPass: fault.Pass,
                        buildPiece: fault.Piece);
                }
                else if (hello is { MsSinceBuildStarted: not null } &&
                         hello.MsSinceMainTick >= _options.BuildMainThreadStallTolerance.TotalMilliseconds)
                {
                    // A build is running but the editor's main thread has not ticked for too long.
                    StopEditor(projectPath, EditorStopReason.EditorUnresponsive);
                    // Marks the end of the build, so the finally in RunAsync releases at once
                    // rather than waiting on a stopped editor.
                    observed.TerminalAt = _time.GetUtcNow();
                    throw new AvatarUploadException(AvatarUploadError.EditorUnresponsive,
                        $"the editor main thread stopped responding for {hello.MsSinceMainTick / 1000} s while building",
                        bridgeDetail: lastDetail);
                }
            }

            // The message tells apart a budget spent while no hello vouched for a running build
            // from one spent with no progress at all.
            if (budget.IsExhausted(_time.GetUtcNow()))
            {
                throw new AvatarUploadException(AvatarUploadError.Timeout,
                    budget.Unvouched
                        ? $"the editor reports no build in flight while its build status still says running — gave up after {budget.Budget.TotalMinutes:F0} minutes"
                        : $"the upload showed no sign of progress for {budget.Budget.TotalMinutes:F0} minutes",
                    bridgeDetail: lastDetail);
            }

            // The poll delay also observes the token.
            await Task.Delay(_options.PollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>The foreign VRChat ids sent to the bridge, and the ids other library projects hold.</summary>
    private sealed record BlueprintGuard(IReadOnlyList<string>? Sent, IReadOnlySet<string> HeldByOthers);

    /// <summary>
    /// Collects the VRChat ids other library projects hold. A scene that names one of them is refused
    /// unless the bridge protocol can clear it; such a bridge is sent the ids.
    /// </summary>
    /// <exception cref="AvatarUploadException">the scene names another library avatar's id and the bridge cannot clear it.</exception>
    private async Task<BlueprintGuard> GuardForeignBlueprintsAsync(AvatarProject project,
        bool isMetaOnly, CancellationToken cancellationToken)
    {
        // Projects sharing this project's workspace are excluded along with this project itself,
        // so their ids do not count as foreign.
        var others = _projects.GetAll().Where(p =>
            p.Id != project.Id
            && !(p.UnityProjectPath is { Length: > 0 } ws
                 && PathScope.AreSame(ws, project.UnityProjectPath)));
        // Projects whose scene cannot be read are journaled one by one and left out of the set.
        var heldByOthers = SceneBlueprints.HeldBy(others, (unreadable, ex) =>
            _journal?.Record(JournalEventKind.Milestone, "UploadBlueprintScanFailed",
                new Dictionary<string, string>
                {
                    ["projectId"] = unreadable.Id.ToString("N"),
                    ["errorType"] = ex.GetType().Name,
                }));
        // The project's own id is allowed to appear — the others are what would get this avatar patched.
        if (project.BlueprintId is { Length: > 0 } mine)
        {
            // The project's own id may appear in its scene.
            heldByOthers.Remove(mine);
        }

        // With no foreign ids, no hello is sent and nothing is refused.
        if (heldByOthers.Count == 0)
        {
            return new BlueprintGuard(null, heldByOthers);
        }

        var hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
        // The guard needs protocol major 1 with a minor of at least ForeignBlueprintGuardMinor;
        // any other major counts as no guard.
        var bridgeGuard = hello.ProtocolMajor == 1
                          && hello.ProtocolMinor >= ForeignBlueprintGuardMinor;
        bool scenePoints;
        try
        {
            // True when any id in the workspace scene belongs to another library project.
            scenePoints = SceneBlueprints.ReadWorkspaceScene(project.UnityProjectPath!)
                .Any(heldByOthers.Contains);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // A transient lock on the scene file must not fail the upload.
            _journal?.Record(JournalEventKind.Milestone, "UploadBlueprintScanFailed",
                new Dictionary<string, string>
                {
                    ["projectId"] = project.Id.ToString("N"),
                    ["errorType"] = e.GetType().Name,
                });
            // A scene read failure is journaled and treated as no foreign id.
            scenePoints = false;
        }

        // The journaled action is "refused" without a guard; with one, it is "bridgeRefuses" for a
        // details send and "newAvatar" for a full upload.
        if (scenePoints)
        {
            _journal?.Record(JournalEventKind.Milestone, "UploadBlueprintForeign",
                new Dictionary<string, string>
                {
                    ["action"] = !bridgeGuard ? "refused"
                        : isMetaOnly ? "bridgeRefuses" : "newAvatar",
                    ["metaOnly"] = isMetaOnly ? "true" : "false",
                    ["bridgeGuard"] = bridgeGuard ? "true" : "false",
                });
            // An old bridge cannot clear the id, so the upload is refused before any run is
            // written.
            if (!bridgeGuard)
            {
                throw new AvatarUploadException(
                    AvatarUploadError.ForeignBlueprint,
                    $"the scene names another library avatar's VRChat id and bridge protocol {hello.ProtocolVersion} cannot clear it (needs 1.{ForeignBlueprintGuardMinor})");
            }
        }

        // A bridge that honours the guard is sent the ids, in a stable order.
        IReadOnlyList<string>? sentVrcIds = !bridgeGuard ? null
            : [.. heldByOthers.Order(StringComparer.Ordinal)];
        // Sent stays null for a bridge without the guard; the set is returned either way for the
        // stamping checks.
        return new BlueprintGuard(sentVrcIds, heldByOthers);
    }

    /// <summary>
    /// Applies a successful upload's results to the project and commits once at the end, including
    /// when only the upload time changes.
    /// </summary>
    private void StampProject(AvatarProject project, AvatarUploadOptions options, BridgeBuildStatus status,
        bool isMetaOnly, IReadOnlySet<string> heldByOthers)
    {
        // An id another library project holds is journaled as not stamped and left off this
        // project.
        if (status.BlueprintId is { Length: > 0 } blueprintId && heldByOthers.Contains(blueprintId))
        {
            // Never stamp an id another library project holds onto this project.
            _journal?.Record(JournalEventKind.Milestone, "UploadBlueprintNotStamped",
                new Dictionary<string, string>
                {
                    ["metaOnly"] = isMetaOnly ? "true" : "false",
                });
        }
        else if (!string.IsNullOrEmpty(status.BlueprintId))
        {
            // A null or empty id from the bridge leaves the project's id and name alone.
            project.BlueprintId = status.BlueprintId;
            // The record's name as the bridge reports it, else the name that was sent.
            var recordName = status.RecordName;
            // An empty record name falls back to the name that was sent; if both are missing,
            // UploadName is unchanged.
            var effectiveName = recordName is { Length: > 0 } ? recordName : options.Name;
            if (effectiveName is not null)
            {
                project.UploadName = effectiveName;
            }
        }

        // No thumbnail in the options leaves UploadThumbnailPath as it was.
        if (options.ThumbnailPath is { } thumbnail)
        {
            // Copy rather than record a path the user or the next automatic capture could still write to
            // — the uploaded file is exactly what the preview keeps showing.
            try
            {
                // The kept copy is named "{id}.png", apart from the working "{id}-capture.png", so
                // deleting the capture afterwards leaves the kept file intact.
                var kept = Path.Combine(_paths.UploadThumbnailsDirectory, $"{project.Id:N}.png");
                File.Copy(thumbnail, kept, overwrite: true);
                project.UploadThumbnailPath = kept;
                // Only the working capture is deleted; a thumbnail the user picked from elsewhere
                // stays.
                if (SamePath(thumbnail, CapturePathFor(_paths, project.Id)))
                {
                    // The working capture has done its job.
                    TryDeleteFile(thumbnail);
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                // A failed keep-copy leaves UploadThumbnailPath unchanged — the VRChat upload already
                // succeeded; a missing thumbnail preview must not fail the call.
            }
        }

        // A null description leaves the stored one; an empty string replaces it.
        if (options.Description is not null)
        {
            project.UploadDescription = options.Description;
        }

        // A details-only send with no visibility keeps whatever is stored, including none.
        if (options.Visibility is not null)
        {
            project.UploadVisibility = options.Visibility;
        }
        else if (!isMetaOnly && project.UploadVisibility == null)
        {
            // A full upload with no visibility chosen yet publishes as private.
            project.UploadVisibility = "private";
        }

        // Set for both full and details uploads.
        project.LastUploadedAt = _time.GetUtcNow();
        // The in-hand project is committed here; StampBuildFingerprint re-reads it afterwards.
        _committer.CommitQuietly(project);
    }

    /// <summary>
    /// Stores a fresh build fingerprint when the upload landed a usable id, or clears it otherwise,
    /// and journals the hashing statistics.
    /// </summary>
    private void StampBuildFingerprint(AvatarProject project, bool stamped)
    {
        // A fresh read, so the fingerprint is computed from, and committed with, the project as
        // stored now.
        var fresh = _projects.Find(project.Id);
        UploadAssetsManifest.StampStats? emit = null;
        // Not stamped, or a project no longer in the store, gives a null fingerprint and no
        // statistics.
        var fingerprint = stamped && fresh is not null
            ? UploadBuildFingerprint.Stamp(fresh, _knownGood?.UnityBridge.Version, out emit)
            : null;
        // The in-hand copy is updated too, so RunLockedAsync's view matches the store.
        project.UploadBuildFingerprint = fingerprint;
        // Only the re-read copy is committed.
        if (fresh is not null)
        {
            fresh.UploadBuildFingerprint = fingerprint;
            _committer.CommitQuietly(fresh);
        }

        var stampData = new Dictionary<string, string>
        {
            ["stamped"] = fingerprint is null ? "false" : "true",
        };
        // Statistics exist only when a fingerprint was computed.
        if (emit is { } stats)
        {
            stampData["assetFiles"] = stats.Files.ToString(CultureInfo.InvariantCulture);
            stampData["hashedFiles"] = stats.Hashed.ToString(CultureInfo.InvariantCulture);
            // The byte count divided by 1024 × 1024.
            stampData["hashedMB"] = (stats.HashedBytes / (1024 * 1024)).ToString(CultureInfo.InvariantCulture);
            stampData["reusedFiles"] = stats.Reused.ToString(CultureInfo.InvariantCulture);
            stampData["unhashedFiles"] = stats.Unhashed.ToString(CultureInfo.InvariantCulture);
            stampData["hashMs"] = stats.ElapsedMs.ToString(CultureInfo.InvariantCulture);
            stampData["recorded"] = stats.Written ? "true" : "false";
        }

        // "stamped" is "false" both when nothing won the upload and when the project could not be
        // re-read.
        _journal?.Record(JournalEventKind.Milestone, "UploadBuildStamped", stampData);
    }

    /// <summary>Writes a count only when it is present.</summary>
    private static void AddCount(Dictionary<string, string> data, string key, long? value)
    {
        // Null values add no key, so an absent count stays absent in the journal rather than
        // showing as zero.
        if (value is { } present)
        {
            data[key] = present.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>What the upload was: a details-only send, a new avatar, or an update of the same one.</summary>
    /// <remarks>
    /// New when the bridge reserved a record, when there was no prior id, or when the id changed.
    /// </remarks>
    private static string UploadKind(bool isMetaOnly, bool? reserved, string? priorBlueprintId,
        string? blueprintId)
    {
        // For example: not reserved, prior "A", now "A" gives "update"; prior "A", now "B" gives
        // "new"; no prior id gives "new"; a reserved record gives "new" whatever the ids.
        if (isMetaOnly)
        {
            return "details";
        }

        return reserved == true || string.IsNullOrEmpty(priorBlueprintId)
               || priorBlueprintId != blueprintId ? "new" : "update";
    }

    /// <summary>
    /// The refusal record a failed build deserves. Null unless the build itself failed.
    /// </summary>
    internal static BuildRefusal? Refusal(BridgeBuildStatus status, string? stage)
    {
        // Both conditions are needed. A buildFailed code reported in another stage, or another
        // code in the build stage, gives no refusal.
        if (status.Code != "buildFailed" || stage != "build")
        {
            return null;
        }

        // The cause is derived from the bridge's cause, the auto-dismissed dialogs and the NDMF
        // report; the subject comes from the last progress, if any.
        return BuildRefusal.For(
            BuildCause.FromBridge(status.BuildCause, status.AutoDismissedDialogs, status.NdmfReport),
            status.AutoDismissedDialogs, status.Progress?.Subject);
    }

    /// <summary>
    /// The transfer facts of the attempt — bundle size, whether the transfer started, and how long it
    /// took — from the terminal status.
    /// </summary>
    private static UploadTransferFacts? TransferFacts(BridgeBuildStatus status, BuildObservations observed, bool isMetaOnly)
        => UploadTransferFacts.Of(isMetaOnly, status.BundleSizeBytes, status.TransferStarted, observed.TransferElapsed);

    /// <summary>
    /// Finishes the run record and journals UploadFinished. Optional facts are added only when
    /// present and, for stage and reason, only when they are recognised tokens.
    /// </summary>
    private void FinishRun(PipelineRun run, PipelineStatus status, string? errorCode,
        string? errorDetail, string? upload = null, string? stage = null,
        string? uploadCause = null, int? uploadStatus = null, string? buildCause = null,
        UploadTransferFacts? transfer = null)
    {
        // A run finishes once.
        if (run.FinishedAt.HasValue)
        {
            return;
        }

        run.Status = status;
        run.ErrorCode = errorCode;
        run.ErrorDetail = errorDetail;
        run.FinishedAt = _time.GetUtcNow();
        // The upsert is the durable record; the journal line below is telemetry.
        _pipelineRuns.Upsert(run);

        // Telemetry only — the run record above is the durable history.
        var finishedData = new Dictionary<string, string>
        {
            ["status"] = status.ToString(),
        };
        if (errorCode is not null)
        {
            finishedData["errorCode"] = errorCode;
        }

        if (upload is not null)
        {
            finishedData["upload"] = upload;
        }

        // A stage that is not a recognised wire word is left out.
        if (JournalError.IsWireWord(stage))
        {
            finishedData["stage"] = stage;
        }

        // The bridge's evidence, best-effort: when it could not say, these stay absent rather than guessed.
        JournalError.AddUploadCause(finishedData, uploadCause, uploadStatus);

        // Why the build refused — the same token the build dialog renders.
        if (buildCause is not null && BuildCause.All.Contains(buildCause))
        {
            // Only causes in BuildCause.All are journaled, so an unexpected token never reaches
            // the log.
            finishedData["reason"] = buildCause;
        }

        // Null transfer facts are handled by the helper; the run record itself does not hold them.
        JournalError.AddTransferFacts(finishedData, transfer);
        // The journal may be absent; the run record has already been saved.
        _journal?.Record(JournalEventKind.Milestone, "UploadFinished", finishedData);
    }

    /// <summary>
    /// The pass picture on both paths: just before Finished on success, best-effort with what the
    /// editor last reported on failure — so a failed run's record answers "what was already tried".
    /// </summary>
    private void JournalOptimizationRecord(BridgeUploadRequest request, PipelineRun run,
        BridgeBuildStatus status, BuildObservations observed, ShrinkRemovalPlan? shrinkPlan,
        HiddenGeometryPlan? hiddenPlan, ShippedToggleExemptions shippedExemptions,
        Toggles.FreeableParameters? freeable, AvatarUploadException? failure = null)
    {
        // Without a journal the whole record is skipped, so none of the work below runs.
        if (_journal is null)
        {
            return;
        }

        // Every record starts with whether optimization was requested; the plan and pass details
        // below are added only when it was.
        var data = new Dictionary<string, string> { ["optimize"] = request.Optimize ? "true" : "false" };
        if (failure is not null)
        {
            data["error"] = failure.Error.ToString();
            // Example: the last transition was "build" at t and the terminal time is t + 42.5 s,
            // giving lastStageSeconds "42.5". Without a terminal time the current time is used.
            if (JournalError.IsWireWord(observed.LastStage))
            {
                data["lastStage"] = observed.LastStage!;
                data["lastStageSeconds"] = FormatSeconds(
                    (observed.TerminalAt ?? _time.GetUtcNow())
                    - observed.Transitions[^1].At);
            }

            if (observed.LastPhaseToken is { } lastPhase)
            {
                data["lastPhase"] = lastPhase;
            }
        }

        // The request's own expectation.
        if (request.TargetRank is { } targetRank)
        {
            data["targetRank"] = targetRank;
        }

        // Version pins are recorded so that a record can be matched to the tools that produced it.
        if (_knownGood is not null)
        {
            data["bridgeVersion"] = _knownGood.UnityBridge.Version;
            if (_knownGood.VpmPackages.TryGetValue(VpmPackageIds.AvatarOptimizer, out var aoVersion))
            {
                data["avatarOptimizerVersion"] = aoVersion;
            }

            if (_knownGood.VpmPackages.TryGetValue(VpmPackageIds.AvatarCompressor, out var compressorVersion))
            {
                data["avatarCompressorVersion"] = compressorVersion;
            }

            if (_knownGood.VpmPackages.TryGetValue(VpmPackageIds.MeshSimplification, out var simplifierVersion))
            {
                data["meshSimplifierVersion"] = simplifierVersion;
            }
        }

        // The terminal status's summary is preferred; the first Optimizing diagnostic seen while
        // polling is the fallback.
        if ((status.Optimizations ?? observed.OptimizationSummary) is { } stepSummary)
        {
            data["optimizations"] = stepSummary;
        }

        // What the avatar-scene defaults found and what came of placing them.
        if (status.BootDefaults is { } defaults)
        {
            // Derived, matched and skipped counts are written even when zero.
            data["bootDefaultsDerived"] = defaults.Derived.ToString(CultureInfo.InvariantCulture);
            data["bootDefaultsMatched"] = defaults.Matched.ToString(CultureInfo.InvariantCulture);
            data["bootDefaultsSkipped"] = defaults.Skipped.ToString(CultureInfo.InvariantCulture);
            if (defaults.Entries.Count > 0)
            {
                // Each entry is formatted by FormatBootDefaultsEntry and joined with "; ".
                data["bootDefaultsEntries"] =
                    string.Join("; ", defaults.Entries.Select(FormatBootDefaultsEntry));
            }
        }

        // Adds the auto-dismissed dialogs and NDMF report evidence to the same record.
        BuildEvidenceJournal.Write(data, status.AutoDismissedDialogs, status.NdmfReport);
        // An NDMF report announcing an Avatar Optimizer newer than the known-good pin is noted in the
        // setup log; the pin itself is not changed.
        if (status.NdmfReport is { } checkReport
            && NewerAvatarOptimizerVersion(checkReport) is { } newerAo)
        {
            // Recorded in the journal as well as the setup log, so the record shows a newer
            // version was on offer.
            data["ndmfAvatarOptimizerAvailable"] = newerAo;
            SetupLog.Write(_paths,
                $"NDMF report: Avatar Optimizer {newerAo} is available, known-good pins {data.GetValueOrDefault("avatarOptimizerVersion") ?? "nothing"}; bump the pin at the next release");
        }

        // Everything in this block describes optimization work, so an unoptimized upload leaves it
        // out.
        if (request.Optimize)
        {
            // What the shipped toggle exemptions amount to: exempted toggles, flipped parameters and toggles.
            if (shippedExemptions.ExemptedToggles.Count > 0)
            {
                // Lists are joined with ", ", and empty lists add no key.
                data["exemptedHiddenToggles"] = string.Join(", ", shippedExemptions.ExemptedToggles);
            }

            if (shippedExemptions.FlipParameters.Count > 0)
            {
                data["flippedNonSavedParameters"] = string.Join(", ", shippedExemptions.FlipParameters);
            }

            if (shippedExemptions.FlipFuryToggles.Count > 0)
            {
                data["flippedNonSavedToggles"]
                    = string.Join(", ", shippedExemptions.FlipFuryToggles.Select(f => f.MenuPath));
            }

            // The parameter names and bit count the request claimed it would free, set beside what
            // the editor declared below.
            if (freeable is { Names.Count: > 0 } requested)
            {
                data["freedParameters"] = string.Join(", ", requested.Names);
                data["freedBitsClaimed"] = requested.Bits.ToString(CultureInfo.InvariantCulture);
            }

            // What the editor reports it freed, plus any names it could not resolve.
            if (status.FreedParameters is { } freed)
            {
                data["freedBitsDeclared"] = freed.FreedBits.ToString(CultureInfo.InvariantCulture);
                if (freed.Unresolved.Count > 0)
                {
                    data["freedParametersUnresolved"] = string.Join(", ", freed.Unresolved);
                }
            }

            // A null plan means planning failed, recorded as "planFailed" in the else branch.
            if (shrinkPlan is { } plan)
            {
                if (plan.SkipReason == ShrinkRemovalSkipReason.None)
                {
                    data["removeMeshRenderers"] = plan.Entries.Count.ToString(CultureInfo.InvariantCulture);
                    data["removeMeshShapes"]
                        = plan.Entries.Sum(e => e.Shapes.Count).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // The skip reason's name with its first letter lowered, the same transform
                    // CamelToken applies.
                    data["removeMeshSkip"] = char.ToLowerInvariant(plan.SkipReason.ToString()[0])
                                             + plan.SkipReason.ToString()[1..];
                    if (plan.Detail is not null)
                    {
                        data["removeMeshDetail"] = plan.Detail; // the named mesh or menu path
                    }
                }

                // Exclusion counts of zero are left out through NonZero.
                AddStat(data, "removeMeshExcluded", "Reserved", NonZero(plan.Exclusions.Reserved));
                AddStat(data, "removeMeshExcluded", "Duplicate", NonZero(plan.Exclusions.Duplicate));
                AddStat(data, "removeMeshExcluded", "Weight", NonZero(plan.Exclusions.Weight));
                AddStat(data, "removeMeshExcluded", "RecipeDriven", NonZero(plan.Exclusions.RecipeDriven));
                AddStat(data, "removeMeshExcluded", "FxDriven", NonZero(plan.Exclusions.FxDriven));
                AddStat(data, "removeMesh", "PoisonedRenderers", NonZero(plan.PoisonedRenderers));
            }
            else
            {
                // An optimized upload always gets one removeMesh outcome: counts, a skip reason,
                // or planFailed.
                data["removeMeshSkip"] = "planFailed";
            }

            // Same pattern as the shrink plan: counts when it ran, a lowered skip reason
            // otherwise, planFailed when no plan came back.
            if (hiddenPlan is not null)
            {
                if (hiddenPlan.SkipReason == HiddenGeometrySkipReason.None)
                {
                    // The hidden-geometry plan's own arithmetic.
                    data["hiddenGeoCandidates"] = hiddenPlan.Candidates.Count.ToString(CultureInfo.InvariantCulture);
                    data["hiddenGeoOccluders"] = hiddenPlan.Occluders.Count.ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    // Lowers the first letter like CamelToken; the detail below is written whether
                    // or not the plan was skipped.
                    data["hiddenGeoSkip"] = char.ToLowerInvariant(hiddenPlan.SkipReason.ToString()[0])
                                            + hiddenPlan.SkipReason.ToString()[1..];
                }

                if (hiddenPlan.Detail is not null)
                {
                    data["hiddenGeoDetail"] = hiddenPlan.Detail;
                }

                AddStat(data, "hiddenGeo", "ExcludedOccluders", NonZero(hiddenPlan.ExcludedOccluders));
            }
            else
            {
                data["hiddenGeoSkip"] = "planFailed";
            }

            // The request's decimation target and bias count come first; the pass's own figures
            // are added only if the status reports them.
            if (request.Decimation is { } decimation)
            {
                data["decimationTarget"] = decimation.TargetTriangleCount.ToString(CultureInfo.InvariantCulture);
                if (decimation.Entries is { Count: > 0 } biases)
                {
                    data["decimationBiases"] = biases.Count.ToString(CultureInfo.InvariantCulture);
                }

                if (status.Decimation is { } decimationResult)
                {
                    // The pass's own arithmetic.
                    data["decimationEntries"] = decimationResult.EntryCount.ToString(CultureInfo.InvariantCulture);
                    data["decimationTrianglesBefore"]
                        = decimationResult.TrianglesBefore.ToString(CultureInfo.InvariantCulture);
                    data["decimationIneligible"]
                        = decimationResult.IneligibleTriangles.ToString(CultureInfo.InvariantCulture);
                    data["decimationAllocated"]
                        = decimationResult.AllocatedTotal.ToString(CultureInfo.InvariantCulture);
                    // The reserve is split by cause only when DecimationReserve can attribute it.
                    if (DecimationReserve.Attribute(decimationResult) is { } reserveSplit)
                    {
                        data["decimationNonReadableTris"] = reserveSplit.NonReadable.ToString(CultureInfo.InvariantCulture);
                        data["decimationTinyTris"] = reserveSplit.Tiny.ToString(CultureInfo.InvariantCulture);
                        data["decimationUnenumeratedTris"] = reserveSplit.Unenumerated.ToString(CultureInfo.InvariantCulture);
                    }

                    if (decimationResult.NonReadableEntries > 0)
                    {
                        data["decimationNonReadable"] = decimationResult.NonReadableEntries.ToString(CultureInfo.InvariantCulture);
                    }

                    if (decimationResult.TinyEntries > 0)
                    {
                        data["decimationTiny"] = decimationResult.TinyEntries.ToString(CultureInfo.InvariantCulture);
                    }

                    if (decimationResult.Warning is { Length: > 0 } warning)
                    {
                        data["decimationWarning"] = warning;
                    }

                    if (decimationResult.RankPinnedBy is { Count: > 0 } pinnedBy)
                    {
                        data["decimationRankPinned"] = string.Join(",", pinnedBy.Select(pin => pin.Name));
                    }

                    if (decimationResult.SafetyMarginTriangles > 0)
                    {
                        data["decimationMargin"]
                            = decimationResult.SafetyMarginTriangles.ToString(CultureInfo.InvariantCulture);
                    }

                    // The measured triangles above the budget after the build.
                    if (DecimationBudget.OverBudgetTriangles(decimationResult, status.Perf?.After) is { } overBudget)
                    {
                        data["decimationOverBudget"] = overBudget.ToString(CultureInfo.InvariantCulture);
                    }

                    // The trial counts are written only when the pass reported them; null leaves
                    // no key.
                    AddCount(data, "decimationTrialEntries", decimationResult.TrialEntries);
                    AddCount(data, "decimationTrialMs", decimationResult.TrialMs);
                    AddCount(data, "decimationTrialHeldEntries", decimationResult.TrialHeldEntries);
                    AddCount(data, "decimationTrialHeldPartialEntries", decimationResult.TrialHeldPartialEntries);
                    AddCount(data, "decimationTrialDeniedEntries", decimationResult.TrialDeniedEntries);
                    if (decimationResult.TrialWarning is { Length: > 0 } trialWarning)
                    {
                        data["decimationTrialWarning"] = trialWarning;
                    }
                }
            }

            // Merge counts are always written; the skip counts only when non-zero.
            if (status.PhysBoneMerge is { } tidy)
            {
                // What was merged against what the safety checks refused.
                data["physBoneMergeConsidered"] = tidy.ComponentsConsidered.ToString(CultureInfo.InvariantCulture);
                data["physBoneMergeGroups"] = tidy.GroupCount.ToString(CultureInfo.InvariantCulture);
                data["physBoneMergeMerged"] = tidy.ComponentsMerged.ToString(CultureInfo.InvariantCulture);
                AddStat(data, "physBoneMerge", "Normalized", NonZero(tidy.NormalizedMultiChild));
                AddStat(data, "physBoneMergeSkipped", "Animated", NonZero(tidy.SkippedAnimated));
                AddStat(data, "physBoneMergeSkipped", "Toggled", NonZero(tidy.SkippedToggled));
                AddStat(data, "physBoneMergeSkipped", "Constrained", NonZero(tidy.SkippedConstrained));
                AddStat(data, "physBoneMergeSkipped", "Oversized", NonZero(tidy.SkippedOversized));
                AddStat(data, "physBoneMergeSkipped", "Branching", NonZero(tidy.SkippedBranching));
                AddStat(data, "physBoneMergeSkipped", "Parameter", NonZero(tidy.SkippedParameter));
                AddStat(data, "physBoneMergeSkipped", "Inactive", NonZero(tidy.SkippedInactive));
                AddStat(data, "physBoneMergeSkipped", "Ineligible", NonZero(tidy.SkippedIneligible));
            }

            // Counts the PhysBone weight entries sent in the request.
            if (request.PhysBoneWeights is { Count: > 0 } weights)
            {
                data["physBoneWeights"] = weights.Count.ToString(CultureInfo.InvariantCulture);
            }

            // A trim that was not needed writes one flag in place of the before, after and limit
            // lines.
            if (status.PhysBoneTrim is { } trim)
            {
                data["physBoneTrimEngaged"] = trim.Engaged ? "true" : "false";
                if (trim.NotNeeded)
                {
                    data["physBoneTrimNotNeeded"] = "true";
                }
                else
                {
                    // Each triple reads before->after/limit, e.g. "40->30/32".
                    data["physBoneTrimComponents"] = $"{trim.ComponentsBefore}->{trim.ComponentsAfter}/{trim.ComponentLimit}";
                    data["physBoneTrimTransforms"] = $"{trim.TransformsBefore}->{trim.TransformsAfter}/{trim.TransformLimit}";
                    data["physBoneTrimCollisionChecks"] = $"{trim.CollisionChecksBefore}->{trim.CollisionChecksAfter}/{trim.CollisionCheckLimit}";
                    AddStat(data, "physBoneTrim", "CrossParentGroups", NonZero(trim.CrossParentGroups));
                    AddStat(data, "physBoneTrim", "CrossParentMerged", NonZero(trim.CrossParentMerged));
                    AddStat(data, "physBoneTrim", "CoercedGroups", NonZero(trim.CoercedGroups));
                    AddStat(data, "physBoneTrim", "CoercedMerged", NonZero(trim.CoercedMerged));
                    AddStat(data, "physBoneTrim", "Normalized", NonZero(trim.NormalizedMultiChild));
                    AddStat(data, "physBoneTrim", "CollidersPruned", NonZero(trim.CollidersPruned));
                    AddStat(data, "physBoneTrim", "LeafTransformsPruned", NonZero(trim.LeafTransformsPruned));
                    AddStat(data, "physBoneTrim", "ComponentsRemoved", NonZero(trim.ComponentsRemoved));
                    AddStat(data, "physBoneTrim", "WeightedChains", NonZero(trim.WeightedChains));
                    if (trim.WeightWarning is { Length: > 0 } weightWarning)
                    {
                        data["physBoneTrimWeightWarning"] = weightWarning;
                    }

                    if (trim.Warning is { Length: > 0 } trimWarning)
                    {
                        data["physBoneTrimWarning"] = trimWarning;
                    }
                }

                // The editor's measured result next to the prediction lines above.
                AddStat(data, "physBoneTrimFinal", "Components", trim.FinalComponents);
                // The Final values are written even when zero, because they are measurements.
                AddStat(data, "physBoneTrimFinal", "Transforms", trim.FinalTransforms);
                AddStat(data, "physBoneTrimFinal", "CollisionChecks", trim.FinalCollisionChecks);
                // A zero miss is left out, but a negative one is kept.
                AddStat(data, "physBoneTrimPredictionError", "Components", NonZeroMiss(trim.PredictionErrorComponents));
                AddStat(data, "physBoneTrimPredictionError", "Transforms", NonZeroMiss(trim.PredictionErrorTransforms));
                AddStat(data, "physBoneTrimPredictionError", "CollisionChecks", NonZeroMiss(trim.PredictionErrorCollisionChecks));
                if (trim.PredictionWarning is { Length: > 0 } predictionWarning)
                {
                    data["physBoneTrimPredictionWarning"] = predictionWarning;
                }

                // The over-trimmed misses are mapped to limit tokens, and any category without a
                // token is dropped.
                AddTokens(data, "physBoneTrimOverTrimmed",
                    [.. PhysBoneTrimMeasurement.OverTrimmed(trim)
                        .Select(miss => PerfStatTable.LimitTokenOfCategory(miss.Category)).OfType<string>()]);
                AddTokens(data, "physBoneTrimAtPoorLimit", trim.AtPoorLimit);
                AddStat(data, "physBoneTrimSdk", "Measurements", trim.SdkMeasurements);
                AddStat(data, "physBoneTrimSdk", "Drift", trim.SdkDrift);
                AddStat(data, "physBoneTrimDormant", "Chains", NonZeroMiss(trim.DormantChains));
                AddStat(data, "physBoneTrimDormant", "Removed", NonZeroMiss(trim.DormantRemoved));
                AddStat(data, "physBoneTrimFloor", "Components", trim.FloorComponents);
                AddStat(data, "physBoneTrimFloor", "Transforms", trim.FloorTransforms);
                AddStat(data, "physBoneTrimFloor", "CollisionChecks", trim.FloorCollisionChecks);
                AddTokens(data, "physBoneTrimUnreachable", trim.Unreachable);
            }

            // Same layout as the trim block: an engaged flag, then a not-needed flag or projected
            // counts, then tokens at the Poor limit.
            if (status.SkinnedMeshMerge is { } weld)
            {
                data["skinnedMeshMergeEngaged"] = weld.Engaged ? "true" : "false";
                if (weld.NotNeeded)
                {
                    data["skinnedMeshMergeNotNeeded"] = "true";
                }
                else
                {
                    data["skinnedMeshMergeProjected"] = $"{weld.ProjectedBefore}->{weld.ProjectedAfter}/{weld.Limit}";
                    AddStat(data, "skinnedMeshMerge", "Wardrobe", NonZero(weld.WardrobeMerged));
                    AddStat(data, "skinnedMeshMerge", "ToggleRootGroups", NonZero(weld.ToggleRootGroups));
                    AddStat(data, "skinnedMeshMerge", "ToggleRootMerged", NonZero(weld.ToggleRootMerged));
                    AddStat(data, "skinnedMeshMerge", "PiecesRewritten", NonZero(weld.PiecesRewritten));
                    AddStat(data, "skinnedMeshMerge", "TogglesRewritten", NonZero(weld.TogglesRewritten));
                    AddStat(data, "skinnedMeshMerge", "FxPiecesRewritten", NonZero(weld.FxPiecesRewritten));
                    AddStat(data, "skinnedMeshMerge", "FxClipsRewritten", NonZero(weld.FxClipsRewritten));
                    AddStat(data, "skinnedMeshMerge", "FxDeadRemoved", NonZero(weld.FxDeadRemoved));
                    AddStat(data, "skinnedMeshMerge", "Ejected", NonZero(weld.Ejected));
                    AddStat(data, "skinnedMeshMergeSkipped", "MaterialAnimated", NonZero(weld.SkippedMaterialAnimated));
                    AddStat(data, "skinnedMeshMergeSkipped", "AssetToggled", NonZero(weld.SkippedAssetToggled));
                    AddStat(data, "skinnedMeshMergeSkipped", "FxUnrewritable", NonZero(weld.SkippedFxUnrewritable));
                    AddStat(data, "skinnedMeshMergeSkipped", "Ineligible", NonZero(weld.SkippedIneligible));
                    if (weld.Warning is { Length: > 0 } weldWarning)
                    {
                        data["skinnedMeshMergeWarning"] = weldWarning;
                    }
                }

                AddTokens(data, "skinnedMeshMergeAtPoorLimit", weld.AtPoorLimit);
            }

            // Here the before->after/limit line is written whether or not the pass was needed.
            if (status.LegacyDpsLights is { } lights)
            {
                data["legacyDpsLightsEngaged"] = lights.Engaged ? "true" : "false";
                if (lights.NotNeeded)
                {
                    data["legacyDpsLightsNotNeeded"] = "true";
                }

                // For example, "6->2/4" is six lights before, two after, against a limit of four.
                data["legacyDpsLights"] = $"{lights.LightsBefore}->{lights.LightsAfter}/{lights.Limit}";
                AddStat(data, "legacyDpsLights", "Removed", NonZero(lights.Removed));
                AddStat(data, "legacyDpsLights", "FromSockets", NonZero(lights.FromSockets));
                AddStat(data, "legacyDpsLights", "FromPlugTips", NonZero(lights.FromPlugTips));
                AddStat(data, "legacyDpsLights", "FromOther", NonZero(lights.FromOther));
                AddStat(data, "legacyDpsLights", "Final", lights.FinalLights);
                AddStat(data, "legacyDpsLights", "PredictionError", NonZeroMiss(lights.PredictionErrorLights));
                if (lights.Warning is { Length: > 0 } lightsWarning)
                {
                    data["legacyDpsLightsWarning"] = lightsWarning;
                }

                AddTokens(data, "legacyDpsLightsAtPoorLimit", lights.AtPoorLimit);
            }

            // Like the lights block, the counts are written even when the trim was not needed.
            if (status.AudioVariantTrim is { } audio)
            {
                data["audioVariantTrimEngaged"] = audio.Engaged ? "true" : "false";
                if (audio.NotNeeded)
                {
                    data["audioVariantTrimNotNeeded"] = "true";
                }

                data["audioVariantTrim"] = $"{audio.SourcesBefore}->{audio.SourcesAfter}/{audio.Limit}";
                AddStat(data, "audioVariantTrim", "DeadRemoved", NonZero(audio.DeadRemoved));
                AddStat(data, "audioVariantTrim", "VariantsRemoved", NonZero(audio.VariantsRemoved));
                AddStat(data, "audioVariantTrim", "Groups", NonZero(audio.Groups));
                AddStat(data, "audioVariantTrim", "GroupsTrimmed", NonZero(audio.GroupsTrimmed));
                AddStat(data, "audioVariantTrim", "CurvesRetargeted", NonZero(audio.CurvesRetargeted));
                AddStat(data, "audioVariantTrim", "CurvesDropped", NonZero(audio.CurvesDropped));
                AddStat(data, "audioVariantTrim", "ClipsRewritten", NonZero(audio.ClipsRewritten));
                AddStat(data, "audioVariantTrim", "SkippedUnrewritable", NonZero(audio.SkippedUnrewritable));
                AddStat(data, "audioVariantTrim", "Final", audio.FinalSources);
                AddStat(data, "audioVariantTrim", "PredictionError", NonZeroMiss(audio.PredictionErrorSources));
                if (audio.Removed is { Count: > 0 } removals)
                {
                    // A removed variant that was folded into another appears as "path->kept path";
                    // a plain removal shows only its path.
                    data["audioVariantTrimRemoved"] = string.Join(",", removals.Select(r =>
                        r.KeptPath is null ? r.Path : $"{r.Path}->{r.KeptPath}"));
                }

                if (audio.SkipReason is { Length: > 0 } skipReason)
                {
                    data["audioVariantTrimSkipReason"] = skipReason;
                }

                if (audio.Warning is { Length: > 0 } audioWarning)
                {
                    data["audioVariantTrimWarning"] = audioWarning;
                }

                AddTokens(data, "audioVariantTrimAtPoorLimit", audio.AtPoorLimit);
            }

            // The contact budget, followed by its material axis; predicted, baked and final values
            // sit side by side for comparison.
            if (status.SocketBudget is { } sockets)
            {
                data["socketBudgetEngaged"] = sockets.Engaged ? "true" : "false";
                if (sockets.NotNeeded)
                {
                    data["socketBudgetNotNeeded"] = "true";
                }

                // The predicted contact counts, before->after/limit.
                data["socketBudget"] = $"{sockets.PredictedBefore}->{sockets.PredictedAfter}/{sockets.Limit}";
                AddStat(data, "socketBudget", "Existing", sockets.Existing);
                AddStat(data, "socketBudget", "Sockets", sockets.Sockets);
                AddStat(data, "socketBudget", "Plugs", NonZero(sockets.Plugs));
                AddStat(data, "socketBudget", "DepthItems", NonZero(sockets.DepthItems));
                AddStat(data, "socketBudget", "TpsSendersReplaced", NonZero(sockets.TpsSendersReplaced));
                AddStat(data, "socketBudget", "SynthesisedPlugs", NonZero(sockets.SynthesisedPlugs));
                AddStat(data, "socketBudget", "DepthActionsDropped", NonZero(sockets.DepthActionsDropped));
                AddStat(data, "socketBudget", "SocketsLeftOut", NonZero(sockets.SocketsLeftOut));
                AddStat(data, "socketBudget", "PlugsLeftOut", NonZero(sockets.PlugsLeftOut));
                AddStat(data, "socketBudget", "MarkerSlotsFreed", NonZero(sockets.MarkerSlotsFreed));
                AddStat(data, "socketBudget", "Skipped", NonZero(sockets.Skipped));
                AddStat(data, "socketBudget", "MeasuredAfterBake", sockets.MeasuredAfterBake);
                AddStat(data, "socketBudget", "PredictionErrorBake", NonZeroMiss(sockets.PredictionErrorBake));
                AddStat(data, "socketBudget", "Final", sockets.FinalContacts);
                AddStat(data, "socketBudget", "PredictionError", NonZeroMiss(sockets.PredictionErrorFinal));
                // The material axis and how it resolved.
                if (sockets.MaterialLimit > 0)
                {
                    // Written only when the bridge reported a material limit above zero.
                    data["socketBudgetMaterials"] =
                        $"{sockets.ProjectedMaterialsBefore}->{sockets.ProjectedMaterialsAfter}/{sockets.MaterialLimit}";
                }
                AddStat(data, "socketBudget", "OwnSlots", NonZero(sockets.OwnSlots));
                AddStat(data, "socketBudget", "OffAtRestSlotsAssumed", NonZero(sockets.OffAtRestSlotsAssumed));
                if (sockets.MaterialBasis is { Length: > 0 } basis)
                {
                    data["socketBudgetMaterialBasis"] = basis;
                }

                if (sockets.MaterialsUnreachable)
                {
                    data["socketBudgetMaterialsUnreachable"] = "true";
                }

                AddStat(data, "socketBudget", "SocketsLeftOutForMaterials", NonZero(sockets.SocketsLeftOutForMaterials));
                AddStat(data, "socketBudget", "PlugsLeftOutForMaterials", NonZero(sockets.PlugsLeftOutForMaterials));
                AddStat(data, "socketBudget", "MarkerSlotsAfterBake", sockets.MeasuredMarkerSlotsAfterBake);
                AddStat(data, "socketBudget", "PredictionErrorMarkers", NonZeroMiss(sockets.PredictionErrorMarkers));
                AddStat(data, "socketBudget", "FinalMaterials", sockets.FinalMaterials);
                AddStat(data, "socketBudget", "PredictionErrorMaterials", NonZeroMiss(sockets.PredictionErrorMaterials));
                // Every operation is listed as kind:path. Those with the "materials" reason are
                // listed again under their own key.
                if (sockets.Operations is { Count: > 0 } socketOps)
                {
                    data["socketBudgetOperations"] = string.Join(",", socketOps.Select(o => $"{o.Kind}:{o.Path}"));
                    // The operations done for the material limit, on their own line too.
                    var materialOps = socketOps.Where(o => string.Equals(o.Reason, "materials", StringComparison.Ordinal))
                        .Select(o => $"{o.Kind}:{o.Path}").ToList();
                    if (materialOps.Count > 0)
                    {
                        data["socketBudgetMaterialOperations"] = string.Join(",", materialOps);
                    }
                }

                if (sockets.SkipReason is { Length: > 0 } socketSkip)
                {
                    data["socketBudgetSkipReason"] = socketSkip;
                }

                if (sockets.WeightWarning is { Length: > 0 } weightWarning)
                {
                    data["socketBudgetWeightWarning"] = weightWarning;
                }

                if (sockets.Warning is { Length: > 0 } socketWarning)
                {
                    data["socketBudgetWarning"] = socketWarning;
                }

                AddTokens(data, "socketBudgetAtPoorLimit", sockets.AtPoorLimit);
            }

            // Off-at-rest slot counts, then the removals, reasons and particle slot figures the
            // pass reported.
            if (status.OffAtRest is { } offAtRest)
            {
                data["offAtRestEngaged"] = offAtRest.Engaged ? "true" : "false";
                if (offAtRest.NotNeeded)
                {
                    data["offAtRestNotNeeded"] = "true";
                }

                data["offAtRest"] = $"{offAtRest.SlotsBefore}->{offAtRest.SlotsAfter}/{offAtRest.Limit}";
                AddStat(data, "offAtRest", "OwnSlots", NonZero(offAtRest.OwnSlots));
                AddStat(data, "offAtRest", "MarkerSlots", NonZero(offAtRest.MarkerSlots));
                AddStat(data, "offAtRest", "Candidates", NonZero(offAtRest.Candidates));
                AddStat(data, "offAtRest", "CandidateSlots", NonZero(offAtRest.CandidateSlots));
                AddStat(data, "offAtRest", "DeadRemoved", NonZero(offAtRest.DeadRemoved));
                AddStat(data, "offAtRest", "ToggledRemoved", NonZero(offAtRest.ToggledRemoved));
                AddStat(data, "offAtRest", "Skipped", NonZero(offAtRest.Skipped));
                AddStat(data, "offAtRest", "Final", offAtRest.FinalSlots);
                AddStat(data, "offAtRest", "PredictionError", NonZeroMiss(offAtRest.PredictionErrorSlots));
                if (offAtRest.Removed is { Count: > 0 } offAtRestRemoved)
                {
                    // Each removal is written as kind:path, comma-separated.
                    data["offAtRestRemoved"] = string.Join(",", offAtRestRemoved.Select(r => $"{r.Kind}:{r.Path}"));
                }

                if (offAtRest.SkipReason is { Length: > 0 } offAtRestSkip)
                {
                    data["offAtRestSkipReason"] = offAtRestSkip;
                }

                if (offAtRest.Warning is { Length: > 0 } offAtRestWarning)
                {
                    data["offAtRestWarning"] = offAtRestWarning;
                }

                AddTokens(data, "offAtRestAtPoorLimit", offAtRest.AtPoorLimit);
                AddStat(data, "offAtRest", "ParticleSlots", offAtRest.ParticleSlots);
                AddStat(data, "offAtRest", "ParticleRungSlots", offAtRest.ParticleRungSlots);
                if (offAtRest.Basis is { Length: > 0 } offAtRestBasis)
                {
                    data["offAtRestBasis"] = offAtRestBasis;
                }

                if (offAtRest.Skip is { Length: > 0 } offAtRestSkipLine)
                {
                    data["offAtRestSkip"] = offAtRestSkipLine;
                }

                if (offAtRest.RankPinnedBy is { Count: > 0 } offAtRestPins)
                {
                    data["offAtRestRankPinned"] = string.Join(",", offAtRestPins.Select(pin => pin.Name));
                }
            }

            // Particle budget figures are written only when the bridge returned them.
            // RunLockedAsync returns them only for full uploads.
            if (status.ParticleBudget is { } particle)
            {
                data["particleEngaged"] = particle.Engaged ? "true" : "false";
                if (particle.NotNeeded)
                {
                    data["particleNotNeeded"] = "true";
                }
                AddStat(data, "particle", "Clamped", NonZero(particle.ClampedSystems));
                // The count before clamping is shown only when some system was clamped.
                if (particle.ClampedSystems > 0)
                {
                    data["particlesBeforeClamp"] = particle.ParticlesBeforeClamp.ToString(CultureInfo.InvariantCulture);
                }
                data["particlesBefore"] = particle.ParticlesBefore.ToString(CultureInfo.InvariantCulture);
                // After/limit only; the before count has its own key above.
                data["particlesAfter"] = $"{particle.ParticlesAfter.ToString(CultureInfo.InvariantCulture)}/{particle.ParticleLimit.ToString(CultureInfo.InvariantCulture)}";
                data["particleMaterials"] = $"{particle.MaterialsBefore.ToString(CultureInfo.InvariantCulture)}->{particle.MaterialsAfter.ToString(CultureInfo.InvariantCulture)}/{particle.MaterialLimit.ToString(CultureInfo.InvariantCulture)}";
                data["particleSystems"] = $"{particle.SystemsBefore.ToString(CultureInfo.InvariantCulture)}->{particle.SystemsAfter.ToString(CultureInfo.InvariantCulture)}/{particle.SystemLimit.ToString(CultureInfo.InvariantCulture)}";
                if (particle.Unknown is { Count: > 0 } unknownReported)
                {
                    data["particleUnknown"] = string.Join(",", unknownReported.Select(u => $"{u.Reason}:{u.Path}"));
                }

                AddStat(data, "particle", "Candidates", NonZero(particle.Candidates));
                if (particle.Removed is { Count: > 0 } removed)
                {
                    data["particleRemoved"] = string.Join(",", removed.Select(r => $"{r.Kind}:{r.Path}"));
                }

                if (particle.Skip is { Length: > 0 } skip)
                {
                    data["particleSkip"] = skip;
                }

                if (particle.RankPinnedBy is { Count: > 0 } rankPinned)
                {
                    data["particleRankPinnedBy"] = string.Join(",", rankPinned);
                }

                if (particle.SkipReason is { Length: > 0 } skipReason)
                {
                    data["particleSkipReason"] = skipReason;
                }

                if (particle.Warning is { Length: > 0 } particleWarning)
                {
                    data["particleWarning"] = particleWarning;
                }

                if (particle.PredictionWarning is { Length: > 0 } prediction)
                {
                    data["particlePredictionWarning"] = prediction;
                }

                AddTokens(data, "particleAtPoorLimit", particle.AtPoorLimit);
            }
        }

        // The build's measurements before and after its passes.
        AddPerfSnapshot(data, "before", status.Perf?.Before);
        // Both snapshots are optional, and a missing side adds no keys.
        AddPerfSnapshot(data, "after", status.Perf?.After);
        // The run's own timings: each stage's duration and the whole run's.
        var finishedAt = observed.TerminalAt ?? _time.GetUtcNow();
        // Each stage's duration runs to the next transition, or to the terminal time for the last
        // one. For example, prepare at t, build at t + 5 s and terminal at t + 65 s give
        // prepareSeconds "5.0" and buildSeconds "60.0".
        for (var i = 0; i < observed.Transitions.Count; i++)
        {
            var (stage, from) = observed.Transitions[i];
            var to = i + 1 < observed.Transitions.Count ? observed.Transitions[i + 1].At : finishedAt;
            data[$"{stage}Seconds"] = FormatSeconds(to - from);
        }

        // Measured from the run's start, so it includes the package install, editor start and
        // planning as well as the polled stages.
        data["totalSeconds"] = FormatSeconds(finishedAt - run.StartedAt);

        // The journal is known to be non-null here because of the early return at the top.
        _journal.Record(JournalEventKind.Milestone, "UploadOptimization", data);
    }

    /// <summary>
    /// For example, a parameter "P" with verdict "V", current 0.5, desired 1 and reason "r" gives
    /// "P=V 0.5-&gt;1 (r)". Values keep at most three decimals.
    /// </summary>
    private static string FormatBootDefaultsEntry(BridgeBootDefaultsEntry entry)
    {
        var text = $"{entry.Parameter}={entry.Verdict}";
        if (entry is { Current: { } current, Desired: { } desired })
        {
            text += $" {current.ToString("0.###", CultureInfo.InvariantCulture)}->{desired.ToString("0.###", CultureInfo.InvariantCulture)}";
        }

        if (entry.Reason is { Length: > 0 } reason)
        {
            text += $" ({reason})";
        }

        return text;
    }

    // The newest Avatar Optimizer version the NDMF update check announces above the known-good pin.
    private string? NewerAvatarOptimizerVersion(BridgeNdmfReportSummary report)
    {
        // With no known-good list, no Avatar Optimizer pin, or a pin that does not parse as a
        // Version, nothing is compared.
        if (_knownGood is null
            || !_knownGood.VpmPackages.TryGetValue(VpmPackageIds.AvatarOptimizer, out var pin)
            || !Version.TryParse(pin, out var pinned))
        {
            return null;
        }

        Version? newest = null;
        foreach (var entry in report.Entries)
        {
            // Only the update-check entry with a message is scanned; other report entries are
            // ignored.
            if (entry is { Key: "CheckForUpdate:out-of-date", Message: { } message })
            {
                // Each version-like number in the message is tried. With a pin of 1.8.0 and a
                // message naming 1.8.0 and 1.9.2, the result is "1.9.2".
                foreach (Match match in VersionNumber().Matches(message))
                {
                    if (Version.TryParse(match.Value, out var found) && found > pinned
                        && (newest is null || found > newest))
                    {
                        newest = found;
                    }
                }
            }
        }

        return newest?.ToString();
    }

    /// <summary>
    /// Matches two to four dotted numeric parts, the range System.Version can parse.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"\d+\.\d+(?:\.\d+){0,2}")]
    private static partial System.Text.RegularExpressions.Regex VersionNumber();

    /// <summary>
    /// Writes one snapshot's rank, texture memory and counts under keys prefixed by the side, e.g.
    /// "beforeTriangles" or "afterRank".
    /// </summary>
    private static void AddPerfSnapshot(Dictionary<string, string> data, string side,
        BridgePerfSnapshot? snapshot)
    {
        if (snapshot is null)
        {
            return;
        }

        // Rank is written whenever the snapshot exists; the counts below are written only when
        // present.
        data[$"{side}Rank"] = snapshot.Rank;
        if (snapshot.TextureMemoryMB is { } mb)
        {
            data[$"{side}TextureMemoryMB"] = mb.ToString("F1", CultureInfo.InvariantCulture);
        }

        AddStat(data, side, "Triangles", snapshot.Triangles);
        AddStat(data, side, "MaterialSlots", snapshot.MaterialSlots);
        AddStat(data, side, "SkinnedMeshes", snapshot.SkinnedMeshes);
        AddStat(data, side, "Meshes", snapshot.Meshes);
        AddStat(data, side, "Bones", snapshot.Bones);
        AddStat(data, side, "PhysBoneComponents", snapshot.PhysBoneComponents);
        AddStat(data, side, "PhysBoneTransforms", snapshot.PhysBoneTransforms);
        AddStat(data, side, "PhysBoneColliders", snapshot.PhysBoneColliders);
        AddStat(data, side, "PhysBoneCollisionChecks", snapshot.PhysBoneCollisionChecks);
        AddStat(data, side, "Contacts", snapshot.Contacts);
        AddStat(data, side, "Constraints", snapshot.Constraints);
        if (snapshot.Materials is { } materials)
        {
            AddStat(data, side, "MaterialDistinct", materials.Distinct);
            AddStat(data, side, "MaterialSpsMarkerSlots", materials.SpsMarkerSlots);
            AddStat(data, side, "MaterialParticleSlots", materials.ParticleSlots);
            AddStat(data, side, "MaterialParticleSystems", materials.ParticleSystems);
            AddStat(data, side, "MaterialTrailLineSlots", materials.TrailLineSlots);
        }

        if (snapshot.ContactComponents is { } contacts)
        {
            // Who holds the counted contact components.
            AddStat(data, side, "ContactAttributed", contacts.Attributed);
            AddStat(data, side, "ContactUnattributed", contacts.Unattributed);
            AddStat(data, side, "ContactLocalOnly", contacts.LocalOnly);
            if (contacts.Owners is { Count: > 0 } owners)
            {
                data[$"{side}ContactOwners"] = string.Join(",", owners.Select(o => $"{o.Path}={o.Counted.ToString(CultureInfo.InvariantCulture)}"));
            }
        }

        // The full stat table is encoded into one value, plus the stats that pin the rank, when
        // there are any.
        if (snapshot.Stats is { Count: > 0 } stats)
        {
            data[$"{side}Stats"] = PerfStatTable.Encode(stats);
            if (PerfStatTable.PinnedBy(snapshot) is { Count: > 0 } pinned)
            {
                data[$"{side}PinnedBy"] = string.Join(",", pinned.Select(s => s.Name));
            }
        }
    }

    /// <summary>
    /// Joins the prefix and name, e.g. side "before" and name "Bones" give key "beforeBones". Null
    /// adds no key.
    /// </summary>
    private static void AddStat(Dictionary<string, string> data, string side, string name, int? value)
    {
        if (value is { } present)
        {
            data[$"{side}{name}"] = present.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>A count only when the editor observed something — zeros stay unwritten.</summary>
    private static int? NonZero(int value) => value > 0 ? value : null;

    /// <summary>The prediction error, also when the measurement under-trimmed (negative miss).</summary>
    private static int? NonZeroMiss(int? miss) => miss is { } value and not 0 ? value : null;

    /// <summary>
    /// Null or empty token lists add no key.
    /// </summary>
    private static void AddTokens(Dictionary<string, string> data, string key, IReadOnlyList<string>? tokens)
    {
        if (tokens is { Count: > 0 })
        {
            data[key] = string.Join(",", tokens);
        }
    }

    /// <summary>
    /// One decimal, invariant culture: 65.26 s gives "65.3".
    /// </summary>
    private static string FormatSeconds(TimeSpan span) => span.TotalSeconds.ToString("F1", CultureInfo.InvariantCulture);

    /// <summary>
    /// Lowers only the first character: "Uploading" becomes "uploading".
    /// </summary>
    private static string CamelToken(string pascal)
        => char.ToLowerInvariant(pascal[0]) + pascal[1..];

    /// <summary>
    /// A details-only send needs the plan to allow it and the editor's scene to be saved; otherwise the
    /// upload falls back to a full one.
    /// </summary>
    private async Task ConfirmDetailsOnlyAsync(Guid projectId, CancellationToken cancellationToken)
    {
        // The same decision PlanUpload journals, made fresh in the running editor session.
        var decision = PlanUpload(projectId);
        if (!decision.DetailsOnly)
        {
            throw new DetailsFallbackException(decision.ReasonToken, decision.Changed);
        }

        BridgeSceneState state;
        try
        {
            // Any bridge failure reading the scene state falls back to a full upload rather than
            // failing the run.
            state = await _bridge.GetSceneStateAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            throw new DetailsFallbackException("sceneUnknown", Array.Empty<string>());
        }

        if (state.HasUnsavedChanges)
        {
            // Unsaved scene changes would not be in a details-only send, so the run falls back to
            // a full upload.
            throw new DetailsFallbackException("sceneDirty", Array.Empty<string>());
        }
    }

    /// <summary>
    /// Returns the off-at-rest value and keep paths for the request. With keeps: switch on and
    /// keeps understood gives (null, keeps); switch off gives (false, keeps), or (false, null) when
    /// not understood; switch on and not understood gives (false, null).
    /// </summary>
    private async Task<(bool? OffAtRest, IReadOnlyList<string>? Keeps)> OffAtRestSpecAsync(
        AvatarProject project, bool isMetaOnly, CancellationToken cancellationToken)
    {
        // The outfit protections the build keeps; without any, the project's own switch alone decides.
        var keepsPaths = OffAtRestKeepPaths(project, optimizing: !isMetaOnly && project.OptimizeOnUpload);
        // With no keeps, no hello is sent.
        if (keepsPaths.Count == 0)
        {
            // An enabled switch sends null and a disabled one sends false, the same convention as
            // the other pass switches.
            return project.OffAtRestOnUpload ? (null, null) : (false, null);
        }

        // The protections are sent only to a bridge whose protocol understands them.
        var keepsUnderstood = false;
        try
        {
            var hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
            // Uses the same minor threshold as the foreign-id guard to decide whether keep paths
            // can be sent.
            keepsUnderstood = hello.ProtocolMinor >= ForeignBlueprintGuardMinor;
        }
        catch (BridgeException)
        {
            // No answer is treated as a bridge without them.
        }

        if (!project.OffAtRestOnUpload)
        {
            // The pass is off either way; the paths go along only to a bridge that understands
            // them.
            return (false, keepsUnderstood ? keepsPaths : null);
        }

        // A bridge that cannot keep the protections gets off-at-rest switched off.
        return keepsUnderstood ? (null, keepsPaths) : (false, null);
    }

    /// <summary>
    /// The paths off-at-rest must keep: the outfit switch's when optimizing, none otherwise.
    /// </summary>
    public static IReadOnlyList<string> OffAtRestKeepPaths(AvatarProject project, bool optimizing)
        => optimizing ? Toggles.OutfitSwitch.KeepPaths(project) : Array.Empty<string>();

    /// <summary>
    /// Throws UnsyncedChanges naming every unsynced area, or TakeOverUpdatePending; areas are
    /// checked first.
    /// </summary>
    private static void RefuseUnsynced(AvatarProject project)
    {
        // Changes that were not applied to the Unity project yet would not be in the upload.
        var unsynced = UnsyncedAreas(project);
        if (unsynced.Count > 0)
        {
            throw new AvatarUploadException(AvatarUploadError.UnsyncedChanges,
                "unapplied changes: " + string.Join(", ", unsynced));
        }

        // Take-overs built by an older rule need one abilities sync before they can be uploaded.
        if (project.TakeOverResyncOwed)
        {
            throw new AvatarUploadException(AvatarUploadError.TakeOverUpdatePending,
                "the creator-switch take-overs were built by an older rule and need one abilities sync");
        }
    }

    /// <summary>Which content areas changed since their last apply.</summary>
    private static List<string> UnsyncedAreas(AvatarProject project)
    {
        // For example, edited abilities and a materials revision ahead of its synced revision give
        // "abilities, materials" in the refusal message.
        var unsynced = new List<string>();
        if (project.AbilitiesEdited)
        {
            unsynced.Add("abilities");
        }
        if (project.MaterialsRevision != project.MaterialsSyncedRevision)
        {
            unsynced.Add("materials");
        }
        if (project.BuiltInsRevision != project.BuiltInsSyncedRevision)
        {
            unsynced.Add("built-in parts");
        }
        if (project.BlendshapesRevision != project.BlendshapesSyncedRevision)
        {
            unsynced.Add("blendshapes");
        }
        if (project.PhysBonesRevision != project.PhysBonesSyncedRevision)
        {
            unsynced.Add("physics");
        }
        if (project.TransformsDirty)
        {
            unsynced.Add("transforms");
        }

        return unsynced;
    }

    /// <summary>
    /// Unknown or null reasons map to default, which for this nullable enum is null, so the caller
    /// rethrows the bridge exception as it is.
    /// </summary>
    private static AvatarUploadError? MapReason(string? reason) => reason switch
    {
        "notAttested" => AvatarUploadError.NotAttested,
        "notLoggedIn" => AvatarUploadError.NotLoggedIn,
        "noBuilder" => AvatarUploadError.PanelClosed,
        "buildRunning" => AvatarUploadError.AlreadyRunning,
        "testResidue" => AvatarUploadError.TestResidue,
        "thumbnailMissing" => AvatarUploadError.ThumbnailMissing,
        "noBlueprint" => AvatarUploadError.NeverUploaded,
        "foreignBlueprint" => AvatarUploadError.ForeignBlueprint,
        "noPipelineManager" => AvatarUploadError.ValidationFailed,
        "badReleaseStatus" => AvatarUploadError.Unknown,
        _ => default,
    };

    /// <summary>
    /// Unlisted or null codes map to Unknown. Several codes share one error, e.g. all three build
    /// codes give BuildFailed.
    /// </summary>
    private static AvatarUploadError MapStatusCode(string? code) => code switch
    {
        "validation" => AvatarUploadError.ValidationFailed,
        "ownership" => AvatarUploadError.NotOwner,
        "bundleExists" => AvatarUploadError.NothingChanged,
        "buildBlocked" or "buildFailed" or "sceneSaveFailed" => AvatarUploadError.BuildFailed,
        "autoFixFailed" => AvatarUploadError.AutoFixFailed,
        "uploadFailed" or "updateInfoFailed" or "updateImageFailed" => AvatarUploadError.UploadFailed,
        // Reserving the record or fetching it back failed — VRChat could not be reached.
        "reserveFailed" or "recordFetchFailed" => AvatarUploadError.ApiUnavailable,
        "consentFailed" => AvatarUploadError.ConsentFailed,
        "decimationFaulted" => AvatarUploadError.BuildFaulted,
        _ => AvatarUploadError.Unknown,
    };

    /// <summary>The foreign Gesture Manager paths a test-residue refusal names, one per line.</summary>
    private static string? ForeignGestureManagerDetail(BridgeException refusal)
        => TestResidueRefusal.ForeignGestureManagerPaths(refusal.Message)
            .Concat(TestResidueRefusal.ForeignGestureManagerPaths(refusal.Detail))
            .Distinct(StringComparer.Ordinal)
            .ToList() is { Count: > 0 } paths ? string.Join(Environment.NewLine, paths) : null;

    /// <summary>
    /// A missing pass reads "job" and a missing or empty piece adds no "on" part. Pass null, piece
    /// "Body" and message "m" give "job fault on 'Body': m".
    /// </summary>
    private static string FaultDetail(BridgeBuildFault fault)
    {
        var pass = fault.Pass ?? "job";
        var onPiece = fault.Piece is { Length: > 0 } piece ? $" on '{piece}'" : "";
        return $"{pass} fault{onPiece}: {fault.Message}";
    }

    /// <summary>
    /// Only "build", "updateImage" and "updateInfo" are recognised; any other stage, null included,
    /// reads as Preparing.
    /// </summary>
    private static AvatarUploadStage MapStage(string? stage) => stage switch
    {
        "build" => AvatarUploadStage.Building,
        "updateImage" or "updateInfo" => AvatarUploadStage.Uploading,
        _ => AvatarUploadStage.Preparing,
    };

    /// <summary>True for failures that are expected while Unity compiles or reloads an assembly.</summary>
    private static bool IsTransient(BridgeException e) =>
        e.Code <= BridgeErrorCode.VersionTooNew || e.Code == BridgeErrorCode.Reloading;
}
