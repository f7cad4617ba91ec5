namespace TELNELIN.Detection;

/// <summary>
/// A body family: a named set of body meshes with its aliases.
/// </summary>
public sealed class BodyFamily
{
    public required string Slug { get; init; }

    public required string DisplayName { get; init; }

    public required IReadOnlyList<string> Aliases { get; init; }

    /// <summary>
    /// Members are the body mesh names that make up this family.
    /// </summary>
    public required IReadOnlyList<string> Members { get; init; }
}
