using System.Formats.Tar;
using System.IO.Compression;

namespace TELNELIN.Detection;

/// <summary>
/// Reads a <c>.unitypackage</c>: a gzipped tar of one folder per asset GUID holding
/// <c>pathname</c> (the project path), <c>asset</c> and <c>asset.meta</c>. Every read is one
/// forward pass over the archive.
/// </summary>
public static class UnityPackage
{
    /// <summary>
    /// Project path by asset GUID, read from the <c>pathname</c> members only; null when the file
    /// is not a readable package. GUIDs are looked up ignoring case.
    /// </summary>
    public static IReadOnlyDictionary<string, string>? TryReadPaths(string packagePath)
    {
        ArgumentException.ThrowIfNullOrEmpty(packagePath);

        var paths = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            ForEachMember(packagePath, (guid, member, data) =>
            {
                if (member != "pathname") return;
                using var reader = new StreamReader(data, System.Text.Encoding.UTF8, detectEncodingFromByteOrderMarks: true, -1, leaveOpen: true);
                // Only the first line is the path; a blank one names nothing.
                var path = (reader.ReadLine() ?? string.Empty).Trim();
                if (path.Length > 0) paths[guid] = path;
            });
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException or FormatException)
        {
            return null;
        }
        return paths;
    }

    /// <summary>
    /// Hands the <c>asset</c> member of every wanted GUID to <paramref name="onAsset"/>, in archive
    /// order. The stream is only valid during the call. A package that breaks off midway ends
    /// the pass quietly: what was read so far stands.
    /// </summary>
    public static void StreamAssets(string packagePath, IReadOnlySet<string> wanted, Action<string, Stream> onAsset)
    {
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        ArgumentNullException.ThrowIfNull(wanted);
        ArgumentNullException.ThrowIfNull(onAsset);
        if (wanted.Count == 0) return;

        try
        {
            ForEachMember(packagePath, (guid, member, data) =>
            {
                if (member == "asset" && wanted.Contains(guid)) onAsset(guid, data);
            });
        }
        catch (Exception ex) when (ex is InvalidDataException or IOException or UnauthorizedAccessException or FormatException)
        {
        }
    }

    private static void ForEachMember(string packagePath, Action<string, string, Stream> onMember)
    {
        using var source = File.OpenRead(packagePath);
        using var decompressed = new GZipStream(source, CompressionMode.Decompress);
        using var tar = new TarReader(decompressed);
        while (tar.GetNextEntry() is { } entry)
        {
            if (entry.EntryType is not (TarEntryType.RegularFile or TarEntryType.V7RegularFile) || entry.DataStream is null)
                continue;
            if (TrySplit(entry.Name, out var guid, out var member))
                onMember(guid, member, entry.DataStream);
        }
    }

    /// <summary>Splits "<c>[./]guid/member</c>"; false for anything but a 32-hex-digit GUID folder.</summary>
    private static bool TrySplit(string name, out string guid, out string member)
    {
        guid = member = string.Empty;
        var normalized = name.Replace('\\', '/').TrimStart('.', '/');
        var slash = normalized.IndexOf('/', StringComparison.Ordinal);
        if (slash <= 0) return false;
        guid = normalized[..slash];
        member = normalized[(slash + 1)..];
        return guid.Length == 32 && guid.All(Uri.IsHexDigit);
    }
}
