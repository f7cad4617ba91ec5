namespace TELNELIN.Core.Domain;

/// <summary>Domain helpers for declarative import target-base applicability.</summary>
public static class TargetBases
{
    /// <summary>
    /// Matched ordinally, so only the exact single asterisk means universal; padded or other
    /// wildcard forms don't.
    /// </summary>
    public const string Universal = "*";

    /// <summary>Whether a target-base marker means universal applicability.</summary>
    public static bool IsUniversal(string targetBase) => string.Equals(targetBase, Universal, StringComparison.Ordinal);
}
