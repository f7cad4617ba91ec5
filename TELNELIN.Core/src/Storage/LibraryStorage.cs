using TELNELIN.Core.Settings;

namespace TELNELIN.Core.Storage;

/// <summary>Where downloaded asset payloads live. A user setting wins; without
/// one the app's own default folders are used.</summary>
public static class LibraryStorage
{
    public static string Resolve(AppSettings settings, AppPaths paths)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(paths);
        // A blank or whitespace-only setting counts as unset.
        return string.IsNullOrWhiteSpace(settings.LibraryFolder) ? paths.LibraryDirectory : settings.LibraryFolder;
    }

    public static string ResolveDownloadCache(AppSettings settings, AppPaths paths)
    {
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(paths);
        return string.IsNullOrWhiteSpace(settings.DownloadCacheFolder)
            ? paths.DownloadCacheDirectory
            : settings.DownloadCacheFolder;
    }

    /// <summary>One subfolder per asset.</summary>
    public static string DestinationFor(string root, Guid key, string payloadFileName)
    {
        // The key is written as 32 hex digits with no dashes, which gives a folder name like
        // root/0123456789abcdef0123456789abcdef/payload.zip.
        return Path.Combine(root, key.ToString("N"), payloadFileName);
    }

    /// <summary>DownloadCache is checked before the library roots on purpose:
    /// with the default settings the cache lives under the library folder, so
    /// reading it as AppOwned would place staged files at the library root.</summary>
    public static PayloadLocation Classify(string path, AppSettings settings, AppPaths paths)
    {
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(settings);
        ArgumentNullException.ThrowIfNull(paths);

        if (IsUnder(path, ResolveDownloadCache(settings, paths)))
        {
            return PayloadLocation.DownloadCache;
        }

        // Paths under the default library folder or the app root stay AppOwned even after the user
        // moves the library elsewhere.
        return IsUnder(path, Resolve(settings, paths)) || IsUnder(path, paths.LibraryDirectory) || IsUnder(path, paths.Root)
            ? PayloadLocation.AppOwned
            : PayloadLocation.External;
    }

    /// <summary>Copies next to the destination first and moves into place only
    /// when the length matches, so a truncated copy never takes the
    /// destination's name.</summary>
    public static void CopyIn(string source, string destination)
    {
        ArgumentException.ThrowIfNullOrEmpty(source);
        ArgumentException.ThrowIfNullOrEmpty(destination);

        Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
        // The staged name sits in the same folder, so the final move is a rename and does not copy
        // the data again.
        var staged = destination + ".tmp";
        File.Copy(source, staged, overwrite: true);
        // Only the length is compared, so a copy of the same length with different content would
        // still be accepted.
        if (new FileInfo(staged).Length != new FileInfo(source).Length)
        {
            File.Delete(staged);
            throw new IOException($"copy of '{source}' came out truncated");
        }

        // The overwrite replaces a previous payload with the same name; a leftover .tmp from an
        // earlier failed run is replaced when File.Copy overwrites it.
        File.Move(staged, destination, overwrite: true);
    }

    public static bool IsUnder(string path, string root) => PathScope.IsUnder(path, root);
}
