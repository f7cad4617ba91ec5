using System.IO;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Whether a managed Unity editor is whole enough to trust.
///
/// Whole, not exact: only the package manager server is required, because a missing one measurably breaks the
/// editor; other components do not gate this.
/// </summary>
public static class UnityEditorIntegrity
{
    /// <summary>The token for a missing package manager server. One spelling, closed and nonempty, so it can be
    /// asserted rather than matched against a message.</summary>
    public const string PackageManagerServer = "packageManagerServer";

    /// <summary>Every spelling <see cref="MissingPart"/> can return.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        PackageManagerServer,
    };

    /// <summary>From the installation, not a directory that happens to hold it.</summary>
    public static string PackageManagerServerPath(UnityInstallation editor)
    {
        ArgumentNullException.ThrowIfNull(editor);
        // The installation says where its own executable lives.
        return Path.Combine(Path.GetDirectoryName(editor.EditorExecutable) ?? string.Empty,
            "Data", "Resources", "PackageManager", "Server", "UnityPackageManager.exe");
    }

    /// <summary>The name of the requirement that failed, or null.</summary>
    public static string? MissingPart(UnityInstallation editor)
    {
        ArgumentNullException.ThrowIfNull(editor);
        // A missing executable returns null, so null alone does not mean the editor is present.
        if (!File.Exists(editor.EditorExecutable))
        {
            return null;   // nothing there to be incomplete
        }
        if (!File.Exists(PackageManagerServerPath(editor)))
        {
            return PackageManagerServer;
        }
        return null;
    }
}
