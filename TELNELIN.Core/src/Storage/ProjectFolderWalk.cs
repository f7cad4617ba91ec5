namespace TELNELIN.Core.Storage;

/// <summary>
/// Walks a project folder tree the way the scans over a Unity project need: a folder that cannot
/// be read is recorded and skipped instead of ending the walk, a folder link is followed once,
/// and the caller decides which subfolders are entered.
/// </summary>
public static class ProjectFolderWalk
{
    /// <summary>
    /// The files under <paramref name="root"/> matching <paramref name="pattern"/>, folder by
    /// folder. A folder that cannot be listed goes into <paramref name="unreadable"/>; a subfolder
    /// is entered only when <paramref name="descend"/> allows it and, with a
    /// <paramref name="seen"/> set, only the first time its resolved path comes up.
    /// </summary>
    public static IEnumerable<string> Files(string root, string pattern, ICollection<string> unreadable,
        Func<string, bool>? descend = null, ISet<string>? seen = null)
    {
        var pending = new Stack<string>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            var folder = pending.Pop();
            string[] files, folders;
            try
            {
                files = Directory.GetFiles(folder, pattern);
                folders = Directory.GetDirectories(folder);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                unreadable.Add(folder);
                continue;
            }

            foreach (var file in files.Order(StringComparer.Ordinal))
            {
                yield return file;
            }

            foreach (var child in folders.OrderDescending(StringComparer.Ordinal))
            {
                if (descend?.Invoke(child) == false)
                {
                    continue;
                }

                if (seen is not null && (Resolve(child) is not { } resolved || !seen.Add(resolved)))
                {
                    continue;
                }

                pending.Push(child);
            }
        }
    }

    /// <summary>The folder's full path with any link followed and no trailing separator; null
    /// when it is not a folder or its link cannot be followed.</summary>
    public static string? Resolve(string path)
    {
        try
        {
            var folder = new DirectoryInfo(path);
            if (!folder.Exists)
            {
                return null;
            }

            var target = folder.LinkTarget is null ? folder.FullName : folder.ResolveLinkTarget(returnFinalTarget: true)?.FullName;
            return target is null ? null : Path.TrimEndingDirectorySeparator(Path.GetFullPath(target));
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
