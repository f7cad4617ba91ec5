/*
 * Gets a package import through to the editor and cleans up after it. Imports and reads that an
 * editor dialog blocks are waited out and then settled, resent or failed. A footprint recorded per
 * project and import path is kept. A lost import reply is checked against the editor's compile
 * state. A broken import is journaled and rolled back root by root, and the method waits for an
 * imported asset to appear. The methods share the bridge, the journal, the footprint map, the
 * pending-import store and the per-operation stage tracker; rollback always ends with a compile
 * probe when it removed something and a recheck was asked for.
 */
using System.Globalization;
using System.Collections.Concurrent;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>
    /// When the editor cannot take the import because a dialog is open, this
    /// waits for whoever is at the editor to answer it, then settles on the
    /// import that already started, sends it again when it never started, or
    /// hands the dialog's failure to the caller when no answer came.
    /// </summary>
    private async Task<BridgeImportResult> ImportThroughDialogAsync(
        string importPath, string? projectPath, ImportFootprint footprint, CancellationToken cancellationToken)
    {
        // Kept outside the catch so the wait can run after it and the same blocked failure can be
        // thrown unchanged when no answer comes.
        BridgeException held;
        try
        {
            return await _bridge.ImportPackageAsync(importPath, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException ex) when (ex.Code == BridgeErrorCode.DialogBlocked)
        {
            held = ex;
        }

        // Asked before the wait, so it reflects whether the editor was already importing while the
        // dialog held it.
        var helloSaid = await ImportActiveAsync(cancellationToken).ConfigureAwait(false);

        var waited = _time.GetTimestamp();
        var answered = await WaitForWindowAsync(held, cancellationToken).ConfigureAwait(false);

        // Disk evidence counts only when a project path is known. For example, activity null and
        // no project gives null, which still settles after an answer; only false from both sources
        // leads to a resend.
        var started = ImportStarted(helloSaid, projectPath is null ? null : footprint.AnyOnDisk(projectPath));
        // Answered with started false resends, answered with true or null settles, and anything
        // else fails.
        var then = answered == EditorDialogWait.Answered
            ? started == false ? "resend" : "settle"
            : "failed";
        _journal?.Record(JournalEventKind.Milestone, "ImportHeldByDialog", new Dictionary<string, string>
        {
            ["dialog"] = held.Dialog ?? "unknownDialog",
            ["answered"] = WaitWord(answered),
            ["importStarted"] = started?.ToString() ?? "unknown",
            ["then"] = then,
            ["ms"] = ElapsedMs(waited)
        });
        if (then == "failed")
            throw held;

        // A null result here stands for "settle": the import that already started is left to run,
        // and nothing is sent again.
        return then == "settle"
            ? null!
            : await ResendImportAsync(importPath, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Sends the import again after its dialog was answered. Each further
    /// dialog is settled before the next attempt; the third attempt that is
    /// still blocked, or a dialog that cannot be settled, fails to the caller.
    /// </summary>
    private async Task<BridgeImportResult> ResendImportAsync(
        string importPath, CancellationToken cancellationToken)
    {
        // The filter below stops matching once attempt reaches MaxResendAttempts, so a dialog
        // still blocking on that attempt escapes as is. For example, were it 3, attempts 1 and 2
        // settle their dialog and attempt 3 fails.
        for (var attempt = 1; ; attempt++)
        {
            BridgeException held;
            try
            {
                return await _bridge.ImportPackageAsync(importPath, cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException ex) when (ex.Code == BridgeErrorCode.DialogBlocked && attempt < MaxResendAttempts)
            {
                held = ex;
            }

            // Each dialog must be settled before the next attempt; a dialog that cannot be settled
            // ends the loop with its own failure.
            if (!await _editorHost.SettleDialogAsync(held, cancellationToken).ConfigureAwait(false))
                throw held;
        }
    }

    /// <summary>
    /// Is the editor importing right now? True when it is importing or busy,
    /// false when it reports itself ready, null when nobody can say.
    /// </summary>
    private async Task<bool?> ImportActiveAsync(CancellationToken cancellationToken)
    {
        var activity = await ReadImportActivityAsync(cancellationToken).ConfigureAwait(false);
        // Importing and Busy both count as active, because either one may mean the call was taken;
        // only a ready editor counts as not importing.
        return activity switch
        {
            ImportActivity.Idle => false,
            ImportActivity.Importing or ImportActivity.Busy => true,
            _ => null
        };
    }

    /// <summary>
    /// Did the editor accept the import's call? Either piece of evidence — the
    /// editor busy importing, or the import's files on disk — is enough to say
    /// yes. False only when both say nothing was started; null otherwise.
    /// </summary>
    internal static bool? ImportStarted(bool? editorBusy, bool? landedOnDisk)
    {
        // Either source saying yes wins. For example, (null, true) gives true, (false, null) gives
        // null, and (false, false) gives false.
        if (editorBusy == true || landedOnDisk == true)
            return true;
        return editorBusy == false && landedOnDisk == false ? false : null;
    }

    /// <summary>
    /// Runs a read that an editor dialog may block. While the read is under
    /// way, a blocking dialog is waited out for the bounded answer timeout
    /// and the read is tried again once the way is clear, instead of failing
    /// at once.
    /// </summary>
    private async Task<T> ReadThroughDialogAsync<T>(
        Func<Task<T>> read,
        bool reaskUnseen = true)
    {
        // When reasking is allowed and a wait scope is already current, no new one is begun, so
        // the outer scope's handler serves this read too; with reaskUnseen false, a scope of its
        // own is always begun.
        var windows = reaskUnseen && BridgeWindowWait.Current is not null
            ? null
            : BridgeWindowWait.Begin(
                (held, heldFor, first, token) =>
                    WaitOutWindowAsync(held, heldFor, first, reaskUnseen, token),
                LeaveWindowStage);
        try
        {
            return await read().ConfigureAwait(false);
        }
        finally
        {
            // Disposing ends the scope begun here; with a reused outer scope, windows is null and
            // nothing is disposed.
            windows?.Dispose();
        }
    }

    /// <summary>
    /// Handler run while a read is held by a dialog; true means the read should be tried again,
    /// false means the held failure stands.
    /// </summary>
    private async Task<bool> WaitOutWindowAsync(
        BridgeException held,
        TimeSpan heldFor,
        bool first,
        bool reaskUnseen,
        CancellationToken cancellationToken)
    {
        // The answer timeout covers the whole hold, not each call. For example, a 30 s timeout
        // after 12 s already held leaves 18 s; after 30 s or more it returns false at once.
        var remaining = _options.DialogAnswerTimeout - heldFor;
        if (remaining <= TimeSpan.Zero)
            return false;
        // No matching leave is made here; LeaveWindowStage is handed to BridgeWindowWait.Begin
        // next to this handler.
        _operationStages.Value?.EnterWindowWait();
        try
        {
            EditorDialogWait wait;
            // The budget token runs on the injected time provider, and linking it to the caller's
            // token lets either one end the wait.
            using (var limit = new CancellationTokenSource(remaining, _time))
            using (var linked = CancellationTokenSource.CreateLinkedTokenSource(
                       limit.Token, cancellationToken))
            {
                try
                {
                    wait = await _editorHost
                        .WaitForDialogAnswerAsync(held, linked.Token)
                        .ConfigureAwait(false);
                }
                catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
                {
                    // Our budget, not the caller's: the question has held for
                    // the bounded wait.
                    wait = EditorDialogWait.StillUp;
                }
            }

            // Only a silent wait is worth reasking, and only on the first
            // hold or where blocking dialogs are not surfaced.
            var reask = wait == EditorDialogWait.Unknown && reaskUnseen && (first || !_options.SurfaceBlockingDialogs);
            // Only the first call for a held edge journals it, so repeated calls for the same hold
            // add no rows.
            if (first)
            {
                // One line for the whole held edge, whatever came of it.
                RecordReadHeld(held, wait, reasked: reask);
            }

            if (reask)
            {
                await Task.Delay(_options.DialogReaskInterval, _time, cancellationToken).ConfigureAwait(false);
                // True sends the read again even though nobody was seen answering.
                return true;
            }
            // StillUp, and an Unknown that is not reasked, both leave the original failure in
            // place.
            return wait == EditorDialogWait.Answered;
        }
        // A wait that fails must leave the original failure alone.
        catch (Exception ex) when (!(ex is OperationCanceledException) || !cancellationToken.IsCancellationRequested)
        {
            // Any failure other than the caller's cancellation is journaled and turned into false;
            // the caller's cancellation propagates.
            _journal?.Record(JournalEventKind.Milestone, "ReadWindowWaitFailed", new Dictionary<string, string>
            {
                ["method"] = held.Method ?? "unknown",
                ["error"] = ex.GetType().Name
            });
            return false;
        }
    }

    private Task<bool> WaitOutWindowAsync(
        BridgeException held,
        TimeSpan heldFor,
        bool first,
        CancellationToken cancellationToken) =>
        WaitOutWindowAsync(held, heldFor, first, reaskUnseen: true, cancellationToken);

    /// <summary>
    /// Reads the same tracker as the other methods, through _operationStages.Value, at the moment
    /// it runs.
    /// </summary>
    private static void LeaveWindowStage() =>
        _operationStages.Value?.LeaveWindowWait();

    private void RecordReadHeld(BridgeException held, EditorDialogWait answered, bool reasked) =>
        _journal?.Record(JournalEventKind.Milestone, "ReadHeldByDialog", new Dictionary<string, string>
        {
            ["dialog"] = held.Dialog ?? "unknownDialog",
            ["method"] = held.Method ?? "unknown",
            ["answered"] = WaitWord(answered),
            ["reasked"] = reasked ? "true" : "false"
        });

    /// <summary>Waits, marked as a window wait, for the editor's dialog to be answered.</summary>
    private async Task<EditorDialogWait> WaitForWindowAsync(
        BridgeException held, CancellationToken cancellationToken)
    {
        // Captured once so the leave always goes to the tracker that was entered, even if Value
        // reads differently by the time the finally block runs.
        var tracker = _operationStages.Value;
        tracker?.EnterWindowWait();
        try
        {
            return await _editorHost
                .WaitForDialogAnswerAsync(held, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            tracker?.LeaveWindowWait();
        }
    }

    /// <summary>
    /// Journal form of a wait result; Unknown and any other value read as "unknown".
    /// </summary>
    private static string WaitWord(EditorDialogWait wait) => wait switch
    {
        EditorDialogWait.Answered => "true",
        EditorDialogWait.StillUp => "false",
        _ => "unknown"
    };

    // A wait's measured length, for its journal row.
    private string ElapsedMs(long started) =>
        ((long)_time.GetElapsedTime(started).TotalMilliseconds)
        .ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// An import with no recorded footprint for this project and path reads as
    /// ImportFootprint.Unknown rather than failing.
    /// </summary>
    internal ImportFootprint FootprintOf(AvatarProject project, string importPath) =>
        _footprints.TryGetValue(FootprintKey(project, importPath), out var footprint)
            ? footprint
            : ImportFootprint.Unknown;

    /// <summary>
    /// Projects without a Unity path are keyed by their Id in "N" format, 32 hex digits without
    /// hyphens, so a key looks like that Id followed by "|" and the import path.
    /// </summary>
    private static string FootprintKey(AvatarProject project, string importPath) =>
        (project.UnityProjectPath ?? project.Id.ToString("N")) + "|" + importPath;

    private void ForgetFootprints(AvatarProject project)
    {
        // Built the same way as the front of FootprintKey, so every footprint of this project, for
        // any import path, matches the prefix.
        var prefix = (project.UnityProjectPath ?? project.Id.ToString("N")) + "|";
        // Prefix matching ignores case, so keys whose project path differs only in letter case are
        // removed too.
        foreach (var key in _footprints.Keys.Where(k => k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
            _footprints.TryRemove(key, out _);
    }

    internal int FootprintCount => _footprints.Count;

    /// <summary>
    /// The import's reply was lost: if this package is still the pending
    /// import, ask whether the project's scripts compile now, and describe the
    /// compile failure when they do not.
    /// </summary>
    private async Task<WardrobeCompileFailure?> LostReplyCompileFailureAsync(
        AvatarProject project, string packagePath, string importPath, CancellationToken cancellationToken)
    {
        // A null store gives a null pending import and an early return, so the store is non-null
        // by the time Clear is called below.
        var pending = _pendingImports?.Read(project.Id);
        if (pending is null || !string.Equals(pending.PackagePath, packagePath, StringComparison.OrdinalIgnoreCase))
            return null;

        var (compileFailed, count) = await WaitForCompileToSettleAsync(cancellationToken).ConfigureAwait(false);
        _journal?.Record(JournalEventKind.Milestone, "ImportReplyLostChecked", new Dictionary<string, string>
        {
            ["compileFailed"] = compileFailed?.ToString() ?? "unknown"
        });
        // A clean compile means the lost reply did no harm, so the pending import is cleared.
        if (compileFailed == false)
        {
            _pendingImports.Clear(project.Id, packagePath);
            return null;
        }
        // An unknown compile state reports no failure and leaves the pending import in place.
        if (compileFailed is not true)
            return null;

        IReadOnlyList<BridgeCompileError> errors = [];
        IReadOnlyList<BridgeCompileError>? allNamed = null;
        try
        {
            // The ledger's total replaces the probe's count, only the first MaxNamedErrors errors
            // are named, and AllNamedErrors keeps the full list.
            var ledger = await _bridge.ListCompileErrorsAsync(cancellationToken).ConfigureAwait(false);
            errors = [.. ledger.Errors.Take(WardrobeCompileFailure.MaxNamedErrors)];
            count = ledger.CompileErrors;
            allNamed = ledger.Errors;
        }
        catch (BridgeException)
        {
            // The count from the settle probe stands.
        }

        var footprint = FootprintOf(project, importPath);
        // With no ledger and no probe count the total falls back to the named errors, which is 0
        // when the ledger read failed.
        return new WardrobeCompileFailure(packagePath, errors, count ?? errors.Count, footprint.Created)
        {
            KeptEntries = footprint.Kept,
            AllNamedErrors = allNamed
        };
    }

    private static IReadOnlyList<(string, string)> ImportedPairsOf(string importPath)
    {
        try
        {
            // An unreadable, malformed or inaccessible package yields no entries rather than an
            // exception.
            return UnityPackageStripper.ReadEntryPaths(importPath, default);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>
    /// Journals a broken import's compile errors, rolls back what it added
    /// (unless told to keep it) and fails the operation.
    /// </summary>
    private async Task FailBrokenImportAsync(
        AvatarProject project,
        WardrobeCompileFailure? failure,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken,
        bool rollBack = true)
    {
        // A null failure is a no-op; otherwise this method always ends by throwing.
        if (failure is null)
            return;

        // Footprints are dropped before rollback, so later lookups for this project read as
        // Unknown.
        ForgetFootprints(project);
        // Copied into every journal row so each row carries the totals and roots.
        var common = new Dictionary<string, string>
        {
            ["errors"] = failure.ErrorCount.ToString(CultureInfo.InvariantCulture),
            ["roots"] = string.Join(";", failure.Roots),
            ["importedRoots"] = string.Join(";", failure.ImportedRoots)
        };
        // With no named errors, one row carries the summary instead, so the journal always has at
        // least one failure row.
        if (failure.Errors.Count == 0)
        {
            _journal?.Record(JournalEventKind.Milestone, "ImportCompileFailed", new Dictionary<string, string>(common)
            {
                ["file"] = string.Empty,
                ["code"] = string.Empty,
                ["message"] = failure.Summary
            });
        }
        foreach (var error in failure.Errors)
        {
            _journal?.Record(JournalEventKind.Milestone, "ImportCompileFailed", new Dictionary<string, string>(common)
            {
                ["file"] = error.File,
                ["line"] = error.Line.ToString(CultureInfo.InvariantCulture),
                ["code"] = error.Code ?? string.Empty,
                ["message"] = error.Message,
                ["assembly"] = error.Assembly
            });
        }

        // Files that replaced existing ones are not removed; the pending import is cleared and the
        // failure is marked as keeping them.
        if (!rollBack)
        {
            _pendingImports?.Clear(project.Id, failure.PackagePath);
            throw new WardrobeException(
                WardrobeError.ImportCompileFailed,
                $"'{Path.GetFileName(failure.PackagePath)}' imported but the project's scripts no longer compile: {failure.Summary}; its files replaced ones already in the project, so they stay")
            {
                CompileFailure = failure with { KeptExistingFiles = true }
            };
        }

        progress?.Report(WardrobeStage.RollingBackImport);
        var rollback = await RollbackImportAsync(
                project.UnityProjectPath!, failure.ImportedEntries, RollbackCauseCompile, cancellationToken,
                recheck: true, kept: failure.KeptEntries)
            .ConfigureAwait(false);
        // A rollback that could not remove some root leaves the import pending.
        if (rollback.FailedRoots.Count == 0)
            _pendingImports?.Clear(project.Id, failure.PackagePath);

        throw new WardrobeException(
            WardrobeError.ImportCompileFailed,
            $"'{Path.GetFileName(failure.PackagePath)}' imported but the project's scripts no longer compile: {failure.Summary}; rolled back {rollback.RemovedRoots.Count} root(s), healed: {rollback.Healed}")
        {
            CompileFailure = failure with { Rollback = rollback }
        };
    }

    /// <summary>
    /// A whole root may go only when it is an embedded package the import
    /// created entirely, holding nothing else, and no pinned package owns it.
    /// </summary>
    internal static bool MayRemoveWholeRoot(string projectPath, string root, IReadOnlyList<string> importedEntries) =>
        ProjectRoots.IsEmbeddedPackageRoot(root)
        && ImportFootprint.CreatedWholeRoot(importedEntries, root)
        && ImportFootprint.HoldsOnlyCreated(projectPath, root, importedEntries)
        && PinnedPackages.IdOfRoot(root, projectPath) is null;

    private async Task<WardrobeRollbackResult> RollbackImportAsync(
        string projectPath,
        IReadOnlyList<string> importedEntries,
        string cause,
        CancellationToken cancellationToken,
        bool recheck = true,
        int? kept = null)
    {
        // Entries are grouped by owning root, ignoring case, so each root is handled once however
        // many entries it holds.
        IReadOnlyList<string> roots =
            [.. importedEntries.Select(ProjectRoots.OwningRoot).Distinct(StringComparer.OrdinalIgnoreCase)];
        var started = new Dictionary<string, string>
        {
            ["cause"] = cause,
            ["roots"] = string.Join(";", roots),
            ["entries"] = importedEntries.Count.ToString(CultureInfo.InvariantCulture)
        };
        if (kept is int keptCount)
            started["kept"] = keptCount.ToString(CultureInfo.InvariantCulture);
        _journal?.Record(JournalEventKind.Action, "ImportRollbackStarted", started);

        var removed = new List<string>();
        var failed = new List<string>();
        foreach (var root in roots)
        {
            try
            {
                // A root the import wholly created goes at once; otherwise only this import's
                // entries under that root are removed.
                var gone = MayRemoveWholeRoot(projectPath, root, importedEntries)
                    ? ProjectRootRemoval.RemoveRoot(projectPath, root)
                    : ProjectRootRemoval.RemoveEntries(projectPath, importedEntries.Where(entry =>
                        string.Equals(ProjectRoots.OwningRoot(entry), root, StringComparison.OrdinalIgnoreCase)));
                // A root whose removal deleted nothing, and threw nothing, ends up in neither
                // list.
                if (gone.Count > 0)
                {
                    removed.Add(root);
                    _journal?.Record(JournalEventKind.Action, "ImportRootRemoved", new Dictionary<string, string>
                    {
                        ["root"] = root
                    });
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
            {
                failed.Add(root);
                _journal?.Record(JournalEventKind.Action, "ImportRootRemoveFailed", new Dictionary<string, string>
                {
                    ["root"] = root,
                    ["error"] = ex.GetType().Name
                });
            }
        }

        // The ledger forgets these entries only when every root was handled without an error.
        if (failed.Count == 0)
            ImportLedger.Forget(projectPath, importedEntries);

        bool? compileFailed = null;
        int? compileErrors = null;
        // The compile state is rechecked only when something was removed and a recheck was asked
        // for; otherwise both results stay null.
        if (removed.Count > 0 && recheck)
        {
            try
            {
                await _bridge.RefreshAssetsAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.Unreachable
                                                 or BridgeErrorCode.TimedOut
                                                 or BridgeErrorCode.ConnectionLost
                                                 or BridgeErrorCode.Reloading)
            {
                // The compile probe below still reports what it can.
            }
            (compileFailed, compileErrors) = await WaitForCompileToSettleAsync(cancellationToken).ConfigureAwait(false);
        }

        var result = new WardrobeRollbackResult(removed, failed, compileFailed, compileErrors);
        _journal?.Record(JournalEventKind.Milestone, "ImportRolledBack", new Dictionary<string, string>
        {
            ["removed"] = string.Join(";", removed),
            ["failed"] = string.Join(";", failed),
            ["compileFailed"] = compileFailed?.ToString() ?? string.Empty,
            ["compileErrors"] = compileErrors?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
            ["healed"] = result.Healed.ToString()
        });
        return result;
    }

    /// <summary>
    /// Asks the editor until its compile state is known: a clean compile
    /// answers at once, a failed one is asked again until the settle timeout.
    /// </summary>
    private async Task<(bool? CompileFailed, int? CompileErrors)> WaitForCompileToSettleAsync(
        CancellationToken cancellationToken)
    {
        // The deadline applies only while compiles keep failing or the bridge fails; a clean or
        // unknown answer returns at once.
        var deadline = _time.GetUtcNow() + _options.CompileSettleTimeout;
        (bool? CompileFailed, int? CompileErrors) last = (null, null);
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
                // An editor that cannot say returns the last known state, which may be a failure
                // seen on an earlier pass.
                if (hello.CompileFailed is not bool compileFailed)
                    return last;
                last = (compileFailed, hello.CompileErrors);
                if (!compileFailed)
                    return last;
            }
            catch (BridgeException)
            {
                // Asked again below until the deadline.
            }

            if (_time.GetUtcNow() >= deadline)
                return last;
            await Task.Delay(ImportProbeInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Waits for an imported asset to appear in the project, failing when the
    /// editor goes silent too long, when a completed import leaves nothing
    /// behind after a refresh, or when the landing timeout runs out.
    /// </summary>
    private async Task WaitForImportedAssetAsync(
        string assetPath,
        string packagePath,
        ImportVerdict verdict,
        CancellationToken cancellationToken,
        Func<bool>? landedOnDisk = null)
    {
        // Three limits apply: the overall landing deadline, the silence tolerance since the last
        // sign of life, and the grace after a completed import.
        var deadline = _time.GetUtcNow() + _options.ImportLandingTimeout;
        var lastAliveSignal = _time.GetUtcNow();
        var completed = verdict == ImportVerdict.Completed;
        DateTimeOffset? graceEnds = null;
        long graceStarted = 0;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The caller's disk check comes first, so a file already on disk ends the wait without
            // asking the editor.
            if (landedOnDisk?.Invoke() ?? false)
            {
                JournalLandingChecked(graceEnds.HasValue, "landed", graceStarted);
                return;
            }

            var probe = await ProbeImportLandingAsync(assetPath, cancellationToken).ConfigureAwait(false);
            switch (probe)
            {
                case LandingProbe.Landed:
                    JournalLandingChecked(graceEnds.HasValue, "landed", graceStarted);
                    return;
                case LandingProbe.Absent:
                // An absent asset still proves the editor answers, so it resets the silence clock
                // like EditorAlive.
                case LandingProbe.EditorAlive:
                    lastAliveSignal = _time.GetUtcNow();
                    break;
                case LandingProbe.Unreachable:
                    // Only a run of unreachable probes as long as ImportSilenceTolerance fails; a
                    // single one just waits for the next probe.
                    if (_time.GetUtcNow() - lastAliveSignal >= _options.ImportSilenceTolerance)
                        throw new WardrobeException(
                            WardrobeError.EditorUnreachable,
                            $"the editor stopped answering for {_options.ImportSilenceTolerance.TotalMinutes:0} minutes while importing '{packagePath}' — it may have crashed");
                    break;
            }

            // Grace applies only while the verdict is still Completed and the asset is absent.
            if (completed && probe == LandingProbe.Absent)
            {
                // The first absence refreshes assets and starts the grace, then probes again at
                // once, skipping the deadline check and delay.
                if (graceEnds is null)
                {
                    graceStarted = _time.GetTimestamp();
                    await RefreshForLandingAsync(cancellationToken).ConfigureAwait(false);
                    graceEnds = _time.GetUtcNow() + _options.ImportCompletedGrace;
                    continue;
                }

                var activity = await ReadImportActivityAsync(cancellationToken).ConfigureAwait(false);
                switch (activity)
                {
                    // An editor ready with the asset still missing fails at once, without waiting
                    // out the grace.
                    case ImportActivity.Idle:
                        throw LandingMissing(assetPath, packagePath, "idle", graceStarted);
                    case ImportActivity.Importing:
                        // The editor is still importing, so Completed no longer holds and the
                        // grace logic stays off for the rest of the wait.
                        completed = false;
                        JournalLandingChecked(true, "stillImporting", graceStarted);
                        break;
                    default:
                        // A busy or unknown editor is given until the grace ends.
                        if (_time.GetUtcNow() >= graceEnds)
                            throw LandingMissing(assetPath, packagePath, "graceEnded", graceStarted);
                        break;
                }
            }

            // This deadline holds even during grace, so ImportTimedOut can end the wait before the
            // grace runs out.
            if (_time.GetUtcNow() >= deadline)
                throw new WardrobeException(
                    WardrobeError.ImportTimedOut,
                    $"'{assetPath}' never appeared after importing '{packagePath}'");
            await Task.Delay(ImportProbeInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    private async Task RefreshForLandingAsync(CancellationToken cancellationToken)
    {
        try
        {
            await _bridge.RefreshAssetsAndWaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            // The landing probe decides; a failed refresh changes nothing.
        }
    }

    private async Task<ImportActivity> ReadImportActivityAsync(CancellationToken cancellationToken)
    {
        try
        {
            var hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
            // A running import timer wins over the editor state; any state other than "ready"
            // counts as Busy.
            return hello.MsSinceImportStarted is not null
                ? ImportActivity.Importing
                : hello.EditorState == "ready"
                    ? ImportActivity.Idle
                    : ImportActivity.Busy;
        }
        catch (BridgeException)
        {
            // A bridge failure means the activity cannot be told, not that the editor is idle.
            return ImportActivity.Unknown;
        }
    }

    /// <summary>
    /// Journals the miss and returns the exception, leaving the caller to throw it.
    /// </summary>
    private WardrobeException LandingMissing(string assetPath, string packagePath, string why, long graceStarted)
    {
        JournalLandingChecked(true, "missing", graceStarted, why);
        return new WardrobeException(
            WardrobeError.ImportLandingMissing,
            $"Unity reported '{Path.GetFileName(packagePath)}' imported, but '{assetPath}' is not in the project after a refresh ({why})");
    }

    private void JournalLandingChecked(bool waited, string result, long graceStarted, string? why = null)
    {
        // No row is written unless the grace started; ms is measured from that start.
        if (!waited)
            return;
        var details = new Dictionary<string, string>
        {
            ["result"] = result,
            ["ms"] = ElapsedMs(graceStarted)
        };
        if (why is not null)
            details["why"] = why;
        _journal?.Record(JournalEventKind.Milestone, "ImportLandingChecked", details);
    }
}
