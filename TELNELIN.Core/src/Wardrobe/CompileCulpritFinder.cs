using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Picks, after a finished compile surfaced a compile-error marker path, the one thing that made the knowledge
/// out of date: the head's folder, matched to the library item that wrote the pinned package behind it.
/// Most precise signal first - the confirmed pending import - then the bunch the library says belongs to each
/// recorded outfit; never guesses a named culprit out of hand-placed files.
/// When the finder NEEDS MORE THAN PATHS - the breaker was one bone among 45 types, at 18 different bones, and
/// only the type's values said whose it was - the HOST looks further: ledger records
/// and the entry lists the library caches, both with the transactional package still in place. Asking the host
/// costs a round trip; every path the finder resolves saves a package parse that no listing cache may exist for.
/// </summary>
public sealed class CompileCulpritFinder
{
    private readonly IAssetRepository _assets;
    private readonly PendingImportStore? _pendingImports;

    /// <summary>
    /// The single-package reader, production's static UnityPackageStripper.ReadProjectPaths - injectable for the
    /// seams that have no package on disk to read.
    /// </summary>
    private readonly Func<string, IReadOnlyList<string>> _readEntries;

    /// <summary>
    /// The project's import ledger, by project ROOT - production's static ImportLedger.Read. Injectable for the same
    /// reason: the seam review found no way to stage one.
    /// </summary>
    private readonly Func<string, IReadOnlyList<ImportLedgerRecord>> _readLedger;

    /// <summary>
    /// Any reader left null falls back to the production static readers, so callers only pass the
    /// seams they need to replace.
    /// </summary>
    public CompileCulpritFinder(
        IAssetRepository assets,
        PendingImportStore? pendingImports = null,
        Func<string, IReadOnlyList<string>>? readPackageEntries = null,
        Func<string, IReadOnlyList<ImportLedgerRecord>>? readLedger = null)
    {
        _assets = assets;
        _pendingImports = pendingImports;
        _readEntries = readPackageEntries ?? ReadEntries;
        _readLedger = readLedger ?? ImportLedger.Read;
    }

    /// <summary>
    /// Evidence is tried in a fixed order: the pending import, then the ledger, then each applied
    /// outfit's package, and finally an unclaimed folder. The first source that yields a culprit
    /// wins.
    /// </summary>
    public CompileCulprit Find(AvatarProject project, IReadOnlyList<string> brokenPaths)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(brokenPaths);
        // With no broken paths there is nothing to attribute, so the answer is Nothing and none of
        // the readers are called.
        if (brokenPaths.Count == 0)
        {
            return CompileCulprit.Nothing;
        }

        // Roots are compared case-insensitively, and the first occurrence's order is kept;
        // roots[0] is the fallback folder further down. This list is non-empty because brokenPaths
        // is non-empty.
        IReadOnlyList<string> roots = [.. brokenPaths.Select(ProjectRoots.OwningRoot).Distinct(StringComparer.OrdinalIgnoreCase)];

        // The PINNED package is the breaker the SCRIPTS put there, and STRIP's plan made this the failure case: two
        // SKIRT_PHYSBONE scripts cannot merge. A finder reading only per-root evidence - the pending import, the ledger's
        // own_files - names SKIRT_WEAR whenever its package also wrote the breaker, so Take-off undid the WEARING that fixed
        // it while SKIRT_PHYSBONE kept breaking the compile.
        var pinned = project.UnityProjectPath is { } pinnedPath ? ImportLedger.PinnedRoots(pinnedPath) : _ => false;

        // 1. The confirmed pending import, while it is still its evidence. An unpinned root only: a pinned one is the
        //    package holding the pin, never the thing the owner put in.
        var pending = _pendingImports?.Read(project.Id);
        if (pending is not null)
        {
            // The first broken path that sits under an unpinned root and that the pending import
            // listed wins. Pinned roots are excluded before the entry list is searched.
            var path = brokenPaths.Where(path => !pinned(ProjectRoots.OwningRoot(path))).FirstOrDefault(path
                => pending.Entries.Contains(path, StringComparer.OrdinalIgnoreCase));
            if (path is not null)
            {
                // A pending import with no asset id, or with an id the repository no longer knows,
                // yields an unclaimed result for that folder instead of a name.
                var asset = pending.AssetId is { } id ? _assets.Find(id) : null;
                return asset is null
                    ? Unclaimed(project, ProjectRoots.OwningRoot(path), roots)
                    : Named(project, asset, ProjectRoots.OwningRoot(path), roots,
                        [.. pending.Entries.Where(e => !pinned(ProjectRoots.OwningRoot(e)))]);
            }
        }

        // 1b. The ledger, by archive identity: reapplying the SAME file after a restart finds its package nowhere,
        //     but the ledger wrote down which library item it came from. ITS OWN FILES ONLY - merged.files moved into
        //     its own rosters - so a package that RAN in another outfit's process no longer says 17 roots
        //     mean 17 makers. Then the same rule 1 earned later, under that item's NAME rather than as "unclaimed".
        //     Pinned roots are presumed to have SOMEONE else's name on them: a stale import looks for the wearing
        //     the cull dropped, and with it the wrong thing is "in the way".
        var named = FromLedger(project, brokenPaths, roots, pinned);
        // A ledger match is returned before any outfit package is read, which saves a package
        // parse for each outfit.
        if (named is not null)
        {
            return named;
        }

        // 2. Every ARCHIVE package a recorded outfit stands on, one ledger read each and cached across the
        //    outfits and the roots of this scan. Deliberately the PACKAGES, not their extracted folders: a package
        //    that RAN in the compile cull was stripped to its <Name>.Scripts/ subtree, and its extraction no longer
        //    lists what it wrote. Why pinned roots are never a culprit's name - neither here nor in Unclaimed.
        //    ITS OWN FILES ONLY for the same reason as 1b: merged.files names
        //    everything ANY cull run deployed, so a package that only re-deployed what its process baked earlier -
        //    a headless pass re-carrying another outfit's AccessorySkirt255_Prefab files - named that process's culprit
        //    when the real breaker was its own. The OUTFIT stays attributed: its own line in the panel says so.
        foreach (var outfit in project.AppliedOutfits)
        {
            // An outfit whose asset is gone is skipped rather than ending the search.
            if (_assets.Find(outfit.AssetId) is not { } asset)
            {
                continue;
            }

            // An outfit whose asset has no archive path and no usable extraction has nothing to
            // read, so it is skipped.
            if (PackageOf(asset, outfit.PackagePath) is not { } packagePath)
            {
                continue;
            }

            // The package's entries are reduced to their owning roots, compared
            // case-insensitively. A missing or unreadable package gives an empty set and so never
            // matches.
            var owned = _readEntries(packagePath).Select(ProjectRoots.OwningRoot)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            // Outfits are checked in AppliedOutfits order, and within each outfit the roots are
            // checked in broken-path order; the first unpinned root owned by a package wins.
            if (roots.FirstOrDefault(root => !pinned(root) && owned.Contains(root)) is { } hit)
            {
                return new CompileCulprit("libraryItem", asset.Id, asset.Name, hit, roots, [], Removable: false);
            }
        }

        // No source claimed any root, so the first broken root is reported, subject to Unclaimed's
        // pinned handling.
        return Unclaimed(project, roots[0], roots);
    }

    /// <summary>
    /// The folder's Project window name, else WHAT IT IS called - a folder holding invisible bones has no name to give,
    /// and "left out" was reached naming a head holding twenty-six bones. A folder the INSTALL wrote is pinned:
    /// saying WHICH package it belongs to is the whole point of it.
    /// </summary>
    private static CompileCulprit Unclaimed(AvatarProject project, string folder, IReadOnlyList<string> roots)
    {
        // Without a project path nothing counts as pinned.
        bool IsPinned(string root) =>
            project.UnityProjectPath is { } path && PinnedPackages.IdOfRoot(root, path) is not null;

        // A pinned folder is swapped for the first unpinned root. Only when every root is pinned
        // does the result become "pinnedPackage".
        var named = IsPinned(folder)
            ? roots.FirstOrDefault(root => !IsPinned(root))
            : folder;
        return named is null
            ? new CompileCulprit("pinnedPackage", null, null, folder, roots, [], Removable: false)
            : new CompileCulprit("unmapped", null, null, named, roots, [], Removable: false);
    }

    /// <summary>
    /// Should the probe walk also ask the library? Yes while the host's answer left the folder UNRESOLVED: no culprit, or
    /// a package the install wrote - where the library may know the avatar whose package it was. A named host
    /// answer decides with no round trip, the common case the cost contract protects.
    /// </summary>
    public static bool ShouldAskLibrary(CompileCulprit? fromHost) =>
        fromHost is null || fromHost.Kind == "pinnedPackage";

    /// <summary>
    /// The library's answer becomes the panel's name only when it is one. Without one the host's stands unchanged - a
    /// folder nobody ever saw written by a package is still a named gap somebody put there. Host UNRESOLVED, not host
    /// ABSENT: a host answered "pinnedPackage" is not the project speaking, and with no host answer at all the
    /// library's answer stands even when it is "none".
    /// </summary>
    public static CompileCulprit? Choose(CompileCulprit? fromHost, CompileCulprit? fromLibrary) =>
        fromLibrary is not null && (fromLibrary.Kind != "none" || fromHost is null)
            ? fromLibrary
            : (fromHost ?? CompileCulprit.Nothing);

    /// <summary>
    /// Which library item the pinned packages came from, read from the ledger: every record whose file list names
    /// one of the broken paths is tried against its own archive's bunch. A package with no asset any more (the box was
    /// wiped) never matches and the gap stays with "unmapped" - the signal this records came from.
    /// </summary>
    private CompileCulprit? FromLedger(AvatarProject project, IReadOnlyList<string> brokenPaths,
        IReadOnlyList<string> roots, Func<string, bool> pinned)
    {
        // The broken paths are project paths, so the ledger is the PROJECT'S - never the application's.
        if (project.UnityProjectPath is not { } projectRoot)
        {
            // Without a project path there is no project ledger to read, and the finder moves on
            // to the outfit packages.
            return null;
        }

        var records = _readLedger(projectRoot);
        if (records is null || records.Count == 0)
        {
            // A null or empty ledger is treated the same way as a missing one.
            return null;
        }

        // Each broken path is ITS OWN culprit: a bust with BOTH mesh names missing is two problems, and resolving
        // only the first left the second wearing the RIGHT outfit's name.
        foreach (var path in brokenPaths.Where(p => !pinned(ProjectRoots.OwningRoot(p))))
        {
            foreach (var record in records.Where(r => r.Created.Contains(path, StringComparer.OrdinalIgnoreCase)))
            {
                // Records without an asset id, or whose asset is gone from the repository, are
                // skipped, so their paths stay unattributed.
                if (record.AssetId is not { } id || _assets.Find(id) is not { } asset)
                {
                    continue;
                }

                // Only something the project still stands on - its base avatar or an outfit it wears - is named from
                // its ledger record.
                if (project.BaseAssetId == asset.Id
                    || project.AppliedOutfits.Any(o => o.AssetId == asset.Id))
                {
                    // Its OWN files, never the bunch: the bunch includes the shared companions that BOTH outfits deployed, and
                    // naming the one removed beside a wearer that shares them is the same error the cull fix closed.
                    var ownFiles = ImportLedger.OwnFiles(records, asset.Id, pinned);
                    // The path must be among the asset's own files, not merely in the record's
                    // created list, before it is named.
                    if (ownFiles.Contains(path, StringComparer.OrdinalIgnoreCase))
                    {
                        // The first broken path that matches decides; later broken paths are not
                        // examined.
                        return Named(project, asset, ProjectRoots.OwningRoot(path), roots, ownFiles);
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A culprit that IS a named library item: its own name over the found folder, and the entries the project's copy of
    /// it deployed - captured while the file still EXISTED, so the hint can list a gesture the cull took.
    /// </summary>
    private static CompileCulprit Named(AvatarProject project, Asset asset, string folder,
        IReadOnlyList<string> roots, IReadOnlyList<string> entries)
    {
        // The base avatar is never flagged for take-off, even if it also appears among the applied
        // outfits.
        var isBase = project.BaseAssetId == asset.Id;
        var takeOff = !isBase && project.AppliedOutfits.Any(o => o.AssetId == asset.Id);
        // A culprit with no recorded entries gets neither the Smoke flag nor the TakeOff flag.
        var confident = entries.Count > 0; // No recorded bunch means no cull act can be designed honestly.
        return new CompileCulprit("libraryItem", asset.Id, asset.Name, folder, roots, entries,
            Removable: confident && !isBase && !takeOff) { TakeOff = confident && takeOff, IsBase = isBase };
    }

    /// <summary>
    /// Resolves a wardrobe entry's package path back to the library item written under a root that contains it —
    /// the archive itself, or any extracted root beneath an ALREADY-EXTRACTED one (the descendant case).
    /// </summary>
    public static Asset? AssetForPackage(IAssetRepository assets, string packagePath)
    {
        // Only the repository is checked for null; a bad packagePath is handled by the catch
        // below.
        ArgumentNullException.ThrowIfNull(assets);

        string full;
        try
        {
            // Path.GetFullPath throws on a malformed or too-long path. Those cases return null
            // rather than propagating the exception.
            full = Path.GetFullPath(packagePath);
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            // An unresolvable path cannot be matched to any asset.
            return null;
        }

        // Every asset is scanned. Both an exact archive match (an empty relative path) and a path
        // inside an extraction count as hits.
        var hits = assets.GetAll()
            .Select(a => (Asset: a, Relative: RelativeUnder(a, full)))
            .Where(h => h.Relative is not null)
            .ToList();

        // A file that is itself a .unitypackage is the destination the library recorded at install: its hit
        // belongs ONE PER CANDIDATE, each naming a structure - a shared archive with two knowledges (SHARED_SKIRT's
        // skirt and wig) still did not name which pin belonged to which knowledge until the naming rule below.
        return hits.FirstOrDefault(h => h.Relative!.Length > 0 && Names(h.Asset.Detection, h.Relative!)).Asset
               ?? hits.FirstOrDefault().Asset;
    }

    /// <summary>
    /// When an asset's ARCHIVE path was renamed or moved since the project recorded the package, the entry's path is gone
    /// with it - but installing extracts into ONE canonical folder per archive, so the archive's NEW venue still
    /// contains the package at its old archive-relative position.
    /// </summary>
    private static string? RelativeUnder(Asset asset, string full)
    {
        // An exact archive match is case-insensitive and returns an empty relative path, which
        // marks the archive itself.
        if (asset.ArchivePath is { Length: > 0 } archive
            && string.Equals(Path.GetFullPath(archive), full, StringComparison.OrdinalIgnoreCase))
        {
            return string.Empty;
        }

        if (asset.ExtractedPath is not { Length: > 0 } venue)
        {
            return null;
        }

        // The trailing separator is normalised so a sibling folder that only shares a name prefix
        // is not counted as lying underneath.
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(venue)) + Path.DirectorySeparatorChar;
        // The relative part uses forward slashes so it compares against the detection's package
        // names.
        return full.StartsWith(root, StringComparison.OrdinalIgnoreCase)
            ? full[root.Length..].Replace('\\', '/')
            : null;
    }

    /// <summary>
    /// Does a project package path name one of the pair's structures - the carrier (Yuki_Vai_Yuki_Hair.unitypackage) or
    /// its main avatar package (Yuki_Vai.unitypackage) - rather than the pair's companion archives.
    /// </summary>
    private static bool Names(DetectionResult? detection, string relative) =>
        detection is not null && new[] { detection.MainPrefabPackage, detection.MainScenePackage }
            .Concat(detection.CandidatePrefabPackages).Concat(detection.CompanionPackages)
            .Any(p => p is not null && string.Equals(p.Replace('\\', '/'), relative, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// The package file a project's entry points at: the archive itself, or (when extracted under the library) the
    /// project-relative path below the extraction. Null when the item has no files to answer with.
    /// </summary>
    private static string? PackageOf(Asset asset, string? relative) =>
        relative is null || asset.ExtractedPath is null
            ? asset.ArchivePath
            : Path.Combine(asset.ExtractedPath, relative);

    /// <summary>
    /// The full project-relative listing of one package (SPACE_GOTHDRESS and COLOR_CARE slots both import that way), read
    /// on demand and never cached - a package the commit clean-up has already removed reads as empty, which is the honest
    /// signal that it could not have made a folder they still hold.
    /// </summary>
    private static IReadOnlyList<string> ReadEntries(string packagePath)
    {
        // A package that is already gone reads as empty, so it cannot own any root.
        if (!File.Exists(packagePath))
        {
            return [];
        }

        try
        {
            // Only I/O, data and access errors are swallowed; any other exception from the reader
            // propagates.
            return UnityPackageStripper.ReadProjectPaths(packagePath);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or UnauthorizedAccessException)
        {
            // An unreadable package is treated like a missing one.
            return [];
        }
    }
}
