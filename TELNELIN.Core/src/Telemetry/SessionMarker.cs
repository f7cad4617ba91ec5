using System.Text.Json;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Keeps a marker file for the running session so the next launch can tell how it ended.
/// <para>
/// The marker is written when the session begins and again as it goes along, rewriting the same
/// file. A clean exit removes it; a leftover found by the next <see cref="Begin"/> is read back,
/// removed, and reported as the previous session's ending.
/// </para>
/// </summary>
public sealed class SessionMarker
{
    public const string FileName = "session-marker.json";

    /// <summary>
    /// How long a <c>sessionEnding</c> or installer mark stands after the message that wrote it;
    /// past this, a process that is still running is taken to have survived the notice.
    /// </summary>
    private static readonly TimeSpan SurvivedMark = TimeSpan.FromSeconds(30);

    private static readonly TimeSpan DeleteRetry = TimeSpan.FromMilliseconds(100);

    private static readonly TimeSpan RefreshEvery = TimeSpan.FromSeconds(60);

    private const int DeleteAttempts = 3;

    /// <summary>
    /// What <see cref="EndClean"/> writes into a marker it could not delete; a leftover carrying
    /// it is not reported.
    /// </summary>
    internal const string EndedClean = "clean";

    /// <summary>Suffix of the file that holds this session's id when <see cref="EndClean"/> could
    /// neither delete nor rewrite the marker.</summary>
    internal const string CleanSidecarSuffix = ".clean";

    public const string PreviousSessionEndedUnclean = "PreviousSessionEndedUnclean";

    /// <summary>A project began opening.</summary>
    public const string AvatarOpenStarted = "AvatarOpenStarted";

    /// <summary>Opening a project ended.</summary>
    public const string AvatarOpenEnded = "AvatarOpenEnded";

    /// <summary>
    /// The application began shutting down; a session that saw it is reported as closing.
    /// </summary>
    public const string AppClosing = "AppClosing";

    public const string UpdateHandedOff = "UpdateHandedOff";

    private static readonly JsonSerializerOptions SerializerOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly Lock _gate = new();
    private readonly string _file;
    private readonly TimeProvider _time;
    private readonly Func<DateTimeOffset> _bootTime;

    private Record? _current;

    public SessionMarker(AppPaths paths) : this(Path.Combine(paths.SystemDirectory, FileName)) { }

    public string SessionId { get; } = Guid.NewGuid().ToString("N")[..12];

    internal SessionMarker(string file, TimeProvider? timeProvider = null, Func<DateTimeOffset>? bootTime = null)
    {
        _file = file;
        _time = timeProvider ?? TimeProvider.System;
        // TickCount64 is milliseconds since the system started, so now minus uptime gives the
        // current boot time; a marker last written before it belongs to an earlier boot.
        _bootTime = bootTime ?? (() => _time.GetUtcNow() - TimeSpan.FromMilliseconds(Environment.TickCount64));
    }

    /// <summary>
    /// Writes this session's marker and returns what the previous write left behind, if anything.
    /// The leftover is taken before this session's own first write goes out.
    /// </summary>
    public PreviousSession? Begin(string appVersion)
    {
        lock (_gate)
        {
            // The leftover is read before the first Write, which would otherwise replace it; a
            // stray '.writing' file and the sidecar are consumed here too.
            var previous = ReadLeftover();
            var now = Now();
            _current = new Record(
                Schema: 1,
                Session: SessionId,
                Version: appVersion,
                StartedAt: now,
                LastAt: now,
                LastPhase: null,
                OpeningProject: false,
                EndedBy: null,
                Closing: false,
                EndedAt: null);
            Write();

            return previous;
        }
    }

    /// <summary>
    /// Records a session phase: refreshed at most once per interval when nothing about the
    /// session has changed. A session-end mark that has gone stale is withdrawn.
    /// </summary>
    public void Observe(string eventName)
    {
        lock (_gate)
        {
            var current = _current;
            if (current == null || string.IsNullOrEmpty(eventName)) return;

            var opening = eventName switch
            {
                AvatarOpenStarted => true,
                AvatarOpenEnded => false,
                _ => current.OpeningProject
            };
            // Closing only ever turns on; later events never clear it.
            var closing = current.Closing || eventName == AppClosing;
            var at = Now();
            // A session-end mark more than 30 seconds old means the process outlived the notice,
            // so the mark is cleared in the same write.
            var revived = IsStaleSessionEnd(current, at);
            // Skips the write only when phase, flags and ending are all unchanged and less than
            // RefreshEvery has passed since LastAt; a repeated phase still refreshes LastAt once a
            // minute.
            if (!revived && current.LastPhase == eventName && opening == current.OpeningProject && closing == current.Closing && at - current.LastAt < RefreshEvery)
            {
                return;
            }
            _current = current with { LastPhase = eventName, OpeningProject = opening, Closing = closing, EndedBy = revived ? null : current.EndedBy, EndedAt = revived ? null : current.EndedAt, LastAt = at };
            Write();
        }
    }

    /// <summary>
    /// Marks the session as ended by a crash, reported or not. An ending recorded earlier
    /// stands, unless it is a session-end mark that has gone stale.
    /// </summary>
    public void MarkCrash(bool reported)
    {
        lock (_gate)
        {
            var at = Now();
            var current = _current;
            // An ending already set wins over a crash, except a stale session-end mark, which the
            // crash replaces.
            if (current == null || current.EndedBy != null && !IsStaleSessionEnd(current, at))
            {
                return;
            }
            _current = current with { EndedBy = reported ? "crashReported" : "crash", EndedAt = at, LastAt = at };
            Write();
        }
    }

    /// <summary>
    /// Records a Windows session-end message. With <paramref name="wParam"/> set, the session is
    /// marked as closed by an installer when only the app is being closed and the system is not
    /// shutting down, and as <c>sessionEnding</c> otherwise; without it, a standing session-end
    /// mark is withdrawn. A shutdown reported outside an end-session message also marks the
    /// session as <c>sessionEnding</c>.
    /// </summary>
    public void OnWindowsSessionMessage(bool endSession, bool wParam, bool shuttingDown, bool closeApp = false)
    {
        if (endSession)
        {
            // wParam false means the end-session was cancelled, so null withdraws a standing
            // session-end mark; closeApp without shutdown names the installer case.
            SetSessionEnd(wParam ? closeApp && !shuttingDown ? "appClosedByInstaller" : "sessionEnding" : null);
        }
        else if (shuttingDown)
        {
            SetSessionEnd("sessionEnding");
        }
    }

    // An ending already recorded is kept; a null end withdraws only a session-end or installer mark.
    private void SetSessionEnd(string? end)
    {
        lock (_gate)
        {
            var current = _current;
            if (current == null) return;

            // A non-null end never overwrites an existing EndedBy; a null end clears only
            // sessionEnding or appClosedByInstaller, leaving crash marks as they are.
            var resolved = end != null ? current.EndedBy ?? end : current.EndedBy is "sessionEnding" or "appClosedByInstaller" ? null : current.EndedBy;
            // Nothing changed, so no write and LastAt stays put.
            if (resolved == current.EndedBy) return;

            var at = Now();
            _current = current with { EndedBy = resolved, EndedAt = resolved is not null ? at : null, LastAt = at };
            Write();
        }
    }

    /// <summary>
    /// Removes this session's marker at a clean exit. If the marker cannot be deleted after a few
    /// attempts, it is rewritten as ended clean; failing that, a sidecar holding the session id is
    /// left for the next launch.
    /// </summary>
    public void EndClean()
    {
        lock (_gate)
        {
            var written = _current;
            // Cleared first so an Observe or mark arriving after this point writes nothing and
            // cannot recreate the marker.
            _current = null;

            TryDelete(WritingFile);

            // Retried briefly: a scanner or indexer may hold the file for a moment.
            for (var attempt = 1; attempt <= DeleteAttempts; attempt++)
            {
                if (TryDelete(_file))
                {
                    TryDelete(CleanSidecar);
                    return;
                }
                // No sleep after the last attempt; at most two pauses of DeleteRetry, about 200 ms
                // in all.
                if (attempt < DeleteAttempts) Thread.Sleep(DeleteRetry);
            }

            // Begin never ran, so there is no session id to record as clean.
            if (written is null) return;

            try
            {
                // Rewriting in place may succeed where delete failed; the next Begin sees
                // EndedClean and reports nothing.
                File.WriteAllText(_file, JsonSerializer.Serialize(written with { EndedBy = EndedClean, LastAt = Now() }, SerializerOptions));
                return;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }

            try
            {
                // Last resort: the next launch matches this id against the leftover's Session and
                // suppresses the report.
                File.WriteAllText(CleanSidecar, written.Session);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// Deletes a data folder's marker, together with a '.writing' leftover from an interrupted
    /// write and the clean-close sidecar.
    /// </summary>
    public static void DeleteFor(string root)
    {
        // The path is rebuilt from the folder layout, with a "system" subfolder, so it works
        // without an instance for that root.
        var file = Path.Combine(root, "system", FileName);
        TryDelete(file + ".writing");
        TryDelete(file + CleanSidecarSuffix);
        TryDelete(file);
    }

    private string WritingFile => _file + ".writing";

    /// <summary>
    /// GetUtcNow is already UTC; the conversion keeps stored offsets at zero even with a custom
    /// TimeProvider.
    /// </summary>
    private DateTimeOffset Now() => _time.GetUtcNow().ToUniversalTime();

    private static bool IsStaleSessionEnd(Record record, DateTimeOffset now)
    {
        return record.EndedBy is "sessionEnding" or "appClosedByInstaller" && record.EndedAt is { } at && now - at > SurvivedMark;
    }

    private string CleanSidecar => _file + CleanSidecarSuffix;

    /// <summary>Reads and removes the clean-close sidecar, returning the session id it holds,
    /// if any.</summary>
    private string? ReadCleanSidecar()
    {
        try
        {
            if (!File.Exists(CleanSidecar)) return null;
            var id = File.ReadAllText(CleanSidecar).Trim();
            // Removed on read, so the sidecar suppresses at most one leftover.
            TryDelete(CleanSidecar);

            return id.Length > 0 ? id : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    private PreviousSession? ReadLeftover()
    {
        TryDelete(WritingFile);

        var cleanSidecar = ReadCleanSidecar();
        Record? previous;
        try
        {
            if (!File.Exists(_file)) return null;
            previous = JsonSerializer.Deserialize<Record>(File.ReadAllText(_file), SerializerOptions);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException or NotSupportedException)
        {
            // A file that exists but cannot be read or parsed is still reported, as unreadable,
            // and is removed when Begin's first write replaces it.
            return Unreadable();
        }

        // A leftover that ended clean, or one the clean-close sidecar names, is not reported.
        if (previous is { Schema: 1 } && previous.EndedBy == EndedClean || cleanSidecar is not null && previous?.Session == cleanSidecar)
        {
            return null;
        }

        // Anything that does not look like a record this build writes is reported as unreadable.
        if (previous is not { Schema: 1, Session: { Length: > 0 } }
            || previous.EndedBy is not (null or "sessionEnding" or "crash" or "crashReported" or "appClosedByInstaller"))
        {
            return Unreadable();
        }

        // Reported crashes and session-end marks stand as written; a session that was closing
        // counts as closing; otherwise a marker last written before the current boot means
        // Windows restarted.
        string? reason = previous.EndedBy switch
        {
            "crashReported" or "sessionEnding" or "appClosedByInstaller" => previous.EndedBy,
            _ when previous.Closing => "closing",
            _ => previous.EndedBy == "crash"
                ? "crash"
                : previous.LastAt < _bootTime()
                    ? "windowsRestarted"
                    : "unexplained"
        };
        // Clamped at zero for a clock that moved back; for example StartedAt 10:00:00 and LastAt
        // 10:01:30.9 give 90.
        var duration = (long)Math.Max(0, Math.Floor((previous.LastAt - previous.StartedAt).TotalSeconds));
        return new PreviousSession(
            reason,
            IsWord(previous.Session) ? previous.Session : null,
            IsVersion(previous.Version) ? previous.Version : null,
            previous.LastPhase == null
                ? null
                : IsWord(previous.LastPhase)
                    ? previous.LastPhase
                    : "unknown",
            duration,
            previous.OpeningProject);
    }

    private static PreviousSession Unreadable()
        => new("unreadable", null, null, null, null, null);

    /// <summary>A word a build could have written: nonempty, at most 64 characters, ASCII letters
    /// and digits only. Version strings additionally allow '+', '-' and '.'.</summary>
    private static bool IsWord(string value)
        => value is { Length: > 0 and <= 64 } && char.IsAsciiLetterOrDigit(value[0])
        && value.All(char.IsAsciiLetterOrDigit);

    private static bool IsVersion(string value)
        => value is { Length: > 0 and <= 40 } && value.All(c => char.IsAsciiLetterOrDigit(c) || c is '+' or '-' or '.');

    /// <summary>Temp and replace rather than a direct write: an observer sees the old marker or
    /// the new one, never a truncated file. A process killed mid-write leaves the earlier complete
    /// marker in place, which the next <see cref="Begin"/> reports; the '.writing' leftover is
    /// swept then.</summary>
    private void Write()
    {
        try
        {
            File.WriteAllText(WritingFile, JsonSerializer.Serialize(_current, SerializerOptions));
            // The move replaces the marker in one step, so readers never see a partial file.
            File.Move(WritingFile, _file, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A failed write leaves the previous marker; the next state change or refresh tries
            // again.
            TryDelete(WritingFile);
        }
    }

    private static bool TryDelete(string file)
    {
        try
        {
            File.Delete(file);

            return true;
        }
        catch (DirectoryNotFoundException) { return true; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return false; }
    }

    private sealed record Record(
        int Schema,
        string Session,
        string Version,
        DateTimeOffset StartedAt,
        DateTimeOffset LastAt,
        string? LastPhase,
        bool OpeningProject,
        string? EndedBy,
        bool Closing,
        DateTimeOffset? EndedAt);
}
