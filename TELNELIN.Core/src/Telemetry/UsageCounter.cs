using System.Globalization;
using System.Text.Json;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Telemetry;

/// <summary>
/// The usage counter: counts days of use, milestones and successful
/// uploads, and remembers on this machine which of them have gone out.
///
/// A milestone's name and nothing else – the enum, not the event data – is
/// everything a milestone ping discloses, and <see cref="UsagePing"/> posts
/// exactly that.
/// </summary>
public sealed class UsageCounter : IUsageCounter, IDisposable
{
    private readonly AppPaths _paths;
    private readonly IAppSettingsService _settings;
    private readonly UsageOptions _options;
    private readonly IUsageTransport _transport;
    private readonly TimeProvider _time;

    /// <summary>
    /// The machine's counting state — loaded once per run, and only ever
    /// <strong>set</strong> afterwards, every set also re-saving it.
    /// </summary>
    private UsageState? _state;

    /// <summary>
    /// Guards _state and the state file; never held across an await.
    /// </summary>
    private readonly Lock _gate = new();
    /// <summary>
    /// Allows one flush at a time; separate from _gate because a flush awaits network sends.
    /// </summary>
    private readonly SemaphoreSlim _flush = new(1, 1);

    /// <summary>
    /// No install is dated earlier than this Monday (see
    /// <see cref="FirstLaunchDay"/>).
    /// </summary>
    private static readonly DateOnly EarliestWeek = new(2026, 1, 5);

    /// <summary>
    /// camelCase keys are the on-disk format; renaming a UsageState property changes the file and
    /// loses that value on the next load.
    /// </summary>
    private static readonly JsonSerializerOptions SerializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        WriteIndented = true,
    };

    /// <param name="paths">Tools data; <see cref="AppPaths.TelemetryDirectory"/> holds the state file.</param>
    /// <param name="settings">Its <c>UsageCountsEnabled</c> setting decides whether anything is sent.</param>
    /// <param name="options">Where pings go; nothing is sent where it has no endpoint.</param>
    /// <param name="transport">How a request gets out.</param>
    /// <param name="timeProvider">Injected for tests; <c>null</c> means the real clock.</param>
    public UsageCounter(
        AppPaths paths,
        IAppSettingsService settings,
        UsageOptions options,
        IUsageTransport transport,
        TimeProvider? timeProvider = null)
    {
        _paths = paths;
        _settings = settings;
        _options = options;
        _transport = transport;
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <inheritdoc />
    public void Dispose() => _flush.Dispose();

    private string StateFile =>
        Path.Combine(_paths.TelemetryDirectory, "usage-state.json");

    /// <inheritdoc />
    public UsageState State
    {
        get
        {
            lock (_gate)
            {
                return LoadLocked();
            }
        }
    }

    /// <inheritdoc />
    public void MilestoneReached(UsageMilestone milestone)
    {
        try
        {
            lock (_gate)
            {
                var state = LoadLocked();
                // Reaching a milestone twice records it once, so a repeated event never appends a
                // duplicate to Reached.
                if (state.Reached.Contains(milestone))
                {
                    return;
                }
                state = state with { Reached = [.. state.Reached, milestone] };
                SaveLocked(state);
            }

            // Remembered first, sent afterwards and only where a count would
            // actually go; a send that does not make it is retried by the
            // next flush.
            if (CanSend)
            {
                // Not awaited: the event publisher never waits on the network, and failures end in
                // FireAndForget.
                FlushAsync().FireAndForget("usage count send", null);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <inheritdoc />
    public void UploadSucceeded(UsageUpload upload)
    {
        if (CanSend)
        {
            SendUploadAsync(upload).FireAndForget("usage upload send", null);
        }
    }

    /// <summary>
    /// Sends an upload count, but only once today's daily ping has gone out;
    /// the flush before it sends that daily ping where it is still due.
    /// </summary>
    private async Task SendUploadAsync(UsageUpload upload)
    {
        await FlushAsync().ConfigureAwait(false);
        UsageState state;
        lock (_gate)
        {
            state = LoadLocked();
        }
        var today = DateOnly.FromDateTime(_time.GetUtcNow().UtcDateTime)
            .ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // Re-checks CanSend after the flush, since the setting may have been switched off
        // meanwhile. Without a successful daily ping today, the upload is dropped, not queued.
        if (!CanSend || state.LastPingDay != today)
        {
            return; // nothing counted, or no daily ping today yet
        }
        // Sent once with no retry; the result is ignored, so a failed upload count is lost.
        await _transport.SendAsync(
            UsagePing.Upload(_options, state.InstallWeek!, upload),
            CancellationToken.None).ConfigureAwait(false);
    }

    /// <inheritdoc />
    public async Task FlushAsync(CancellationToken cancellationToken = default)
    {
        if (!CanSend)
        {
            return;
        }
        // Hands control back to the caller before any work is done.
        await Task.CompletedTask.ConfigureAwait(ConfigureAwaitOptions.ForceYielding);
        // One flush at a time, so two flushes never send the same daily ping
        // or milestone.
        await _flush.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await SendDailyAsync(cancellationToken).ConfigureAwait(false);
            await SendMilestonesAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
        finally
        {
            _flush.Release();
        }
    }

    /// <summary>
    /// Counting sends anything at all: somewhere to count
    /// (<see cref="UsageOptions.Endpoint"/>) and the setting to do it.
    /// </summary>
    private bool CanSend =>
        _options.Endpoint is not null && _settings.Current.UsageCountsEnabled;

    private async Task SendDailyAsync(CancellationToken cancellationToken)
    {
        var today = DateOnly.FromDateTime(_time.GetUtcNow().UtcDateTime);
        var day = today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        // ISO week-year, not calendar year: 2027-01-01 falls in 2026-W53, so the week label can
        // differ from the month's year.
        var week = $"{ISOWeek.GetYear(today.ToDateTime(TimeOnly.MinValue))}-W{ISOWeek.GetWeekOfYear(today.ToDateTime(TimeOnly.MinValue)):00}";
        var month = today.ToString("yyyy-MM", CultureInfo.InvariantCulture);

        UsageState state;
        lock (_gate)
        {
            state = LoadLocked();
        }
        // The daily ping goes at most once per UTC day; day, week and month are saved only after a
        // successful send.
        if (state.LastPingDay == day)
        {
            return;
        }
        var ping = UsagePing.Daily(
            _options,
            state.InstallWeek!,
            firstOfWeek: state.LastPingWeek != week,
            firstOfMonth: state.LastPingMonth != month);
        if (!await _transport.SendAsync(ping, cancellationToken).ConfigureAwait(false))
        {
            return; // retried at the next flush
        }

        lock (_gate)
        {
            // Re-reads before saving so milestones reached during the request are kept.
            SaveLocked(LoadLocked() with
            {
                LastPingDay = day,
                LastPingWeek = week,
                LastPingMonth = month,
            });
        }
    }

    private async Task SendMilestonesAsync(CancellationToken cancellationToken)
    {
        UsageState state;
        lock (_gate)
        {
            state = LoadLocked();
        }
        // ToList snapshots the pending set, so saves inside the loop don't disturb the
        // enumeration; a failed send skips to the next milestone and stays pending.
        foreach (var milestone in state.Reached.Except(state.Sent).ToList())
        {
            if (!CanSend)
            {
                return; // turned off — nothing more to do
            }
            var ping = UsagePing.Milestone(_options, state.InstallWeek!, milestone);
            if (!await _transport.SendAsync(ping, cancellationToken).ConfigureAwait(false))
            {
                continue;
            }

            // Re-read, update, save — the state may have changed while the
            // request was out, which a blind write of this snapshot would
            // forget.
            lock (_gate)
            {
                var current = LoadLocked();
                SaveLocked(current with { Sent = [.. current.Sent, milestone] });
            }
        }
    }

    /// <summary>
    /// Loads the state file once, and falls back to a fresh state where it
    /// is absent, unreadable or unparseable; a state without an install week
    /// gets one and is saved.
    /// </summary>
    private UsageState LoadLocked()
    {
        // Cached after the first load, so later edits to the file by other processes are not seen
        // this run.
        if (_state is not null)
        {
            return _state;
        }
        UsageState? loaded = null;
        try
        {
            if (File.Exists(StateFile))
            {
                loaded = JsonSerializer.Deserialize<UsageState>(File.ReadAllText(StateFile), SerializerOptions);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException)
        {
        }
        loaded ??= new UsageState();
        // Cached before saving so SaveLocked's assignment replaces it with the dated state.
        _state = loaded;
        if (loaded.InstallWeek is null)
        {
            // An install week is fixed once and saved, so every later ping reports the same week.
            SaveLocked(loaded with { InstallWeek = UsagePing.WeekOf(FirstLaunchDay()) });
        }
        return _state;
    }

    private void SaveLocked(UsageState state)
    {
        _state = state;
        try
        {
            // A temp file moved over the real one, so a reader never sees a
            // half-written file.
            var temp = StateFile + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(state, SerializerOptions));
            // Overwrites atomically on the same volume; on failure the cached state still holds
            // for this run.
            File.Move(temp, StateFile, overwrite: true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // Best effort; remembering is worth a missed ping, not a crash.
        }
    }

    /// <summary>
    /// The day an install is dated from: the day the tools folder was
    /// created, never later than today and never earlier than
    /// <see cref="EarliestWeek"/>.
    /// </summary>
    private DateOnly FirstLaunchDay()
    {
        var now = _time.GetUtcNow();
        var today = DateOnly.FromDateTime(now.UtcDateTime);
        DateOnly created;
        try
        {
            created = DateOnly.FromDateTime(
                Directory.GetCreationTimeUtc(_paths.Root));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            created = today;
        }
        // Clamps a creation time in the future, e.g. from a skewed clock, to today.
        var day = created > today ? today : created;
        // Also clamps to EarliestWeek, so every install week is that Monday or later.
        return day < EarliestWeek ? EarliestWeek : day;
    }
}
