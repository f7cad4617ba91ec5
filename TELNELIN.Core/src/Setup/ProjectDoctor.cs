/*
 * Checks a Unity project folder against the pins in KnownGoodVersions and repairs what it can.
 * Diagnose runs a fixed series of read-only file checks, and each check appends ProjectIssue
 * entries to one shared list. DiagnoseAsync adds the compile errors reported by an optional Unity
 * bridge connection. RepairAsync first diagnoses the project, then runs repairers that act only
 * when their issue kinds appear in that diagnosis, and ends with a fresh Diagnose so the caller
 * sees what is left. VPM installs and resolves go through IVrcGetTool, and the bridge package goes
 * through IBridgePackageInstaller.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Import;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Validates a Unity project against the <see cref="KnownGoodVersions"/> pins and repairs the mismatches.
/// </summary>
public sealed class ProjectDoctor(KnownGoodVersions versions, IVrcGetTool vrcGet, IBridgePackageInstaller bridgeInstaller, IUnityBridgeClient? bridge = null) : IProjectDoctor
{
    /// <summary>
    /// The file checks always run first. The bridge ledger is merged in only when
    /// ReadCompileErrorsAsync returns one. A ledger that is not broken is still attached to the
    /// result, but it adds no issue.
    /// </summary>
    public async Task<ProjectDiagnosis> DiagnoseAsync(string projectPath, CancellationToken cancellationToken = default)
    {
        ProjectDiagnosis diagnosis = Diagnose(projectPath);
        BridgeCompileLedger? ledger = await ReadCompileErrorsAsync(projectPath, cancellationToken).ConfigureAwait(false);
        if (ledger is null) return diagnosis;

        List<ProjectIssue> issues = [.. diagnosis.Issues];
        if (ledger.IsBroken) issues.Add(new ProjectIssue(ProjectIssueKind.ProjectCompileErrors, ledger.Summary));
        return new ProjectDiagnosis(issues, ledger);
    }

    /// <summary>
    /// Returns null in three cases: no bridge was supplied, the editor's hello names another
    /// project or carries a null CompileFailed, or the bridge throws BridgeException. The path
    /// check comes before the bridge check, so an empty path throws even without a bridge.
    /// </summary>
    public async Task<BridgeCompileLedger?> ReadCompileErrorsAsync(string projectPath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        if (bridge is null) return null;

        try
        {
            BridgeHello hello = await bridge.HelloAsync(cancellationToken).ConfigureAwait(false);
            // A null CompileFailed is treated like an unanswered bridge. It yields no ledger at
            // all, not an empty one.
            if (!ProjectOwnership.OwnsProject(hello.ProjectName, projectPath) || hello.CompileFailed is null)
                return null;
            return await bridge.ListCompileErrorsAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException)
        {
            // A compile-errors request can race a project reload. The cheap checks still stand.
            return null;
        }
    }

    /// <summary>
    /// Each sub-check appends to the same list, so the order of the calls sets the order of the
    /// issues. No bridge is consulted here, so the ledger slot is null.
    /// </summary>
    public ProjectDiagnosis Diagnose(string projectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        List<ProjectIssue> issues = [];

        // Each missing top-level folder gives its own MissingDirectory issue named by the bare
        // folder name. The later checks still run, so a missing Packages folder also produces
        // manifest issues.
        foreach (string directory in new[] { "Assets", "Packages", "ProjectSettings" })
        {
            if (!Directory.Exists(Path.Combine(projectPath, directory)))
                issues.Add(new ProjectIssue(ProjectIssueKind.MissingDirectory, directory));
        }

        DiagnoseUnityManifest(projectPath, issues);
        DiagnoseEditorVersion(projectPath, issues);
        DiagnoseVpmPackages(projectPath, issues);
        DiagnoseBridgePackage(projectPath, issues);
        DiagnoseEmbeddedPackages(projectPath, issues);
        DiagnoseRegistryDependencies(projectPath, issues);

        return new ProjectDiagnosis(issues, null);
    }

    /// <summary>
    /// Returns true only when ProjectRootRemoval reports at least one removed path. The id match is
    /// case-insensitive, but the path is built from the caller's spelling of packageId.
    /// </summary>
    public bool RemoveEmbeddedPackage(string projectPath, string packageId)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentException.ThrowIfNullOrEmpty(packageId);
        // Only a package the doctor itself flagged may be removed, so a caller cannot widen the guard with an arbitrary
        // sibling directory. An unknown id is a no-op rather than an error.
        if (!UnresolvedEmbeddedPackages(projectPath).Any(p => string.Equals(p.Id, packageId, StringComparison.OrdinalIgnoreCase)))
            return false;

        // The root is given relative to the project, with a forward slash.
        return ProjectRootRemoval.RemoveRoot(projectPath, "Packages/" + packageId).Count > 0;
    }

    /// <summary>
    /// A healthy project is returned untouched. Embedded-package and registry-cache issues have no
    /// repairer here, so they carry over into the returned diagnosis. Progress is reported once,
    /// before any repair.
    /// </summary>
    public async Task<ProjectDiagnosis> RepairAsync(string projectPath, IProgress<SetupProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ProjectDiagnosis diagnosis = Diagnose(projectPath);
        if (diagnosis.IsHealthy) return diagnosis;

        progress?.Report(new SetupProgress(SetupStage.CheckingEnvironment, null, null));

        // The folders are created before the repairs so the manifest and ProjectVersion.txt writes
        // have a parent folder. CreateDirectory leaves existing folders as they are.
        foreach (string directory in new[] { "Assets", "Packages", "ProjectSettings" })
            Directory.CreateDirectory(Path.Combine(projectPath, directory));

        RepairUnityManifest(projectPath, diagnosis);
        RepairEditorVersion(projectPath, diagnosis);
        await RepairVpmPackagesAsync(projectPath, diagnosis, cancellationToken).ConfigureAwait(false);
        RepairBridgePackage(projectPath, diagnosis);

        // The result is recomputed from disk and carries no compile ledger.
        return Diagnose(projectPath);
    }

    /// <summary>
    /// A package counts as missing when the declared version differs from the requested one by
    /// exact string comparison, or when its Packages/&lt;name&gt; folder is absent. For example,
    /// {"a": "1.2.0"} declared as 1.2.0 but with no Packages/a folder is returned. A missing or
    /// unparseable vpm-manifest.json makes every requested package missing.
    /// </summary>
    public IReadOnlyDictionary<string, string> MissingPackages(string projectPath, IReadOnlyDictionary<string, string> packages)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentNullException.ThrowIfNull(packages);

        JsonNode? vpmManifest = ReadVpmManifest(projectPath);
        Dictionary<string, string> missing = new(StringComparer.Ordinal);
        foreach ((string name, string version) in packages)
        {
            string? declared = vpmManifest?["dependencies"]?[name]?["version"]?.GetValue<string>();
            if (declared != version || !Directory.Exists(Path.Combine(projectPath, "Packages", name)))
                missing[name] = version;
        }
        return missing;
    }

    /// <summary>
    /// An empty map returns a completed task without calling the tool.
    /// </summary>
    public Task InstallPackagesAsync(string projectPath, IReadOnlyDictionary<string, string> packages, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        ArgumentNullException.ThrowIfNull(packages);
        return packages.Count == 0 ? Task.CompletedTask : vrcGet.InstallPackagesAsync(projectPath, packages, cancellationToken);
    }

    /// <summary>
    /// Shared by the manifest rewrite so the written JSON is indented.
    /// </summary>
    private static readonly JsonSerializerOptions Indented = new() { WriteIndented = true };

    private static string UnityManifestPath(string projectPath) => Path.Combine(projectPath, "Packages", "manifest.json");

    /// <summary>
    /// An unparseable manifest is reported under the MissingUnityManifest kind with a suffix, so
    /// the repairer treats it like an absent file. Only the presence of the
    /// com.unity.test-framework key is checked, not its version.
    /// </summary>
    private static void DiagnoseUnityManifest(string projectPath, List<ProjectIssue> issues)
    {
        string manifestPath = UnityManifestPath(projectPath);
        if (!File.Exists(manifestPath))
        {
            issues.Add(new ProjectIssue(ProjectIssueKind.MissingUnityManifest, manifestPath));
            return;
        }

        try
        {
            JsonNode? document = JsonNode.Parse(File.ReadAllText(manifestPath));
            if (document?["dependencies"]?["com.unity.test-framework"] is null)
                issues.Add(new ProjectIssue(ProjectIssueKind.UnityManifestMissingTestFramework, manifestPath));
        }
        catch (JsonException)
        {
            issues.Add(new ProjectIssue(ProjectIssueKind.MissingUnityManifest, manifestPath + " (unparseable)"));
        }
    }

    /// <summary>
    /// Reinstalls missing and wrong-version pins at their pinned versions, then resolves the project when a
    /// declared package is not on disk.
    /// </summary>
    private async Task RepairVpmPackagesAsync(string projectPath, ProjectDiagnosis diagnosis, CancellationToken cancellationToken)
    {
        // The package name is the first space-separated token of Detail. A MissingVpmPackage
        // detail is the bare name, while a WrongVpmPackageVersion detail reads "name declared
        // (pinned x)".
        List<string> broken = [.. diagnosis.Issues
            .Where(i => i.Kind is ProjectIssueKind.MissingVpmPackage or ProjectIssueKind.WrongVpmPackageVersion)
            .Select(i => i.Detail.Split(' ')[0])
            .Distinct()];
        if (broken.Count > 0)
        {
            // Names without a pin in either the required or the optional table are dropped before
            // the install.
            Dictionary<string, string> pins = broken.Select(name => new { name, version = PinnedVersionOf(name) })
                .Where(p => p.version is not null)
                .ToDictionary(p => p.name, p => p.version!, StringComparer.Ordinal);
            await vrcGet.InstallPackagesAsync(projectPath, pins, cancellationToken).ConfigureAwait(false);
        }

        // The resolve runs after any install, and only when some package was declared at its
        // pinned version but has no folder under Packages.
        if (diagnosis.Issues.Any(i => i.Kind == ProjectIssueKind.PackageNotMaterialized))
            await vrcGet.ResolveAsync(projectPath, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// An existing manifest keeps every key it has. Template dependencies are added only where
    /// their key is absent, so a differing version already present is not changed. An unparseable
    /// file is replaced by the template as a whole. DeepClone is needed because a JsonNode can
    /// belong to only one parent.
    /// </summary>
    private static void RepairUnityManifest(string projectPath, ProjectDiagnosis diagnosis)
    {
        if (!diagnosis.Issues.Any(i => i.Kind is ProjectIssueKind.MissingUnityManifest or ProjectIssueKind.UnityManifestMissingTestFramework))
            return;

        string path = UnityManifestPath(projectPath);
        // Merge rather than overwrite, so an author's other dependencies survive the repair.
        JsonNode template = JsonNode.Parse(KnownGoodVersions.LoadUnityManifestTemplate())!;
        JsonNode merged;
        try
        {
            merged = File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path))! : template;
            if (!ReferenceEquals(merged, template))
            {
                // A dependencies value that is not a JSON object is replaced by an empty object
                // before the template entries are added.
                JsonObject dependencies = merged["dependencies"] as JsonObject ?? [];
                merged["dependencies"] = dependencies;
                foreach (KeyValuePair<string, JsonNode?> dependency in template["dependencies"]!.AsObject())
                    dependencies[dependency.Key] ??= dependency.Value!.DeepClone();
            }
        }
        catch (JsonException)
        {
            merged = template;
        }
        File.WriteAllText(path, merged.ToJsonString(Indented));
    }

    /// <summary>
    /// The check is an ordinal substring test for "m_EditorVersion: &lt;pinned version&gt;". A
    /// missing ProjectVersion.txt also counts as a wrong editor version.
    /// </summary>
    private void DiagnoseEditorVersion(string projectPath, List<ProjectIssue> issues)
    {
        string settingsPath = Path.Combine(projectPath, "ProjectSettings", "ProjectVersion.txt");
        if (!File.Exists(settingsPath) ||
            !File.ReadAllText(settingsPath).Contains("m_EditorVersion: " + versions.Unity.Version, StringComparison.Ordinal))
        {
            issues.Add(new ProjectIssue(ProjectIssueKind.WrongEditorVersion, settingsPath));
        }
    }

    /// <summary>
    /// Rewrites the whole file as two lines, the version and the version with its revision. Any
    /// other content in the file is dropped.
    /// </summary>
    private void RepairEditorVersion(string projectPath, ProjectDiagnosis diagnosis)
    {
        if (!diagnosis.Issues.Any(i => i.Kind == ProjectIssueKind.WrongEditorVersion))
            return;

        File.WriteAllText(
            Path.Combine(projectPath, "ProjectSettings", "ProjectVersion.txt"),
            $"m_EditorVersion: {versions.Unity.Version}\n" +
            $"m_EditorVersionWithRevision: {versions.Unity.Version} ({versions.Unity.Revision})\n");
    }

    /// <summary>
    /// An absent file and unparseable JSON both return null, so callers treat both as "nothing
    /// declared".
    /// </summary>
    private static JsonNode? ReadVpmManifest(string projectPath)
    {
        string path = Path.Combine(projectPath, "Packages", "vpm-manifest.json");
        if (!File.Exists(path)) return null;

        try { return JsonNode.Parse(File.ReadAllText(path)); }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// A required pin that is not declared gives MissingVpmPackage, while an optional one that is
    /// not declared gives nothing. A declared package of either kind goes through the same version
    /// and folder check.
    /// </summary>
    private void DiagnoseVpmPackages(string projectPath, List<ProjectIssue> issues)
    {
        JsonNode? manifest = ReadVpmManifest(projectPath);

        foreach ((string name, string version) in versions.VpmPackages)
        {
            string? declared = manifest?["dependencies"]?[name]?["version"]?.GetValue<string>();
            if (declared is null)
            {
                issues.Add(new ProjectIssue(ProjectIssueKind.MissingVpmPackage, name));
                continue;
            }

            DiagnoseDeclaredPackage(projectPath, name, declared, version, issues);
        }

        // A curated optional, when present, is held to the same standards. A project without it declares nothing and is
        // left alone.
        foreach ((string name, KnownGoodVersions.OptionalVpmPackage package) in versions.OptionalVpmPackages)
        {
            string? declared = manifest?["dependencies"]?[name]?["version"]?.GetValue<string>();
            if (declared is not null)
                DiagnoseDeclaredPackage(projectPath, name, declared, package.Version, issues);
        }
    }

    /// <summary>
    /// A version mismatch takes precedence, and the folder is checked only when the version
    /// matches. For example, declared 3.5.0 against pinned 3.7.0 gives "name 3.5.0 (pinned 3.7.0)",
    /// which RepairVpmPackagesAsync splits back to the name.
    /// </summary>
    private static void DiagnoseDeclaredPackage(string projectPath, string name, string declared, string pinnedVersion, List<ProjectIssue> issues)
    {
        if (declared != pinnedVersion)
            issues.Add(new ProjectIssue(ProjectIssueKind.WrongVpmPackageVersion, $"{name} {declared} (pinned {pinnedVersion})"));
        else if (!Directory.Exists(Path.Combine(projectPath, "Packages", name)))
            issues.Add(new ProjectIssue(ProjectIssueKind.PackageNotMaterialized, name));
    }

    /// <summary>
    /// The required table wins when a name appears in both tables. Null means there is no pin, and
    /// the repair skips such a name.
    /// </summary>
    private string? PinnedVersionOf(string name)
        => versions.VpmPackages.TryGetValue(name, out string? pinned)
            ? pinned
            : versions.OptionalVpmPackages.TryGetValue(name, out KnownGoodVersions.OptionalVpmPackage? package) ? package.Version : null;

    /// <summary>
    /// A null installed version means the bridge package is missing. Otherwise the installer's
    /// NeedsInstall decides whether the version is flagged as wrong.
    /// </summary>
    private void DiagnoseBridgePackage(string projectPath, List<ProjectIssue> issues)
    {
        string? installed = bridgeInstaller.InstalledVersion(projectPath);
        if (installed is null)
        {
            issues.Add(new ProjectIssue(ProjectIssueKind.MissingBridgePackage, "com.telnelin.unitybridge"));
            return;
        }

        if (bridgeInstaller.NeedsInstall(projectPath))
            issues.Add(new ProjectIssue(ProjectIssueKind.WrongBridgePackageVersion, $"{"com.telnelin.unitybridge"} {installed} (pinned {versions.UnityBridge.Version})"));
    }

    /// <summary>
    /// One EnsureInstalled call covers both the missing case and the wrong-version case.
    /// </summary>
    private void RepairBridgePackage(string projectPath, ProjectDiagnosis diagnosis)
    {
        if (diagnosis.Issues.Any(i => i.Kind is ProjectIssueKind.MissingBridgePackage or ProjectIssueKind.WrongBridgePackageVersion))
            bridgeInstaller.EnsureInstalled(projectPath);
    }

    /// <summary>
    /// Scans <c>Packages/</c> for embedded packages whose assembly references cannot resolve.
    /// </summary>
    private void DiagnoseEmbeddedPackages(string projectPath, List<ProjectIssue> issues)
    {
        // Adds one issue per package, with the package id as the detail.
        foreach (UnresolvedEmbeddedPackage pkg in UnresolvedEmbeddedPackages(projectPath))
            issues.Add(new ProjectIssue(ProjectIssueKind.EmbeddedPackageUnresolved, pkg.Id));
    }

    /// <summary>
    /// Resolves which embedded packages cannot compile, and (per package) which references are missing.
    /// </summary>
    /// <remarks>
    /// The project GUID set is built only after a package has already qualified, and then reused.
    /// </remarks>
    internal IReadOnlyList<UnresolvedEmbeddedPackage> UnresolvedEmbeddedPackages(string projectPath)
    {
        // A directory under Packages is skipped when it is declared, is the bridge package, is
        // always present under PayloadPackagePolicy, or is a curated optional. It is also skipped
        // when its asmdefs reference no GUIDs or it holds no .cs files. What remains is reported
        // with the referenced GUIDs that are neither project GUIDs nor supplied by a declared
        // package. Packages are ordered case-insensitively by name, and GUIDs are ordered
        // ordinally. A missing Packages folder or a failure to list it gives an empty list.
        string packagesPath = Path.Combine(projectPath, "Packages");
        if (!Directory.Exists(packagesPath))
            return [];

        HashSet<string> declaredIds = DeclaredPackageIds(projectPath);
        // Every reference an embedded package names must be supplied by a declared dependency or appear as a project GUID.
        IReadOnlySet<string> suppliedGuids = PayloadPackagePolicy.SuppliedAssemblyGuids(declaredIds, versions);

        // Assigned lazily below and reused across packages.
        IReadOnlySet<string>? projectGuids = null;

        List<UnresolvedEmbeddedPackage> result = [];
        IEnumerable<string> embeddedDirectories;
        try
        {
            // ToList forces the enumeration inside the try, so listing errors are caught here
            // rather than inside the loop.
            embeddedDirectories = Directory.EnumerateDirectories(packagesPath).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return [];
        }

        foreach (string embeddedDirectory in embeddedDirectories.Order(StringComparer.OrdinalIgnoreCase))
        {
            string packageId = Path.GetFileName(embeddedDirectory);
            if (declaredIds.Contains(packageId) || string.Equals(packageId, "com.telnelin.unitybridge", StringComparison.OrdinalIgnoreCase)
                || PayloadPackagePolicy.IsAlwaysPresent(packageId, versions) || versions.OptionalVpmPackages.ContainsKey(packageId))
                continue;

            List<string> definedGuids = AssemblyDefinitions.EnumerateSafely(embeddedDirectory, "*.asmdef")
                .SelectMany(definition =>
                {
                    using var stream = File.OpenRead(definition);
                    return AssemblyDefinitions.ReferenceGuids(stream);
                })
                .Distinct(StringComparer.Ordinal)
                .ToList();
            if (definedGuids.Count == 0)
                continue;

            if (!AssemblyDefinitions.EnumerateSafely(embeddedDirectory, "*.cs").Any())
                continue;

            // Computed at most once per call, and only after some package has passed every filter
            // above.
            projectGuids ??= AssemblyDefinitions.ProjectGuids(projectPath);
            List<string> missing = definedGuids
                .Where(guid => !projectGuids.Contains(guid) && !suppliedGuids.Contains(guid))
                .Order(StringComparer.Ordinal)
                .ToList();
            if (missing.Count > 0)
                result.Add(new UnresolvedEmbeddedPackage(packageId, missing));
        }
        return result;
    }

    /// <summary>Every package id the project manifests declare, including transitive <c>locked</c> entries.</summary>
    private static HashSet<string> DeclaredPackageIds(string projectPath)
    {
        // Matching is case-insensitive. The vpm "locked" section adds entries beyond the direct
        // dependencies. A Unity manifest that cannot be read or parsed simply contributes no ids.
        HashSet<string> ids = new(StringComparer.OrdinalIgnoreCase);

        JsonNode? vpmManifest = ReadVpmManifest(projectPath);
        foreach (string section in new[] { "dependencies", "locked" })
        {
            if (vpmManifest?[section] is JsonObject entries)
                ids.UnionWith(entries.Select(kv => kv.Key));
        }

        try
        {
            string unityManifestPath = UnityManifestPath(projectPath);
            if (File.Exists(unityManifestPath) && JsonNode.Parse(File.ReadAllText(unityManifestPath))?["dependencies"] is JsonObject dependencies)
                ids.UnionWith(dependencies.Select(kv => kv.Key));
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException) { }

        return ids;
    }

    /// <summary>Flags registry dependencies the project needs but <c>Library/PackageCache/</c> does not hold.</summary>
    private void DiagnoseRegistryDependencies(string projectPath, List<ProjectIssue> issues)
    {
        // Adds nothing when Library/PackageCache or Packages is absent. Only pinned packages that
        // have a folder under Packages are inspected. A dependency is skipped when it is cached,
        // embedded, marked builtin in the lock file, a com.unity.modules.* id, or com.unity.ugui.
        // The SortedSet removes duplicates across owners and orders the issues ordinally.
        string cachePath = Path.Combine(projectPath, "Library", "PackageCache");
        string packagesPath = Path.Combine(projectPath, "Packages");
        if (!Directory.Exists(cachePath) || !Directory.Exists(packagesPath))
            return;

        HashSet<string> cached;
        HashSet<string> materialized;
        try
        {
            cached = Directory.EnumerateDirectories(cachePath).Select(Path.GetFileName).Select(name => name!.Split('@')[0])
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
            materialized = Directory.EnumerateDirectories(packagesPath).Select(Path.GetFileName).Select(name => name!)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return; }

        HashSet<string> builtin = BuiltinPackageIds(projectPath);

        SortedSet<string> missing = new(StringComparer.Ordinal);
        foreach (string owner in PinnedPackages.IdsOf(versions).Where(materialized.Contains))
        foreach (string dependency in RegistryDependencies(Path.Combine(packagesPath, owner, "package.json")))
        {
            if (cached.Contains(dependency) || materialized.Contains(dependency) || builtin.Contains(dependency)
                || dependency.StartsWith("com.unity.modules.", StringComparison.Ordinal) || dependency == "com.unity.ugui")
                continue;
            missing.Add(dependency);
        }
        issues.AddRange(missing.Select(id => new ProjectIssue(ProjectIssueKind.RegistryPackageNotCached, id)));
    }

    /// <summary>Every id a package names in its <c>package.json</c>'s <c>dependencies</c>, empty on failure.</summary>
    private static IEnumerable<string> RegistryDependencies(string packageJson)
    {
        // A missing file, or a dependencies value that is not an object, also yields an empty
        // list.
        try
        {
            return File.Exists(packageJson) && JsonNode.Parse(File.ReadAllText(packageJson))?["dependencies"] is JsonObject dependencies
                ? dependencies.Select(kv => kv.Key).ToList() : [];
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return [];
        }
    }

    /// <summary>
    /// Registry ids that <c>packages-lock.json</c> marks with <c>"source": "builtin"</c>, which resolve without a
    /// <c>Library/PackageCache</c> entry.
    /// </summary>
    /// <remarks>Tolerant: a half-written project must degrade to the plain rules rather than throwing.</remarks>
    private static HashSet<string> BuiltinPackageIds(string projectPath)
    {
        // InvalidOperationException is caught as well, because reading a non-string "source" value
        // as a string throws it.
        HashSet<string> ids = new(StringComparer.OrdinalIgnoreCase);
        try
        {
            string packageLock = Path.Combine(projectPath, "Packages", "packages-lock.json");
            if (File.Exists(packageLock) && JsonNode.Parse(File.ReadAllText(packageLock))?["dependencies"] is JsonObject lock_)
                ids.UnionWith(lock_.Where(kv => kv.Value?["source"]?.GetValue<string>() == "builtin").Select(kv => kv.Key));
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or InvalidOperationException) { }
        return ids;
    }

    /// <summary>An unresolved embedded package and the GUID references it left pointing at nothing.</summary>
    /// <param name="Id">The package directory name, which is also its id.</param>
    /// <param name="UnresolvedGuids">The referenced assembly GUIDs that neither the project nor a declared package supplies, sorted.</param>
    internal sealed record UnresolvedEmbeddedPackage(string Id, IReadOnlyList<string> UnresolvedGuids);
}
