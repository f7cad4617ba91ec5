using TELNELIN.Core.Bridge;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Views;

/// <summary>The compile-retry panel's "import the piece anyway" fix when the action also takes a set off.</summary>
internal static class WardrobeRollback
{
    /// <summary>Imports the piece with its materials merged into the avatar's, then puts back the set
    /// taken off from <paramref name="oldestId"/> on. Always fails: see the comment below.</summary>
    public static Task ArrangeMergeAsync(CompileCulprit culprit, Guid oldestId, bool mergeMaterials, IProgress<string> progress)
        // No Core service or bridge method merges the piece's materials into the avatar's; the retry
        // reports the import as still failing to compile.
        => Task.FromException(new WardrobeException(WardrobeError.ImportCompileFailed, "The material merge is not available in this program."));
}
