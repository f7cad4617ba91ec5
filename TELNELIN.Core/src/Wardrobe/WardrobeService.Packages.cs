/*
 * Imports companion packages and .unitypackage payloads into an avatar project's Unity editor, and
 * keeps the asset library's stored detection data in step with what is on disk. The public import
 * methods look up the project and asset, re-extract payloads from stored archives through
 * MaterializeAsync, and make sure the editor is running before any companion is imported. Package
 * and scene rescans run only when a detection's scan stamp is below the current one. Their results
 * are written both to the asset instance passed in and to the copy fetched from the asset store,
 * which is then saved with Upsert. Package installation merges every plan's install list, journals
 * unknown packages, and wraps install failures in WardrobeException.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;

using System.Globalization;
using System.Threading;

namespace TELNELIN.Core.Wardrobe
{
    public sealed partial class WardrobeService : IWardrobeService
    {
        /// <summary>
        /// Re-extracts each linked companion asset without requiring success, then imports the
        /// companions that resolve against the project's assembly GUIDs. An asset without detection
        /// data, or with no resolvable companions, returns without starting the editor.
        /// </summary>
        public async System.Threading.Tasks.Task ImportLinkedCompanionsAsync(System.Guid projectId, System.Guid assetId, System.IProgress<WardrobeStage>? progress = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Begin yields a disposable token, or null when no tracker is set. The finally block
            // disposes it, so the busy state ends on return, on an exception and on cancellation
            // alike.
            var busy = _busyTracker?.Begin();
            try
            {
                var project = RequireProject(projectId);
                var asset = RequireAsset(assetId);
                var detection = asset.Detection;
                if (detection is null)
                {
                    return;
                }

                // Linked companions missing from the library are skipped, and extraction failures
                // are not raised (required: false), so one absent companion does not stop the
                // others.
                foreach (var linked in detection.LinkedCompanions)
                {
                    var companion = _assets.Find(linked.AssetId);
                    if (companion is null)
                    {
                        continue;
                    }

                    await MaterializeAsync(companion, required: false, progress, cancellationToken).ConfigureAwait(false);
                }

                // Resolution runs after the materialize loop. If nothing resolves, the method
                // returns before the editor is started and no milestone is journaled.
                var companions = ResolveLinkedCompanions(detection, ProjectAssemblyGuidsFor(project));
                if (companions.Count == 0)
                {
                    return;
                }

                // The editor is ensured once, before the loop, rather than once per companion.
                await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);

                foreach (var companion in companions)
                {
                    await EnsureCompanionImportedAsync(project, companion, progress, cancellationToken).ConfigureAwait(false);
                }
                _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Milestone, "LinkedCompanionsImported", null);
            }
            finally
            {
                busy?.Dispose();
            }
        }

        /// <inheritdoc />
        public async System.Threading.Tasks.Task ImportAssetPackageAsync(System.Guid projectId, System.Guid assetId, string packageRelativePath, string probeAssetPath, System.IProgress<WardrobeStage>? progress = null, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
        {
            // Both paths are validated before the busy token is taken, so a bad argument throws
            // without marking the service busy.
            System.ArgumentException.ThrowIfNullOrEmpty(packageRelativePath, "packageRelativePath");
            System.ArgumentException.ThrowIfNullOrEmpty(probeAssetPath, "probeAssetPath");
            var busy = _busyTracker?.Begin();
            try
            {
                var project = RequireProject(projectId);
                var asset = RequireAsset(assetId);
                // The payload is required here, so a failed re-extraction throws a
                // WardrobeException instead of continuing.
                await MaterializeAsync(asset, required: true, progress, cancellationToken).ConfigureAwait(false);

                var packagePath = ResolveCompanionPackagePath(asset, packageRelativePath);
                // A null resolved path and a file missing on disk are both reported as
                // AssetFilesMissing, with the requested relative path in the message.
                if (packagePath is null || !System.IO.File.Exists(packagePath))
                {
                    throw new WardrobeException(WardrobeError.AssetFilesMissing, $"'{asset.Name}' has no payload holding '{packageRelativePath}' — re-import the asset", null);
                }
                // Embedded-package decisions are computed once and passed both to StripRootsFor
                // and to the CompanionImport, so both see the same choices.
                var embedded = EmbeddedDecisionsFor(asset.Detection, packageRelativePath, ProjectAssemblyGuidsFor(project));

                var companion = new CompanionImport(packageRelativePath, packagePath, probeAssetPath, StripRootsFor(packageRelativePath, asset.Detection, embedded), embedded);
                // The editor is ensured only after the package file is confirmed present, so a
                // missing payload fails without starting it.
                await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
                await EnsureCompanionImportedAsync(project, companion, progress, cancellationToken).ConfigureAwait(false);
                _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Milestone, "AssetPackageImported", null);
            }
            finally
            {
                busy?.Dispose();
            }
        }

        /// <summary>
        /// Refuses a name already held by the base or another applied item, after trying to
        /// free it in the scene.
        /// </summary>
        private async System.Threading.Tasks.Task EnsureNameIsFreeAsync(AvatarProject project, string instanceName)
        {
            // A name is live if it matches the base instance or any applied outfit exactly, using
            // case-sensitive ordinal comparison. For example, 'Hat' and 'hat' count as different
            // names.
            var live = string.Equals(project.BaseInstanceName, instanceName, StringComparison.Ordinal)
                || project.AppliedOutfits.Any(a => string.Equals(a.InstanceName, instanceName, StringComparison.Ordinal));
            if (!live)
            {
                return;
            }

            // A live name still throws InstanceNameCollision after the deletion attempt, because
            // the project's recorded base and applied outfits are not changed here. The outcome of
            // the attempt is not checked.
            await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);
            throw new WardrobeException(WardrobeError.InstanceNameCollision, $"'{instanceName}' is already used by the base or another applied item, and the scene could not free the name", null);
        }

        /// <summary>
        /// Materializes the asset's payload, rescans its packages and refreshes its prefab
        /// structures — now or in the background — then materializes its linked companions.
        /// </summary>
        private async System.Threading.Tasks.Task EnsurePayloadMaterializedAsync(Asset asset, System.IProgress<WardrobeStage>? progress, System.Threading.CancellationToken cancellationToken, bool structuresNow = false)
        {
            // A required materialize throws on failure, so the rescan and structure refresh below
            // never run against a payload that could not be rebuilt.
            await MaterializeAsync(asset, required: true, progress, cancellationToken).ConfigureAwait(false);
            await RefreshPackageScanAsync(asset, cancellationToken).ConfigureAwait(false);
            // With structuresNow the refresh is awaited. Otherwise StartRefresh is called and this
            // method continues without waiting for it.
            if (structuresNow)
            {
                await _structures.RefreshAsync(asset, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                _structures.StartRefresh(asset);
            }

            var detection = asset.Detection;
            if (detection is null)
            {
                return;
            }

            // Companions are materialized after the main payload's rescan. They are optional, and
            // a companion missing from the library is skipped.
            foreach (var linked in detection.LinkedCompanions)
            {
                var companion = _assets.Find(linked.AssetId);
                if (companion is null)
                {
                    continue;
                }

                await MaterializeAsync(companion, required: false, progress, cancellationToken).ConfigureAwait(false);
            }
        }
        private async System.Threading.Tasks.Task RefreshPackageScanAsync(TELNELIN.Core.Domain.Asset asset, System.Threading.CancellationToken cancellationToken)
        {
            // Returns at once when no scanner is set, when the detection is null, or when its
            // PackageScan stamp is already CurrentPackageScan or higher.
            if (_packageScanner is null || asset.Detection is not { PackageScan: < DetectionResult.CurrentPackageScan })
            {
                return;
            }

            var (declared, onDisk) = PackageFilesFor(asset, asset.Detection);
            // If packages are declared but none are on disk, the method returns without stamping,
            // so a later call tries again instead of recording an empty result. If nothing is
            // declared, an empty scan is recorded and stamped.
            if (declared > 0 && onDisk.Count == 0)
            {
                return;
            }

            // The scanner runs on the thread pool with the cancellation token, and Task.Run does
            // not start it if the token is already cancelled.
            var scan = onDisk.Count == 0 ? PayloadPackageScan.Empty : await Task.Run(() => _packageScanner.Scan(onDisk, cancellationToken), cancellationToken).ConfigureAwait(false);
            // Each detection receives newly constructed lists, so the passed-in detection and the
            // stored one below never share list instances.
            asset.Detection.ReferencedPackageIds = new List<string>(scan.PackageIds);
            asset.Detection.EmbeddedPackages = new List<EmbeddedPackage>(scan.EmbeddedPackages);
            asset.Detection.AssemblyDefinitionGuids = new List<string>(scan.AssemblyDefinitionGuids);
            asset.Detection.PackageScan = DetectionResult.CurrentPackageScan;

            // The stored copy is fetched, updated the same way and saved with Upsert. If the asset
            // is gone from the library or has no detection, only the passed-in instance is
            // updated.
            var current = _assets.Find(asset.Id);
            if (current?.Detection is { } detection)
            {
                detection.ReferencedPackageIds = new List<string>(scan.PackageIds);
                detection.EmbeddedPackages = new List<EmbeddedPackage>(scan.EmbeddedPackages);
                detection.AssemblyDefinitionGuids = new List<string>(scan.AssemblyDefinitionGuids);
                detection.PackageScan = DetectionResult.CurrentPackageScan;
                _assets.Upsert(current);
            }
            // In the journal data, packages is the number of package files scanned, count is the
            // number of referenced package ids, and embedded is the number of embedded packages
            // found.
            _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Milestone, "PayloadPackagesRescanned", new System.Collections.Generic.Dictionary<string, string> { ["packages"] = onDisk.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), ["count"] = scan.PackageIds.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), ["embedded"] = scan.EmbeddedPackages.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) });
        }
        private async System.Threading.Tasks.Task RefreshSceneScanAsync(TELNELIN.Core.Domain.Asset asset, System.Threading.CancellationToken cancellationToken)
        {
            // Skips when there is no scanner, no detection, no main scene according to
            // HasSceneMain, or when the SceneScan stamp is already current.
            if (_packageScanner is null || asset.Detection is not { } scanned || !scanned.HasSceneMain() || scanned.SceneScan >= DetectionResult.CurrentSceneScan)
            {
                return;
            }
            var files = PayloadPackagesOf(asset);
            if (files.Count == 0)
            {
                // Without payload package files the method returns unstamped, so the scene is
                // scanned again on a later call.
                return;
            }
            var scenePath = scanned.MainScenePath;
            var scenePackage = scanned.MainScenePackage;

            // Measuring runs on the thread pool. A null result leaves both detections unstamped.
            var measured = await Task.Run(() => _packageScanner.SceneRoots(files, scenePath, scenePackage, cancellationToken), cancellationToken).ConfigureAwait(false);
            if (measured is null)
            {
                return;
            }

            // When the payload lacks roots (Absent), the stored roots serve as the comparison
            // basis, so changed is false. The comparison is order-sensitive: stored [A, B] against
            // measured [B, A] gives changed true.
            var roots = measured.Absent ? SceneRootsOf(scanned) : measured.Roots;
            var changed = !roots.SequenceEqual(SceneRootsOf(scanned), StringComparer.Ordinal);
            // The passed-in detection is always stamped. The stored copy is stamped only if its
            // main scene path equals the one scanned, so roots measured for one scene are never
            // written to a detection pointing at another.
            Stamp(scanned);

            var current = _assets.Find(asset.Id);
            if (current?.Detection is { } detection && string.Equals(detection.MainScenePath, scenePath, StringComparison.Ordinal))
            {
                Stamp(detection);
                _assets.Upsert(current);
            }
            // The roots field holds "absent" when the payload lacked roots, and otherwise the
            // number of roots measured.
            _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Milestone, "SceneRootsRescanned", new System.Collections.Generic.Dictionary<string, string> { ["roots"] = measured.Absent ? "absent" : roots.Count.ToString(System.Globalization.CultureInfo.InvariantCulture), ["changed"] = changed ? "true" : "false" });

            // Marks a detection as scene-scanned and, unless the payload lacked the roots, records
            // what was measured: one root as the main root, several as the candidates to pick from.
            void Stamp(DetectionResult target)
            {
                target.SceneScan = DetectionResult.CurrentSceneScan;
                if (measured.Absent) return;
                // A single measured root also becomes the only candidate. With no measured roots,
                // the main root is cleared and the candidate list becomes empty.
                target.MainSceneRoot = roots.Count == 1 ? roots[0] : string.Empty;
                target.CandidateSceneRoots = [.. roots];
            }
        }
        /// <summary>
        /// Returns the main root alone when it is set, and otherwise a copy of the candidates. For
        /// example, main 'Armature' gives ['Armature'], while a null main with candidates [A, B]
        /// gives [A, B].
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<string> SceneRootsOf(DetectionResult detection)
        {
            var main = detection.MainSceneRoot;
            if (!(main is null || main.Length <= 0))
            {
                return [main];
            }
            return [.. detection.CandidateSceneRoots];
        }

        /// <summary>
        /// Maps a root picked from an earlier list to the root at the same position in the
        /// detection's current list. For example, before [A, B], after [A2, B2] and picked B give
        /// index 1 and return B2. The pick comes back unchanged when it is null, when there is no
        /// detection, when it is absent from the earlier list, or when the lists differ in length.
        /// </summary>
        private static string? RemapPickedRoot(string? picked, System.Collections.Generic.IReadOnlyList<string> before, DetectionResult? detection)
        {
            if (picked is null || detection is null)
            {
                return picked;
            }

            var after = SceneRootsOf(detection);
            var index = before.ToList().IndexOf(picked);
            if (index < 0 || before.Count != after.Count)
            {
                return picked;
            }
            return after[index];
        }

        /// <summary>
        /// With an extracted folder, returns every .unitypackage beneath it, each paired with its
        /// path relative to the folder. Without one, the archive itself is the single file,
        /// labelled with the main scene package name or else the archive's file name. A missing
        /// folder or archive yields an empty list.
        /// </summary>
        private static System.Collections.Generic.IReadOnlyList<PayloadPackageFile> PayloadPackagesOf(TELNELIN.Core.Domain.Asset asset)
        {
            var extracted = asset.ExtractedPath;
            if (extracted is not null)
            {
                if (!Directory.Exists(extracted))
                {
                    return Array.Empty<PayloadPackageFile>();
                }
                var list = new List<PayloadPackageFile>();
                // The recursive listing is sorted case-insensitively, so the scanner receives the
                // files in the same order on every call.
                list.AddRange(from file in Directory.EnumerateFiles(extracted, "*.unitypackage", SearchOption.AllDirectories).Order(StringComparer.OrdinalIgnoreCase)
                              select new PayloadPackageFile(file, Path.GetRelativePath(extracted, file)));
                return [.. list];
            }
            else
            {
                var archive = asset.ArchivePath;
                if (archive is null || !File.Exists(archive))
                {
                    return Array.Empty<PayloadPackageFile>();
                }
                return [new PayloadPackageFile(archive, asset.Detection?.MainScenePackage ?? Path.GetFileName(archive))];
            }
        }
        /// <summary>
        /// Only the project and asset are looked up here. The payload is not materialized and no
        /// busy token is taken.
        /// </summary>
        public System.Collections.Generic.IReadOnlyList<EmbeddedPackageDecision> PlanEmbeddedPackages(System.Guid projectId, System.Guid assetId)
        {
            var project = RequireProject(projectId);
            return EmbeddedPackagePolicy.DecideFor(RequireAsset(assetId).Detection, null, ProjectAssemblyGuidsFor(project), _versions);
        }
        internal static (int, System.Collections.Generic.IReadOnlyList<PayloadPackageFile>) PackageFilesFor(Asset asset, DetectionResult detection)
        {
            // The declared packages are the main prefab package, the candidates and the companion
            // packages, with empty names dropped and duplicates removed ignoring case. For
            // example, main 'a.unitypackage' with candidates ['A.unitypackage', 'b.unitypackage']
            // gives 2 declared.
            var declared = new[] { detection.MainPrefabPackage }.Concat(detection.CandidatePrefabPackages).Concat(detection.CompanionPackages).Where(p => !string.IsNullOrEmpty(p)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (declared.Count == 0)
            {
                return (0, Array.Empty<PayloadPackageFile>());
            }

            IEnumerable<PayloadPackageFile> candidates;
            if (asset.ExtractedPath is null)
            {
                var archive = asset.ArchivePath;
                // Without an extracted folder, only the first declared package is paired with the
                // archive path, so at most one file is returned, and only if the archive exists.
                candidates = archive is null ? Array.Empty<PayloadPackageFile>() : declared.Take(1).Select(p => new PayloadPackageFile(archive, p));
            }
            else
            {
                // In an extraction, each declared name is treated as a path relative to the
                // extracted folder.
                candidates = declared.Select(p => new PayloadPackageFile(Path.Combine(asset.ExtractedPath, p), p));
            }
            var onDisk = new List<PayloadPackageFile>();
            onDisk.AddRange(candidates.Where(f => File.Exists(f.AbsolutePath)));
            // The declared count is returned alongside the files, so callers can tell "nothing
            // declared" apart from "declared but none present".
            return (declared.Count, [.. onDisk]);
        }
        /// <summary>
        /// Puts the asset's payload files back from the stored archive when the extraction is
        /// gone. A failure is raised only when the payload is required.
        /// </summary>
        private async System.Threading.Tasks.Task MaterializeAsync(TELNELIN.Core.Domain.Asset asset, bool @required, System.IProgress<WardrobeStage>? progress, System.Threading.CancellationToken cancellationToken)
        {
            // Nothing happens when there is no extraction cache, when the asset has no
            // ExtractedPath, or when that folder already exists. Only a missing extraction
            // triggers a rebuild and the ExtractingFiles report.
            if (_extractionCache is null || asset.ExtractedPath is null || Directory.Exists(asset.ExtractedPath))
            {
                return;
            }
            progress?.Report(WardrobeStage.ExtractingFiles);
            var result = await _extractionCache.EnsureExtractedAsync(asset.Id, cancellationToken).ConfigureAwait(false);
            // A usable result returns. An unusable one is ignored for optional payloads and turned
            // into an error for required ones.
            if (result.IsUsable || !@required)
            {
                return;
            }
            // ArchiveCorrupt maps to AssetArchiveCorrupt and RebuildBlocked to AssetFilesInUse.
            // Every other unusable outcome maps to AssetFilesMissing, with the outcome name in the
            // message.
            throw result.Outcome switch
            {
                EnsureExtractedOutcome.ArchiveCorrupt => new WardrobeException(WardrobeError.AssetArchiveCorrupt, $"the stored archive for '{asset.Name}' did not re-extract to a payload matching its baseline ({result.FailureCode ?? "unknown"}) — the archive is damaged; re-import the original file", null),
                EnsureExtractedOutcome.RebuildBlocked => new WardrobeException(WardrobeError.AssetFilesInUse, $"the files for '{asset.Name}' re-extracted but could not be put in place ({result.FailureCode ?? "unknown"}) — something is holding them; retry in a moment", null),
                _ => new WardrobeException(WardrobeError.AssetFilesMissing, $"the extracted files for '{asset.Name}' are gone and cannot be rebuilt ({result.Outcome}) — re-import the asset", null),
            };
        }

        /// <summary>
        /// An unknown project throws ProjectNotProvisioned and an unknown asset throws
        /// AssetFilesMissing, each with the id in the message.
        /// </summary>
        private AvatarProject RequireProject(Guid projectId) => _projects.Find(projectId) ?? throw new WardrobeException(WardrobeError.ProjectNotProvisioned, $"avatar project {projectId} does not exist", null);

        private TELNELIN.Core.Domain.Asset RequireAsset(Guid assetId) => _assets.Find(assetId) ?? throw new WardrobeException(WardrobeError.AssetFilesMissing, $"asset {assetId} is not in the library", null);

        /// <summary><c>true</c> when something was installed.</summary>
        private async System.Threading.Tasks.Task<bool> EnsurePackagesAsync(AvatarProject project, System.Collections.Generic.IReadOnlyList<PayloadPackagePlan> plans, System.IProgress<WardrobeStage>? progress, System.Threading.CancellationToken cancellationToken)
        {
            // .uts conversion runs first on every call, even when nothing ends up being installed.
            ConvertProjectUtsMaterials(project);
            // Install lists from all plans are merged by package id, and the later plan's version
            // wins on a clash. For example, plans [X→1.0] then [X→2.0] install X at 2.0.
            var install = new Dictionary<string, string>(StringComparer.Ordinal);
            foreach (var plan in plans)
            {
                foreach (var (packageId, version) in plan.Install)
                {
                    install[packageId] = version;
                }
            }

            // Unknown packages are only journaled, with their count and any public ids that
            // PublicPackageIds.Of returns. They do not stop the install.
            var unknown = PayloadPackagePlan.UnknownOf(plans);
            if (unknown.Count > 0)
            {
                var data = new System.Collections.Generic.Dictionary<string, string> { ["count"] = unknown.Count.ToString(System.Globalization.CultureInfo.InvariantCulture) };
                var pubs = TELNELIN.Core.Import.PublicPackageIds.Of(unknown);
                if (pubs is not null && pubs.Count > 0) data["unknownPackages"] = string.Join(",", pubs);
                _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Milestone, "PayloadPackagesUnknown", data);
            }

            // With nothing to install, the method returns false without checking that a Unity
            // project exists on disk.
            if (install.Count == 0)
            {
                return false;
            }

            // The Unity project folder must exist before installing. The InstallingPackages stage
            // is reported only when an install actually happens.
            RequireUnityProject(project);
            progress?.Report(WardrobeStage.InstallingPackages);
            try
            {
                // The editor host decides the returned value. UnityProjectPath is non-null here
                // because RequireUnityProject has just checked it.
                return await _editorHost.EnsurePackagesAsync(project.UnityProjectPath!, install, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception error) when (error is InvalidOperationException or IOException or HttpRequestException)
            {
                // Only invalid-operation, IO and HTTP failures are wrapped as
                // PackageInstallFailed, listing the requested ids. Other exceptions, including
                // cancellation, pass through unchanged.
                throw new WardrobeException(WardrobeError.PackageInstallFailed, $"could not install {string.Join(", ", install.Keys)} into the project: {error.Message}", error);
            }
        }

        /// <summary>
        /// Converts the project's .uts materials and records what changed; the materials it
        /// could not read are recorded again only when that list changed.
        /// </summary>
        private void ConvertProjectUtsMaterials(AvatarProject project)
        {
            // A project without a Unity folder on disk is skipped without conversion or
            // journaling.
            var root = project.UnityProjectPath;
            if (root is null || !Directory.Exists(root))
            {
                return;
            }
            var (count, unreadable) = ProjectMaterialConverter.ConvertUtsMaterials(root);
            // The unreadable paths are sorted and newline-joined, so the same set in any order
            // compares equal to the value stored last time.
            var unreadableList = string.Join('\n', unreadable.Order(StringComparer.OrdinalIgnoreCase));
            // _utsUnreadableNamed holds, for each project root, the unreadable list seen on the
            // previous call. It is overwritten on every call, before the journaling decision.
            var spoken = _utsUnreadableNamed.TryGetValue(root, out var previous) ? previous : string.Empty;
            _utsUnreadableNamed[root] = unreadableList;
            // Journals when anything converted, or when unreadable materials exist and differ
            // (ignoring case) from last time. For example, the same two unreadable files on a
            // second call with zero conversions record nothing, and an empty unreadable list never
            // triggers a record by itself.
            if (count > 0 || (unreadable.Count > 0 && !string.Equals(unreadableList, spoken, StringComparison.OrdinalIgnoreCase)))
            {
                var data = new System.Collections.Generic.Dictionary<string, string> { ["count"] = count.ToString(CultureInfo.InvariantCulture) };
                if (unreadable.Count > 0)
                {
                    data["unreadable"] = unreadable.Count.ToString(CultureInfo.InvariantCulture);
                    // Only the first unreadable path, made project-relative, goes into the record.
                    data["unreadableAt"] = ProjectRelative(root, unreadable[0]);
                }
                _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Milestone, "UtsMaterialsConverted", data);
            }
        }

        /// <summary>
        /// The configurator package, planned only where the project asked for the standard
        /// socket set.
        /// </summary>
        private PayloadPackagePlan StandardSocketPackagePlan(AvatarProject project) => project.StandardSocketSet is null ? PayloadPackagePlan.Empty : new PayloadPackagePlan(StandardSocketSpecLists.ConfiguratorPackage(_versions), Array.Empty<string>());

        /// <summary>
        /// The package is planned only for the All or Beyond variants, and only when GoGoLocoCopy
        /// reports the package as the source. Every other value, including null, yields the empty
        /// plan.
        /// </summary>
        private PayloadPackagePlan GoGoLocoPackagePlan(AvatarProject project) => project.GoGoLoco switch
        {
            GoGoLocoVariant.All or GoGoLocoVariant.Beyond when GoGoLocoCopy.SourceFor(project.UnityProjectPath, project.GoGoLoco!.Value) == GoGoLocoSource.Package => new PayloadPackagePlan(GoGoLocoPackage.Package(_versions), Array.Empty<string>()),
            _ => PayloadPackagePlan.Empty,
        };

        /// <summary>
        /// Throws ProjectNotProvisioned when the path is unset or the folder is missing.
        /// </summary>
        private static void RequireUnityProject(AvatarProject project)
        {
            if (project.UnityProjectPath is null || !Directory.Exists(project.UnityProjectPath))
            {
                throw new WardrobeException(WardrobeError.ProjectNotProvisioned, "project '" + project.Name + "' has no Unity project on disk", null);
            }
        }

        /// <summary>
        /// Clears a project's pending-import marker once the editor reports a compile without
        /// failure.
        /// </summary>
        private async Task ClearSettledPendingImportAsync(TELNELIN.Core.Domain.AvatarProject project, CancellationToken cancellationToken)
        {
            // Without a pending-imports store, or without a marker for this project, there is
            // nothing to settle and the editor is not contacted.
            if (_pendingImports?.Read(project.Id) is null)
            {
                return;
            }

            try
            {
                BridgeHello? hello = await _bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
                // A null hello, or one reporting a compile failure, leaves the marker in place.
                if (hello is { CompileFailed: false })
                {
                    _pendingImports.Clear(project.Id, null);
                    _journal?.Record(TELNELIN.Core.Telemetry.JournalEventKind.Action, "PendingImportCleared", new System.Collections.Generic.Dictionary<string, string> { ["why"] = "compiles" });
                }
            }
            catch (BridgeException)
            {
                // the editor did not answer — the marker holds the place for the next contact
            }
        }

        /// <summary>
        /// This public overload resolves the project first, so an unknown id throws
        /// ProjectNotProvisioned before any search.
        /// </summary>
        public TELNELIN.Core.Bridge.CompileCulprit? FindCompileCulprit(System.Guid projectId, System.Collections.Generic.IReadOnlyList<string> brokenPaths)
        {
            var project = RequireProject(projectId);
            return FindCompileCulprit(project, brokenPaths);
        }

        private TELNELIN.Core.Bridge.CompileCulprit? FindCompileCulprit(AvatarProject project, IReadOnlyList<string> brokenPaths)
        {
            // A new finder is built on each call over the asset store and pending imports, with
            // its other two dependencies passed as null.
            return new CompileCulpritFinder(_assets, _pendingImports, null, null).Find(project, brokenPaths);
        }
    }
}
