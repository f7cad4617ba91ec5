using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>The project files a recipe's material customization reads: what keeps an item's files in place.</summary>
public static class RecipeExport
{
    /// <summary>Every project path the entry names: its original and swapped-in material and the textures it assigns.</summary>
    public static IReadOnlyList<string> MaterialFiles(MaterialOverrideSet entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        return
        [
            .. new[] { entry.OriginalMaterialPath, entry.SwapMaterialPath }
                .Concat(entry.Textures.Select(t => t.AssetPath))
                .Where(p => !string.IsNullOrEmpty(p))
                .Select(p => p!.Replace('\\', '/'))
                .Distinct(StringComparer.OrdinalIgnoreCase),
        ];
    }

    /// <summary>
    /// Whether any named path is one of <paramref name="files"/>, or names one of them by its
    /// <c>.meta</c> sidecar. The set's comparer decides case.
    /// </summary>
    public static bool MentionsOrNamesFile(IReadOnlyList<string> named, IReadOnlySet<string> files)
    {
        ArgumentNullException.ThrowIfNull(named);
        ArgumentNullException.ThrowIfNull(files);
        return named.Any(path => files.Contains(path) || files.Contains(path + ".meta"));
    }
}
