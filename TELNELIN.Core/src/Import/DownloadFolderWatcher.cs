using System.Collections.Concurrent;

namespace TELNELIN.Core.Import;

/// <summary>Raised when an archive has finished downloading and is safe to read.</summary>
public sealed class ArchiveReadyEventArgs : EventArgs
{
    public ArchiveReadyEventArgs(string path, DateTimeOffset completedAt)
    {
        Path = path;
        CompletedAt = completedAt;
    }

    /// <summary>Full path of the completed archive.</summary>
    public string Path { get; }

    /// <summary>
    /// When the archive was found to be complete — the correlator's anchor.
    /// </summary>
    public DateTimeOffset CompletedAt { get; }
}

/// <summary>Tuning for <see cref="DownloadFolderWatcher"/>.</summary>
public sealed record DownloadWatcherOptions
{
    /// <summary>How often a still-growing file is re-examined.</summary>
    public TimeSpan PollInterval { get; init; } = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Consecutive polls with an unchanged length before the file is considered complete. Two
    /// is the floor that distinguishes "paused between reads" from "actually finished",
    /// because some browsers leave an apparently stable length while still memory-flushing.
    /// </summary>
    public int StablePolls { get; init; } = 2;

    /// <summary>
    /// How long to keep watching one file before giving up, protecting against leaks on
    /// downloads that stall forever. Generous: on a slow link a multi-gigabyte archive
    /// legitimately takes a long time.
    /// </summary>
    public TimeSpan ProbeTimeout { get; init; } = TimeSpan.FromMinutes(30);
}

/// <summary>
/// Watches a folder for Unity archives to appear and reports the ones that have finished
/// downloading. Browsers and Release Manager signal completion without any uniform event, so
/// stability is established positionally: a file is ready once its length stops changing and
/// it can be opened exclusively — the same lock a browser holds while writing.
/// </summary>
/// <remarks>
/// Notifications coalesce: a single download produces several <see cref="FileSystemWatcher"/>
/// events (created, then rename when the browser moves the finished file into place), but
/// exactly one probe task exists per path at a time, so the consumer sees one event.
/// </remarks>
public sealed class DownloadFolderWatcher : IDownloadFolderWatcher
{
    /// <summary>Extensions treated as Unity package archives, compared case-insensitively.</summary>
    public static readonly IReadOnlySet<string> ArchiveExtensions =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".zip", ".unitypackage", ".rar", ".7z",
        };

    private readonly DownloadWatcherOptions _options;
    private readonly TimeProvider _time;
    private readonly ConcurrentDictionary<string, byte> _inFlight;

    private FileSystemWatcher? _watcher;
    private CancellationTokenSource? _cts;

    public DownloadFolderWatcher(DownloadWatcherOptions? options = null, TimeProvider? timeProvider = null)
    {
        _options = options ?? new DownloadWatcherOptions();
        _time = timeProvider ?? TimeProvider.System;
        _inFlight = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <inheritdoc />
    public event EventHandler<ArchiveReadyEventArgs>? ArchiveReady;

    /// <inheritdoc />
    public bool IsRunning => _watcher is not null;

    /// <inheritdoc />
    public void StartWatching(string folder)
    {
        ArgumentException.ThrowIfNullOrEmpty(folder);

        if (!Directory.Exists(folder))
        {
            throw new DirectoryNotFoundException($"download folder does not exist: {folder}");
        }

        if (_watcher is not null)
        {
            throw new InvalidOperationException("watcher is already running");
        }

        _cts = new CancellationTokenSource();
        FileSystemWatcher? watcher = null;
        try
        {
            watcher = new FileSystemWatcher(folder)
            {
                // New archives arrive as created or renamed files.
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.Size | NotifyFilters.LastWrite,
                IncludeSubdirectories = false,
            };
            watcher.Created += (_, e) => OnCandidate(e.FullPath);
            watcher.Renamed += (_, e) => OnCandidate(e.FullPath);
            watcher.EnableRaisingEvents = true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            watcher?.Dispose();
            // _cts is reset so that a failed start leaves the instance stopped and StartWatching
            // can be called again.
            _cts.Dispose();
            _cts = null;
            throw new DirectoryNotFoundException($"download folder cannot be watched: {folder}", ex);
        }

        _watcher = watcher;
    }

    /// <inheritdoc />
    public void StopWatching()
    {
        _watcher?.Dispose();
        _watcher = null;

        // The watcher is disposed before the token is cancelled, so no new probes are scheduled
        // against a source that is about to be cancelled.
        _cts?.Cancel();
        _cts?.Dispose();
        _cts = null;

        // Clearing here means a probe still running can later remove a key that a restarted
        // watcher has already re-added.
        _inFlight.Clear();
    }

    /// <inheritdoc />
    public void Dispose() => StopWatching();

    /// <summary>Entry point for both watcher events; filters and schedules one probe per path.</summary>
    private void OnCandidate(string path)
    {
        if (!ArchiveExtensions.Contains(Path.GetExtension(path)))
        {
            return;
        }

        // Keys compare case-insensitively, so Created and Renamed events that differ only in
        // letter case share one probe.
        if (!_inFlight.TryAdd(path, default))
        {
            return; // already being probed from an earlier event
        }

        CancellationToken token;
        try
        {
            // The field is read into a local because StopWatching can null it or dispose it
            // concurrently on another thread; a disposed source surfaces as
            // ObjectDisposedException when its Token is read.
            CancellationTokenSource? cts = _cts;
            if (cts is null)
            {
                _inFlight.TryRemove(path, out _);
                return;
            }
            token = cts.Token;
        }
        catch (ObjectDisposedException)
        {
            _inFlight.TryRemove(path, out _);
            return;
        }

        // The task is not awaited. ProbeUntilReadyAsync catches only cancellation, so any other
        // exception, including one thrown by an ArchiveReady handler, ends up on the unobserved
        // task.
        _ = ProbeUntilReadyAsync(path, token);
    }

    private async Task ProbeUntilReadyAsync(string path, CancellationToken token)
    {
        try
        {
            DateTimeOffset deadline = _time.GetUtcNow() + _options.ProbeTimeout;

            long lastLength = -1;
            int stable = 0;

            // The deadline is checked only between polls, so the loop can run up to one
            // PollInterval past ProbeTimeout. Reaching the deadline ends the probe without raising
            // any event.
            while (!token.IsCancellationRequested && _time.GetUtcNow() < deadline)
            {
                await Task.Delay(_options.PollInterval, _time, token).ConfigureAwait(false);

                var info = new FileInfo(path);
                if (!info.Exists)
                {
                    return; // created then removed before it finished
                }

                // Stable length alone is not enough: exclusive open is what proves no writer
                // holds the file.
                if (info.Length > 0 && info.Length == lastLength && CanOpenExclusively(path))
                {
                    if (++stable >= _options.StablePolls)
                    {
                        if (ArchiveReady is { } handler)
                        {
                            // The event is raised on the probe task's thread-pool thread rather
                            // than the watcher's, and CompletedAt is the moment readiness was
                            // detected, not when the writer finished.
                            handler(this, new ArchiveReadyEventArgs(path, _time.GetUtcNow()));
                        }
                        return;
                    }
                }
                else
                {
                    stable = 0;
                }

                lastLength = info.Length;
            }
        }
        catch (OperationCanceledException)
        {
            // StopWatching was called; nothing to report.
        }
        finally
        {
            // Removing the path on every exit, including timeout, deletion and cancellation, lets
            // a later Created or Renamed event for the same path start a new probe.
            _inFlight.TryRemove(path, out _);
        }
    }

    /// <summary>True when nothing else holds the file, i.e. the writer has closed it.</summary>
    private static bool CanOpenExclusively(string path)
    {
        try
        {
            using FileStream stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.None);
            return true;
        }
        catch (IOException)
        {
            return false; // still being written
        }
        catch (UnauthorizedAccessException)
        {
            return false; // quarantined/locked by another process
        }
    }
}
