using System.Runtime.InteropServices;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Import;

/// <summary>
/// Resolves which folder holds the user's downloads. Release Manager and the browser both
/// save there, and the download watcher observes it.
/// </summary>
public static class DownloadsFolder
{
    /// <summary>The known-folder identifier for Downloads.</summary>
    private static readonly Guid DownloadsFolderId = new("374DE290-123F-4565-9164-39C4925E467B");

    /// <param name="settings">User settings; a configured <c>DownloadsFolder</c> wins.</param>
    /// <param name="paths">Where this instance's data lives.</param>
    /// <returns>The resolved path, or <c>null</c> when none is configured and this is a
    /// portable instance.</returns>
    public static string? Resolve(AppSettings settings, AppPaths paths)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(paths);

        // A portable instance does not fall back to the host's Downloads folder; only a
        // configured folder is used, otherwise the caller has to ask the user for one.
        if (!paths.IsDefaultRoot)
        {
            return string.IsNullOrWhiteSpace(settings.DownloadsFolder)
                ? null
                : settings.DownloadsFolder;
        }

        if (!string.IsNullOrWhiteSpace(settings.DownloadsFolder))
        {
            return settings.DownloadsFolder;
        }

        if (OperatingSystem.IsWindows() &&
            SHGetKnownFolderPath(DownloadsFolderId, 0, nint.Zero, out string? path) == 0 &&
            !string.IsNullOrEmpty(path))
        {
            return path;
        }

        // Reached on Windows when the known-folder lookup fails, and on every other OS.
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Downloads");
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)] Guid rfid,
        uint dwFlags,
        nint hToken,
        [MarshalAs(UnmanagedType.LPWStr)] out string? ppszPath);
}
