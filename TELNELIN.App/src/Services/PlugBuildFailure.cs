using System.Text.RegularExpressions;

namespace TELNELIN.App.Services;

/// <summary>
/// Whether a failed build names a plug that has no mesh to ride on: the one build failure the
/// test and upload copy describe on its own, read from the failure's text.
/// </summary>
internal static partial class PlugBuildFailure
{
    /// <summary>Whether the failure's technical text names a plug without a mesh.</summary>
    public static bool IsMissingMesh(string? text) => text is { Length: > 0 } && MissingMesh().IsMatch(text);

    /// <summary>Whether the failure, or any failure inside it, names a plug without a mesh.</summary>
    public static bool IsMissingMesh(Exception exception)
    {
        for (Exception? e = exception; e is not null; e = e.InnerException)
        {
            if (IsMissingMesh(e.Message)) return true;
        }
        return false;
    }

    [GeneratedRegex(@"\bplugs?\b.*?\b(no|missing|without|null|none)\b.*?\bmesh|\bmesh\b.*?\b(missing|not found|is null)\b.*?\bplugs?\b",
        RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant)]
    private static partial Regex MissingMesh();
}
