/*
 * Immutable records for a nested menu tree, where each item carries its child items, and for a
 * parameter-value result pair.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeTestMenuItem(
    string Name,
    string Path,
    string Type,
    string Parameter,
    double TargetValue,
    double? Value,
    IReadOnlyList<BridgeTestMenuItem> Items)
{
    /// <summary>
    /// Address starts as the Path argument unless an object initializer sets it to something else.
    /// </summary>
    public string Address { get; init; } = Path;
    public string? IconFile { get; init; }
    public string? OpenParameter { get; init; }
    public bool IsOpen { get; init; }
}

public sealed record BridgeTestControlResult(string Parameter, double Value);
