using System.Text;

namespace TELNELIN.Core.Bridge;

/// <summary>One snapshot of what a launched editor is doing: what to show and how far along it is.
/// Only emitted when the narration changed, so an unchanged log costs nothing.</summary>
internal readonly record struct EditorStartupUpdate(
    EditorStartupNarration Narration,
    EditorStartupProgress Progress);

/// <summary>
/// Follows one editor launch by reading the tail of that editor's own <c>Editor.log</c>.
/// Two runs launched concurrently are followed independently, each through its own log file.
///
/// The caller owns the monitor's lifetime and disposes it.
///
/// Only complete lines are parsed. A partially written line is kept back and joined with the
/// next read, because Unity writes the log with ordinary buffered file I/O and a read taken
/// mid-write must not be mistaken for a log line.
/// </summary>
internal sealed class EditorStartupLogMonitor : IDisposable
{
    /// <summary>
    /// One poll reads at most this many bytes, so a large backlog is drained across several polls
    /// instead of blocking one.
    /// </summary>
    private const int MaxBytesPerPoll = 1024 * 1024;
    /// <summary>
    /// Characters a single line may accumulate before it is dropped; any longer line is skipped
    /// through to its newline.
    /// </summary>
    private const int MaxLineLength = 16 * 1024;

    private readonly string _path;
    private readonly EditorStartupLogParser _parser = new();
    private readonly Decoder _decoder = LogEncoding.GetDecoder();
    private readonly byte[] _bytes = new byte[64 * 1024];
    /// <summary>
    /// Sized for a full byte buffer, so one decode call never overruns the char buffer, even when
    /// the decoder flushes carried-over bytes.
    /// </summary>
    private readonly char[] _chars = new char[LogEncoding.GetMaxCharCount(64 * 1024)];
    private readonly StringBuilder _pendingLine = new();

    private FileStream? _stream;
    /// <summary>
    /// Byte offset of the next read; it also feeds BytesRead and the truncation check.
    /// </summary>
    private long _position;
    /// <summary>
    /// Set while the rest of an overlong or unreadable line is skipped; only a newline clears it.
    /// </summary>
    private bool _discardingLongLine;
    /// <summary>
    /// Last narration handed out; Poll compares against it so an unchanged narration yields null.
    /// </summary>
    private EditorStartupNarration? _lastNarration;

    public EditorStartupLogMonitor(string logFilePath) => _path = logFilePath;

    internal static string LogFilePath(string projectPath) =>
        Path.Combine(projectPath, "Logs", "telnelin-editor.log");

    internal static string PreviousLogFilePath(string projectPath) =>
        Path.Combine(projectPath, "Logs", "telnelin-editor-prev.log");

    /// <summary>
    /// Makes sure this launch's editor log starts empty, so the new log is never the previous
    /// run's own — in particular never its <c>No valid Unity Editor license</c> line, which
    /// would otherwise answer the post-exit license check regardless of what this run did.
    ///
    /// <para>The old log is moved aside, not deleted: it is the only record there is when a
    /// license genuinely fails. If the move fails the old log is deleted instead; if that
    /// fails too, the old log is left in place.</para>
    ///
    /// The returned path is always safe to launch with. When the directory or its state
    /// cannot be established this run's narration is lost, never the launch of the editor.
    /// </summary>
    public static string PrepareLogFile(string projectPath)
    {
        var path = LogFilePath(projectPath);
        var logDir = Path.GetDirectoryName(path)!;

        try
        {
            Directory.CreateDirectory(logDir);
            if (File.Exists(path))
            {
                var previousPath = PreviousLogFilePath(projectPath);
                try
                {
                    // Overwrite replaces any older moved-aside log, so only the most recent
                    // previous run is kept.
                    File.Move(path, previousPath, overwrite: true);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    // If this delete throws as well, the outer catch leaves the old log where it
                    // is and the same path is still returned.
                    File.Delete(path);  // This run's log then starts fresh.
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // The directory or its contents could not be examined (UnauthorizedAccessException
            // derives from SystemException, not IOException). Launch under the same path.
        }
        return path;
    }

    /// True once this editor process has written the license-failure line.
    public bool LicenseFailureDetected => _parser.SawLicenseFailure;

    /// <summary>True when the editor could not even reach its bundled <c>Unity.Licensing.Client</c>
    /// (<c>IPC channel to LicensingClient doesn't exist</c>) — a local failure, not a Unity
    /// license problem. Checked alongside <see cref="LicenseFailureDetected"/> to tell the two apart.</summary>
    public bool LicensingClientAbortDetected => _parser.SawLicensingClientAbort;

    /// <summary>Which class of Package Manager failure this run shows, or null.</summary>
    public string? PackageFailure => _parser.PackageFailure;

    /// <summary>Every package that failed under this monitor.</summary>
    public IReadOnlyCollection<string> FailedPackages => _parser.FailedPackages;

    /// <summary>Consumes the package-failure occurrence flag: true once after a package failure
    /// was recognised, false again until the next one.</summary>
    public bool TakePackageFailureSeen()
    {
        // Read and cleared together, so each recognised opening line is reported to one caller
        // exactly once.
        var seen = _parser.PackageFailureSeen;
        _parser.PackageFailureSeen = false;
        return seen;
    }

    /// <summary>Compile errors the editor reported, or null when it reported none.</summary>
    public StartupCompileFailure? CompileFailure => _parser.CompileFailure;

    /// <summary>True when the editor quit before printing its memory-manager line — it never got
    /// far enough to allocate its main heap.</summary>
    public bool EarlyCleanExitDetected => _parser.SawEarlyCleanExit;

    /// <summary>The editor's exit shape — how far it got before deciding to quit.</summary>
    public EditorStartupExitShape ExitShape => _parser.ExitShape;

    /// <summary>Bytes read from the log so far — diagnostic only, never shown to the user.</summary>
    public long BytesRead => _position;

    public EditorStartupPhase LastPhase => _parser.Phase;

    public bool SawProjectLoaded => _parser.SawProjectLoaded;

    public int ImportedAssets => _parser.ImportedAssets;

    public int CompiledShaders => _parser.CompiledShaders;

    /// <summary>True when the log recorded an editor crash (native <c>Crash!!!</c> marker).</summary>
    public bool CrashDetected => _parser.SawCrash;

    /// <summary>True when the log recorded an editor OOM.</summary>
    public bool OutOfMemoryDetected => _parser.SawOutOfMemory;

    /// <summary>Reads records written since the last call. Returns null when the narration did
    /// not change.</summary>
    public EditorStartupUpdate? Poll()
    {
        ReadNewContent();

        var narration = _parser.CurrentNarration;
        // Record equality compares by value, so a narration rebuilt with the same step and count
        // does not count as a change.
        if (narration is null || narration == _lastNarration)
            return null;

        _lastNarration = narration;
        // The fraction is only read here, on a change, so the parser's never-lower rule counts
        // only reported values.
        return new EditorStartupUpdate(narration, new EditorStartupProgress(_parser.Phase, _parser.Fraction));
    }

    public void Dispose() => _stream?.Dispose();

    /// <summary>
    /// Reads whatever was appended since the last read and feeds complete lines to the parser.
    ///
    /// The file is opened shared for read+write+delete, because this process shares it with
    /// the editor it is following — and that writer must not be denied its own access.
    /// </summary>
    private void ReadNewContent()
    {
        if (_stream is null)
        {
            try
            {
                // Opened once and kept until Dispose; later polls reuse the same handle and only
                // seek.
                _stream = new FileStream(_path, FileMode.Open, FileAccess.Read,
                    FileShare.Read | FileShare.Write | FileShare.Delete);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                // Not there or not readable yet — the next poll tries again.
                return;
            }
        }

        try
        {
            // A length below the last read offset can only mean the file shrank or was replaced
            // under the same path.
            if (_stream.Length < _position)
            {
                // The file was truncated or replaced — start over rather than reading garbage
                // from a stale position. The carried-over line state belongs to the old content.
                _position = 0;
                _pendingLine.Clear();
                _discardingLongLine = false;
                // Bytes of a split UTF-8 sequence from the old content must not be joined to the
                // new content.
                _decoder.Reset();
            }

            // Seeking every poll keeps the position authoritative even after a partial read ended
            // in an exception.
            _stream.Seek(_position, SeekOrigin.Begin);
            var budget = MaxBytesPerPoll;
            int read;
            // With a 1 MiB budget and 64 KiB buffer this is at most 16 reads per poll; a zero-byte
            // read means the end is reached for now.
            while (budget > 0
                   && (read = _stream.Read(_bytes, 0, Math.Min(_bytes.Length, budget))) > 0)
            {
                // The position advances before decoding, so bytes already read are never read
                // twice even if decoding throws.
                _position += read;
                budget -= read;
                AppendDecoded(read);
            }
        }
        catch (IOException)
        {
            // Next poll retries — the file can be momentarily unreadable without being gone.
        }
        catch (ArgumentException)
        {
            // The stream refused the read; the carried-over line state is dropped and the
            // rest of the current line is skipped.
            _decoder.Reset();
            _pendingLine.Clear();
            // Treats the next bytes as the middle of an unknown line, so nothing is parsed until a
            // clean newline.
            _discardingLongLine = true;
        }
    }

    /// <summary>Decodes one read's bytes and queues complete lines. A trailing carriage return
    /// is stripped from the line; a final newline terminates, it does not open an empty line. A
    /// line that never ends is discarded once its accumulation would exceed the bound, and
    /// skipped through to the next newline — so memory is bounded no matter what arrives.</summary>
    private void AppendDecoded(int byteCount)
    {
        // The decoder keeps an incomplete multi-byte sequence at the end of a read and finishes it
        // on the next call.
        var charCount = _decoder.GetChars(_bytes, 0, byteCount, _chars, 0);
        for (var i = 0; i < charCount; i++)
        {
            var c = _chars[i];
            if (c != '\n')
            {
                if (!_discardingLongLine)
                {
                    _pendingLine.Append(c);
                    // Example: the 16,385th character clears the buffer; everything up to the next
                    // newline is then ignored.
                    if (_pendingLine.Length > MaxLineLength)
                    {
                        _pendingLine.Clear();
                        _discardingLongLine = true;
                    }
                }
                continue;
            }
            if (!_discardingLongLine)
            {
                var length = _pendingLine.Length;
                // Handles CRLF logs; only the single character before the newline is stripped.
                if (length > 0 && _pendingLine[length - 1] == '\r')
                    length--;
                // An empty line (just a newline) is still passed on as an empty string.
                _parser.ProcessLine(_pendingLine.ToString(0, length));
            }
            _pendingLine.Clear();
            // A newline always ends discard mode, so the line after an overlong one is parsed
            // normally.
            _discardingLongLine = false;
        }
    }

    /// <summary>Unity's encoding of the editor log: explicitly UTF-8, no preamble, and — the
    /// point — lossy rather than throwing on invalid bytes, so one corrupt byte cannot discard
    /// an entire read's worth of lines.</summary>
    private static readonly UTF8Encoding LogEncoding = new(encoderShouldEmitUTF8Identifier: false);
}
