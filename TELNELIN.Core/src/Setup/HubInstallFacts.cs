/*
 * Gathers evidence about a Unity Hub install and carries it with a failure. Probe takes three
 * readings: whether the file at UnityHubLocator.ProgramFilesHubExe exists, the locator's
 * uninstall-entry check, and the free megabytes for the drive holding Environment.SystemDirectory.
 * HubInstallException takes a verdict, exit code, run time, elevation wait and those facts. It
 * keeps each as a property and passes Describe's text to the base constructor, so the message and
 * the properties describe the same failure.
 */
using System.Globalization;

namespace TELNELIN.Core.Setup;

public sealed record HubInstallFacts(
    bool HubExeExists,
    bool UninstallKeyFound,
    long SystemDriveFreeMb)
{
    /// <summary>
    /// Only the two boolean readings go through Safe, so anything FreeMegabytes throws reaches the
    /// caller of Probe.
    /// </summary>
    public static HubInstallFacts Probe() => new(
        Safe(() => File.Exists(UnityHubLocator.ProgramFilesHubExe)),
        Safe(UnityHubLocator.HasUninstallEntry),
        SetupIoCause.FreeMegabytes(Environment.SystemDirectory));

    /// <summary>
    /// Exceptions of any other type still propagate to the caller.
    /// </summary>
    private static bool Safe(Func<bool> probe)
    {
        try
        {
            return probe();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or System.Security.SecurityException)
        {
            // A missing machine hive or a denied Program Files listing is the answer "no", not a failure to report.
            return false;
        }
    }
}

public sealed class HubInstallException : InvalidOperationException
{
    public HubInstallException(HubInstallVerdict verdict, int? exitCode, long runMs, long? uacWaitMs, HubInstallFacts facts)
        : base(Describe(verdict, exitCode, runMs, uacWaitMs, facts))
    {
        Verdict = verdict;
        ExitCode = exitCode;
        RunMs = runMs;
        UacWaitMs = uacWaitMs;
        Facts = facts;
    }

    public HubInstallVerdict Verdict { get; }

    public int? ExitCode { get; }

    public long RunMs { get; }

    // Null when the wait for the elevation prompt is not known.
    public long? UacWaitMs { get; }

    public HubInstallFacts Facts { get; }

    // The record and the success file spell the verdict this way; the wording does not move a token.
    public string VerdictToken => Token(Verdict);

    /// <summary>
    /// Throws ArgumentOutOfRangeException for any value outside these five, such as an integer cast
    /// to the enum.
    /// </summary>
    public static string Token(HubInstallVerdict verdict) => verdict switch
    {
        HubInstallVerdict.ExitNonZero => "exitNonZero",
        HubInstallVerdict.NotFoundAfterInstall => "notFoundAfterInstall",
        HubInstallVerdict.NoProcess => "noProcess",
        HubInstallVerdict.Busy => "busy",
        HubInstallVerdict.ProbeInconclusive => "probeInconclusive",
        _ => throw new ArgumentOutOfRangeException(nameof(verdict), verdict, null),
    };

    private static string Describe(HubInstallVerdict verdict, int? exitCode, long runMs, long? uacWaitMs, HubInstallFacts facts)
    {
        // Busy, NoProcess and ProbeInconclusive all share the default "could not be started"
        // headline.
        var headline = verdict switch
        {
            HubInstallVerdict.ExitNonZero => "Unity Hub installer exited with code " + exitCode?.ToString(CultureInfo.InvariantCulture),
            HubInstallVerdict.NotFoundAfterInstall => "Unity Hub installer reported success but the Hub was not found afterwards",
            _ => "Unity Hub installer could not be started",
        };

        // Example: ExitNonZero with exit 2, runMs 5000 and no known wait gives "...(verdict
        // exitNonZero, exit 2, runMs 5000, uacWaitMs unknown, hubExeExists False, ...)".
        return string.Create(CultureInfo.InvariantCulture, $"{headline} (verdict {Token(verdict)}, exit {exitCode?.ToString(CultureInfo.InvariantCulture) ?? "none"}, runMs {runMs}, uacWaitMs {uacWaitMs?.ToString(CultureInfo.InvariantCulture) ?? "unknown"}, hubExeExists {facts.HubExeExists}, uninstallKeyFound {facts.UninstallKeyFound}, freeDiskMb {facts.SystemDriveFreeMb})");
    }
}
