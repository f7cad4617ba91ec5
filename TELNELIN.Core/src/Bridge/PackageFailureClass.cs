using System.Text.RegularExpressions;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The shared classifier for a Unity package transport failure (see
/// <c>shared/packageFailureClass.mjs</c>, the JS owner). Both map the verbatim Package Manager
/// output onto the closed <c>unity-package-install.v1</c> taxonomy. <c>other</c> stays the
/// fallback, so a wrong positive would suppress the retry that recovers it.
/// </summary>
public static partial class PackageFailureClass
{
    /// <summary>
    /// These strings are the closed wire values; renaming one changes what callers and the shared
    /// taxonomy see.
    /// </summary>
    public const string RegistryUnreachable = "registryUnreachable";
    public const string Timeout = "timeout";
    public const string GitMissing = "gitMissing";
    public const string InvalidDependency = "invalidDependency";
    public const string Other = "other";
    public const string ServerMissing = "serverMissing";
    public const string FileSystem = "fileSystem";
    public const string ServerBlocked = "serverBlocked";

    /// <summary>A drive-rooted Windows path or a quoted absolute POSIX path an output quotes back.</summary>
    [GeneratedRegex(
        @"[A-Za-z]:[\\/]|'/[^']+'",
        RegexOptions.CultureInvariant)]
    private static partial Regex PathPattern();

    /// <summary><c>others.gitDependency</c>: Unity could not locate git to materialise the dependency.</summary>
    private static readonly string[] GitMissingWords =
    [
        "no 'git' executable was found"
    ];

    /// <summary>
    /// Unity's generic failure to start the Package Manager: neither server-missing nor
    /// server-blocked can claim it, so it stays <c>other</c>.
    /// </summary>
    private static readonly string[] LocalServerFailure =
    [
        "failed to start unity package manager"
    ];

    /// <summary><c>others.timeoutOther</c>.</summary>
    private static readonly string[] TimeoutWords =
    [
        "etimedout", "esockettimedout", "connection timeout", "timed out", "timeout of"
    ];

    /// <summary><c>others.registryUnreachable</c>.</summary>
    private static readonly string[] UnreachableWords =
    [
        "cannot connect to", "unable to connect", "enotfound", "econnrefused", "econnreset",
        "eai_again", "enetunreach", "ehostunreach",
        "self signed certificate", "self_signed_cert_in_chain",
        "unable to get local issuer certificate", "certificate has expired",
        "unable to verify the first certificate", "getaddrinfo"
    ];

    /// <summary>Every closed class this classifier can return, Other included.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        RegistryUnreachable, Timeout, GitMissing, InvalidDependency,
        Other, ServerMissing, FileSystem, ServerBlocked
    };

    /// <summary>
    /// A line that opens a classified failure: the structured resolve abort, or Unity's own
    /// server-preflight/process-spawn abort from its <c>VersionListRequest.Start</c>/
    /// <c>PackageManagerServer.PackageServerStarter</c> guards (the two local-server read classes).
    /// </summary>
    public static bool OpensFailure(string line) =>
        Openers.Any(o => line.Contains(o, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Whether a line belongs to the failure its opener started — the detail lines Unity
    /// indents under it. A teardown flushed AFTER an unrelated line ended the block must not
    /// be read as a cause; nor may a non-indented line that just NAMES an opener phrase
    /// (<c>PackageManagerServer.PackageServerStarter</c>) mid-block re-open or retarget it.
    /// The keyed failure line (<c>pkgId (dependency): [E] …</c>) continues too: it is Unity
    /// restating the dependency's package as its own event key, and a cause line trailing it
    /// (the other half of a split line) still belongs to the same failure.
    /// </summary>
    public static bool ContinuesFailure(string line) =>
        line.Length > 0 && (char.IsWhiteSpace(line[0]) || PackageEntry().IsMatch(line));

    /// <summary>The package a cause line names at line start (<c>id: …</c> or <c>id (dependency): …</c> on Unity 6.2+), else null.</summary>
    [GeneratedRegex(
        @"^\s*(?<id>[a-z0-9][a-z0-9_.-]*\.[a-z0-9_.-]+)( \(dependency\))?: ",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex PackageEntry();

    /// <summary>A <c>connect E…</c> socket error code.</summary>
    [GeneratedRegex(
        @"\bconnect E[A-Z]+",
        RegexOptions.CultureInvariant)]
    private static partial Regex ConnectError();

    /// <summary>A bare <c>request</c> failure line — the GitHub connection shape.</summary>
    [GeneratedRegex(
        @"\brequest\b.*\bfailed\b",
        RegexOptions.CultureInvariant | RegexOptions.IgnoreCase)]
    private static partial Regex RequestFailed();

    /// <summary>
    /// The package id a cause line starts with. Null when the line carries no package key.
    /// </summary>
    public static string? FailedPackageId(string line)
    {
        // Only a key at line start counts, so "com.x.y: ..." yields "com.x.y", while a package
        // named mid-line yields null.
        var match = PackageEntry().Match(line);
        return match is { Success: true } ? match.Groups["id"].Value : null;
    }

    /// <summary><c>others.fileSystemOther</c>: the local file system refused a path the agent owns.</summary>
    private static readonly string[] FileSystemWords =
    [
        "eperm", "eacces", "ebusy", "enospc", "operation not permitted",
        "resource busy or locked", "no space left on device"
    ];

    /// <summary><c>others.serverMissing</c>: the server's own executable is absent from the node.</summary>
    private static readonly string[] ServerMissingWords =
    [
        "could not find unity package manager local server application"
    ];

    /// <summary><c>others.serverBlocked</c>: the OS refused to spawn the server process.</summary>
    private static readonly string[] ServerBlockedWords =
    [
        "failed to start the unity package manager local server process"
    ];

    /// <summary>
    /// Matching is a case-insensitive substring test; the file-system phrase is shared with
    /// OpensFileSystemBlock so both stay in step.
    /// </summary>
    private static readonly string[] Openers =
    [
        "an error occurred while resolving packages",
        "failed to resolve packages",
        "has invalid dependencies",
        FileSystemOpener,
        "failed to start unity package manager",
        "no 'git' executable was found",
        "could not find unity package manager local server application",
        "failed to start the unity package manager local server process"
    ];

    /// <summary>The closed file-system opener phrase Unity prints verbatim.</summary>
    internal const string FileSystemOpener =
        "could not be added to the local file system";

    /// <summary>
    /// Maps a verbatim Package Manager line to its closed class, or null when the line names
    /// none (the caller's <c>other</c> fallback). First match wins: the server-absent pair
    /// first, then the local-server failure, git, timeout and unreachable reads. A file-system
    /// word only counts when <paramref name="inFileSystemBlock"/> is true, the line opens a
    /// block (<see cref="OpensFileSystemBlock"/>) or the line quotes a path.
    /// </summary>
    public static string? Classify(string line, bool inFileSystemBlock = false)
    {
        // The server phrases are checked before the generic start failure because "failed to start
        // the unity package manager local server process" would otherwise fall to Other; the
        // generic phrase then wins over every later word.
        if (Has(line, ServerMissingWords))
            return ServerMissing;
        if (Has(line, ServerBlockedWords))
            return ServerBlocked;
        if (Has(line, LocalServerFailure))
            return Other;
        // Git is read before timeout and unreachable words, so a missing git executable is never
        // retried as a network fault.
        if (Has(line, GitMissingWords))
            return GitMissing;
        // Timeout wins over unreachable, so a line with both "etimedout" and "getaddrinfo" reads
        // as Timeout.
        if (Has(line, TimeoutWords))
            return Timeout;
        // A bare "request ... failed" line counts as unreachable, so it must come after the more
        // specific reads above.
        if (Has(line, UnreachableWords) || ConnectError().IsMatch(line) || RequestFailed().IsMatch(line))
            return RegistryUnreachable;
        // Words like "ebusy" alone are too loose; they count only inside a file-system block, on
        // its opening line, or beside a quoted path.
        if (Has(line, FileSystemWords) && (inFileSystemBlock || OpensFileSystemBlock(line) || PathPattern().IsMatch(line)))
            return FileSystem;
        // Invalid-dependency is the last read, so a network or file-system word on the same line
        // takes precedence.
        if (Has(line, InvalidWords) || IsInvalidVersionOrName(line))
            return InvalidDependency;

        // Null leaves the fallback to the caller; a wrong positive here would block the retry that
        // could recover it.
        return null;
    }

    /// <summary>Whether the line carries the file-system block's opener phrase (<see cref="FileSystemOpener"/>).</summary>
    public static bool OpensFileSystemBlock(string line) =>
        line.Contains(FileSystemOpener, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The closed <c>invalidDependency</c> read: an invalid read (or a version that resolves to no
    /// package) is the agent's to fix.
    /// </summary>
    private static readonly string[] InvalidWords =
    [
        "cannot be found", "no such package available",
        "is not valid json", "is incompatible with the selected version",
    ];

    /// <summary>
    /// "is invalid" alone is too broad; it only counts next to a version, package name or manifest
    /// quote.
    /// </summary>
    private static bool IsInvalidVersionOrName(string line) =>
        line.Contains("is invalid", StringComparison.OrdinalIgnoreCase)
            && (line.Contains("version '", StringComparison.OrdinalIgnoreCase)
                || line.Contains("package name '", StringComparison.OrdinalIgnoreCase)
                || line.Contains("manifest [", StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Every word is matched case-insensitively anywhere in the line; an empty line matches none.
    /// </summary>
    private static bool Has(string line, string[] words)
    {
        return words.Any(w => line.Contains(w, StringComparison.OrdinalIgnoreCase));
    }
}
