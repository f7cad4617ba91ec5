namespace TELNELIN.Core.Bridge;

/// <summary>
/// A built-in part the bridge hid together with another object, named in With.
/// </summary>
public sealed record BridgeHiddenWith(
    string Path,
    string With);
