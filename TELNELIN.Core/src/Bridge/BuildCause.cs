using System.Text.RegularExpressions;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The wire words for why the editor refused a build, and the package ids a refusal's text names.
/// A word the bridge sends that is not in <see cref="All"/> is not pinned: it is treated as no cause.
/// </summary>
public static class BuildCause
{
    /// <summary>VRCFury stopped the build over files the project lacks.</summary>
    public const string FuryMissingFiles = "furyMissingFiles";

    /// <summary>The build needs packages the project lacks.</summary>
    public const string MissingPackages = "missingPackages";

    /// <summary>Every wire form. Compared ordinally.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        FuryMissingFiles, MissingPackages,
    };

    /// <summary>A reverse-domain package id ("com.vrcfury.vrcfury", "nadena.dev.modular-avatar").</summary>
    private static readonly Regex PackageId =
        new(@"(?<![\w./-])(?<id>[a-z0-9][a-z0-9_-]*(?:\.[a-z0-9][a-z0-9_-]*){2,})(?![\w/-])", RegexOptions.CultureInvariant);

    /// <summary>The cause when the wire word is one of <see cref="All"/>, else null.</summary>
    public static string? Pin(string? wire) => wire is not null && All.Contains(wire) ? wire : null;

    /// <summary>
    /// The cause of a failed build: the bridge's own word when it is pinned, else
    /// <see cref="MissingPackages"/> when the dismissed dialogs or the blocking NDMF entries name
    /// packages, else null.
    /// </summary>
    public static string? FromBridge(string? wire, IReadOnlyList<BridgeDismissedDialog>? dialogs, BridgeNdmfReportSummary? ndmfReport)
    {
        if (Pin(wire) is { } pinned)
        {
            return pinned;
        }

        var lines = LinesOf(dialogs).Concat(ndmfReport?.BlockingEntries.Select(e => e.Message) ?? []);
        return PackagesIn(lines).Count > 0 ? MissingPackages : null;
    }

    /// <summary>
    /// The package ids named on lines that speak of a package, distinct and in the order first
    /// met. A line that names no package gives nothing, so a file path is never read as one.
    /// </summary>
    public static IReadOnlyList<string> PackagesIn(IEnumerable<string?> lines)
    {
        ArgumentNullException.ThrowIfNull(lines);
        var ids = new List<string>();
        foreach (var line in lines)
        {
            if (line is null || !line.Contains("package", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            foreach (Match match in PackageId.Matches(line.Replace('\\', '/')))
            {
                var id = match.Groups["id"].Value;
                if (!ids.Contains(id, StringComparer.Ordinal))
                {
                    ids.Add(id);
                }
            }
        }

        return ids;
    }

    /// <summary>The non-empty lines of the dialogs' texts.</summary>
    internal static IEnumerable<string> LinesOf(IReadOnlyList<BridgeDismissedDialog>? dialogs) =>
        (dialogs ?? []).Where(d => d.HasText)
            .SelectMany(d => d.Text.Split('\n'))
            .Select(l => l.Trim())
            .Where(l => l.Length > 0);
}
