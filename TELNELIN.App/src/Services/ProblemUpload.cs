using System.Globalization;
using TELNELIN.Core.Telemetry;
using Sentry;

namespace TELNELIN.App.Services;

/// <summary>
/// Sending a problem report to Sentry: one event grouped by kind plus the cause detail of
/// <see cref="ProblemCause"/>, where one exists. Only allow-listed keys become tags.
/// </summary>
public static class ProblemUpload
{
    // Sentry's tag value limit; longer values are dropped rather than truncated, since a
    // tag cut in the middle means something different than one omitted.
    private const int MaxTagLength = 200;

    /// <summary>
    /// The message stays the same for every report of a kind, so grouping rests on the fingerprint,
    /// not on message text.
    /// </summary>
    private const string MessagePrefix = "TELNELIN problem: ";

    /// <summary>The text used when the person chose not to write anything about what happened.</summary>
    internal const string NoNoteMessage = "(no note)";

    /// <summary>The event behind one problem report.</summary>
    public static SentryEvent BuildEvent(ProblemReport report)
    {
        var e = new SentryEvent
        {
            Message = new SentryMessage
            {
                Message = MessagePrefix + report.Kind.ToString()
            },
            Level = SentryLevel.Warning
        };
        e.SetFingerprint(Fingerprint(report));
        e.SetTag("problem.kind", report.Kind.ToString());
        e.SetTag("problem.event", report.EventName);
        foreach (var (key, value) in report.Data)
        {
            // Empty values are skipped as well as those over the limit; a skipped value still
            // travels in the "problem" context below.
            if (TagKeys.Contains(key) && value.Length > 0 && value.Length <= MaxTagLength)
            {
                e.SetTag("problem." + key, value);
            }
        }

        // The context gets every key except the local-only ones, not just the tag allow-list.
        e.Contexts["problem"] = SentryEventScrub.WithoutLocalOnly(report.Data);
        foreach (var step in report.Trail)
        {
            // A step without data still becomes a breadcrumb, with only its time.
            var data = SentryEventScrub.WithoutLocalOnly(step.Data ?? new Dictionary<string, string>());
            // Round-trip "O" format in UTC, for example 2024-01-02T03:04:05.0000000Z, so
            // breadcrumb times compare the same on every machine.
            data["at"] = step.At.UtcDateTime.ToString("O", CultureInfo.InvariantCulture);
            e.AddBreadcrumb(new Breadcrumb(step.Name, "default", data, step.Kind.ToString(), BreadcrumbLevel.Info));
        }

        e.SetExtra("problemAt", report.At.UtcDateTime.ToString("O", CultureInfo.InvariantCulture));
        return e;
    }

    /// <summary>
    /// How reports group together in Sentry: one per (kind, cause) where a cause is known.
    /// </summary>
    public static string[] Fingerprint(ProblemReport report)
    {
        var cause = ProblemCause.Of(report.Kind, report.Data);
        // Without a known cause every report of a kind falls into one group; with one, for example
        // ["telnelin-problem", kind, cause], each cause groups apart.
        return cause == null
            ? ["telnelin-problem", report.Kind.ToString()]
            : ["telnelin-problem", report.Kind.ToString(), cause];
    }

    /// <summary>
    /// Sends one report on its own client, scrubbed and flushed before returning.
    /// </summary>
    public static async Task<SentryId> SendAsync(ProblemReport report, string dsn, string release, string environment,
        TimeSpan flushTimeout)
    {
        var options = Options(dsn, release, environment);
        // The scrub runs as the last step before sending, so tags or contexts added after
        // BuildEvent are scrubbed too.
        options.SetBeforeSend(e => SentryEventScrub.Apply(e));
        // A separate client per report keeps these options and the scrub apart from any global
        // Sentry setup, and disposing it ends the client after the flush.
        using var client = new SentryClient(options);
        var id = client.CaptureEvent(BuildEvent(report));
        // Waits up to the timeout for the event to go out; past that, the call returns the id
        // anyway.
        await client.FlushAsync(flushTimeout).ConfigureAwait(false);
        return id;
    }

    /// <summary>
    /// The feedback packet a contact message becomes: the person's scrubbed words, attached
    /// to the report Sentry accepted, with the email only when offered. No name is set.
    /// A blank note still sends.
    /// </summary>
    public static SentryFeedback BuildFeedback(ProblemContactOffer offer, string? email, string note) =>
        new(note is { Length: > 0 } ? PrivacyScrub.Scrub(note) : NoNoteMessage,
            email, null, null, null,
            new SentryId(offer.EventId));

    /// <summary>
    /// Sends one feedback packet on its own client, scrubbed and flushed before returning
    /// — one attempt, nothing queued.
    /// </summary>
    public static async Task<bool> SendFeedbackAsync(ProblemContactOffer offer, string? email, string note,
        string dsn, string release, string environment, TimeSpan flushTimeout)
    {
        var options = Options(dsn, release, environment);
        options.SetBeforeSendFeedback(e => SentryEventScrub.Apply(e));
        using var client = new SentryClient(options);
        var id = client.CaptureFeedback(BuildFeedback(offer, email, note), out var result);
        await client.FlushAsync(flushTimeout).ConfigureAwait(false);
        // Both the capture result and a non-empty id must hold for the note to count as sent.
        return result == CaptureFeedbackResult.Success && id != SentryId.Empty;
    }

    private static SentryOptions Options(string dsn, string release, string environment) => new()
    {
        Dsn = dsn,
        Release = release,
        Environment = environment,
        SendDefaultPii = false,
        AutoSessionTracking = false,
        AttachStacktrace = false
    };

    /// <summary>
    /// The values that may become searchable Sentry tags. Everything else travels in
    /// contexts.
    /// </summary>
    private static readonly HashSet<string> TagKeys = new(StringComparer.Ordinal)
    {
        "stage", "outcome", "error", "errorCode", "errorType", "innerType",
        "status", "transient",
        "trigger", "op", "reason",
        "code", "state", "method", "source", "editorState", "hubVerdict", "hubExit", "stepExit", "dialog", "upm", "phase", "replyLength", "uploadCause", "uploadStatus",
        "bundleSizeClass", "transferTimeClass",
        "bundle", "transferStarted", "missingWhere",
        "hresult", "win32", "socketError", "httpError", "httpStatus",
        "ioSite", "attempts",
        "hubCause", "listingOutcome", "installPathCustom", "installRuns",
        "versionFolder", "leftoverMove", "vrcGetCause", "vrcGetPackage", "vrcGetOsError",
        "vrcGetRuns", "vrcGetFolder",
        "culprit", "rootSource", "rootQuoted", "rootRetried", "detectionRootCount", "bridgeRootCount",
        "endedBy", "lastPhase", "wasOpeningProject", "previousVersion",
        "missScene", "missSceneCount", "missInactive", "missOtherScene", "missNested",
        "missNearName",
        "dialogTitle", "dialogOpen",
        "format", "sizeClass", "startPhase"
    };
}

/// <summary>
/// The relationships of the project-leave guard — which switches wait and which close
/// warning applies — in one place.
/// </summary>
public static class ProjectLeaveGate
{
    /// <summary>What makes leaving the loaded project wait.</summary>
    public static ProjectLeaveBlock Of(bool studioTransition, bool editorWorkInFlight) =>
        studioTransition ? ProjectLeaveBlock.Loading
        : editorWorkInFlight ? ProjectLeaveBlock.Working
        : ProjectLeaveBlock.None;

    /// <summary>The wait dialog's title and message keys for a block.</summary>
    public static (string Title, string Message) WaitCopy(ProjectLeaveBlock block) =>
        block == ProjectLeaveBlock.Working
            ? ("SwitchProject_WorkingTitle", "SwitchProject_WorkingMessage")
            : ("SwitchProject_LoadingTitle", "SwitchProject_LoadingMessage");

    /// <summary>The close warning's message key for a block.</summary>
    public static string CloseMessageKey(ProjectLeaveBlock block) =>
        block == ProjectLeaveBlock.Working ? "CloseApp_MessageWorking" : "CloseApp_Message";
}

/// <summary>
/// The strings service: looks each key up in the app's resources.
/// </summary>
public sealed class ReswStrings : ILocalizedStrings
{
    /// <summary>
    /// A loader is made on each lookup; a missing key comes back as whatever GetString returns for
    /// it.
    /// </summary>
    public string this[string key] => new Microsoft.Windows.ApplicationModel.Resources.ResourceLoader().GetString(key);
    /// <summary>
    /// The resource text is the format string, so its placeholders must match the number of
    /// arguments.
    /// </summary>
    public string Format(string key, params object[] arguments) => string.Format(CultureInfo.CurrentCulture, this[key], arguments);
}

/// <summary>
/// The admitted form of one event headed to Sentry: scrubs messages, exception values,
/// stack frames and debug images, clears the server name and the user, and removes the
/// local-only keys from tags and contexts. The event itself is never dropped.
/// </summary>
public static class SentryEventScrub
{
    public static SentryEvent Apply(SentryEvent e)
    {
        // Cleared before anything else so the machine name and user never reach the server,
        // whatever the event carried.
        e.ServerName = null;
        // An empty user replaces whatever was set, rather than leaving it null for the SDK to fill
        // in.
        e.User = new SentryUser();
        if (e.Message is { } m)
        {
            m.Message = ScrubText(m.Message);
            m.Formatted = ScrubText(m.Formatted);
        }
        foreach (var ex in e.SentryExceptions ?? [])
        {
            ex.Value = ScrubText(ex.Value);
            Frames(ex.Stacktrace);
        }
        foreach (var thread in e.SentryThreads ?? [])
        {
            Frames(thread.Stacktrace);
        }
        foreach (var image in e.DebugImages ?? [])
        {
            image.CodeFile = ScrubText(image.CodeFile);
            image.DebugFile = ScrubText(image.DebugFile);
        }
        foreach (var key in LocalOnlyKeys)
        {
            e.UnsetTag(key);
            // Both the bare key and the "problem."-prefixed form are unset, since BuildEvent adds
            // tags under the prefix.
            e.UnsetTag("problem." + key);
        }
        // Writable string contexts lose the local-only keys too.
        foreach (var context in e.Contexts.Values)
        {
            // Read-only or non-string contexts are left as they are; the problem context is a
            // writable dictionary from WithoutLocalOnly.
            if (context is IDictionary<string, string> { IsReadOnly: false } live)
            {
                foreach (var key in LocalOnlyKeys)
                {
                    live.Remove(key);
                }
            }
        }
        return e;
    }

    /// <summary>
    /// A copy of a breadcrumb with its message and data values scrubbed and the local-only
    /// keys removed.
    /// </summary>
    public static Breadcrumb Breadcrumb(Breadcrumb crumb) =>
        new(
            ScrubText(crumb.Message) ?? "",
            crumb.Type ?? "default",
            crumb.Data?.Where(p => !LocalOnlyKeys.Contains(p.Key)).ToDictionary(p => p.Key, p => ScrubText(p.Value) ?? ""),
            crumb.Category,
            crumb.Level);

    public static Dictionary<string, string> WithoutLocalOnly(IReadOnlyDictionary<string, string> data) =>
        data.Where(p => !LocalOnlyKeys.Contains(p.Key)).ToDictionary(p => p.Key, p => p.Value, StringComparer.Ordinal);
    private static void Frames(SentryStackTrace? trace)
    {
        // File names and paths in stack frames may carry the machine's account name.
        foreach (var frame in trace?.Frames ?? [])
        {
            frame.FileName = ScrubText(frame.FileName);
            frame.AbsolutePath = ScrubText(frame.AbsolutePath);
        }
    }

    private static string? ScrubText(string? text) => text is null ? null : PrivacyScrub.Scrub(text);

    /// <summary>Keys that never leave the machine.</summary>
    public static IReadOnlySet<string> LocalOnlyKeys { get; } = new HashSet<string>(StringComparer.Ordinal) { "previousSession" };
}

/// <summary>
/// Watches the main window for the Windows session-ending messages and hands them to the
/// session marker.
/// </summary>
internal static class SessionEndWatch
{
    /// <summary>
    /// Standard Windows message and flag values for session ending and window teardown.
    /// </summary>
    private const uint WmQueryEndSession = 0x0011;
    private const uint WmEndSession = 0x0016;
    private const uint WmNcDestroy = 0x0082;
    private const long EndSessionCloseApp = 0x1;
    /// <summary>
    /// Identifies this subclass so RemoveWindowSubclass removes only this one.
    /// </summary>
    private const nuint SubclassId = 0x66A;
    private static TELNELIN.Core.Telemetry.SessionMarker? _marker;
    private delegate nint SubclassProc(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nuint refData);
    [System.Runtime.InteropServices.DllImport("comctl32.dll")]
    private static extern bool SetWindowSubclass(nint hwnd, SubclassProc proc, nuint id, nuint refData);
    [System.Runtime.InteropServices.DllImport("comctl32.dll")]
    private static extern bool RemoveWindowSubclass(nint hwnd, SubclassProc proc, nuint id);
    [System.Runtime.InteropServices.DllImport("comctl32.dll")]
    private static extern nint DefSubclassProc(nint hwnd, uint message, nint wParam, nint lParam);
    /// <summary>
    /// Held in a static field so the delegate passed to native code is never collected while the
    /// window uses it.
    /// </summary>
    private static readonly SubclassProc Proc = OnMessage;
    public static void Attach(Microsoft.UI.Xaml.Window window, TELNELIN.Core.Telemetry.SessionMarker marker)
    {
        // Without a marker no subclass is installed, so no message is watched.
        if (marker == null)
        {
            return;
        }
        _marker = marker;
        unchecked
        {
            // The proc is static, so the window holds no reference back to this class.
            SetWindowSubclass(WinRT.Interop.WindowNative.GetWindowHandle(window), Proc, SubclassId, 0);
        }
    }

    private static nint OnMessage(nint hwnd, uint message, nint wParam, nint lParam, nuint id, nuint refData)
    {
        if (message == WmQueryEndSession || message == WmEndSession)
        {
            try
            {
                _marker?.OnWindowsSessionMessage(
                    message == WmEndSession,
                    (nuint)wParam != 0,
                    TELNELIN.Core.Bridge.WindowsSession.IsEnding(),
                    (lParam & EndSessionCloseApp) != 0);
            }
            catch
            {
                // Never swallow the shutdown.
            }
        }
        else if (message == WmNcDestroy)
        {
            // The subclass is taken off as the window is destroyed, so the handle never calls a
            // proc for a window that is gone.
            RemoveWindowSubclass(hwnd, Proc, SubclassId);
        }
        // Every message, session ones included, goes on to the default handling, so shutdown
        // proceeds as normal.
        return DefSubclassProc(hwnd, message, wParam, lParam);
    }
}

/// <summary>
/// Holding the file operations off mid-transition: the waiting state is true while an
/// operation is running and false again once it has answered.
/// </summary>
public static class RestoreWait
{
    public static Func<Task> Holding(Action<bool> setWaiting, Func<Task> operation)
    {
        ArgumentNullException.ThrowIfNull(setWaiting);
        ArgumentNullException.ThrowIfNull(operation);
        return async () =>
        {
            setWaiting(true);
            try
            {
                // Stays on the captured context so setWaiting(false) runs on the same thread as
                // setWaiting(true), such as the UI thread.
                await operation().ConfigureAwait(true);
            }
            finally
            {
                // Cleared even when the operation throws, so the waiting state is never left stuck
                // on.
                setWaiting(false);
            }
        };
    }
}
