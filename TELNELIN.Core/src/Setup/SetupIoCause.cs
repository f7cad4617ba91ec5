using System.Globalization;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// What went wrong at a site, told to whoever draws the error screen. These are read by error
/// code and from <see cref="Exception.Data"/> rather than by matching message text.
/// </summary>
public static class SetupIoCause
{
    /// <summary><c>0x80070005</c>.</summary>
    public const int AccessDenied = unchecked((int)0x80070005);

    /// <summary><c>0x80070020</c> — another process has the file open.</summary>
    public const int SharingViolation = unchecked((int)0x80070020);

    /// <summary><c>0x80070021</c>.</summary>
    public const int LockViolation = unchecked((int)0x80070021);

    /// <summary><c>0x80070070</c>.</summary>
    public const int DiskFull = unchecked((int)0x80070070);

    /// <summary>
    /// <c>0x80070027</c> — ERROR_HANDLE_DISK_FULL.
    /// </summary>
    public const int HandleDiskFull = unchecked((int)0x80070027);

    private const string SiteKey = "telnelin.ioSite";
    private const string AttemptsKey = "telnelin.attempts";
    private const string DownloadPercentKey = "telnelin.downloadPct";

    /// <summary>
    /// Tags <paramref name="exception"/> with where the work was when it failed. Returns
    /// <see langword="false"/> without tagging when <paramref name="site"/> is not a known
    /// constant: every call site names one literally, so an unknown value is a typo.
    /// </summary>
    public static bool Stamp(Exception exception, string site, int? attempts = null, int? downloadPercent = null)
    {
        ArgumentNullException.ThrowIfNull(exception);
        // An unknown site leaves the exception untouched, attempts and percent included.
        if (!SetupIoSite.All.Contains(site))
        {
            return false;
        }

        // The first site stamped wins, so an outer layer that rethrows cannot overwrite where the
        // work actually stopped.
        if (!exception.Data.Contains(SiteKey))
        {
            exception.Data[SiteKey] = site;
        }

        if (attempts is { } a && !exception.Data.Contains(AttemptsKey))
        {
            exception.Data[AttemptsKey] = a.ToString(CultureInfo.InvariantCulture);
        }

        if (downloadPercent is { } p && !exception.Data.Contains(DownloadPercentKey))
        {
            // Clamped before storing, so a caller's 130 is stored as "100" and -5 as "0"; the
            // value is kept as invariant-culture text so a reader never sees locale digits.
            exception.Data[DownloadPercentKey] = Math.Clamp(p, 0, 100).ToString(CultureInfo.InvariantCulture);
        }

        return true;
    }

    /// <summary>
    /// True when the cause is a full disk. Decided on the code, not the message, so it holds
    /// on the OS's own locale.
    /// </summary>
    public static bool IsDiskFull(Exception exception) =>
        Chain(exception).Any(e => e is IOException && e.HResult is HandleDiskFull or DiskFull);

    /// <summary>
    /// True when something else holds the file: denied, sharing-violated or lock-violated.
    /// </summary>
    public static bool IsHeldFile(Exception exception) =>
        Chain(exception).Any(e => (e is IOException or UnauthorizedAccessException)
            && e.HResult is AccessDenied or SharingViolation or LockViolation);

    /// <summary>
    /// True when another process has the file open: a sharing or lock violation.
    /// </summary>
    public static bool IsFileInUse(Exception exception) =>
        Chain(exception).Any(e => e is IOException && e.HResult is SharingViolation or LockViolation);

    /// <summary>True when the file or its folder is refused outright.</summary>
    public static bool IsAccessDenied(Exception exception) =>
        Chain(exception).Any(e => (e is IOException or UnauthorizedAccessException)
            && e.HResult == AccessDenied);

    /// <summary>
    /// The answer to "what was going on when it stopped", flattened across the wrapping. Only
    /// what the framework recorded is told, each as a value rather than a sentence: a failure
    /// the framework never classified yields no codes at all.
    /// </summary>
    public static Dictionary<string, string> Facts(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);

        var facts = new Dictionary<string, string>(StringComparer.Ordinal);
        var chain = Chain(exception).ToList();

        // The innermost exception that carries a code.
        var coded = chain.LastOrDefault(e => e is IOException or UnauthorizedAccessException or System.ComponentModel.Win32Exception);
        if (coded is not null)
        {
            // Formatted as eight hex digits, so AccessDenied reads 0x80070005.
            facts["hresult"] = Hex(coded.HResult);
        }

        // A Win32Exception also matches the coded search above; its native code is kept separately
        // because it is not the HResult.
        if (chain.OfType<System.ComponentModel.Win32Exception>().LastOrDefault() is { } win32)
        {
            facts["win32"] = win32.NativeErrorCode.ToString(CultureInfo.InvariantCulture);
        }

        if (chain.OfType<System.Net.Sockets.SocketException>().LastOrDefault() is { } sock)
        {
            facts["socketError"] = sock.SocketErrorCode.ToString();
        }

        // FirstOrDefault here, unlike the other codes: the outermost HTTP failure is the one
        // reported.
        if (chain.OfType<System.Net.Http.HttpRequestException>().FirstOrDefault() is { } http)
        {
            facts["httpError"] = http.HttpRequestError.ToString();
            // StatusCode is null when no response arrived, so httpStatus is left out rather than
            // written as zero.
            if (http.StatusCode is { } status)
            {
                facts["httpStatus"] = ((int)status).ToString(CultureInfo.InvariantCulture);
            }
        }

        // The outermost wins, since it is the layer that knew where in the work this was.
        foreach (var e in chain)
        {
            // The site is checked again on read, so a Data entry under this key that is not a
            // known site never reaches the screen.
            if (!facts.ContainsKey("ioSite") && e.Data[SiteKey] is string site && SetupIoSite.All.Contains(site))
            {
                facts["ioSite"] = site;
            }

            CopyNumber(e, AttemptsKey, "attempts", facts);
            CopyNumber(e, DownloadPercentKey, "downloadPct", facts);
        }

        return facts;
    }

    /// <summary>
    /// Free space on the volume of <paramref name="path"/>, in megabytes, or <c>-1</c> where it cannot be read.
    /// </summary>
    public static long FreeMegabytes(string path) => DriveSpace.Read(path) is { } bytes ? bytes / (1024 * 1024) : -1;

    /// <summary>An HRESULT as it reads in a log: <c>0x80070005</c>.</summary>
    public static string Hex(int hresult) => "0x" + hresult.ToString("X8", CultureInfo.InvariantCulture);

    private static void CopyNumber(Exception e, string from, string to, Dictionary<string, string> facts)
    {
        // The first exception in the chain that carries the key fills the fact; deeper ones are
        // ignored.
        if (facts.ContainsKey(to) || e.Data[from] is not string raw)
        {
            return;
        }

        // Only a well-formed integer is reported.
        if (int.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out _))
        {
            facts[to] = raw;
        }
    }

    /// <summary>
    /// Walks only InnerException, so the inner exceptions of an AggregateException beyond the first
    /// are not seen.
    /// </summary>
    private static IEnumerable<Exception> Chain(Exception exception)
    {
        Exception? e = exception;
        while (e is not null)
        {
            yield return e;
            e = e.InnerException;
        }
    }
}
