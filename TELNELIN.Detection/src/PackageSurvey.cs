/*
 * Immutable result types filled through object initializers: one holds what a package scan found,
 * and the other tallies how material references resolved.
 */
using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

public sealed class PackageSurvey
{
    /// <summary>
    /// The compiler rejects any initializer that leaves a required member unset.
    /// </summary>
    public required string RelativePath { get; init; }
    public required IReadOnlyDictionary<string, string> Paths { get; init; }
    public required IReadOnlyDictionary<string, PrefabInfo> Prefabs { get; init; }
    /// <summary>
    /// Defaults to an empty dictionary with case-insensitive keys, so a survey that omits Scenes
    /// can still be read without null checks.
    /// </summary>
    public IReadOnlyDictionary<string, PrefabInfo> Scenes { get; init; } =
        new Dictionary<string, PrefabInfo>(StringComparer.OrdinalIgnoreCase);
    public int UdonScriptCount { get; init; }
    public int UdonProgramAssetCount { get; init; }
    public IReadOnlyList<EmbeddedPackage> EmbeddedPackages { get; init; } = [];
    public IReadOnlyList<string> AssemblyDefinitionGuids { get; init; } = [];
    public IReadOnlyDictionary<string, IReadOnlyList<FbxModelNode>> Models { get; init; } =
        new Dictionary<string, IReadOnlyList<FbxModelNode>>(StringComparer.OrdinalIgnoreCase);
}

public sealed class MaterialCrossReference
{
    public required int Referenced { get; init; }
    public required int ResolvedInMain { get; init; }
    public required int ResolvedInCompanion { get; init; }
    public required int UnresolvedCount { get; init; }
    public required IReadOnlyList<string> UnresolvedSample { get; init; }
}
