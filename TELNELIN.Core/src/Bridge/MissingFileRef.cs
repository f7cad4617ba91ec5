using System.Text.RegularExpressions;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// One reference named on a line of the missing-file report: a project path,
/// an asset GUID, or neither.
/// </summary>
public sealed record MissingFileRef(string? ProjectPath, string? AssetGuid)
{
    /// <summary>A line that names only an asset GUID.</summary>
    private static readonly Regex GuidLine =
        new(@"^GUID (?<guid>[0-9a-fA-F]{32})$", RegexOptions.CultureInvariant);

    /// <summary>
    /// A line that is just a project path, or one that ends with "from "
    /// followed by a project path.
    /// </summary>
    private static readonly Regex AssetPathLine =
        new(@"^(?:.* from )?(?<path>Assets/.+)$", RegexOptions.CultureInvariant);

    /// <summary>There is something identifiable here — a path or a GUID.</summary>
    public bool IsKnown => ProjectPath is not null || AssetGuid is not null;

    /// <summary>
    /// Reads a line of the Missing File report.
    /// </summary>
    public static MissingFileRef? Parse(string line)
    {
        ArgumentNullException.ThrowIfNull(line);

        // Backslashes become forward slashes so a Windows-style path still matches the "Assets/"
        // pattern.
        var text = line.Trim().Replace('\\', '/');

        // Path is tried before GUID, so a line naming both yields only the path.
        var path = AssetPathLine.Match(text);
        if (path.Success)
        {
            return new MissingFileRef(path.Groups["path"].Value.Trim(), null);
        }

        // A line naming packages is no file reference at all and gives null, not an unknown
        // reference.
        if (BuildCause.PackagesIn([text]).Count > 0)
        {
            return null;
        }

        var guid = GuidLine.Match(text);
        // GUIDs are lowered so the same asset read in either case compares equal.
        return guid.Success
            ? new MissingFileRef(null, guid.Groups["guid"].Value.ToLowerInvariant())
            : new MissingFileRef(null, null);
    }
}
