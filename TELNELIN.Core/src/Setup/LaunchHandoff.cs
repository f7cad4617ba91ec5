using System.Globalization;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// Single instance + warm launch, both through one data directory so every build agrees who is "the
/// app": the first start wins a named mutex and owns an event; every later start hands its bundle
/// paths across as files and exits.
/// <para/>
/// Why files rather than one event + shared memory: an event that coalesced two signals would drop
/// the second path - two arrive whenever a second launch lands while the first handoff is still
/// open, and a lost path is a silent "nothing happened". A file per path, drained in order, cannot
/// fold.
/// <para/>
/// The wake event only tells the owner to drain; the files carry the data.
/// </summary>
public sealed class LaunchHandoff : IDisposable
{
    /// <summary>Base names; `RootSuffix` appends the per-root part.</summary>
    private const string DefaultMutexName = @"Local\LaymansAvatarStudio.Main";
    private const string DefaultWakeName = @"Local\LaymansAvatarStudio.Wake";
    /// <summary>The owner's process id, written once the mutex is won. Exists only so a *second*
    /// starter can grant that process the foreground right - Windows' focus-stealing rule lets a
    /// process do it for another process *it* names, not for itself, and the second process is
    /// exactly the one with nothing to name. The owner never reads its own file back.</summary>
    private const string OwnerPidFile = "owner.pid";

    private readonly Mutex _ownership;
    private readonly EventWaitHandle _wake;
    private readonly string _inboxDirectory;
    /// <summary>
    /// The field is volatile because Dispose writes it on the caller's thread and the reader loop
    /// reads it on its own thread.
    /// </summary>
    private volatile bool _disposed;

    private LaunchHandoff(Mutex ownership, EventWaitHandle wake, string inboxDirectory)
    {
        this._ownership = ownership;
        this._wake = wake;
        this._inboxDirectory = inboxDirectory;
    }

    /// <summary>Returns the handoff when this process wins ownership, or null when another instance
    /// already holds it.</summary>
    public static LaunchHandoff? TryBecomeMain(AppPaths paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        return TryBecomeMain(paths.LaunchInboxDirectory, MutexNameFor(paths), WakeNameFor(paths));
    }

    internal static string MutexNameFor(AppPaths paths) => DefaultMutexName + RootSuffix(paths.Root);
    internal static string WakeNameFor(AppPaths paths) => DefaultWakeName + RootSuffix(paths.Root);

    /// <summary>
    /// A stable per-root part: each data directory gets its own mutex and wake event.
    /// </summary>
    internal static string RootSuffix(string root)
    {
        var normalized = Path.TrimEndingDirectorySeparator(Path.GetFullPath(root));
        if (OperatingSystem.IsWindows())
        {
            normalized = normalized.ToUpperInvariant();
        }
        return "." + Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(normalized)));
    }

    internal static LaunchHandoff? TryBecomeMain(
        string inboxDirectory, string mutexName, string wakeName)
    {
        // The mutex is not owned at creation, so the zero-timeout wait is a non-blocking try: a
        // second start learns at once that it lost.
        var ownership = new Mutex(initiallyOwned: false, mutexName);
        bool acquired;
        try
        {
            acquired = ownership.WaitOne(millisecondsTimeout: 0);
        }
        catch (AbandonedMutexException)
        {
            // The previous owner died without releasing - for our purposes that is a win: there
            // is no live instance to hand off to.
            acquired = true;
        }

        if (!acquired)
        {
            // The losing process keeps no handle, so only the owner holds the mutex.
            ownership.Dispose();
            return null;
        }

        var handoff = new LaunchHandoff(
            ownership,
            new EventWaitHandle(initialState: false, EventResetMode.AutoReset, wakeName),
            inboxDirectory);
        // Best-effort: a failed pid write only degrades foreground granting for later launches,
        // never loses a launch.
        TryWriteAllText(
            Path.Combine(inboxDirectory, OwnerPidFile),
            Environment.ProcessId.ToString(CultureInfo.InvariantCulture));
        return handoff;
    }

    /// <summary>
    /// The main instance's half: drain anything already spooled (a launch that raced our startup),
    /// then keep draining on every wake. Runs for the life of the process.
    /// <para/>
    /// The reader thread is a background thread, so it never holds the process open. `Dispose` sets
    /// the wait and then disposes the handle, which lets the thread observe `_disposed` (or an
    /// `ObjectDisposedException` from the wait) and exit.
    /// <para/>
    /// Each spooled file is read, then deleted; a file that cannot be read or deleted is skipped,
    /// never the whole batch. Overlapped launches arrive as a set, not a sequence, so the handler
    /// should treat the batch as unordered.
    /// <para/>
    /// `onWake` arrives on a background thread: marshal before touching UI.
    /// </summary>
    public void Start(Action<IReadOnlyList<string>> onWake)
    {
        ArgumentNullException.ThrowIfNull(onWake);

        // This drain runs before the reader thread exists, so a handoff that landed before Start
        // is delivered on the caller's thread.
        var initial = this.Drain();
        if (initial.Count > 0)
        {
            onWake(initial);
        }

        var reader = new Thread(() =>
        {
            while (!this._disposed)
            {
                try
                {
                    this._wake.WaitOne();
                }
                catch (ObjectDisposedException)
                {
                    // Disposed while parked on the wait: that is the normal exit, not a fault.
                    return;
                }

                // Dispose sets the event to unpark the wait; this check stops that final wake from
                // running a drain.
                if (this._disposed) return;
                // This can deliver an empty list when a wake finds nothing left to claim.
                onWake(this.Drain());
            }
        })
        {
            IsBackground = true,
            Name = "telnelin-launch-handoff"
        };
        reader.Start();
    }

    /// <summary>
    /// The second instance's half: spool every bundle path, wake the owner once, and say nothing is
    /// wrong. Each path is its own file, so nothing can fold into a neighbour.
    /// </summary>
    public static void HandOff(AppPaths paths, IEnumerable<string> bundlePaths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        ArgumentNullException.ThrowIfNull(bundlePaths);
        HandOff(paths.LaunchInboxDirectory, WakeNameFor(paths), bundlePaths);
    }

    internal static void HandOff(
        string inboxDirectory, string wakeName, IEnumerable<string> bundlePaths)
    {
        foreach (var path in bundlePaths)
        {
            // .path never .tmp: the owner drains by the one extension, so a spool in progress is
            // invisible - write under a distinct name, then rename into place.
            TrySpool(Path.Combine(inboxDirectory, $"{DateTimeOffset.UtcNow.UtcTicks:D19}-{Guid.NewGuid():N}"), path);
        }

        // The foreground grant is what turns "another process woke" into a window appearing; the
        // wake event alone leaves the owner running in the background. Before the signal, so the
        // owner is already permitted when it comes to raise itself.
        GrantForeground(inboxDirectory);
        try
        {
            // Opening by name creates the event if no owner has it yet; the Set then wakes no one,
            // and the files wait for the owner's next Drain.
            using var wake = new EventWaitHandle(
                initialState: false, EventResetMode.AutoReset, wakeName);
            wake.Set();
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException or WaitHandleCannotBeOpenedException)
        {
            // The files are already spooled: a draining owner sees them whatever this wake failed
            // to signal. Spool first, wake second - so a failed wake still hands off.
        }
    }

    /// <summary>
    /// Only Windows limits who may take the foreground, and only Windows has a grant to give.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "AllowSetForegroundWindow")]
    private static extern bool AllowSetForegroundWindow(int dwProcessId);

    private static void GrantForeground(string inboxDirectory)
    {
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        try
        {
            var pidFile = Path.Combine(inboxDirectory, OwnerPidFile);
            if (!int.TryParse(File.ReadAllText(pidFile), NumberStyles.Integer, CultureInfo.InvariantCulture, out var pid))
            {
                return;
            }

            // False is unremarkable: it fails when the owner already holds the foreground, when we
            // ourselves already hold it, or when the pid has gone.
            AllowSetForegroundWindow(pid);
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException)
        {
            // Best-effort by design: the files are already spooled, so a failed grant degrades to
            // "app came up in the background", never to a lost launch.
        }
    }

    public void Dispose()
    {
        // The flag is set first, then the event, so the woken reader sees _disposed and returns
        // instead of draining.
        this._disposed = true;
        this._wake.Set();
        this._wake.Dispose();
        this._ownership.Dispose();
    }

    /// <summary>
    /// Claims and removes every spooled path, in name order. A file that vanished or that a writer
    /// still holds is skipped, not fatal: a launch lost to its own race must never take the batch -
    /// and with it the launch that *did* deliver - down with it.
    /// </summary>
    private List<string> Drain()
    {
        var claimed = new List<string>();
        List<string> entries;
        try
        {
            // Sorting the tick-prefixed names ordinally gives spool order; the filter also skips
            // in-progress .tmp files.
            entries = Directory.EnumerateFiles(this._inboxDirectory, "*.path")
                .Order(StringComparer.Ordinal)
                .ToList();
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException)
        {
            // The directory itself is gone: there is nothing to deliver.
            return claimed;
        }

        foreach (var file in entries)
        {
            string? content;
            try
            {
                content = File.ReadAllText(file);
            }
            catch (Exception exception) when (
                exception is IOException or UnauthorizedAccessException)
            {
                continue;
            }

            // Each file is deleted before its path is added, so a path is delivered at most once
            // even if two drains race.
            if (!TryDelete(file))
            {
                // Another consumer holds it (or a spooler is mid-flight on it): its prize.
                continue;
            }

            if (!string.IsNullOrWhiteSpace(content))
            {
                // Surrounding whitespace is trimmed from the path; blank files are still deleted
                // but not delivered.
                claimed.Add(content.Trim());
            }
        }
        return claimed;
    }

    /// <summary>
    /// Bounded retries against transient lock contention on our own spool - a spooler's handle
    /// should be short-lived, so three tries is plenty and we do not block the batch on it.
    /// </summary>
    private static bool TryDelete(string file)
    {
        // There are at most three tries with 20 ms between them, so the worst case is about 40 ms
        // per file.
        for (var attempt = 1; attempt <= 3; attempt++)
        {
            try
            {
                File.Delete(file);
                return true;
            }
            catch (Exception exception) when (
                exception is IOException or UnauthorizedAccessException)
            {
                if (attempt == 3)
                {
                    return false;
                }
                Thread.Sleep(20);
            }
        }
        return false;
    }

    private static void TrySpool(string pathWithoutExtension, string content)
    {
        var temp = pathWithoutExtension + ".tmp";
        try
        {
            File.WriteAllText(temp, content);
            // The rename happens only after the full write, so Drain never sees a half-written
            // .path file.
            File.Move(temp, pathWithoutExtension + ".path");
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException)
        {
            // A lost spool costs only this one path; the rest of the batch still goes through.
            TryDelete(temp);
        }
    }

    private static void TryWriteAllText(string path, string content)
    {
        try
        {
            File.WriteAllText(path, content);
        }
        catch (Exception exception) when (
            exception is IOException or UnauthorizedAccessException)
        {
            // Best-effort: see the caller.
        }
    }
}
