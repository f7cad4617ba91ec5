using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Views;

/// <summary>The compile-retry panel's "import the piece" fix for a piece being added.</summary>
internal static class VrcwUnityState
{
    /// <summary>Sets the project's import options so the piece's materials merge into the
    /// avatar's. Always fails: see the comment below.</summary>
    public static Task EnsureSafetyOptionsAsync(IProgress<string> progress, bool mergeMaterials)
        // No Core service or bridge method merges the piece's materials into the avatar's; the retry
        // reports the import as still failing to compile.
        => Task.FromException(new WardrobeException(WardrobeError.ImportCompileFailed, "The material merge is not available in this program."));
}
