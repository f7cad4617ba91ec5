/*
 * Imports a package into a Unity project through the bridge and, after a compile failure, can roll
 * back an editor tool that a judge picks out. ImportCopyAsync may first move the import to a
 * guarded landing path. It then measures and stores the entries the import creates and writes a
 * pending-import record before asking the bridge to import. It maps the reply to a verdict and,
 * when compiling fails, to a WardrobeCompileFailure. TryRollBackUnlistedEditorToolAsync takes that
 * failure, rolls back the judged entries, clears the pending record and trims the stored
 * footprint. RemoveProbeAsync retries deleting a preview object from the scene.
 */
using System.CodeDom.Compiler;
using System.Collections.Concurrent;
using System.Globalization;
using System.Runtime.CompilerServices;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Upload;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    private async Task<ImportOutcome> ImportCopyAsync(
        AvatarProject project,
        string packagePath,
        string importPath,
        ImportGuarding guard,
        CancellationToken cancellationToken)
    {
        string? relocatedPath = null;

        if (guard.Automatic && project.UnityProjectPath is { } projectPath)
        {
            // The guard returns the landing path or null. Null ends the import as Nothing before
            // any footprint, pending record or bridge call.
            var landing = await GuardAsync(projectPath, importPath, guard.Landing, cancellationToken)
                .ConfigureAwait(false);
            if (landing is null)
            {
                return ImportOutcome.Nothing;
            }

            // relocatedPath is set only when the landing differs from the requested path, and
            // importPath is replaced so every later step works on the landing.
            relocatedPath = importPath == landing ? null : landing;
            importPath = landing;
        }

        var customPaths = ImportedPairsOf(importPath);
        var createdPaths = customPaths.Select(entry => entry.Item2).ToList();

        var footprint = project.UnityProjectPath is not null
            ? ImportFootprint.Measure(project.UnityProjectPath, createdPaths)
            : ImportFootprint.Unknown;
        ForgetFootprints(project);
        // Stored under the same key that TryRollBackUnlistedEditorToolAsync reads through
        // FootprintOf and rewrites after a healed rollback.
        _footprints[FootprintKey(project, importPath)] = footprint;
        _journal?.Record(JournalEventKind.Action, "ImportFootprint", new Dictionary<string, string>
        {
            ["created"] = footprint.Created.Count.ToString(CultureInfo.InvariantCulture),
            ["kept"] = footprint.Kept.ToString(CultureInfo.InvariantCulture)
        });

        var packageAssetId = CompileCulpritFinder.AssetForPackage(_assets, packagePath)?.Id;

        // Written before the bridge call and cleared only on the clean-compile path below or after
        // a healed rollback, so a lost reply or an unhealed compile failure leaves the record in
        // place.
        _pendingImports?.Write(new PendingImport(
            project.Id, packagePath, footprint.Created,
            _time.GetUtcNow(), packageAssetId));

        if (project.UnityProjectPath is { } stagingPath)
        {
            ImportLedger.Record(stagingPath, packagePath, packageAssetId, footprint.Created, createdPaths);
        }

        if (project.UnityProjectPath is { } metaPath)
        {
            OperationMetaIndex.Record(metaPath, customPaths);
        }

        var startedAt = _time.GetTimestamp();
        BridgeImportResult? response;
        try
        {
            response = await ImportThroughDialogAsync(importPath, project.UnityProjectPath, footprint, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (BridgeException exception) when (exception.Code is BridgeErrorCode.Timeout or BridgeErrorCode.Reloading)
        {
            _journal?.Record(JournalEventKind.Milestone, "ImportReplied", new Dictionary<string, string>
            {
                ["import"] = "lost",
                ["code"] = exception.JournalCode,
                ["ms"] = ElapsedMs(startedAt)
            });
            return new ImportOutcome(null, importPath, relocatedPath, ImportVerdict.Lost, null);
        }

        // A null reply is journaled with the dialog-blocked code and is also treated as Lost.
        if (response is null)
        {
            _journal?.Record(JournalEventKind.Milestone, "ImportReplied", new Dictionary<string, string>
            {
                ["import"] = "lost",
                ["code"] = BridgeException.JournalCodeOf(BridgeErrorCode.DialogBlocked),
                ["ms"] = ElapsedMs(startedAt)
            });
            return new ImportOutcome(null, importPath, relocatedPath, ImportVerdict.Lost, null);
        }

        // Desconhecido carrega o valor que veio, para que um formato novo do protocolo apareça
        // no registro e no app, em vez de parecer o import que nunca respondeu.
        var verdict = response.Import switch
        {
            "completed" => ImportVerdict.Completed,
            "failed" => ImportVerdict.Failed,
            "cancelled" => ImportVerdict.Cancelled,
            _ => ImportVerdict.Unknown
        };

        _journal?.Record(JournalEventKind.Milestone, "ImportReplied", new Dictionary<string, string>
        {
            ["import"] = response.Import ?? "none",
            ["compiled"] = response.Compiled.ToString(),
            ["compileFailed"] = response.CompileFailed?.ToString() ?? "unknown",
            ["ms"] = ElapsedMs(startedAt)
        });

        // Blank error text becomes null. Longer text is cut to MaxFailureTextLength characters and
        // gets '...', so a cut message is exactly three characters longer than that limit.
        var importError = string.IsNullOrWhiteSpace(response.ImportError)
            ? null
            : response.ImportError.Trim();
        if (importError is not null && importError.Length > MaxFailureTextLength)
        {
            importError = importError[..MaxFailureTextLength] + "...";
        }

        // Only an explicit true takes the failure path, so a null, unknown CompileFailed is
        // handled like a clean compile.
        if (response.CompileFailed != true)
        {
            _pendingImports?.Clear(project.Id, packagePath);

            return new ImportOutcome(null, importPath, relocatedPath, verdict, importError);
        }

        // Only the first MaxNamedErrors errors are kept as named errors. The count falls back to
        // the number of received errors when the reply carries no CompileErrors total.
        var failure = new WardrobeCompileFailure(
            packagePath,
            [.. response.Errors.Take(WardrobeCompileFailure.MaxNamedErrors)],
            response.CompileErrors ?? response.Errors.Count,
            footprint.Created)
        {
            KeptEntries = footprint.Kept,

            // Inteiras, não o recorte: coletar os culpados não pode depender de a mensagem ter vindo cortada do Unity.
            AllNamedErrors = response.CompileErrors is null ? null : response.Errors
        };
        return new ImportOutcome(failure, importPath, relocatedPath, verdict, importError);
    }

    public async Task<bool> TryRollBackUnlistedEditorToolAsync(
        AvatarProject project,
        string packagePath,
        string importPath,
        WardrobeCompileFailure failure,
        string? landing,
        CancellationToken cancellationToken)
    {
        string? projectPath = project.UnityProjectPath;

        EditorToolVerdict verdict;
        try
        {
            // AllNamedErrors is null when the reply had no CompileErrors total; the rollback then
            // declines as 'unnamed' without running the judge.
            var names = failure.AllNamedErrors;
            // The judge runs on the thread pool, and the token only keeps it from starting.
            // Cancellation is the one exception that escapes the catch below; any other failure
            // declines as 'unreadable'.
            verdict = names is null
                ? new EditorToolVerdict(null, "unnamed")
                : await Task.Run(() => EditorToolJudge(projectPath!, names, failure.ErrorCount, failure.ImportedEntries, landing), cancellationToken).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            _journal?.Record(JournalEventKind.Action, "EditorToolRuleFailed",
                new Dictionary<string, string> { ["error"] = exception.GetType().Name });
            verdict = new EditorToolVerdict(null, "unreadable");
        }

        // When no tool is named, the decline reason is journaled and nothing is rolled back.
        if (verdict.Tool is not { } probeFailure)
        {
            _journal?.Record(JournalEventKind.Action, "EditorToolKept",
            new Dictionary<string, string>
            {
                ["reason"] = verdict.Declined!,
                ["errors"] = failure.ErrorCount.ToString(CultureInfo.InvariantCulture)
            });
            return false;
        }

        var heal = await RollbackImportAsync(projectPath, probeFailure.Entries,
            RollbackCauseEditorTool, cancellationToken).ConfigureAwait(false);

        _journal?.Record(JournalEventKind.Milestone, "EditorToolLeftOut",
            new Dictionary<string, string>
            {
                [RollbackCauseCulprit] = RollbackCauseEditorTool,
                ["folder"] = probeFailure.FolderHash,
                ["via"] = probeFailure.Via,
                ["errors"] = failure.ErrorCount.ToString(CultureInfo.InvariantCulture),
                ["entries"] = probeFailure.Entries.Count.ToString(CultureInfo.InvariantCulture),
                ["healed"] = heal.Healed.ToString()
            });

        // An unhealed rollback leaves both the pending-import record and the stored footprint
        // untouched.
        if (!heal.Healed)
        {
            return false;
        }

        _pendingImports?.Clear(project.Id, packagePath);

        var footprint = FootprintOf(project, importPath);
        // Rolled-back entries are removed from Created with a case-insensitive match. For example,
        // Created {A, B, C} with rolled-back entries {b} leaves {A, C}.
        var gone = probeFailure.Entries.ToHashSet(StringComparer.OrdinalIgnoreCase);
        _footprints[FootprintKey(project, importPath)] = footprint with
        {
            Created = [.. footprint.Created.Where(created => !gone.Contains(created))]
        };

        // Uses the matched asset's name, or else the package file name without extension:
        // 'Tools.unitypackage' gives 'Tools'.
        var packageName = CompileCulpritFinder.AssetForPackage(_assets, packagePath)?.Name
            ?? Path.GetFileNameWithoutExtension(packagePath);
        PostApplyNotices.Report(new EditorToolNotice(project.Id, probeFailure.Name, packageName));

        return true;
    }

    private enum ImportActivity
    {
        Idle,
        Importing,
        Busy,
        Unknown
    }

    /// <summary>
    /// Nothing marks an import the guard refused. Lost marks one that timed out, hit a reload or
    /// got no reply. Unknown covers an import status the switch does not recognise.
    /// </summary>
    private enum ImportVerdict
    {
        Nothing,
        Lost,
        Unknown,
        Completed,
        Failed,
        Cancelled
    }

    private enum LandingProbe
    {
        Landed,
        Absent,
        EditorAlive,
        Unreachable
    }

    private async Task RemoveProbeAsync(string probe)
    {
        BridgeException? last = null;
        // A BridgeException from either the wait or the delete counts as a failed attempt; any
        // other exception ends the loop at once.
        for (var attempt = 0; attempt < ProbeDeleteAttempts; attempt++)
        {
            try
            {
                // CancellationToken.None keeps the cleanup going even when the surrounding
                // operation was cancelled.
                await _bridge.WaitForBridgeAsync(CleanupBridgeDeadline, CancellationToken.None)
                    .ConfigureAwait(false);
                await _bridge.DeleteObjectAtPathAsync(probe, string.Empty, CancellationToken.None)
                    .ConfigureAwait(false);
                return;
            }
            catch (BridgeException exception) when (exception.Code == BridgeErrorCode.NotFound)
            {
                return;
            }
            catch (BridgeException exception)
            {
                last = exception;
            }
        }

        // Once every attempt has failed, the last error code is journaled and the error is
        // rethrown wrapped as an EditionPreviewLeftover failure.
        _journal?.Record(JournalEventKind.Action, "InstanceCleanupFailed", new Dictionary<string, string>
        {
            ["error"] = last is BridgeException failure ? failure.Code.ToString() : string.Empty,
            ["scoped"] = "probe"
        });
        throw new WardrobeException(
            WardrobeError.EditionPreviewLeftover,
            $"the preview instance '{probe}' did not come back out of the scene: {last?.Message}",
            last);
    }
}
