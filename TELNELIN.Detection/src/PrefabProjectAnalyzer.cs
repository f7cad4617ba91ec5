/*
 * Holds data shapes for prefab detection, with no behaviour of their own. The internal records
 * describe a prefab instance in a parsed graph: its parent id, source GUID, property
 * modifications, removed object ids and whether components are removed. The public classes carry
 * ranking results: a PrefabRanking bundles an optional main PrefabCandidate, the full candidate
 * list, an optional SceneCandidate and package choices.
 */
using System.Text.Json;
using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

internal sealed record PrefabGraphInstance(
    long Parent,
    string SourceGuid,
    IReadOnlyList<PrefabGraphModification> Modifications,
    IReadOnlyList<long> RemovedObjects,
    bool RemovesComponents);

internal sealed record PrefabGraphModification(
    long TargetId,
    string? TargetGuid,
    string Property,
    string? Value);

public sealed class PrefabCandidate
{
    public required string ProjectPath { get; init; }
    public required string PackagePath { get; init; }
    public required double Score { get; init; }
    public required bool IsFullAvatar { get; init; }
    /// <summary>
    /// Nullable, so a null here stays distinct from false, unlike the required IsFullAvatar.
    /// </summary>
    public bool? IsAvatar { get; init; }
    public required int RendererCount { get; init; }
    public bool? ShowsSomething { get; init; }
    public required string Health { get; init; }
    public string? SourceModelName { get; init; }
    /// <summary>
    /// Defaults to an empty list, so readers can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<string> MissingModelGuids { get; init; } = [];
}

public sealed class SceneCandidate
{
    public required string ProjectPath { get; init; }
    public required string PackagePath { get; init; }
    public required IReadOnlyList<string> Roots { get; init; }
    public required int SkinnedMeshRendererCount { get; init; }
    public IReadOnlyList<string> Packages { get; init; } = [];
}

public sealed class PrefabRanking
{
    public PrefabCandidate? Main { get; init; }
    public required IReadOnlyList<PrefabCandidate> Candidates { get; init; }
    public SceneCandidate? Scene { get; init; }
    public IReadOnlyList<PackageChoice> PackageChoices { get; init; } = [];
}
