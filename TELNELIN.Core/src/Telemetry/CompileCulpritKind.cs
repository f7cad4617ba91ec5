namespace TELNELIN.Core.Telemetry;

/// <summary>The compile culprit kinds a journal line may carry (the ones the culprit finder gives).</summary>
public static class CompileCulpritKind
{
    /// <summary>Every kind the culprit finder can give.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        "libraryItem", "pinnedPackage", "unmapped",
    };
}
