using System;

namespace TELNELIN.Core.Bridge;

public delegate void ViewportFrameHandler(ReadOnlySpan<byte> pixels, in ViewportFrameInfo info);

public static class ViewportFrameRatePreference
{
    /// <summary>
    /// The values are strings because the preference is stored as text; they read as frames per
    /// second.
    /// </summary>
    public const string Standard = "30";

    public const string Smooth = "60";
}
// Layout (all fields little-endian, matching the host):
// bytes  0..63   header      magic, version, slot count/stride, max size, format, latest slot, counters
// each slot      32-byte slot header (sequence, width, height, frame number), then top-down RGBA pixels
public static class ViewportFrameRing
{
    /// <summary>
    /// Writer and reader must agree on these names, so renaming one breaks the connection on the
    /// other side.
    /// </summary>
    public const string DefaultMapName = "TELNELIN_Viewport";

    public const string FrameEventName = "TELNELIN_Viewport_Frame";

    /// <summary>
    /// Compare this against the first four bytes before reading anything else; a mismatch means the
    /// map is not this ring.
    /// </summary>
    public const int Magic = 0x5653414C; // "LASV" when read as little-endian ASCII

    /// <summary>
    /// Bump this whenever an offset or size changes; readers must refuse a map whose version
    /// differs.
    /// </summary>
    public const int LayoutVersion = 2;

    /// <summary>
    /// Slot 0 begins right after this header at byte 64; slot n begins at 64 + n × slot stride.
    /// </summary>
    public const int HeaderSize = 64;

    /// <summary>
    /// Pixels start 32 bytes into each slot, so the stride must be at least 32 + max width × max
    /// height × 4.
    /// </summary>
    public const int SlotHeaderSize = 32;

    public const int MagicOffset = 0;

    public const int LayoutVersionOffset = 4;

    public const int SlotCountOffset = 8;

    public const int SlotStrideOffset = 12;

    public const int MaxWidthOffset = 16;

    public const int MaxHeightOffset = 20;

    public const int PixelFormatOffset = 24;

    /// <summary>
    /// The writer points this at a finished slot only after the slot is complete, so readers start
    /// from it.
    /// </summary>
    public const int LatestSlotOffset = 28;

    /// <summary>
    /// These counters sit at 32 and 40, eight bytes apart, so each is read as a 64-bit value.
    /// </summary>
    public const int PublishedFramesOffset = 32;

    public const int DroppedFramesOffset = 40;

    /// <summary>
    /// Offsets from this line down are relative to the slot's start, not the map's start.
    /// </summary>
    public const int SlotSequenceOffset = 0;

    public const int SlotWidthOffset = 4;

    public const int SlotHeightOffset = 8;

    public const int SlotFrameNumberOffset = 12;

    public const int PixelFormatRgba8Srgb = 1;

    /// <summary>
    /// One row is width × 4 bytes; a 1920 by 1080 frame needs 8,294,400 pixel bytes.
    /// </summary>
    public const int BytesPerPixel = 4;

}
