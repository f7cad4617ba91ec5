using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Import;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Wardrobe;

/// <summary>Implements the wardrobe flow against a <see cref="IUnityBridgeClient"/>.</summary>
public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>How often apply probes the bridge for the editor coming back.</summary>
    private static readonly TimeSpan ImportProbeInterval = TimeSpan.FromSeconds(1);

    /// <summary>Bounds how long instance cleanup waits for the bridge, so an unattended delete does not hang
    /// when the editor never comes back.</summary>
    private static readonly TimeSpan CleanupBridgeDeadline = TimeSpan.FromMinutes(2);

    /// <summary>
    /// Where stripped package copies are cached: the stripper's default cache directory.
    /// </summary>
    private static readonly string StrippedPackageCacheDirectory = UnityPackageStripper.DefaultCacheDirectory;

    /// <summary>
    /// The stage tracker of the operation in flight. Async-local, so each awaited operation sees its own.
    /// </summary>
    private static readonly AsyncLocal<StageTracker?> _operationStages = new();

    private async Task<bool> ProbeAssetExistsAsync(
        string assetPath, CancellationToken cancellationToken)
    {
        // Codes at or below Refused, plus Timeout and Reloading, all read as absent, so a caller
        // cannot tell an editor that is down from an asset that is missing.
        try
        {
            // Back through the dialog: the window wait calls this while a reload is still under way.
            return await ReadThroughDialogAsync(() => _bridge.AssetExistsAsync(assetPath, cancellationToken), true).ConfigureAwait(false);
        }
        catch (BridgeException exception) when (
            exception.Code <= BridgeErrorCode.Refused || exception.Code is BridgeErrorCode.Timeout or BridgeErrorCode.Reloading)
        {
            // Not answering yet: read as absent.
            return false;
        }
    }

    /// <summary>
    /// Whether the editor has come back and whether the landing asset is there. Stricter than
    /// <see cref="ProbeAssetExistsAsync"/>: a timeout or a reload is <see cref="LandingProbe.EditorAlive"/>
    /// and the import poll keeps going; only a connection that will not open is
    /// <see cref="LandingProbe.Unreachable"/>.
    /// </summary>
    private async Task<LandingProbe> ProbeImportLandingAsync(
        string assetPath, CancellationToken cancellationToken)
    {
        try
        {
            // Unlike the lenient probe, Timeout and Reloading are kept apart from refused
            // connections here, so a slow editor keeps the import poll alive instead of reading as
            // a missing asset.
            var present = await ReadThroughDialogAsync(() => _bridge.AssetExistsAsync(assetPath, cancellationToken), false).ConfigureAwait(false);
            // Present means the import has landed; absent with a live editor means the old state
            // is still showing.
            return present ? LandingProbe.Landed : LandingProbe.Absent;
        }
        catch (BridgeException exception) when (exception.Code is BridgeErrorCode.Timeout or BridgeErrorCode.Reloading)
        {
            // Retryable while the editor is plainly connected; the import loop keeps polling.
            return LandingProbe.EditorAlive;
        }
        catch (BridgeException exception) when (exception.Code <= BridgeErrorCode.Refused)
        {
            // Only codes at or below Refused end up here: the connection itself would not open.
            return LandingProbe.Unreachable;
        }
    }

    /// <summary>
    /// Deletes an instance wear placed in the editor. Waits for the bridge first, then deletes the instance
    /// under the base instance when the project knows one, else by name. A failed delete is recorded to the
    /// session journal and not rethrown.
    /// </summary>
    private async Task TryDeleteInstanceAsync(
        AvatarProject project, string instanceName)
    {
        try
        {
            // Bounded, so an unattended cleanup gives up and is journaled rather than waiting
            // forever on an editor that never returns.
            await _bridge.WaitForBridgeAsync(CleanupBridgeDeadline).ConfigureAwait(false);

            var basePrefabName = project.BaseInstanceName;
            // A null or empty base instance name both fall through to the unscoped delete by name.
            if (basePrefabName is { Length: > 0 })
            {
                // The name is escaped as one path segment, so a name containing path separators
                // still addresses a single object under the base instance.
                await _bridge.DeleteObjectAtPathAsync(
                    basePrefabName, ScenePathSegments.Escape(instanceName)).ConfigureAwait(false);
                return;
            }

            await _bridge.DeleteObjectAsync(instanceName).ConfigureAwait(false);
        }
        catch (BridgeException exception)
        {
            // Only bridge failures are caught and journaled; any other exception still propagates.
            // With no journal the failure passes silently.
            _journal?.Record(JournalEventKind.Milestone, "InstanceCleanupFailed", new Dictionary<string, string>
            {
                ["error"] = exception.Code.ToString(),
                ["scoped"] = project.BaseInstanceName is { Length: > 0 } ? "true" : "false"
            });
        }
    }

    /// <summary>
    /// One write into the persisted project: committed quietly without a history step, else committed as
    /// that step.
    ///
    /// <para>Committed through <see cref="_committer"/>.</para>
    /// </summary>
    private void Touch(AvatarProject project, HistoryStep? step = null)
    {
        // A null step commits without adding a history step, so undo does not see this write.
        if (step is null)
        {
            _committer.CommitQuietly(project);
            return;
        }
        _committer.Commit(project, step);
    }

    /// <summary>
    /// Runs an operation inside the bridge window wait. When it fails for a reason other than cancellation
    /// or a compile-culprit consent refusal, records a milestone with the operation, its last stage and the
    /// error to the session journal, then rethrows. No-op on the journal without one.
    /// </summary>
    private async Task<T> JournalingFailuresAsync<T>(
        string eventName, string operation, StageTracker stages, Func<Task<T>> body)
    {
        try
        {
            // Set before the window opens so the body and everything it awaits read this tracker.
            // An async-local value set inside this async method flows into callees but does not
            // leak back to the caller.
            _operationStages.Value = stages;
            // The window is disposed when the try block exits, so by the time the catch records a
            // failure the window wait has already ended.
            using var window = BridgeWindowWait.Begin(
                new BridgeWindowWait.Policy(WaitOutWindowAsync),
                LeaveWindowStage);
            return await OperationMetaIndex.RunAsync(body).ConfigureAwait(false);
        }
        catch (Exception exception) when (
            !BridgeException.IsCancellation(exception) && !IsCompileCulpritRefusal(exception))
        {
            // A compile-culprit refusal is a consent prompt and writes no failure milestone.
            _journal?.Record(JournalEventKind.Milestone, eventName, JournalError.WithBridgeCall(JournalError.WithReason(new Dictionary<string, string>
            {
                ["op"] = operation,
                ["stage"] = stages.LastStage?.ToString() ?? "None",
                ["error"] = exception is WardrobeException typed
                    ? typed.Error.ToString()
                    : (exception is BridgeException bridgeException ? bridgeException.JournalCode : exception.GetType().Name)
            }, exception), exception));
            // A bare rethrow keeps the original stack; the journal entry only adds a record and
            // never swallows the failure.
            throw;
        }
    }

    /// <summary>
    /// Adapts a body with no result to the generic overload so both share the same journaling and
    /// window handling.
    /// </summary>
    private Task<bool> JournalingFailuresAsync(
        string eventName, string operation, StageTracker stages, Func<Task> body) =>
        JournalingFailuresAsync(eventName, operation, stages, async () =>
        {
            await body().ConfigureAwait(false);
            // The value carries no meaning. A failure rethrows, so callers only ever receive true.
            return true;
        });

    /// <summary>
    /// How wear fitted an outfit: the milestone to journal, the path taken, its data, and what the fit
    /// produced.
    /// </summary>
    private sealed record WearFitting(
        string Milestone,
        WearFittingPath Path,
        IReadOnlyDictionary<string, string> Data,
        OutfitAttachment? Claim = null,
        string? AutoLinkedHumanBone = null,
        BridgeSetupOutfitResult? SetupOutfit = null);

    /// <summary>
    /// What wear resolved before it asks the bridge to change anything.
    /// </summary>
    private sealed record ApplyPlan(
        string PrefabPath,
        SceneSource? Scene,
        string? PackageRelativePath,
        string? PackageAbsolutePath,
        IReadOnlyList<string> StripRoots,
        IReadOnlyList<EmbeddedPackageDecision> EmbeddedPackages,
        IReadOnlyList<CompanionImport> Companions,
        PayloadPackagePlan Packages,
        bool MayNeedPoiyomiUpgrade,
        string? ImportedCopy = null,
        bool ForceImport = false,
        bool Imported = false,
        PackageImport? ForceRecord = null)
    {
        /// <summary>
        /// The asset probed to find the editor again after a reload: the scene when there is one, else the
        /// prefab.
        /// </summary>
        public string LandingAssetPath => Scene?.ScenePath ?? PrefabPath;
    }

    /// <summary>
    /// The scene an install lands on, when the avatar's detection root is a <c>.unity</c>
    /// placement.
    /// </summary>
    private sealed partial record SceneSource(
        string ScenePath,
        string Root,
        string RootSource,
        Guid AssetId,
        int DetectionRoots);
}
