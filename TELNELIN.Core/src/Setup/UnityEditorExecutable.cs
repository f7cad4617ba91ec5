using System.Diagnostics;
using System.IO;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Unity's own file name for the editor, and the editor's version read from the file rather than guessed.
///
/// One version read and one verdict, so that an executable is never judged from a folder someone chose, and an
/// editor's file is never read twice for two conclusions.
/// </summary>
public static class UnityEditorExecutable
{
    /// <summary>The name a Unity editor install's executable has on Windows.</summary>
    public const string FileName = "Unity.exe";

    /// <summary>Whether this is the editor's executable, by the one name an editor install has, compared the way
    /// the file system compares names.</summary>
    public static bool IsEditorFileName(string path) => string.Equals(Path.GetFileName(path), FileName, StringComparison.OrdinalIgnoreCase);

    /// <summary>The editor at <paramref name="path"/>'s own version, from the file's product version; where the file
    /// carries none, the name of the folder two levels up.</summary>
    public static string ReadVersion(string path)
    {
        // Null or empty product version both fall through to the folder name, e.g.
        // ".../2022.3.22f1/Editor/Unity.exe" gives "2022.3.22f1".
        var productVersion = ReadProductVersion(path);
        return productVersion is { Length: > 0 } productVersionToken
            ? productVersionToken
            // No version information: the folder is all the identity the file has left, and it is at least
            // nameable rather than null.
            : Path.GetFileName(Path.GetDirectoryName(Path.GetDirectoryName(path)) ?? string.Empty);
    }

    /// <summary>Reads <paramref name="path"/>'s version and reaches one verdict about it: one version read,
    /// one catalog comparison, and the file never read twice for two conclusions.</summary>
    public static UnityEditorPick Inspect(string path, KnownGoodVersions versions)
    {
        ArgumentNullException.ThrowIfNull(versions);

        // The name is checked before the file system, so a wrongly named path is rejected without
        // touching the disk.
        if (string.IsNullOrWhiteSpace(path) || !IsEditorFileName(path) || !File.Exists(path))
        {
            return new UnityEditorPick(UnityEditorPickVerdict.NotUnity, null);
        }

        var version = ReadVersion(path);
        // Ordinal, exact comparison: a version differing only by case or whitespace counts as
        // wrong.
        if (version != versions.Unity.Version)
        {
            // An empty version is reported as null, so a caller never shows a blank version.
            return new UnityEditorPick(UnityEditorPickVerdict.WrongVersion, version.Length > 0 ? version : null);
        }

        return new UnityEditorPick(UnityEditorPickVerdict.Usable, version);
    }

    /// <summary>The file's <c>ProductVersion</c>, cut at any build suffix, or null where it cannot be read.</summary>
    private static string? ReadProductVersion(string path)
    {
        try
        {
            var productVersion = FileVersionInfo.GetVersionInfo(path).ProductVersion;
            if (string.IsNullOrWhiteSpace(productVersion))
            {
                return null;
            }

            // Only ever the part before a build's own `_suffix`; when there is none the whole token is the answer.
            var suffix = productVersion.IndexOf('_', StringComparison.Ordinal);
            // Suffix above zero only: a leading underscore keeps the whole token. A cut token is
            // not trimmed, while an uncut one is.
            return suffix > 0 ? productVersion[..suffix] : productVersion.Trim();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            return null;
        }
    }
}
