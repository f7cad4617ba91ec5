using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

/// <summary>
/// A category verdict and the evidence behind it.
/// </summary>
public sealed class CategoryVerdict
{
    public required AssetCategory Category { get; init; }

    /// <summary>
    /// Confidence has no range enforced here.
    /// </summary>
    public required double Confidence { get; init; }

    public required IReadOnlyList<string> Reasons { get; init; }

    /// <summary>
    /// Defaults to false when not set.
    /// </summary>
    public bool CompleteBody { get; init; }
}
