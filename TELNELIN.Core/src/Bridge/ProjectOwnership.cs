namespace TELNELIN.Core.Bridge;

/// <summary>Whether this editor serves this project folder — the identity rule every consumer inherits.</summary>
/// <remarks>
/// The answering editor's project name is compared with the name of the project folder,
/// ignoring case.
/// </remarks>
internal static class ProjectOwnership
{
    /// <summary>
    /// The trailing separator is removed first, because "C:/Games/Sol/" would otherwise give an
    /// empty file name. Both a null name and a null file name compare equal only to null.
    /// </summary>
    public static bool OwnsProject(string answeredProjectName, string projectPath)
        => string.Equals(
            answeredProjectName,
            Path.GetFileName(Path.TrimEndingDirectorySeparator(projectPath)),
            StringComparison.OrdinalIgnoreCase);
}
