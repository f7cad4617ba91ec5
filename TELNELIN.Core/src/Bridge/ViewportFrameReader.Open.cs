/*
 * Opens a ring of frames that another process publishes in named shared memory, checks its header,
 * and reads the newest finished frame. TryOpen maps the memory read-only and takes a raw pointer
 * into the view. It checks the ring's identity fields, opens the named frame event, and passes the
 * pointer and the header's slot geometry to the constructor. Every later read works through that
 * pointer. TryReadLatestLocked finds the slot named as latest and skips it while its sequence is
 * odd. It also skips a frame number already handed out, then gives the handler a span over the
 * mapped pixels.
 */
namespace TELNELIN.Core.Bridge;

using System.IO.MemoryMappedFiles;
using System.Threading;

public sealed unsafe partial class ViewportFrameReader
{
    /// <summary>
    /// Opens the frame ring the editor publishes under <paramref name="mapName"/>, or null when it
    /// is not there (yet) or is not a ring of this layout.
    /// </summary>
    public static ViewportFrameReader? TryOpen(string mapName)
    {
        MemoryMappedFile? mmf = null;
        MemoryMappedViewAccessor? view = null;
        EventWaitHandle? signal = null;
        var acquired = false;
        try
        {
            mmf = MemoryMappedFile.OpenExisting(mapName, MemoryMappedFileRights.Read);
            view = mmf.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
            byte* basePtr = null;
            view.SafeMemoryMappedViewHandle.AcquirePointer(ref basePtr);
            // Set right after the pointer is taken, so the catch releases it only if it was
            // acquired.
            acquired = true;
            // The acquired pointer starts at the mapping's aligned start, and PointerOffset moves
            // it to the view's first byte.
            basePtr += view.PointerOffset;
            // Magic, layout version and pixel format must all match before the header's geometry
            // is used.
            if (*(int*)(basePtr + ViewportFrameRing.MagicOffset) != ViewportFrameRing.Magic
                || *(int*)(basePtr + ViewportFrameRing.LayoutVersionOffset) != ViewportFrameRing.LayoutVersion
                || *(int*)(basePtr + ViewportFrameRing.PixelFormatOffset) != ViewportFrameRing.PixelFormatRgba8Srgb)
                throw new InvalidDataException($"'{mapName}' is not a viewport frame ring of layout {ViewportFrameRing.LayoutVersion}");
            signal = EventWaitHandle.OpenExisting(ViewportFrameRing.FrameEventName);
            return new ViewportFrameReader(mmf, view, basePtr,
                *(int*)(basePtr + ViewportFrameRing.SlotCountOffset),
                *(int*)(basePtr + ViewportFrameRing.SlotStrideOffset),
                *(int*)(basePtr + ViewportFrameRing.MaxWidthOffset),
                *(int*)(basePtr + ViewportFrameRing.MaxHeightOffset),
                signal);
        }
        catch (Exception e) when (e is FileNotFoundException or IOException or UnauthorizedAccessException
                                      or WaitHandleCannotBeOpenedException)
        {
            if (acquired)
                view!.SafeMemoryMappedViewHandle.ReleasePointer();
            view?.Dispose();
            mmf?.Dispose();
            signal?.Dispose();
            return null;
        }
    }

    private long ReadInt64(int offset) => Volatile.Read(ref *(long*)(_base + offset));

    /// <summary>
    /// Hands the latest finished slot to <paramref name="handler"/>, unless it is the frame read last
    /// time or the writer is inside it (an odd sequence).
    /// </summary>
    private bool TryReadLatestLocked(ViewportFrameHandler handler)
    {
        var slot = Volatile.Read(ref *(int*)(_base + ViewportFrameRing.LatestSlotOffset));
        if (slot < 0 || slot >= _slotCount)
            return false;
        // Slots follow the header back to back; the long cast keeps slot times stride from
        // overflowing int.
        var slotBase = _base + ViewportFrameRing.HeaderSize + (long)slot * _slotStride;
        var sequence = Volatile.Read(ref *(int*)(slotBase + ViewportFrameRing.SlotSequenceOffset));
        if ((sequence & 1) != 0)
            return false;
        var width = *(int*)(slotBase + ViewportFrameRing.SlotWidthOffset);
        var height = *(int*)(slotBase + ViewportFrameRing.SlotHeightOffset);
        var frameNumber = *(int*)(slotBase + ViewportFrameRing.SlotFrameNumberOffset);
        if (frameNumber == _lastFrameNumber || width <= 0 || height <= 0 || width > MaxWidth || height > MaxHeight)
            return false;

        var pixels = new ReadOnlySpan<byte>(slotBase + ViewportFrameRing.SlotHeaderSize, width * height * ViewportFrameRing.BytesPerPixel);
        handler(pixels, new ViewportFrameInfo(width, height, frameNumber));
        // Updated only after the handler returns, so a handler that throws sees the same frame
        // again next call.
        _lastFrameNumber = frameNumber;
        return true;
    }
}
