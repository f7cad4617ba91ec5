/*
 * Reads rendered viewport frames from a memory-mapped ring of slots, exposes the published and
 * dropped frame counters stored at fixed ring offsets, and provides an event handle for frame
 * signals. Reads and disposal share one lock, so a read never runs against a view that is being
 * released.
 */
namespace TELNELIN.Core.Bridge;

using System.IO.MemoryMappedFiles;
using System.Threading;
using System.Runtime.Versioning;

[SupportedOSPlatform("windows")]
public sealed unsafe partial class ViewportFrameReader : IDisposable
{
    private readonly MemoryMappedFile _mmf;
    private readonly MemoryMappedViewAccessor _view;
    /// <summary>
    /// Raw pointer into the mapped view, valid only until Dispose releases it.
    /// </summary>
    private readonly byte* _base;
    private readonly int _slotCount;
    private readonly int _slotStride;
    private readonly Lock _sync = new();
    private int _lastFrameNumber;
    private bool _disposed;

    public EventWaitHandle FrameSignal { get; }

    public int MaxWidth { get; }
    public int MaxHeight { get; }

    public long PublishedFrames => ReadInt64(ViewportFrameRing.PublishedFramesOffset);
    public long DroppedFrames => ReadInt64(ViewportFrameRing.DroppedFramesOffset);

    private ViewportFrameReader(
        MemoryMappedFile mmf,
        MemoryMappedViewAccessor view,
        byte* basePtr,
        int slotCount,
        int slotStride,
        int maxWidth,
        int maxHeight,
        EventWaitHandle frameSignal)
    {
        _mmf = mmf;
        _view = view;
        _base = basePtr;
        _slotCount = slotCount;
        _slotStride = slotStride;
        MaxWidth = maxWidth;
        MaxHeight = maxHeight;
        FrameSignal = frameSignal;
    }

    /// <summary>
    /// Throws ObjectDisposedException once Dispose has run, because the pointer is gone by then.
    /// </summary>
    public bool TryReadLatest(ViewportFrameHandler handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        lock (_sync)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            return TryReadLatestLocked(handler);
        }
    }

    public void Dispose()
    {
        lock (_sync)
        {
            // Repeat calls return here, so the pointer and handles are released only once.
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            // The pointer is released before the view that owns it is disposed.
            _view.SafeMemoryMappedViewHandle.ReleasePointer();
            _view.Dispose();
            _mmf.Dispose();
            FrameSignal?.Dispose();
        }
    }
}
