namespace TELNELIN.Core.Storage;

/// <summary>
/// Shared loading discipline for viewport capture files. A capture is believed
/// only when it starts with the PNG signature and ends with the IEND trailer;
/// an incomplete or undecodable file is removed, while a locked file is kept.
/// </summary>
public static class CaptureFile
{
    private static ReadOnlySpan<byte> PngSignature =>
        [0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A];

    private static ReadOnlySpan<byte> PngTrailer =>
        [(byte)'I', (byte)'E', (byte)'N', (byte)'D', 0xAE, 0x42, 0x60, 0x82];

    /// <summary>
    /// Opens the file, checks its PNG framing and hands the stream to
    /// <paramref name="decode"/>. Returns null for a missing, locked,
    /// incomplete or undecodable file; the last two are deleted.
    /// </summary>
    public static async Task<T?> LoadAsync<T>(
        string path,
        Func<Stream, CancellationToken, Task<T?>> decode,
        CancellationToken cancellationToken = default)
        where T : class
    {
        ArgumentNullException.ThrowIfNull(decode);
        // Null, empty and missing paths return null without touching the file, so there is nothing
        // to delete.
        if (path is not { Length: > 0 } || !File.Exists(path))
            return null;

        var (loaded, removeCorrupt) = await ReadAsync(path, decode, cancellationToken)
            .ConfigureAwait(false);
        // Deletion happens after ReadAsync has disposed its stream, so the file is no longer held
        // open by this load.
        if (removeCorrupt)
            TryDelete(path);
        return loaded;
    }

    private static async Task<(T? Value, bool RemoveCorrupt)> ReadAsync<T>(
        string path,
        Func<Stream, CancellationToken, Task<T?>> decode,
        CancellationToken cancellationToken)
        where T : class
    {
        try
        {
            using var stream = File.OpenRead(path);
            if (!LooksLikeCompletePng(stream))
                return (null, RemoveCorrupt: true);
            // The framing check leaves the position at the end, so it is rewound before the
            // decoder reads.
            stream.Position = 0;
            return (await decode(stream, cancellationToken).ConfigureAwait(false), RemoveCorrupt: false);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // Locked/in-flight: keep the file, contribute nothing this time.
            return (null, RemoveCorrupt: false);
        }
        catch (Exception failure) when (failure is not OperationCanceledException)
        {
            // Complete framing but an undecodable body: treat as corrupt.
            return (null, RemoveCorrupt: true);
        }
    }

    private static bool LooksLikeCompletePng(FileStream stream)
    {
        // Shorter than signature plus trailer cannot be a complete image; the minimum accepted
        // length is 16 bytes.
        if (stream.Length < PngSignature.Length + PngTrailer.Length)
            return false;
        Span<byte> head = stackalloc byte[PngSignature.Length];
        Span<byte> tail = stackalloc byte[PngTrailer.Length];
        stream.Position = 0;
        stream.ReadExactly(head);
        // Only the last eight bytes are read, so a truncated write that lacks the final IEND chunk
        // is rejected without reading the whole body.
        stream.Position = stream.Length - tail.Length;
        stream.ReadExactly(tail);
        return head.SequenceEqual(PngSignature) && tail.SequenceEqual(PngTrailer);
    }

    private static void TryDelete(string path)
    {
        try { File.Delete(path); }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        { /* the next load retries */ }
    }
}
