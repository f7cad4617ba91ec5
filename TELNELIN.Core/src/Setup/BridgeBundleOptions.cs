namespace TELNELIN.Core.Setup;

/// <summary>Override for the bundled Unity bridge package source, so tests can
/// install from a fixture instead of the real app's copy next to the test host.</summary>
public sealed record BridgeBundleOptions
{
    /// <summary>
    /// Resolved against the app's base directory, so the default follows wherever the host runs
    /// from.
    /// </summary>
    public string Directory { get; init; } = Path.Combine(AppContext.BaseDirectory, "bridge", "com.telnelin.unitybridge");
}
