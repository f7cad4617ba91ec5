using System.Text.Json;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Import;

/// <summary>
/// Reads Unity assembly definitions (<c>.asmdef</c>): the assembly name a definition declares, the
/// definitions it references by GUID, and the definitions a project already holds.
/// </summary>
public static partial class AssemblyDefinitions
{
    private const string Extension = ".asmdef";

    /// <summary>A reference by GUID is written "GUID:" and the 32 hex digits of the definition's meta file.</summary>
    private const string GuidReferencePrefix = "GUID:";

    private static readonly JsonDocumentOptions Lenient = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip,
    };

    /// <summary>The folders of a project that hold assembly definitions: its own, embedded and resolved packages.</summary>
    private static readonly string[] ProjectRoots = ["Assets", "Packages", Path.Combine("Library", "PackageCache")];

    [GeneratedRegex(@"""name""\s*:\s*""([^""]+)""", RegexOptions.CultureInvariant)]
    private static partial Regex NamePattern();

    [GeneratedRegex(@"^guid:\s*([0-9a-fA-F]{32})\s*$", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex MetaGuidPattern();

    /// <summary>Whether the (project or file) path names an assembly definition.</summary>
    public static bool IsDefinition(string path)
        => path.EndsWith(Extension, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The GUIDs a definition references, in its own order and case; references by name and an
    /// unreadable definition give none.
    /// </summary>
    public static IReadOnlyList<string> ReferenceGuids(Stream definition)
    {
        ArgumentNullException.ThrowIfNull(definition);
        try
        {
            using var document = JsonDocument.Parse(definition, Lenient);
            if (document.RootElement.ValueKind != JsonValueKind.Object
                || !document.RootElement.TryGetProperty("references", out var references)
                || references.ValueKind != JsonValueKind.Array)
                return [];
            return [.. references.EnumerateArray()
                .Where(r => r.ValueKind == JsonValueKind.String)
                .Select(r => r.GetString()!)
                .Where(r => r.StartsWith(GuidReferencePrefix, StringComparison.OrdinalIgnoreCase))
                .Select(r => r[GuidReferencePrefix.Length..].Trim())
                .Where(g => g.Length == 32 && g.All(Uri.IsHexDigit))];
        }
        catch (JsonException)
        {
            return [];
        }
    }

    /// <summary>
    /// The assembly name the definition file declares: definite when the file is valid JSON,
    /// tentative when the name could only be picked out of broken JSON, null when it names none or
    /// cannot be read.
    /// </summary>
    public static (string Name, bool Definite)? ReadIdentity(string definitionPath)
    {
        string text;
        try
        {
            text = File.ReadAllText(definitionPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }

        try
        {
            using var document = JsonDocument.Parse(text, Lenient);
            return document.RootElement.ValueKind == JsonValueKind.Object
                   && document.RootElement.TryGetProperty("name", out var name)
                   && name.ValueKind == JsonValueKind.String
                   && name.GetString() is { Length: > 0 } definite
                ? (definite, true)
                : null;
        }
        catch (JsonException)
        {
            return NamePattern().Match(text) is { Success: true } match ? (match.Groups[1].Value, false) : null;
        }
    }

    /// <summary>
    /// The files under <paramref name="directory"/> (all depths) that match
    /// <paramref name="pattern"/>; folders that cannot be read are skipped, and a missing
    /// directory gives none.
    /// </summary>
    public static IEnumerable<string> EnumerateSafely(string directory, string pattern)
        => Directory.Exists(directory)
            ? Directory.EnumerateFiles(directory, pattern, new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true })
            : [];

    /// <summary>
    /// The GUIDs of every assembly definition the project holds (read from their meta files),
    /// ignoring case.
    /// </summary>
    public static IReadOnlySet<string> ProjectGuids(string projectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        var guids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var root in ProjectRoots.Select(r => Path.Combine(projectPath, r)))
        {
            foreach (var meta in EnumerateSafely(root, "*" + Extension + ".meta"))
            {
                try
                {
                    if (MetaGuidPattern().Match(File.ReadAllText(meta)) is { Success: true } match)
                        guids.Add(match.Groups[1].Value);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                }
            }
        }
        return guids;
    }
}
