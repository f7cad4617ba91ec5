namespace TELNELIN.Core.Upload;

/// <summary>One entry in a shrink removal plan: a renderer path and its shape names.</summary>
public sealed record ShrinkRemovalEntry(
    string RendererPath,
    IReadOnlyList<string> Shapes);

/// <summary>The per-class count of specimens left out of the shrink removal plan.</summary>
public sealed record ShrinkRemovalExclusions(
    int Reserved = 0,
    int Duplicate = 0,
    int Weight = 0,
    int RecipeDriven = 0,
    int FxDriven = 0)
{
    /// <summary>The total number of excluded specimens.</summary>
    public int Total => Reserved + Duplicate + Weight + RecipeDriven + FxDriven;

    /// <summary>
    /// The default with every count at zero, so Total is zero.
    /// </summary>
    public static readonly ShrinkRemovalExclusions None = new();
}

/// <summary>The whole removal plan with its skip reason and optional detail, the exclusions, and the number of poisoned
/// renderers.</summary>
public sealed record ShrinkRemovalPlan(
    IReadOnlyList<ShrinkRemovalEntry> Entries,
    ShrinkRemovalSkipReason SkipReason,
    string? Detail,
    ShrinkRemovalExclusions Exclusions,
    int PoisonedRenderers);
