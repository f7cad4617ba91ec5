using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Setup;

// Facts an editor install is judged by, held apart from the wording shown to the player so a
// wording change cannot move a classification and a new cause is one enum member and one token.
public sealed partial record HubEditorInstallFacts(
    HubCause Cause,
    long InstallRunMs,
    int Attempts,
    long? ListingMs,
    HubListingOutcome? ListingOutcome,
    long EditorFreeMb,
    bool? InstallPathCustom)
{
    /// <summary>
    /// Extra facts set by init, left null when not gathered.
    /// </summary>
    public string? InstallDrive { get; init; }

    public VersionFolderState? VersionFolder { get; init; }

    public string? LeftoverMove { get; init; }

    public string? LeftoverFolder { get; init; }

    /// <summary>
    /// Invariant culture keeps numbers in this line free of locale separators whatever the player's
    /// settings.
    /// </summary>
    public override string ToString() => string.Create(CultureInfo.InvariantCulture,
        $"hubCause {CauseToken}, runs {Attempts}, runMs {InstallRunMs}, listing {(ListingOutcome is { } listing ? Token(listing) : "none")}, editorFreeMb {EditorFreeMb}, versionFolder {(VersionFolder is { } folder ? Token(folder) : "none")}, leftoverMove {LeftoverMove ?? "none"}");

    public string CauseToken => Token(Cause);

    // The cause vocabulary a success file may name, from the enum so a new cause is added once.
    public static IReadOnlySet<string> AllCauses { get; } =
        new HashSet<string>(Enum.GetValues<HubCause>().Select(Token), StringComparer.Ordinal);

    /// <summary>
    /// Each token is the spelling a success file names; an enum value without an arm throws rather
    /// than writing an unreadable token.
    /// </summary>
    public static string Token(HubCause cause) => cause switch
    {
        HubCause.ElevationDeclined => "elevationDeclined",
        HubCause.DiskFull => "diskFull",
        HubCause.Network => "network",
        HubCause.AlreadyInstalled => "alreadyInstalled",
        HubCause.Unknown => "unknown",
        _ => throw new ArgumentOutOfRangeException(nameof(cause), cause, null),
    };

    public static string Token(VersionFolderState state) => state switch
    {
        VersionFolderState.Absent => "absent",
        VersionFolderState.Fresh => "fresh",
        VersionFolderState.Husk => "husk",
        VersionFolderState.Complete => "complete",
        VersionFolderState.Unknown => "unknown",
        _ => throw new ArgumentOutOfRangeException(nameof(state), state, null),
    };

    public static string Token(HubListingOutcome outcome) => outcome switch
    {
        HubListingOutcome.Ok => "ok",
        HubListingOutcome.Timeout => "timeout",
        HubListingOutcome.Failed => "failed",
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, null),
    };

    // Under this age a version folder the Hub has left standing belongs to an install the player may
    // still be running, so the wizard leaves it to them instead of touching it.
    public static readonly TimeSpan LeftoverQuiet = TimeSpan.FromMinutes(5);

    // A Unity.exe more than this many path segments below the version folder is something else.
    internal const int UnityExeDepth = 3;

    // A real version folder is a few thousand entries; past this the probe answers Unknown
    // rather than walk the rest.
    internal const int ProbeEntryLimit = 200_000;

    // What a folder the Hub has given up on looks like: no Unity.exe anywhere, nothing written for
    // LeftoverQuiet. Anything it cannot read stays Unknown, anything recently written is Fresh.
    public static VersionFolderState Probe(string versionFolder, DateTimeOffset now, int entryLimit = ProbeEntryLimit)
    {
        // Any IO, access or path failure below ends as Unknown, never as an exception to the
        // caller.
        try
        {
            var root = new DirectoryInfo(versionFolder);
            if (!root.Exists) return VersionFolderState.Absent;

            // Reparse points are refused outright: the search is plain enumeration with no following,
            // but a link could still be a door out of the tree the Hub was meant to install into.
            if (root.Attributes.HasFlag(FileAttributes.ReparsePoint)) return VersionFolderState.Unknown;

            // The usual layout is checked first so a finished install answers without walking the
            // tree.
            var unityExe = Path.Combine(root.FullName, "Editor", "Unity.exe");
            if (File.Exists(unityExe)) return VersionFolderState.Complete;

            // One pass counts, finds, and remembers the newest write together, which is what the
            // search would otherwise have to walk the tree a second time to learn.
            var newest = Newest(root);
            var seen = 0;
            // Inaccessible entries are not skipped, so an unreadable subfolder throws and lands in
            // the catch as Unknown instead of passing as Husk.
            foreach (var entry in root.EnumerateFileSystemInfos("*",
                         new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = false, AttributesToSkip = FileAttributes.None }))
            {
                // A link met inside the tree also makes the answer Unknown, as does passing the
                // entry limit.
                if (++seen > entryLimit || entry.Attributes.HasFlag(FileAttributes.ReparsePoint)) return VersionFolderState.Unknown;
                if (entry is FileInfo
                    && entry.Name.Equals("Unity.exe", StringComparison.OrdinalIgnoreCase)
                    && Path.GetRelativePath(root.FullName, entry.FullName).Split(Path.DirectorySeparatorChar).Length <= UnityExeDepth)
                    return VersionFolderState.Complete;

                var entryNewest = Newest(entry);
                if (entryNewest > newest) newest = entryNewest;
            }

            // Newest comes from UTC file times, so the comparison uses now in UTC; a write 4
            // minutes ago gives Fresh, 6 minutes ago Husk.
            return now.UtcDateTime - newest < LeftoverQuiet ? VersionFolderState.Fresh : VersionFolderState.Husk;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Security.SecurityException or ArgumentException or NotSupportedException)
        {
            // A vanishing file during the walk or a race-deleted root leaves the state unknown.
            return VersionFolderState.Unknown;
        }
    }

    // Creation can postdate the last write after a file is copied, so the later one counts.
    private static DateTime Newest(FileSystemInfo entry) =>
        entry.LastWriteTimeUtc > entry.CreationTimeUtc ? entry.LastWriteTimeUtc : entry.CreationTimeUtc;

    // Order matters: details that merely mention the network must not mask an elevation or space cause.
    public static HubCause Classify(string? output)
    {
        // Null output is judged as empty text and so classifies as Unknown.
        var text = WithoutNoise(output ?? string.Empty);

        // When the output holds the Hub's own "Error while installing" lines, only those are judged.
        var reason = text.Split('\n')
            .Where(line => line.Contains("Error while installing", StringComparison.OrdinalIgnoreCase))
            .ToList();
        // Without any such line the whole cleaned output is judged.
        var judged = reason.Count > 0 ? string.Join('\n', reason) : text;

        // Elevation is tested before disk space, already-installed and network, so output holding
        // several causes yields the first in this order.
        if (Matches(judged, ElevationWords)) return HubCause.ElevationDeclined;
        if (Matches(judged, DiskFullWords)) return HubCause.DiskFull;
        if (Matches(judged, AlreadyInstalledWords)) return HubCause.AlreadyInstalled;
        return Matches(judged, NetworkWords) ? HubCause.Network : HubCause.Unknown;
    }

    // Output noise that must not decide a classification: "[Experiment]" lines, the block such a line
    // opens when it ends with a bracket, blank lines, and Chromium's own log lines.
    public static string WithoutNoise(string? output)
    {
        var kept = new StringBuilder();
        // -1 means no Experiment block is open; 0 and up counts the lines dropped inside one.
        var blockLinesLeft = -1;

        foreach (var raw in (output ?? string.Empty).Split('\n'))
        {
            var line = raw.TrimEnd('\r');
            var trimmed = line.Trim();
            var isReason = trimmed.Contains("Error while installing", StringComparison.OrdinalIgnoreCase);

            // A reason line is kept even inside a block, and it closes the block.
            if (blockLinesLeft >= 0 && !isReason)
            {
                // A lone "]" or reaching MaxExperimentBlockLines ends the block, so an unclosed
                // bracket drops at most 20 lines, not the rest of the output.
                blockLinesLeft = trimmed == "]" || ++blockLinesLeft >= MaxExperimentBlockLines ? -1 : blockLinesLeft;
                continue;
            }

            blockLinesLeft = -1;
            if (!isReason && trimmed.StartsWith("[Experiment]", StringComparison.Ordinal))
            {
                // Only a line ending in '[' opens a block; other Experiment lines drop only
                // themselves.
                blockLinesLeft = trimmed.EndsWith('[') ? 0 : -1;
                continue;
            }

            if (trimmed.Length == 0 || ChromiumLogLine().IsMatch(trimmed)) continue;
            kept.Append(line).Append('\n');
        }

        // Trailing newline removed so a kept output never ends in an empty line.
        return kept.ToString().TrimEnd('\n');
    }

    // A refused "--errors" shows up as the installer saying it did not recognise the flag.
    public static bool RefusesErrorsFlag(string? output) =>
        (output ?? string.Empty).Split('\n').Any(line => line.Contains("--errors", StringComparison.OrdinalIgnoreCase)
            && Matches(line, ["unknown option", "unknown argument", "unknown flag", "unrecognized option",
                              "unrecognized argument", "invalid option"]));

    /// <summary>
    /// Words with a lowercase letter match in any case; all-capital codes such as ENOSPC must match
    /// exactly so ordinary words do not hit them.
    /// </summary>
    private static bool Matches(string text, string[] words) =>
        words.Any(word => text.Contains(word, word.Any(char.IsLower) ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));

    /// <summary>
    /// Matches prefixes such as "[1234:5678/123456.789:ERROR:...]" at the start of the trimmed
    /// line.
    /// </summary>
    [GeneratedRegex(@"^\[\d+:\d+/\d+\.\d+:(?:ERROR|WARNING|INFO|VERBOSE|FATAL)[^\]]*\]")]
    private static partial Regex ChromiumLogLine();

    internal const int MaxExperimentBlockLines = 20;

    private static readonly string[] ElevationWords =
    [
        "did not grant permission", "user did not grant", "canceled by the user", "cancelled by the user",
        "elevation prompt was cancelled", "elevation prompt was canceled",
    ];

    private static readonly string[] DiskFullWords =
    [
        "ENOSPC", "no space left", "not enough space", "not enough disk space", "insufficient disk space",
        "insufficient space", "disk is full",
    ];

    private static readonly string[] AlreadyInstalledWords = ["already installed"];

    private static readonly string[] NetworkWords =
    [
        "ETIMEDOUT", "ECONNRESET", "ECONNREFUSED", "ENOTFOUND", "EAI_AGAIN", "ENETUNREACH", "EHOSTUNREACH",
        "socket hang up", "net::ERR_", "network error", "download failed", "failed to download", "timed out",
        "getaddrinfo",
    ];
}
