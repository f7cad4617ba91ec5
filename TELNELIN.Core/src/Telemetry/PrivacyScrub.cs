using System.Text.RegularExpressions;
using System.Threading;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Makes local evidence safe to put on the user's own disk.
///
/// <para>Masks registered project folders, the user's profile folder, paths
/// under a profile, the names of projects in TELNELIN's projects folder, and the
/// user and machine names. Crash records pass through it before they are
/// written.</para>
/// </summary>
public static partial class PrivacyScrub
{
    /// <summary>The mask a replaced project folder reads as.</summary>
    public const string ProjectFolderMask = "<project>";

    /// <summary>The mask the folder TELNELIN's own projects live under
    /// (<c>.../TELNELIN/projects/&lt;id&gt;/...</c>) masks as.</summary>
    public const string ProjectsFolderMask = "<projects>";

    /// <summary>
    /// Matches a drive-letter path up to and including the user folder, for example C:\Users\name,
    /// but never past the next separator, so the rest of the path survives for the later steps.
    /// </summary>
    [GeneratedRegex(@"[A-Za-z]:[\\/]+Users[\\/]+[^\\/\r\n'""]+", RegexOptions.IgnoreCase)]
    private static partial Regex UserProfilePath();

    /// <summary>A path under TELNELIN's projects folder: group 1 keeps the folder,
    /// the project segment after it is masked.</summary>
    [GeneratedRegex(@"(TELNELIN[\\/]+projects[\\/]+)[^\\/\r\n'""]+", RegexOptions.IgnoreCase)]
    private static partial Regex ProjectFolderName();

    /// <summary>A file path that starts at a standalone tilde ('~\...'), as a
    /// masked profile reads. Group 1 is the lead separator run, group 2 the
    /// lead segment, group 3 the remaining separators and segments. A tilde
    /// right after a word character or a separator does not start a match,
    /// neither does '~\AppData', and a segment stops at ': ' so the text of a
    /// message after a path is not swallowed.</summary>
    [GeneratedRegex(@"(?<![\\/\w])~([\\/]+)(?!AppData(?:[\\/]|$))((?:(?!:\s)[^\\/\r\n'""])+)((?:[\\/]+(?:(?!:\s)[^\\/\r\n'""])+)+)", RegexOptions.IgnoreCase)]
    private static partial Regex UserFilePath();

    /// <summary>
    /// Matches an extension of at most 16 letters or digits at the end of a leaf. A longer or
    /// symbol-laden suffix is masked together with the name.
    /// </summary>
    [GeneratedRegex(@"\.[A-Za-z0-9]{1,16}$")]
    private static partial Regex LeafExtension();

    internal const string NameChar = @"(?:(?![\p{IsHiragana}\p{IsKatakana}\p{IsCJKUnifiedIdeographs}])[\p{L}\p{N}_-])";

    /// <summary>A trailing boundary: no further name character follows.
    /// Hiragana, katakana and CJK ideographs do not count as name characters,
    /// so a name that runs straight into CJK text still ends there.</summary>
    internal const string NameEnd = @"(?!(?:(?![\p{IsHiragana}\p{IsKatakana}\p{IsCJKUnifiedIdeographs}])[\p{L}\p{N}_-]))";

    private sealed record UserFolder(string Path, string Mask, Regex Pattern);

    /// <summary>Registered folders, replaced with their mask by every Scrub.
    /// They are kept ordered longest path first, so a folder registered
    /// inside another registered folder wins.</summary>
    private static readonly Lock UserFoldersGate = new();
    /// <summary>
    /// Copy-on-write: writers swap in a whole new sorted array under the gate, so Scrub can read it
    /// without locking and never sees it half-built.
    /// </summary>
    private static volatile UserFolder[] _userFolders = [];

    public static void AddProjectFolder(string folder) => AddUserFolder(folder, ProjectFolderMask);

    public static void AddProjectsFolder(string folder) => AddUserFolder(folder, ProjectsFolderMask);

    private static void AddUserFolder(string folder, string mask)
    {
        if (string.IsNullOrWhiteSpace(folder) || !Path.IsPathFullyQualified(folder))
        {
            return;
        }

        var trimmed = Path.TrimEndingDirectorySeparator(folder.Trim());
        // Catches both C:\ and /, whose trimmed form equals their own root.
        if (string.Equals(Path.TrimEndingDirectorySeparator(Path.GetPathRoot(trimmed) ?? string.Empty), trimmed, StringComparison.OrdinalIgnoreCase))
        {
            return; // a bare drive root masks everything - a caller bug, not a folder
        }

        using var scope = UserFoldersGate.EnterScope();
        // The path is compared ignoring case, so registering the same folder twice keeps the first
        // mask.
        if (_userFolders.Any(f => string.Equals(f.Path, trimmed, StringComparison.OrdinalIgnoreCase)))
        {
            return;
        }

        var next = _userFolders.Append(new(trimmed, mask, FolderPattern(trimmed))).OrderByDescending(f => f.Path.Length);
        _userFolders = next.ToArray();
    }

    /// <summary>A folder, matched case-insensitively and culture-invariantly
    /// with either separator between its segments, followed by
    /// <see cref="NameEnd"/> so it does not match the start of a longer name.
    /// A folder that starts with a separator keeps a leading separator run.</summary>
    internal static Regex FolderPattern(string folder)
    {
        // Every segment is escaped, so dots and other regex metacharacters in a folder name match
        // only themselves.
        var segments = folder.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries)
            .Select(Regex.Escape);
        var lead = folder.Length > 0 && (folder[0] is '/' or '\\') ? "[\\\\/]+" : string.Empty;
        return new Regex(lead + string.Join("[\\\\/]+", segments) + NameEnd,
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    }

    /// <summary>The current user's names, masked wherever a path puts one:
    /// registered folders turn into their own mask, the profile folder and
    /// any other drive's Users folder turn into ~, the project name in TELNELIN's
    /// projects folder is masked, paths under a masked profile keep only their
    /// lead segment and leaf extension, and finally the bare user and machine
    /// names are masked.</summary>
    public static string Scrub(string? text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text!;
        }

        // Registered folders go first, so they collapse to their own mask before the broader
        // profile rule can turn their prefix into ~.
        foreach (var folder in _userFolders)
        {
            text = folder.Pattern.Replace(text, folder.Mask);
        }

        // SpecialFolder.UserProfile is the runtime's own source for the
        // profile folder (USERPROFILE on windows, $HOME on posix).
        var profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (!string.IsNullOrEmpty(profile))
        {
            // A plain, case-ignoring text replace: the profile is masked even outside a path
            // context.
            text = text.Replace(profile, "~", StringComparison.OrdinalIgnoreCase);
        }

        // Any profile under a drive's Users folder, not only the current one.
        text = UserProfilePath().Replace(text, "~");

        // TELNELIN's projects folder keeps its shape; the project name goes.
        text = ProjectFolderName().Replace(text, "$1~");

        // Paths under a masked profile keep their lead segment and leaf
        // extension; every other segment is masked.
        text = UserFilePath().Replace(text, MaskUserFile);

        // The bare names come last, after the path rules have already taken the names out of every
        // path.
        var identity = IdentityNames.Value;
        return identity is null ? text : identity.Replace(text, "~");
    }

    private static string MaskUserFile(Match m)
    {
        // group 1 = the lead separator(s), group 2 = the lead segment, group 3 = the
        // remaining separators plus every later segment. Each later segment is
        // masked; the last one keeps its extension.
        var lead = m.Groups[1].Value;
        var segments = m.Groups[3].Value.Split(['\\', '/'], StringSplitOptions.RemoveEmptyEntries);
        // The lead separator run is reused between segments, so ~\docs\a\b.txt becomes
        // ~\docs\~\~.txt.
        var sb = new System.Text.StringBuilder("~").Append(lead).Append(m.Groups[2].Value);
        for (var i = 0; i < segments.Length; i++)
        {
            sb.Append(lead).Append('~');
            if (i == segments.Length - 1)
            {
                var leaf = LeafExtension().Match(segments[i]);
                if (leaf is { Success: true })
                {
                    sb.Append(leaf.Value);
                }
            }
        }
        return sb.ToString();
    }

    private static readonly Lazy<Regex?> IdentityNames = new(() =>
    {
        var names = new[] { Environment.UserName, Environment.MachineName }
            .Where(n => !string.IsNullOrWhiteSpace(n) && n.Length >= 3)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .Select(Regex.Escape)
            .ToArray();
        if (names.Length == 0)
        {
            return null;
        }

        var name = string.Join("|", names);
        // The boundaries exclude word characters and hyphens, so a name inside a longer identifier
        // is left as is.
        return new Regex($@"(?<![\w-])(?:{name})(?![\w-])", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    });

}
