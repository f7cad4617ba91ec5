using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// What <see cref="IAssetAnalyzer"/> is asked to read, and the hints the caller has for it.
/// </summary>
public sealed record AnalysisRequest
{
    /// <summary>The extracted folder, or one selected package file.</summary>
    public required string Path { get; init; }

    /// <summary>
    /// The item's name as the user or the store page gave it; a store page title is read as a
    /// title, anything else as the product name.
    /// </summary>
    public string? DisplayName { get; init; }

    /// <summary>Top-level folders of <see cref="Path"/> left out of the survey.</summary>
    public IReadOnlyList<string>? ExcludedFolders { get; init; }

    /// <summary>The project's base, used only to settle a tie between refused candidates.</summary>
    public string? PreferredBase { get; init; }

    /// <summary>The category to rank prefabs for, when the caller already knows it.</summary>
    public AssetCategory? RankAs { get; init; }
}
