/*
 * Init-only records for a grouped, filterable list of bases, where each group pairs a title with
 * its options.
 */
namespace TELNELIN.App.Controls;

public sealed class BaseOption
{
    public required string Slug { get; init; }
    public required string DisplayName { get; init; }
    public required string SearchText { get; init; }

    /// <summary>
    /// Shows the option as its display name wherever it is turned into text.
    /// </summary>
    public override string ToString() => DisplayName;
}

public sealed class BaseOptionGroup
{
    public required string Title { get; init; }
    public required List<BaseOption> Items { get; init; }
}
