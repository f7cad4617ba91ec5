namespace TELNELIN.Core.Telemetry;

/// <summary>How the previous session ended — what <c>PreviousSession.EndedBy</c> holds. The <c>All</c>
/// allow-list travels with the constants so the two cannot disagree.</summary>
public static class SessionEndedBy
{
    /// <summary>Ended without a recorded cause.</summary>
    public const string Unexplained = "unexplained";

    /// <summary>The app crashed.</summary>
    public const string Crash = "crash";

    /// <summary>A crash that has been reported.</summary>
    public const string CrashReported = "crashReported";

    /// <summary>The session was ending when the app went down.</summary>
    public const string SessionEnding = "sessionEnding";

    /// <summary>The normal exit.</summary>
    public const string Closing = "closing";

    /// <summary>The app was closed by the installer.</summary>
    public const string AppClosedByInstaller = "appClosedByInstaller";

    /// <summary>Windows ended the previous session by logging off, restarting or shutting down.</summary>
    public const string WindowsRestarted = "windowsRestarted";

    /// <summary>How the session ended could not be read.</summary>
    public const string Unreadable = "unreadable";

    /// <summary>Every known value.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
        { Unexplained, Crash, CrashReported, SessionEnding, WindowsRestarted, Unreadable, Closing, AppClosedByInstaller };

    /// <summary>True for the end kinds that are reported: unexplained endings and crashes.</summary>
    public static bool IsReported(string endedBy) => endedBy is Unexplained or Crash;
}
