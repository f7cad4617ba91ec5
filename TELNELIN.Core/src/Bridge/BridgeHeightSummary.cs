namespace TELNELIN.Core.Bridge;

/// <summary>
/// A derived height plus the pieces it came from.
/// </summary>
public sealed record BridgeHeightSummary(
    double Requested, string Basis, double Measured, double Scale, double TotalHeight,
    double? EyeHeight, string Note);
