using System.Text.Json;
using System.Text.Json.Serialization;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Telemetry;

/// <summary>The journal: one JSON record per line of a single file in the telemetry folder.</summary>
public sealed class SessionJournalService : ISessionJournal
{
    /// <summary>
    /// Enum kinds are written by name rather than number, and null fields such as a missing name or
    /// data are left out of the line.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter() },
    };

    private readonly AppPaths paths;
    private readonly IAppSettingsService settings;
    private readonly TimeProvider _time;
    /// <summary>
    /// Lock object for journal writes; created once per instance so every writer of this journal
    /// shares it.
    /// </summary>
    private readonly object _gate;
    private readonly string _sessionId;
    private bool _sessionAnnounced;

    public SessionJournalService(AppPaths paths, IAppSettingsService settings,
        TimeProvider? timeProvider = null, string? sessionId = null)
    {
        this.paths = paths;
        this.settings = settings;
        _time = timeProvider ?? TimeProvider.System;
        _gate = new object();
        // Short on purpose; embedded in every record line.
        _sessionId = sessionId ?? Guid.NewGuid().ToString("N")[..12];
    }

    /// <summary>
    /// Appends one line, its data values scrubbed. Settings are read on every call, so switching
    /// crash reporting off stops the journal at once; the first line of a session is preceded by
    /// a <c>SessionStarted</c> line. A failed write never reaches the caller.
    /// </summary>
    public void Record(JournalEventKind kind, string name, IReadOnlyDictionary<string, string>? data = null)
    {
        try
        {
            if (!settings.Current.CrashReportingEnabled)
            {
                return;
            }

            var at = _time.GetUtcNow().UtcDateTime.ToString("O");
            lock (_gate)
            {
                if (!_sessionAnnounced)
                {
                    Append(new JournalRecord(1, at, _sessionId, JournalEventKind.Session, "SessionStarted", null));
                    _sessionAnnounced = true;
                }

                Append(new JournalRecord(1, at, _sessionId, kind, name, Scrubbed(data)));
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // The journal must never take the recorded-against path down.
        }
    }

    /// <summary>The journal file inside <c>TelemetryDirectory</c>.</summary>
    private string JournalFile => Path.Combine(paths.TelemetryDirectory, "session-journal.jsonl");

    /// <summary>
    /// Keys are kept as given and only values pass through the scrubber; null data stays null so
    /// the field is omitted.
    /// </summary>
    private static Dictionary<string, string>? Scrubbed(IReadOnlyDictionary<string, string>? data)
        => data?.ToDictionary(p => p.Key, p => PrivacyScrub.Scrub(p.Value), StringComparer.Ordinal);

    /// <summary>
    /// Each record is one serialized line plus a newline, so the file stays one JSON object per
    /// line.
    /// </summary>
    private void Append(JournalRecord record)
        => File.AppendAllText(JournalFile, JsonSerializer.Serialize(record, SerializerOptions) + Environment.NewLine);

    /// <summary>One line of the journal.</summary>
    private sealed record JournalRecord(int Schema, string At, string Session, JournalEventKind Kind,
        string? Name, IReadOnlyDictionary<string, string>? Data);
}
