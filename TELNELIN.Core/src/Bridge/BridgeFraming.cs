using System.Text;
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Reads the bridge's newline-delimited replies one line at a time.
/// </summary>
internal sealed class BridgeLineReader : IDisposable
{
    private readonly StreamReader _reader;

    // UTF-8 without BOM detection: scene names and paths may be non-ASCII and have to
    // round-trip to be matched.
    public BridgeLineReader(Stream stream) =>
        _reader = new StreamReader(stream, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false),
            detectEncodingFromByteOrderMarks: false, bufferSize: BufferSize, leaveOpen: true);

    // The connection dropped after part of a line had been read.
    private static BridgeException Cut(string method, int length, IOException? inner) => new(
        BridgeErrorCode.ConnectionLost,
        $"connection dropped partway through the reply to '{method}' ({length} characters in, no line end)",
        inner, reason: "truncated", replyLength: BridgeReplyLength.Bucket(length));

    // One read returns what has arrived, not a full buffer.
    private const int BufferSize = 16 * 1024;

    private readonly char[] _chunk = new char[BufferSize];
    private int _start, _end;

    /// <summary>
    /// Returns the next line without its line end, or null when the stream ends between lines.
    /// </summary>
    public async Task<string?> ReadLineAsync(string method, CancellationToken cancellationToken)
    {
        // Filled only when the line spans a buffer — the common case copies straight
        // off the chunk without one.
        StringBuilder? line = null;
        while (true)
        {
            if (_start < _end)
            {
                // Searches only the unread window [_start, _end). Characters before _start belong
                // to lines already returned.
                int newline = Array.IndexOf(_chunk, '\n', _start, _end - _start);
                if (newline >= 0)
                {
                    int length = newline - _start;
                    // A CRLF line end leaves the \r inside what we read.
                    if (length > 0 && _chunk[newline - 1] == '\r')
                        length--;
                    string line_ = line is null
                        ? new string(_chunk, _start, length)
                        : AppendToText(line, length, newline);
                    _start = newline + 1;
                    return line_;
                }
                // No line end has arrived yet, so the unread tail is saved and the window is
                // emptied before the next read overwrites the chunk.
                line ??= new StringBuilder(_end - _start);
                line.Append(_chunk, _start, _end - _start);
                _start = _end;
            }

            int count;
            try { count = await _reader.ReadAsync(_chunk.AsMemory(), cancellationToken).ConfigureAwait(false); }
            catch (IOException ioe) when (line is { Length: > 0 }) { throw Cut(method, line.Length, ioe); }
            if (count == 0)
            {
                // A clean end of stream between lines returns null. Any partial text left over is
                // a cut-off reply.
                if (line is not { Length: > 0 })
                    return null;
                // The reported length counts characters buffered so far, not bytes. For example,
                // 20000 characters gives the bucket of 20000.
                throw Cut(method, line.Length, inner: null);
            }
            // ReadAsync fills the chunk from index 0, so the window restarts there.
            _start = 0;
            _end = count;
        }
    }

    private string AppendToText(StringBuilder line, int length, int newline)
    {
        // Appends the final segment. When the newline was first in this chunk, length is 0 and
        // nothing from this chunk is added.
        line.Append(_chunk, _start, length);
        // A \r that ended the previous chunk belongs to this CRLF line end.
        if (length == 0 && newline == _start && line.Length > 0 && line[^1] == '\r')
            line.Length--;
        return line.ToString();
    }

    public void Dispose()
    {
        // leaveOpen was set, so this releases the reader but never closes the underlying stream.
        _reader.Dispose();
    }
}

/// <summary>
/// V and Id are sent with every request; Params may hold any JSON-serialisable values, including
/// null.
/// </summary>
internal sealed record BridgeRequest(int V, int Id, string Method, IReadOnlyDictionary<string, object?> Params);

/// <summary>
/// Result and Error are both nullable, and nothing here enforces that Ok matches which of them is
/// present.
/// </summary>
internal sealed record BridgeResponse(int Id, bool Ok, JsonElement? Result, BridgeError? Error);

internal sealed record BridgeError(string Code, string Message, string? Detail, bool Legacy = false, string? Reason = null, BridgeRootMiss? RootMiss = null);
