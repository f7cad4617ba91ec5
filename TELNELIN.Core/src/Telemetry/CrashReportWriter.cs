using System.Text.Json;
using System.Text.Json.Serialization;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// Keeps a crash report on this PC, only while the user has crash reporting
/// turned on.
///
/// `Telemetry/crashes.jsonl` - Schema, At, Message, Exception (see
/// <see cref="CrashRecord"/>). Nothing in this class uploads it.
/// The message and the exception text are scrubbed before they are written.
/// </summary>
public sealed class CrashReportWriter : ICrashReportWriter
{
    /// <summary>
    /// With nulls omitted, a crash that has no exception writes no exception member at all.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>Stamped Schema 1 - the readable members, nothing implicit.
    /// Without the stamp an added field would change every existing line's
    /// meaning.</summary>
    private sealed record CrashRecord(int Schema, string At, string Message, string? Exception);

    private readonly object _gate = new();
    private readonly TimeProvider _time;
    private readonly AppPaths paths;
    private readonly IAppSettingsService settings;

    public CrashReportWriter(AppPaths paths, IAppSettingsService settings, TimeProvider? timeProvider = null)
    {
        this.paths = paths;
        this.settings = settings;
        _time = timeProvider ?? TimeProvider.System;
    }

    private string CrashFile => Path.Combine(paths.TelemetryDirectory, "crashes.jsonl");

    public void Record(string message, Exception? exception)
    {
        try
        {
            // Settings are read on every call, so switching crash reporting off takes effect at
            // once. While it is off, nothing is built and nothing is written.
            if (!settings.Current.CrashReportingEnabled)
            {
                return;
            }

            var record = new CrashRecord(
                Schema: 1,
                At: _time.GetUtcNow().UtcDateTime.ToString("O"),
                Message: PrivacyScrub.Scrub(message),
                Exception: exception is null ? null : PrivacyScrub.Scrub(exception.ToString()));
            // The lock only keeps this writer's own appends from interleaving. Each record is a
            // single line, so a half-written line can never join two records.
            lock (_gate)
            {
                File.AppendAllText(CrashFile, JsonSerializer.Serialize(record, SerializerOptions) + Environment.NewLine);
            }
        }
        catch
        {
            // The recorder must never take the recorded-against path down.
        }
    }
}
