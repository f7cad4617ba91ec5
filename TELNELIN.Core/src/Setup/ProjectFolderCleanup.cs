namespace TELNELIN.Core.Setup;

/// <summary>
/// Removes what an abandoned setup run built in a project folder.
/// </summary>
public static class ProjectFolderCleanup
{
    /// <summary>The folders and files a new Unity project gets from setup.</summary>
    private static readonly string[] SetupEntries = ["Assets", "Packages", "ProjectSettings", "Library", "Logs", "Temp", "UserSettings"];

    /// <summary>
    /// A folder setup made is removed whole. A folder that was there before loses only what setup
    /// puts into a project, so what the user kept there stays. False when something could not be
    /// removed (held open, denied); the caller tries again on a later run.
    /// </summary>
    public static Task<bool> TryRemoveAsync(string projectPath, bool directoryExistedBefore) => Task.Run(() =>
    {
        try
        {
            if (!Directory.Exists(projectPath))
                return true;
            if (!directoryExistedBefore)
            {
                Directory.Delete(projectPath, recursive: true);
                return true;
            }
            foreach (var entry in SetupEntries)
            {
                var path = Path.Combine(projectPath, entry);
                if (Directory.Exists(path))
                    Directory.Delete(path, recursive: true);
            }
            return true;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    });
}
