namespace TELNELIN.Core.Setup;

/// <summary>
/// Removes what an import or a package put into a Unity project: a whole root (a folder directly
/// under Assets, or an embedded package under Packages) or single entries, each with the .meta
/// file Unity keeps beside it. Paths are project-relative with forward slashes; nothing outside
/// Assets and Packages is touched.
/// </summary>
public static class ProjectRootRemoval
{
    /// <summary>Removes <paramref name="root"/> whole; returns it when something was removed, else nothing.</summary>
    public static IReadOnlyList<string> RemoveRoot(string projectPath, string root) =>
        Remove(projectPath, root, directory: true) ? [root] : [];

    /// <summary>Removes each entry that is there; returns the ones removed.</summary>
    public static IReadOnlyList<string> RemoveEntries(string projectPath, IEnumerable<string> entries) =>
        [.. entries.Where(entry => Remove(projectPath, entry, directory: false))];

    private static bool Remove(string projectPath, string entry, bool directory)
    {
        var relative = entry.Replace('\\', '/').Trim('/');
        if (!(relative.StartsWith("Assets/", StringComparison.Ordinal) || relative.StartsWith("Packages/", StringComparison.Ordinal))
            || relative.Split('/').Any(part => part is ".." or "."))
            return false;

        var path = Path.Combine(projectPath, relative.Replace('/', Path.DirectorySeparatorChar));
        try
        {
            var removed = false;
            if (Directory.Exists(path) && (directory || !File.Exists(path)))
            {
                Directory.Delete(path, recursive: true);
                removed = true;
            }
            else if (File.Exists(path))
            {
                File.Delete(path);
                removed = true;
            }
            if (File.Exists(path + ".meta"))
                File.Delete(path + ".meta");
            return removed;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
