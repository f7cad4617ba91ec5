using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Reads prefab structures that library imports did not keep.
///
/// <para>Every import until payload structure read shipped decided
/// single/multi from the root's children alone. <c>Body/Mesh/Prefabs</c>
/// holds one node per piece, so its parent read as many avatars: such
/// packages came out multi and were never tappable. Files
/// already extracted kept that answer permanently—neither a restart nor the
/// explicit structure rescan re-inspects the extraction on disk.</para>
///
/// <para>This walks the stored package file, reattaches each prefab's YAML,
/// rewrites the unwardrobable markers in the decision and saves it. The asset
/// is never touched—file refiling is exclusively <c>UnknownFileRefiler</c>'s
/// job—so the detected guid and the Link Wardrobe mapping both survive.</para>
///
/// <para>Candidates arrive in the decision's own deterministic order, which is
/// what keeps multi-prefab folders mapping to the same prefabs across runs.</para>
/// </summary>
public sealed class PrefabStructureBackfill(
    IAssetRepository assets,
    IPayloadPackageScanner? scanner = null,
    ISessionJournal? journal = null) : IDisposable
{
    // One task per asset: every wardrobe tap asks about its asset, and a
    // second package scan for the same answer is wasted work.
    private readonly Dictionary<Guid, Task<bool>> _running = [];

    // Cancels running reads when the backfill shuts down.
    private readonly CancellationTokenSource _lifetime = new();

    /// <summary>
    /// Re-reads every library asset whose decision shipped without structure.
    /// Startup runs this behind the asset flush so the database it scans is
    /// final: a library stored before this code shipped got no backfill until
    /// somebody tapped every affected avatar.
    /// </summary>
    public async Task<int> RefreshLibraryAsync(CancellationToken cancellationToken = default)
    {
        // Without a scanner no package can be read, so nothing is counted as refreshed and startup
        // continues.
        if (scanner is null)
        {
            return 0;
        }
        var refreshed = 0;
        foreach (var asset in assets.GetAll().Where(asset =>
            asset.Detection is { } detection && Needs(asset, detection)))
        {
            // Checked once per asset, between assets; a read that is already running is not cut
            // off here, only the loop.
            cancellationToken.ThrowIfCancellationRequested();
            // Assets are refreshed one at a time, so the count is the number of decisions this
            // pass settled completely.
            if (await RefreshAsync(asset, cancellationToken).ConfigureAwait(false))
            {
                refreshed++;
            }
        }
        return refreshed;
    }

    /// <summary>
    /// Completes after correction, or without doing anything when the decision
    /// is already settled or a package cannot be read. Callers must treat the
    /// library as settled either way— a missing package cannot become readable
    /// by retrying—and never reload on the wait's return.
    /// </summary>
    public Task<bool> RefreshAsync(Asset asset, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(asset);
        // A disposed or shut-down backfill never starts a read, because its lifetime token is
        // already cancelled.
        if (scanner is null || _lifetime.IsCancellationRequested
            || asset.Detection is not { } detection || !Needs(asset, detection))
        {
            return Task.FromResult(false);
        }
        lock (_running)
        {
            // A finished task is replaced, so a read that failed or stayed incomplete can run
            // again on the next tap.
            if (!_running.TryGetValue(asset.Id, out var running) || running.IsCompleted)
            {
                // The read runs on the backfill's lifetime token rather than the caller's, so one
                // caller cancelling does not stop the read for the others.
                running = ReadAsync(asset, detection, scanner, _lifetime.Token);
                _running[asset.Id] = running;
            }
            // Callers wait on this caller's token; the shared read keeps going.
            return running.WaitAsync(cancellationToken);
        }
    }

    /// <summary>Fire-and-forget with the store's exception observation.</summary>
    public void StartRefresh(Asset asset) =>
        RefreshAsync(asset).FireAndForget("prefab structure backfill");

    /// <summary>Cancels in-flight work without waiting for it.</summary>
    public void Shutdown() => _lifetime.Cancel();

    /// <summary>Cancels in-flight work and releases the token source.</summary>
    public void Dispose()
    {
        // Cancel comes before Dispose so reads still running see cancellation instead of a
        // disposed token source.
        _lifetime.Cancel();
        _lifetime.Dispose();
    }

    /// <summary>Waits until every read finishes — the test seam.</summary>
    internal Task WhenIdleAsync()
    {
        lock (_running)
        {
            // The snapshot is taken under the lock, so reads started after this call are not
            // awaited.
            return Task.WhenAll(_running.Values);
        }
    }

    private async Task<bool> ReadAsync(
        Asset asset, DetectionResult detection, IPayloadPackageScanner reader,
        CancellationToken lifetime)
    {
        // Only packages present on disk can be scanned; with none, the decision keeps waiting.
        var (_, onDisk) = WardrobeService.PackageFilesFor(asset, detection);
        if (onDisk.Count == 0)
        {
            return false;
        }
        // Copied once so the scanner and the journal count both see the same list in the
        // decision's order.
        var prefabs = detection.CandidatePrefabPaths.ToList();
        IReadOnlyDictionary<string, string> found;
        try
        {
            found = await Task.Run(
                () => reader.PrefabStructures(onDisk, prefabs, lifetime), lifetime)
                .ConfigureAwait(false);
        }
        catch (Exception error) when (error is not OperationCanceledException)
        {
            // The next tap tries again; this tap already rendered.
            journal?.Record(
                JournalEventKind.Action,
                "PrefabStructuresRescanFailed",
                new Dictionary<string, string>
                {
                    ["exception"] = error.GetType().Name,
                });
            return false;
        }
        var complete = false;
        // Reloaded after the await, because the stored asset may have changed while the scan ran;
        // the write goes onto the fresh copy.
        var stored = assets.Find(asset.Id);
        // If another read settled the decision first, nothing is written but the scan is still
        // journaled.
        if (stored?.Detection is { } storedDetection && Needs(stored, storedDetection))
        {
            // Only what this tap read is settled; a member stored after it
            // stays pending for the next one.
            var missing = MissingPackages(stored, storedDetection);
            // The decision is complete only when every candidate's package could be read.
            complete = missing.Count == 0;
            // Indexed so an empty entry (file readable, prefab not its wardrobe
            // piece) cannot collapse into an earlier prefab's entry.
            storedDetection.CandidatePrefabStructures =
            [
                .. storedDetection.CandidatePrefabPaths.Select((path, index) =>
                    index < storedDetection.CandidatePrefabPackages.Count
                    && missing.Contains(storedDetection.CandidatePrefabPackages[index])
                    ? string.Empty
                    : found.GetValueOrDefault(path) ?? string.Empty),
            ];
            // Marks the decision as scanned so Needs stops asking, unless the fingerprint below
            // changes later.
            storedDetection.StructureScan = DetectionResult.CurrentStructureScan;
            // Empty means settled for good. Otherwise the fingerprint of the readable packages is
            // stored, and a different set on disk later makes Needs true again.
            storedDetection.StructurePackages =
                complete ? string.Empty : PresentFingerprint(stored, storedDetection);
            assets.Upsert(stored);
        }
        journal?.Record(
            JournalEventKind.Milestone,
            "PrefabStructuresRescanned",
            new Dictionary<string, string>
            {
                ["prefabs"] = prefabs.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["read"] = found.Count.ToString(System.Globalization.CultureInfo.InvariantCulture),
                ["complete"] = complete ? "true" : "false",
            });
        // False for partial results too, which is why callers must not reload on the return value.
        return complete;
    }

    // Per prefab, not on the family flags: a full Mesh twin beside a fragment
    // family keeps multiFromFolder false while the fragment prefabs still lack
    // structure, and one structured prefab must not settle the others.
    private static bool Needs(Asset asset, DetectionResult detection) =>
        detection.CandidatePrefabPaths.Count(path => !detection.IsFullAvatarPrefab(path)) >= 2
        && (detection.StructureScan
                < DetectionResult.CurrentStructureScan
            || (detection.StructurePackages.Length > 0
                && !string.Equals(
                    detection.StructurePackages,
                    PresentFingerprint(asset, detection),
                    StringComparison.Ordinal)));

    // Read rather than merely referenced: the retry path is Register, which
    // rejects a different readable package but enriches the recorded set by
    // every new absent member, so recording one never converges.
    private static HashSet<string> MissingPackages(Asset asset, DetectionResult detection)
    {
        // An asset without an extraction path is judged from its package files alone.
        var (_, files) = WardrobeService.PackageFilesFor(asset, detection);
        var missing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        if (asset.ExtractedPath is null)
        {
            // With no package files at all, every named package counts as missing; with some, none
            // are treated as missing.
            if (files.Count == 0)
            {
                missing.UnionWith(detection.CandidatePrefabPackages.Where(p => !string.IsNullOrEmpty(p)));
            }
            return missing;
        }
        // Compared without regard to case, matching the comparer of the missing set.
        var read = files.Select(f => f.RelativePath).ToHashSet(StringComparer.OrdinalIgnoreCase);
        missing.UnionWith(detection.CandidatePrefabPackages.Where(p => !string.IsNullOrEmpty(p) && !read.Contains(p)));
        return missing;
    }

    // Every readable package's relative path, with the separator stored values
    // use: mappings key on exactly this spelling.
    private static string PresentFingerprint(Asset asset, DetectionResult detection) =>
        string.Join(
            separator: '|',
            WardrobeService.PackageFilesFor(asset, detection)
                .Item2.Select(file => file.RelativePath.ToUpperInvariant())
                .Order(StringComparer.Ordinal));
}


public static class ScenePromotionRefusals
{
    // One vocabulary over both plugin services' error bodies.
    public static ScenePromotionRefusal? FromReason(string? reason) => reason switch
    {
        "noDescriptor" => ScenePromotionRefusal.NoDescriptor,
        "ambiguousRoot" => ScenePromotionRefusal.AmbiguousRoot,
        "missingScripts" => ScenePromotionRefusal.MissingScripts,
        "saveFailed" => ScenePromotionRefusal.SaveFailed,
        "sceneOpenFailed" => ScenePromotionRefusal.SceneOpenFailed,
        "badPath" => ScenePromotionRefusal.BadPath,
        "sceneNotFound" => ScenePromotionRefusal.SceneNotFound,
        "rootNotFound" => ScenePromotionRefusal.RootNotFound,
        "sceneLoaded" => ScenePromotionRefusal.SceneLoaded,
        _ => null,
    };

    /// <summary>
    /// A refusal about the prefab rather than the connection. Anything not
    /// named here stays retryable: an interpreter exit or a timeout must
    /// never force a user to re-author a scene that is fine.
    /// </summary>
    public static bool IsContent(ScenePromotionRefusal refusal) => refusal is
        ScenePromotionRefusal.NoDescriptor
        or ScenePromotionRefusal.AmbiguousRoot
        or ScenePromotionRefusal.MissingScripts
        or ScenePromotionRefusal.SaveFailed;
}

/// <summary>
/// Why a tap could not wear anything. Shared between button enablement and
/// the failure path so they cannot disagree about which label to show.
/// </summary>
public enum WardrobeTapRefusal
{
    /// <summary>Avatar has no known single-avatar prefab or name.</summary>
    NoBase,

    /// <summary>Prefab reads as avatar data but carries no wardrobe tag.</summary>
    NotPrepared,

    /// <summary>Candidate is the avatar itself, not a component to wear.</summary>
    BaseOnly,
    /// <summary>
    /// Prefab files the tap needs are not on disk.
    /// </summary>
    FilesMissing,
    InterpreterMissing,

    /// <summary>Base prefab or a clothing file's scene could not be resolved.</summary>
    InstallMaterialsMissing,
    /// <summary>
    /// The base and files exist but no candidate yields a piece to wear.
    /// </summary>
    NothingToWear,
}

public static class WardrobeTapRefusals
{
    /// <summary>
    /// Pure conditions in precedence order: a missing base outranks every
    /// file fact, missing files outrank setup, and "nothing to wear" is only
    /// true once setup could actually have run.
    /// </summary>
    public static WardrobeTapRefusal? Classify(
        bool avatarHasBase,
        bool filesPresent,
        bool hasSomethingToWear) =>
        avatarHasBase
            ? (filesPresent
                ? (hasSomethingToWear ? null : WardrobeTapRefusal.NothingToWear)
                : WardrobeTapRefusal.FilesMissing)
            : WardrobeTapRefusal.NoBase;

    /// <summary>
    /// A label fetched before an await is only shown if it still says something
    /// true when the await resolves; otherwise the tap re-classifies. Without
    /// this, "files are missing" could outlive the prefab read that established
    /// whether any file was ever preparable, and would have kept arming the
    /// file watcher on a field that cannot change.
    /// </summary>
    public static bool StillHolds(WardrobeTapRefusal shown, WardrobeTapRefusal? now) =>
        now == shown;
}
