/*
 * Turns a failed vrc-get run's output into a VrcGetFailure. Classify joins both streams, takes the
 * last "(os error N)" code through OsErrorOf and maps known codes with CauseOf. When there is no
 * code, or the code is not mapped, it falls back to ordered phrase lists. FolderToken separately
 * sorts a project path into one of three folder tokens, testing OneDrive roots before the user's
 * special folders with IsUnder.
 */
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Why a vrc-get run failed, read from its output: the OS error code it printed when there is one, otherwise
/// known phrases. Also carries how many runs were made and what kind of folder the project sits in.
/// </summary>
public sealed partial record VrcGetFailure(VrcGetCause Cause, string? Package, int? OsError)
{
    public const string OneDriveFolder = "oneDrive";
    public const string UserFolder = "userFolder";
    public const string OtherFolder = "other";

    /// <summary>
    /// Built from every defined VrcGetCause, so an enum value without a Token arm makes this
    /// initializer throw when the type is first used.
    /// </summary>
    public static IReadOnlySet<string> All { get; } =
        new HashSet<string>(Enum.GetValues<VrcGetCause>().Select(Token), StringComparer.Ordinal);

    private static readonly string[] OneDriveVariables = ["OneDrive", "OneDriveConsumer", "OneDriveCommercial"];

    private static readonly Environment.SpecialFolder[] GuardedFolders =
    [
        Environment.SpecialFolder.MyDocuments,
        Environment.SpecialFolder.Desktop,
        Environment.SpecialFolder.MyPictures,
        Environment.SpecialFolder.MyVideos,
        Environment.SpecialFolder.MyMusic,
        Environment.SpecialFolder.Favorites,
    ];

    private static readonly string[] DiskFullWords = ["no storage space", "not enough space", "disk is full", "disk full"];
    private static readonly string[] InUseWords = ["being used by another process", "resource busy", "locked a portion of the file"];
    private static readonly string[] AccessDeniedWords = ["permission denied", "access is denied", "access denied"];

    private static readonly string[] NetworkWords =
    [
        "error sending request", "error trying to connect", "dns error", "could not resolve", "failed to lookup address",
        "connection refused", "connection reset", "connection aborted", "connection closed", "host unreachable",
        "network unreachable", "timed out", "tcp connect error", "invalid certificate", "certificate", "tls handshake",
        "offline", "error decoding response body",
    ];

    private static readonly string[] NotFoundWords = ["no matching package", "not found", "dependencies are not found"];

    /// <summary>
    /// Stays 1 unless set; VrcGetTool sets it with a with-expression after a rerun.
    /// </summary>
    public int Attempts { get; init; } = 1;

    public string? Folder { get; init; }

    public string CauseToken => Token(Cause);

    // A file held by another process (access denied or in use) rather than a network or package problem.
    public bool IsHeldFile => Cause is VrcGetCause.AccessDenied or VrcGetCause.InUse;

    public static string Token(VrcGetCause cause) => cause switch
    {
        VrcGetCause.Network => "network",
        VrcGetCause.NotFound => "notFound",
        VrcGetCause.DiskFull => "diskFull",
        VrcGetCause.AccessDenied => "accessDenied",
        VrcGetCause.InUse => "inUse",
        VrcGetCause.Unknown => "unknown",
        _ => throw new ArgumentOutOfRangeException(nameof(cause), cause, null),
    };

    public static VrcGetFailure Classify(string? standardOutput, string? standardError, string? package = null)
    {
        // Both streams are searched as one string, so putting stderr first only changes which "(os
        // error N)" counts as the last.
        var text = (standardError ?? string.Empty) + "\n" + (standardOutput ?? string.Empty);
        var osError = OsErrorOf(text);
        // A mapped OS code beats every phrase, while an unmapped code falls through to the phrases
        // but is still kept in OsError. Phrase checks run in order, so text holding both "access
        // denied" and "connection refused" gives AccessDenied.
        var cause = (osError is { } code ? CauseOf(code) : null)
            ?? (Matches(text, DiskFullWords) ? VrcGetCause.DiskFull
                : Matches(text, InUseWords) ? VrcGetCause.InUse
                : Matches(text, AccessDeniedWords) ? VrcGetCause.AccessDenied
                : Matches(text, NetworkWords) ? VrcGetCause.Network
                : Matches(text, NotFoundWords) ? VrcGetCause.NotFound
                : VrcGetCause.Unknown);
        return new VrcGetFailure(cause, package, osError);
    }

    // The kind of folder a project sits in, never the path itself.
    public static string FolderToken(string projectPath, IEnumerable<string>? oneDriveRoots = null, IEnumerable<string>? userFolders = null)
    {
        ArgumentNullException.ThrowIfNull(projectPath);
        string full;
        try
        {
            // Relative paths become absolute so they compare like the roots; a path the platform
            // rejects yields "other" instead of an exception.
            full = Path.GetFullPath(projectPath);
        }
        catch (Exception error) when (error is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return OtherFolder;
        }

        // OneDrive is tested first, so a Documents folder inside a OneDrive root reports oneDrive.
        // Passing roots explicitly replaces the environment lookup.
        if ((oneDriveRoots ?? OneDriveRoots()).Any(root => IsUnder(full, root)))
        {
            return OneDriveFolder;
        }

        return (userFolders ?? UserFolders()).Any(root => IsUnder(full, root)) ? UserFolder : OtherFolder;
    }

    private static IEnumerable<string> OneDriveRoots()
        => OneDriveVariables.Select(Environment.GetEnvironmentVariable).OfType<string>();

    /// <summary>
    /// A special folder missing on this machine comes back as an empty string, which IsUnder
    /// rejects.
    /// </summary>
    private static IEnumerable<string> UserFolders()
        => GuardedFolders.Select(Environment.GetFolderPath);

    private static bool IsUnder(string path, string root)
    {
        if (string.IsNullOrWhiteSpace(root))
        {
            return false;
        }

        string normalized;
        try
        {
            // Trimming the trailing separator lets a root written as C:\Data\ match C:\Data and
            // C:\Data\Proj alike.
            normalized = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        }
        catch (Exception error) when (error is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }

        // The appended separator keeps siblings apart: with root C:\Data, C:\Data\Proj is under it
        // but C:\Data2\Proj is not.
        return path.Equals(normalized, StringComparison.OrdinalIgnoreCase)
            || path.StartsWith(normalized + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    internal static int? OsErrorOf(string text)
    {
        // With several codes in the output, the last wins: "(os error 5)" followed by "(os error
        // 32)" gives 32. NumberStyles.None accepts bare digits only, and six digits always fit an
        // int.
        var match = OsErrorPattern().Matches(text).LastOrDefault();
        return match is not null && int.TryParse(match.Groups[1].ValueSpan, NumberStyles.None, CultureInfo.InvariantCulture, out var code)
            ? code
            : null;
    }

    /// <summary>
    /// Unlisted codes give null, which tells Classify to use the phrase lists instead.
    /// </summary>
    private static VrcGetCause? CauseOf(int osError) => osError switch
    {
        39 or 112 => VrcGetCause.DiskFull,
        32 or 33 => VrcGetCause.InUse,
        5 => VrcGetCause.AccessDenied,
        10050 or 10051 or 10053 or 10054 or 10060 or 10061 or 10064 or 10065 or 11001 or 11002 or 11004 => VrcGetCause.Network,
        _ => null,
    };

    /// <summary>
    /// A case-insensitive substring test, so short entries such as "offline" also match inside
    /// longer messages.
    /// </summary>
    private static bool Matches(string text, string[] words)
        => words.Any(word => text.Contains(word, StringComparison.OrdinalIgnoreCase));

    [GeneratedRegex(@"\(os error (\d{1,6})\)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex OsErrorPattern();
}
