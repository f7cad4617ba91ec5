using System.Text.Json;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>One file out of a package.</summary>
/// <param name="AbsolutePath">Where the file sits on disk right now.</param>
/// <param name="RelativePath">Its path inside the package, '/' separated - what a package declares for it.</param>
public sealed record PayloadPackageFile(string AbsolutePath, string RelativePath);

/// <summary>The roots of a scene as the payload's packages declared them.</summary>
/// <param name="Roots">Object paths relative to the scene root.</param>
/// <param name="Absent">True when no package named the scene.</param>
public sealed record PayloadSceneRoots(IReadOnlyList<string> Roots, bool Absent = false)
{
    /// <summary>No package named the scene.</summary>
    public static PayloadSceneRoots NotFound { get; } = new(Array.Empty<string>(), Absent: true);
}

/// <summary>
/// Facts read from the payload's package files.
/// </summary>
/// <param name="PackageIds">Every package id, deduplicated and sorted.</param>
/// <param name="EmbeddedPackages">The embedded packages found in the payload.</param>
/// <param name="AssemblyDefinitionGuids">The assembly definition guids the payload recorded.</param>
public sealed record PayloadPackageScan(
    IReadOnlyList<string> PackageIds,
    IReadOnlyList<EmbeddedPackage> EmbeddedPackages,
    IReadOnlyList<string> AssemblyDefinitionGuids)
{
    /// <summary>
    /// One shared instance for a payload with no package files; its lists are empty arrays, never
    /// null.
    /// </summary>
    public static readonly PayloadPackageScan Empty = new(
        Array.Empty<string>(), Array.Empty<EmbeddedPackage>(), Array.Empty<string>());
}

/// <summary>Reads a payload's package files.</summary>
public interface IPayloadPackageScanner
{
    /// <summary>
    /// Scans the package files already extracted.
    /// </summary>
    /// <param name="packageFiles">
    /// Every file of the payload.
    /// </param>
    PayloadPackageScan Scan(IReadOnlyList<PayloadPackageFile> packageFiles, CancellationToken cancellationToken = default);

    /// <summary>The wanted prefabs that come from a legacy SDK 2 package.</summary>
    public IReadOnlySet<string> LegacySdk2Prefabs(IReadOnlyList<PayloadPackageFile> packageFiles,
        IReadOnlyCollection<string> prefabPaths, CancellationToken cancellationToken = default) => new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Each wanted prefab's object tree, serialized. A prefab absent from the result had no
    /// package return for it.
    /// </summary>
    public IReadOnlyDictionary<string, string> PrefabStructures(IReadOnlyList<PayloadPackageFile> packageFiles,
        IReadOnlyCollection<string> prefabPaths, CancellationToken cancellationToken = default) => new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The object paths (relative to the scene root) that one package's definition of
    /// <paramref name="scenePath"/> says are scene roots; null when that cannot be told.
    /// </summary>
    public PayloadSceneRoots? SceneRoots(IReadOnlyList<PayloadPackageFile> packageFiles,
        string scenePath, string? scenePackage, CancellationToken cancellationToken = default) => null;
}
