using TELNELIN.Core.Bridge;

namespace TELNELIN.App.Views;

/// <summary>The compile-retry panel's "import the piece anyway" fix for a piece being taken off.</summary>
internal static class WardrobeRollback
{
    /// <summary>Puts the set taken off (from <paramref name="oldestId"/>) back with its materials
    /// merged into the avatar's. Always fails: see the comment below.</summary>
    public static Task ArrangeMergeAsync(CompileCulprit culprit, Guid oldestId, bool mergeMaterials, IProgress<string> progress)
        // No Core service or bridge method merges the piece's materials into the avatar's.
        => Task.FromException(new NotSupportedException("The material merge is not available in this program."));
}
