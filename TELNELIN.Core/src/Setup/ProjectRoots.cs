namespace TELNELIN.Core.Setup;

/// <summary>
/// The top-level folder of a Unity project that owns a path: an embedded package
/// (<c>Packages/&lt;id&gt;</c>) or a folder directly under <c>Assets</c> (<c>Assets/&lt;folder&gt;</c>).
/// Paths are project-relative; backslashes read as forward slashes.
/// </summary>
public static class ProjectRoots
{
    /// <summary>
    /// The root that owns <paramref name="path"/>: its first two segments ("Packages/com.x.y/Runtime/a.cs"
    /// gives "Packages/com.x.y", "Assets/Outfit/Mesh.fbx" gives "Assets/Outfit"). A path of one or two
    /// segments is its own root.
    /// </summary>
    public static string OwningRoot(string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        var normalized = path.Replace('\\', '/').Trim('/');
        var first = normalized.IndexOf('/');
        if (first < 0)
        {
            return normalized;
        }

        var second = normalized.IndexOf('/', first + 1);
        return second < 0 ? normalized : normalized[..second];
    }

    /// <summary>Whether <paramref name="root"/> is an embedded package's folder, <c>Packages/&lt;id&gt;</c>.</summary>
    public static bool IsEmbeddedPackageRoot(string root)
    {
        if (string.IsNullOrEmpty(root))
        {
            return false;
        }

        var normalized = root.Replace('\\', '/').TrimEnd('/');
        return normalized.StartsWith("Packages/", StringComparison.OrdinalIgnoreCase)
            && normalized.Length > "Packages/".Length
            && normalized.IndexOf('/', "Packages/".Length) < 0;
    }
}
