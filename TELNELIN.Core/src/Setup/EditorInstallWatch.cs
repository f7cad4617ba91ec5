using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text.RegularExpressions;

namespace TELNELIN.Core.Setup;

/// <summary>
/// The editor install's observations and its sense of progress. Fed by two channels: the
/// Unity Hub's status lines and the editor folder's byte count. Each is wrong about its own
/// half of the install, so each is believed only where it is right.
/// </summary>
internal sealed partial class EditorInstallWatch
{
    /// <summary>
    /// The folder passing this multiple of the expected installed size means the folder is
    /// not this install alone, and its size no longer measures it.
    /// </summary>
    internal const double OversizeTolerance = 1.05;

    /// <summary>
    /// Hub-wide process I/O since the last movement that is ascribed to this install.
    /// </summary>
    internal const long IoMovementBytes = 1 << 20;

    /// <summary>
    /// Window of fraction samples the time-remaining estimate averages over; older points drop out
    /// once a newer one exists.
    /// </summary>
    internal static readonly System.TimeSpan PaceWindow = System.TimeSpan.FromMinutes(2);

    /// <summary>
    /// Below this span between the oldest kept sample and now, the pace is too short to extrapolate
    /// and no estimate is given.
    /// </summary>
    internal static readonly System.TimeSpan MinimumPaceSpan = System.TimeSpan.FromSeconds(20);

    /// <summary>
    /// What a destroyed editor state costs, across the runs that share it: the last reported
    /// phase and hand-off percent, and the upstream statuses already seen — so the phase can
    /// neither regress nor be re-announced. The shared instance's gate is the one all of them
    /// read and write under.
    /// </summary>
    internal sealed class AcrossRuns
    {
        internal EditorInstallPhase Phase { get; set; }
        internal double? DownloadPercent { get; set; }
        internal System.Threading.Lock Gate { get; } = new();
        internal HashSet<string> Statuses { get; } = new(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Process-wide so every snapshot from any watch orders against every other; a painter can drop
    /// a stale frame by sequence.
    /// </summary>
    private static long s_sequence;

    private readonly KnownGoodVersions.UnityEditorSizes? _sizes;
    private readonly string _editorFolder;
    private readonly TimeProvider _time;
    private readonly long _started;
    private readonly Queue<(long Timestamp, double Fraction)> _pace = new();
    private readonly Dictionary<int, long> _ioByProcess = [];
    private readonly Action<EditorInstallProgress>? _report;

    // Shared across runs when handed in (the cycle's destroyed editor state),
    // fresh otherwise: the phase advances (hand-off over download, install over that) and
    // the percent never drops.
    private readonly AcrossRuns _install;
    /// <summary>
    /// The shared record's gate, so every watch over the same install serialises on one lock.
    /// </summary>
    private readonly System.Threading.Lock _gate;
    private EditorInstallPhase _phase;
    private double? _downloadPercent;

    // The paths run side by side and swap state under each other; a frame's every field is
    // evaluated over one copy, never piecewise against fields a paint thread may be
    // rewriting.
    private long? _folderBaseline;
    private long _folderBytes;
    private bool _folderTrusted;
    private long _ioSinceMovement;
    private int _ioReadings;
    private int _ioMostProcesses;
    private long _ioCountedBytes;

    public EditorInstallWatch(KnownGoodVersions.UnityEditorSizes? sizes, string? editorFolder, TimeProvider time, long started, Action<EditorInstallProgress>? report, AcrossRuns? install = null)
    {
        _sizes = sizes;
        _editorFolder = editorFolder ?? string.Empty;
        _time = time;
        _started = started;
        _report = report;
        _install = install ?? new();
        _gate = _install.Gate;
    }

    /// <summary>Movement evidence: folder growth, or hub-wide I/O the observed rates cannot see.</summary>
    public Action? Moved { get; set; }

    public EditorInstallPhase Phase { get { lock (_gate) { return _phase; } } }

    /// <summary>The Hub's last reported hand-off percent, if any.</summary>
    public double? DownloadPercent { get { lock (_gate) { return _downloadPercent; } } }

    public bool DownloadDone { get { lock (_gate) { return _phase > EditorInstallPhase.Downloading || _downloadPercent >= 100; } } }

    public bool FolderTrusted { get { lock (_gate) { return _folderTrusted; } } }

    /// <summary>
    /// Samples the editor folder — blocking file system reads, so callers run this off the
    /// paints and post the publishing leg. Trusts the growth only once it has grown over a
    /// preexisting size while the install process runs: from a fresh process id the folder is
    /// whatever a previous install left behind, and none of it proves this one. Adjudication
    /// and installation alternate — the CLI removes the folder over its own progress, and a
    /// re-install prepares fresh over it until the verdict holds — so the judgement holds per
    /// phase, and an adjudicating stretch emptying past the baseline keeps the baseline set.
    /// </summary>
    public void Sample()
    {
        var bytes = FolderBytes(_editorFolder);
        bool moved;
        lock (_gate)
        {
            moved = false;
            // While downloading, the folder is not this install's work: the baseline follows it,
            // so only growth after the hand-off counts.
            if (_folderBaseline is null || _phase <= EditorInstallPhase.Downloading)
            {
                _folderBaseline = bytes;
                _folderBytes = bytes;
            }
            else if (bytes > _folderBytes)
            {
                _folderBytes = bytes;
                moved = true;
                // Growth alone is not proof while waiting for the installer; only growth past the
                // baseline during Installing is.
                if (_phase == EditorInstallPhase.Installing && bytes > _folderBaseline)
                    _folderTrusted = true;
            }
        }

        // Runs outside the lock: Moved and the report may call back into Current, which takes the
        // gate.
        Publish(moved);
    }

    /// <summary>
    /// The hub's per-process cumulative write bytes. Deltas are per PID, summed, so a
    /// vanished process takes its contribution with it instead of reading as negative; a PID
    /// in a fresh ledger's first sample contributes nothing. A sample with no Hub process at
    /// all empties the ledger, so a Hub reborn with the same PIDs is met as new.
    /// </summary>
    public void OnIo(IReadOnlyDictionary<int, long>? readings)
    {
        if (readings is null)
            return;

        bool moved;
        lock (_gate)
        {
            // A fresh ledger's first counted sample is the baseline its successors are
            // measured against — not movement, so it contributes nothing.
            var fresh = _ioByProcess.Count == 0;
            long delta = 0;
            foreach (var (process, bytes) in readings)
            {
                delta += _ioByProcess.TryGetValue(process, out var previous)
                    ? Math.Max(0, bytes - previous)
                    : fresh ? 0 : bytes;
                _ioByProcess[process] = bytes;
            }
            foreach (var gone in _ioByProcess.Keys.Where(process => !readings.ContainsKey(process)).ToList())
                _ioByProcess.Remove(gone);

            // Before the hand-off, Hub I/O is the download itself and already visible through the
            // percent, so it is neither counted nor accumulated.
            var counted = _phase > EditorInstallPhase.Downloading || _downloadPercent >= 100;
            _ioReadings++;
            _ioMostProcesses = Math.Max(_ioMostProcesses, readings.Count);
            if (counted)
                _ioCountedBytes += delta;
            _ioSinceMovement = counted ? _ioSinceMovement + delta : 0;
            // Example: three readings of 400 KiB each reach 1 MiB on the third, raise Moved once
            // and restart the count.
            moved = _ioSinceMovement >= IoMovementBytes;
            if (moved)
                _ioSinceMovement = 0;
        }

        if (moved)
            Moved?.Invoke();
    }

    /// <summary>
    /// The readings made over this watch's life. Captured at destruction for
    /// the log: with nothing but this one evidence source, the difference between a silent
    /// stalled Hub and no reading being taken at all is invisible without it.
    /// </summary>
    public (int Readings, int MostProcesses, long CountedBytes) IoSummary
    {
        get
        {
            lock (_gate)
                return (_ioReadings, _ioMostProcesses, _ioCountedBytes);
        }
    }

    public EditorInstallProgress Current()
    {
        lock (_gate)
            return Snapshot(_time.GetTimestamp());
    }

    public void Report(EditorInstallStall? stall) =>
        _report?.Invoke(Current() with { Stall = stall, ClearsStall = stall is null });

    /// <summary>
    /// A status line of the Hub's output read into phase, percent and status text; all null
    /// when the line is no status line at all, and no phase for a status it does not know.
    /// </summary>
    internal static (EditorInstallPhase? Phase, double? DownloadPercent, string? Status) ReadHubLine(string line)
    {
        // Colour escape codes are stripped first, or they would sit before the bracket and defeat
        // the anchored status match.
        var trimmed = AnsiCode().Replace(line ?? string.Empty, string.Empty).Trim();
        if (StatusLine().Match(trimmed) is not { Success: true } status)
            return (null, null, null);

        var text = status.Groups[1].Value.Trim();
        if (DownloadingLine().Match(text) is { Success: true } downloading)
            return (EditorInstallPhase.Downloading, double.Parse(downloading.Groups[1].Value, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture), text);

        // Unknown status text keeps its text but yields no phase, so it never moves the phase
        // either way.
        var phase = text.StartsWith("finished downloading", StringComparison.OrdinalIgnoreCase) || text.StartsWith("queued for install", StringComparison.OrdinalIgnoreCase) || text.StartsWith("validating installation", StringComparison.OrdinalIgnoreCase)
            ? EditorInstallPhase.WaitingForInstaller
            : text.StartsWith("installing", StringComparison.OrdinalIgnoreCase)
                ? EditorInstallPhase.Installing
                : default(EditorInstallPhase?);
        return (phase, null, text);
    }

    /// <summary>
    /// Bytes under a folder (e.g. Unity's editor root) — 0 when absent; enumeration problems
    /// skip the unreadable rather than failing the sample.
    /// </summary>
    internal static long FolderBytes(string? folder)
    {
        if (folder is null || !Directory.Exists(folder))
            return 0;

        long total = 0;
        try
        {
            // AttributesToSkip None counts hidden and system files too, which the default options
            // would skip.
            foreach (var file in new DirectoryInfo(folder).EnumerateFiles("*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = FileAttributes.None }))
                total += file.Length;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }

        return total;
    }

    private bool Advance(EditorInstallPhase phase)
    {
        // Phases only move forward; a late or repeated status line never regresses or
        // re-announces.
        if (phase <= _phase)
            return false;

        _phase = phase;
        // Pace points from another phase measure a different fraction, so they are dropped.
        _pace.Clear();
        return true;
    }

    private void Publish(bool moved)
    {
        if (!moved) return;
        Moved?.Invoke();
        _report?.Invoke(Current());
    }

    private EditorInstallProgress Snapshot(long now)
    {
        var elapsed = _time.GetElapsedTime(_started, now);
        double? fraction = null;
        long? bytes = null;
        long? total = null;
        switch (_phase)
        {
            case EditorInstallPhase.Downloading when _downloadPercent is { } percent:
                // Example: 37.5 % of a 2,000,000,000-byte download reports 0.375 and 750,000,000
                // bytes.
                fraction = System.Math.Clamp(percent / 100.0, 0.0, 1.0);
                if (_sizes is { DownloadBytes: > 0 } known)
                {
                    total = known.DownloadBytes;
                    bytes = (long)(fraction.Value * total.Value);
                }

                break;
            case EditorInstallPhase.Installing when _folderTrusted:
                bytes = _folderBytes;
                // A folder past 105 % of the expected size still shows its bytes, but no fraction
                // or total.
                if (_sizes is { InstalledBytes: > 0 } expected && _folderBytes <= expected.InstalledBytes * OversizeTolerance)
                {
                    total = expected.InstalledBytes;
                    fraction = System.Math.Min(1.0, (double)_folderBytes / total.Value);
                }

                break;
        }

        return new EditorInstallProgress(_phase, fraction, bytes, total, elapsed, Remaining(fraction, now)) { Sequence = Interlocked.Increment(ref s_sequence) };
    }

    private TimeSpan? Remaining(double? fraction, long now)
    {
        if (fraction is not { } value)
            return null;

        // Only a changed fraction is queued, so a flat stretch keeps its original timestamp and
        // the pace slows.
        if (_pace.Count == 0 || _pace.Last().Fraction != value)
            _pace.Enqueue((now, value));
        while (_pace.Count > 1 && _time.GetElapsedTime(_pace.Peek().Timestamp, now) > PaceWindow)
            _pace.Dequeue();

        var (timestamp, fraction0) = _pace.Peek();
        var span = _time.GetElapsedTime(timestamp, now);
        // A fraction no higher than the oldest point gives no pace, which also keeps the division
        // below positive.
        if (span < MinimumPaceSpan || value <= fraction0)
            return null;

        // Example: from 0.20 to 0.50 over 60 s, the remaining 0.50 takes 60 × 0.5 / 0.3 = 100 s.
        return TimeSpan.FromSeconds(span.TotalSeconds * (1 - value) / (value - fraction0));
    }

    [GeneratedRegex(@"\x1B\[[0-9;]*[A-Za-z]")]
    private static partial Regex AnsiCode();

    /// <summary>
    /// The Hub editor installer's status line form: [Unity (version)] followed by the status.
    /// </summary>
    [GeneratedRegex(@"^\[Unity \([^)]*\)\]\s*(.+)$", RegexOptions.IgnoreCase)]
    private static partial Regex StatusLine();

    [GeneratedRegex(@"^downloading\s+(\d+(?:\.\d+)?)\s*%", RegexOptions.IgnoreCase)]
    private static partial Regex DownloadingLine();
}
