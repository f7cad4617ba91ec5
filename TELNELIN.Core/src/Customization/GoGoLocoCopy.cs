using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// A copy of GoGo Loco that a user imported into the project's Assets by hand. A copy that carries
/// the VRCFury prefab of the chosen variant can be used as it is; one without it would clash with
/// the package, which lays down the same asset GUIDs.
/// </summary>
public sealed record GoGoLocoCopy(string Folder, IReadOnlyList<string> Prefabs)
{
    /// <summary>How deep under Assets a copy is looked for.</summary>
    private const int SearchDepth = 3;

    /// <summary>Where the variant's files come from given this copy.</summary>
    public GoGoLocoSource SourceFor(GoGoLocoVariant variant) =>
        variant == GoGoLocoVariant.None ? GoGoLocoSource.Package
        : Prefabs.Any(p => IsFuryPrefabOf(p, variant)) ? GoGoLocoSource.AssetsCopy
        : GoGoLocoSource.Conflict;

    /// <summary>Where the variant's files come from in this project: the package when it holds no copy.</summary>
    public static GoGoLocoSource SourceFor(string? unityProjectPath, GoGoLocoVariant variant) =>
        string.IsNullOrEmpty(unityProjectPath) || FindAssetsCopy(unityProjectPath) is not { } copy
            ? GoGoLocoSource.Package
            : copy.SourceFor(variant);

    /// <summary>The first folder under Assets named for GoGo Loco, with the prefabs it holds; null when there is none.</summary>
    public static GoGoLocoCopy? FindAssetsCopy(string unityProjectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(unityProjectPath);
        var assets = Path.Combine(unityProjectPath, "Assets");
        if (!Directory.Exists(assets))
        {
            return null;
        }

        var pending = new Queue<(string Path, int Depth)>([(assets, 0)]);
        while (pending.Count > 0)
        {
            var (folder, depth) = pending.Dequeue();
            IEnumerable<string> children;
            try
            {
                children = Directory.EnumerateDirectories(folder).Order(StringComparer.Ordinal).ToList();
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                continue;
            }

            foreach (var child in children)
            {
                if (Path.GetFileName(child).Contains("GoGo", StringComparison.OrdinalIgnoreCase))
                {
                    var prefabs = Directory.EnumerateFiles(child, "*.prefab", SearchOption.AllDirectories)
                        .Select(p => Path.GetRelativePath(unityProjectPath, p).Replace('\\', '/'))
                        .Order(StringComparer.Ordinal)
                        .ToList();
                    return new GoGoLocoCopy(Path.GetRelativePath(unityProjectPath, child).Replace('\\', '/'), prefabs);
                }

                if (depth + 1 < SearchDepth)
                {
                    pending.Enqueue((child, depth + 1));
                }
            }
        }

        return null;
    }

    private static bool IsFuryPrefabOf(string prefabPath, GoGoLocoVariant variant)
    {
        var name = Path.GetFileNameWithoutExtension(prefabPath);
        return name.Contains("VRCFury", StringComparison.OrdinalIgnoreCase)
            && name.Contains(variant.ToString(), StringComparison.OrdinalIgnoreCase);
    }
}
