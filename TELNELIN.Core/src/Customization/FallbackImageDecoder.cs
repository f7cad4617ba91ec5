/*
 * Turns .tga and .psd texture files into 32-bit ARGB GDI+ bitmaps. TryDecode opens the file,
 * dispatches on the lowercased extension, and turns the listed read and format exceptions into
 * null. Each decoder reads a fixed header and rejects unsupported layouts or images over
 * MaxPixels. It then expands the pixel data into a top-down BGRA byte array, which passes through
 * ForceOpaqueIfFullyTransparent and then ToBitmap. The Photoshop path returns an embedded JPEG
 * thumbnail when one is found, and otherwise decodes the merged composite image.
 */
using System.Buffers.Binary;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Managed decoders for Targa and Photoshop textures. Only the uncompressed
/// and RLE shapes that appear in avatar materials are handled; everything
/// else declines by returning null.
/// </summary>
public static class FallbackImageDecoder
{
    /// <summary>Largest decodable pixel count — a decompression-bomb guard.</summary>
    private const long MaxPixels = 40_000_000;

    /// <summary>Whether this provider's managed decoder handles the extension — test surface for the dispatch contract.</summary>
    public static bool Supports(string extension) => extension is ".tga" or ".psd";

    /// <summary>Decodes with the extension's managed decoder, returning null when the shape is unsupported or malformed.</summary>
    [SupportedOSPlatform("windows")]
    public static Bitmap? TryDecode(string path)
    {
        // ReadExactly throws EndOfStreamException, an IOException, on truncated files, so short
        // input also declines here.
        try
        {
            using FileStream stream = File.OpenRead(path);
            // Lowercasing lets ".TGA" match. Any other extension still opens the file and then
            // returns null.
            return Path.GetExtension(path).ToLowerInvariant() switch
            {
                ".tga" => DecodeTga(stream),
                ".psd" => DecodePsd(stream),
                _ => null,
            };
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException
            or IndexOutOfRangeException or OutOfMemoryException)
        {
            // ArgumentException covers Bitmap construction and ToBitmap's
            // Marshal.Copy range checks — malformed input must decline.
            return null;
        }
    }

    [SupportedOSPlatform("windows")]
    private static Bitmap? DecodeTga(FileStream stream)
    {
        // The 18-byte header fields are little-endian: ID length, map type, image type, map origin
        // and length, map entry size, then width, height, depth and descriptor.
        Span<byte> header = stackalloc byte[18];
        stream.ReadExactly(header);
        int idLength = header[0];
        int colorMapType = header[1];
        int imageType = header[2];
        int mapFirst = BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(3, 2));
        int mapLength = BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(5, 2));
        int mapEntryBits = header[7];
        int width = BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(12, 2));
        int height = BinaryPrimitives.ReadUInt16LittleEndian(header.Slice(14, 2));
        int bits = header[16];
        int descriptor = header[17];
        // Types 9, 10 and 11 are the RLE forms of 1, 2 and 3. Subtracting 8 gives the shared base
        // type, so 10 becomes truecolor type 2.
        bool rle = imageType is 9 or 10 or 11;
        int baseType = rle ? imageType - 8 : imageType;
        // The product is taken as long because two 16-bit sides can reach about 4.29 billion.
        // 65535 × 65535 is rejected here.
        if (width == 0 || height == 0 || (long)width * height > MaxPixels)
        {
            return null;
        }

        // Indexed images need a color map and 8-bit indices, truecolor needs 15 to 32 bits, and
        // grayscale needs 8 bits.
        bool supported = baseType switch
        {
            1 => colorMapType == 1 && bits == 8,
            2 => bits is 15 or 16 or 24 or 32,
            3 => bits == 8,
            _ => false,
        };
        if (!supported)
        {
            return null;
        }

        // The image ID field sits between the header and the color map, so it is skipped before
        // the map is read.
        stream.Seek(idLength, SeekOrigin.Current);
        byte[]? palette = null;
        if (colorMapType == 1)
        {
            if (mapEntryBits is not (15 or 16 or 24 or 32))
            {
                return null;
            }

            // Entry sizes round up to whole bytes: 15 bits take 2 bytes and 24 bits take 3.
            int mapBytes = (mapEntryBits + 7) / 8;
            var map = new byte[mapLength * mapBytes];
            stream.ReadExactly(map);
            // The palette is converted to BGRA once, so each indexed pixel later becomes a plain
            // 4-byte copy.
            palette = new byte[mapLength * 4];
            for (int e = 0; e < mapLength; e++)
            {
                ConvertTgaPixel(map.AsSpan(e * mapBytes, mapBytes), mapEntryBits, palette.AsSpan(e * 4, 4));
            }
        }
        else if (baseType == 1)
        {
            return null; // index depth without a color map
        }

        int pixelBytes = (bits + 7) / 8;
        // All pixels are read in file order first; orientation is applied while converting to
        // BGRA.
        var raw = new byte[width * height * pixelBytes];
        if (rle)
        {
            ReadTgaRle(stream, raw, pixelBytes);
        }
        else
        {
            stream.ReadExactly(raw);
        }

        var bgra = new byte[width * height * 4];
        // Descriptor bit 0x10 mirrors columns and bit 0x20 marks top-down rows. Without 0x20, rows
        // are flipped: with height 4, file row 0 lands on display row 3.
        bool rightToLeft = (descriptor & 0x10) != 0;
        bool topDown = (descriptor & 0x20) != 0;
        for (int fileRow = 0; fileRow < height; fileRow++)
        {
            int displayRow = topDown ? fileRow : height - 1 - fileRow;
            for (int fileX = 0; fileX < width; fileX++)
            {
                int displayX = rightToLeft ? width - 1 - fileX : fileX;
                int srcOffset = (fileRow * width + fileX) * pixelBytes;
                int dstOffset = (displayRow * width + displayX) * 4;
                if (baseType == 1)
                {
                    // Indices are relative to the map origin: index 5 with mapFirst 2 picks
                    // palette entry 3. The unsigned compare also rejects negative results.
                    int index = raw[srcOffset] - mapFirst;
                    if ((uint)index >= (uint)(palette!.Length / 4))
                    {
                        return null; // color-mapped pixel indexes past the declared map
                    }

                    palette.AsSpan(index * 4, 4).CopyTo(bgra.AsSpan(dstOffset, 4));
                }
                else if (baseType == 3)
                {
                    byte intensity = raw[srcOffset];
                    bgra[dstOffset] = intensity;
                    bgra[dstOffset + 1] = intensity;
                    bgra[dstOffset + 2] = intensity;
                    bgra[dstOffset + 3] = 255;
                }
                else
                {
                    ConvertTgaPixel(raw.AsSpan(srcOffset, pixelBytes), bits, bgra.AsSpan(dstOffset, 4));
                }
            }
        }

        // This runs before bitmap construction, so the bitmap gets the final alpha.
        ForceOpaqueIfFullyTransparent(bgra);
        return ToBitmap(width, height, bgra);
    }

    /// <summary>One stored pixel → BGRA (BGR in file order; 5-bit channels expand with bit replication).</summary>
    private static void ConvertTgaPixel(ReadOnlySpan<byte> source, int bits, Span<byte> bgra)
    {
        // Bit replication spreads 5 bits over the full byte range: 31 gives 248 | 7 = 255 and 0
        // stays 0.
        static byte Expand(int five) => (byte)((five << 3) | (five >> 2));
        if (bits is 15 or 16)
        {
            ushort value = BinaryPrimitives.ReadUInt16LittleEndian(source);
            // The low five bits are blue, then green, then red. The top bit is ignored and alpha
            // is set opaque.
            bgra[0] = Expand(value & 0x1f);
            bgra[1] = Expand((value >> 5) & 0x1f);
            bgra[2] = Expand((value >> 10) & 0x1f);
            bgra[3] = 255;
        }
        else if (bits == 24)
        {
            bgra[0] = source[0];
            bgra[1] = source[1];
            bgra[2] = source[2];
            bgra[3] = 255;
        }
        else
        {
            // 32-bit pixels are already BGRA in file order, so their stored alpha is kept.
            source[..4].CopyTo(bgra);
        }
    }

    /// <summary>
    /// Each packet byte holds a count in its low 7 bits plus one (1 to 128). With the high bit set,
    /// one pixel repeats count times; otherwise count literal pixels follow. Packets that cross the
    /// end of the buffer are cut short.
    /// </summary>
    private static void ReadTgaRle(Stream stream, byte[] data, int pixelBytes)
    {
        Span<byte> pixel = stackalloc byte[4];
        int offset = 0;
        while (offset < data.Length)
        {
            int header = stream.ReadByte();
            if (header < 0)
            {
                throw new EndOfStreamException();
            }

            // For example, 0x83 repeats the next pixel 4 times, while 0x02 copies 3 literal
            // pixels.
            int count = (header & 0x7f) + 1;
            if ((header & 0x80) != 0)
            {
                stream.ReadExactly(pixel[..pixelBytes]);
                for (int i = 0; i < count && offset < data.Length; i++, offset += pixelBytes)
                {
                    pixel[..pixelBytes].CopyTo(data.AsSpan(offset));
                }
            }
            else
            {
                int run = Math.Min(count * pixelBytes, data.Length - offset);
                stream.ReadExactly(data.AsSpan(offset, run));
                offset += run;
            }
        }
    }

    [SupportedOSPlatform("windows")]
    private static Bitmap? DecodePsd(FileStream stream)
    {
        // The 26-byte big-endian header holds the signature, version, reserved bytes, channel
        // count, height, width, bit depth and color mode.
        Span<byte> header = stackalloc byte[26];
        stream.ReadExactly(header);
        if (!header[..4].SequenceEqual("8BPS"u8) || BinaryPrimitives.ReadUInt16BigEndian(header.Slice(4, 2)) != 1)
        {
            return null; // 8BPB (large document) is not handled
        }

        int channels = BinaryPrimitives.ReadUInt16BigEndian(header.Slice(12, 2));
        int height = (int)BinaryPrimitives.ReadUInt32BigEndian(header.Slice(14, 4));
        int width = (int)BinaryPrimitives.ReadUInt32BigEndian(header.Slice(18, 4));
        int depth = BinaryPrimitives.ReadUInt16BigEndian(header.Slice(22, 2));
        int mode = BinaryPrimitives.ReadUInt16BigEndian(header.Slice(24, 2));
        // The color mode data section is skipped using its length prefix.
        stream.Seek(ReadBe32(stream), SeekOrigin.Current); // color mode data

        // Position is read after the length, so this is the absolute end of the image resources
        // section.
        long resourcesEnd = ReadBe32(stream) + stream.Position;
        // The thumbnail is returned before size, depth or mode are checked. A file with a
        // decodable JPEG thumbnail never reaches the composite decode.
        Bitmap? thumbnail = ReadThumbnailResource(stream, resourcesEnd);
        if (thumbnail != null)
        {
            return thumbnail;
        }

        // The composite path always restarts at the section end, however far the thumbnail scan
        // read.
        stream.Seek(resourcesEnd, SeekOrigin.Begin);

        if (width <= 0 || height <= 0 || (long)width * height > MaxPixels
            || depth is not (8 or 16) || mode is not (1 or 3))
        {
            return null;
        }

        // Mode 3 uses three color planes; mode 1 uses one plane, copied to all three channels
        // below.
        int displayChannels = mode == 3 ? 3 : 1;
        if (channels < displayChannels)
        {
            return null;
        }

        // At most one plane beyond the color planes is kept, as alpha. An RGB file with 5 channels
        // keeps 4 planes.
        int storedChannels = Math.Min(channels, displayChannels + 1); // cap absurd channel counts
        // Skipping the layer and mask section leaves the stream at the merged image data.
        stream.Seek(ReadBe32(stream), SeekOrigin.Current); // layer & mask data
        // 0 means raw planes, 1 means PackBits rows with a count table, and anything else
        // declines.
        int compression = ReadBe16(stream);
        int bytesPerSample = depth / 8;
        int rowBytes = width * bytesPerSample;

        byte[][] planes = new byte[storedChannels][];
        if (compression == 0)
        {
            for (int c = 0; c < storedChannels; c++)
            {
                planes[c] = new byte[rowBytes * height];
                stream.ReadExactly(planes[c]);
            }
        }
        else if (compression == 1)
        {
            // The 2-byte row counts cover every channel, not just the stored ones, so the whole
            // table is read to reach the first plane's data.
            var counts = new byte[channels * height * 2];
            stream.ReadExactly(counts);
            for (int c = 0; c < storedChannels; c++)
            {
                planes[c] = new byte[rowBytes * height];
                for (int row = 0; row < height; row++)
                {
                    // Counts are ordered channel by channel, then row by row, so plane c row r is
                    // at (c × height + r) × 2.
                    int packed = BinaryPrimitives.ReadUInt16BigEndian(counts.AsSpan((c * height + row) * 2, 2));
                    UnpackBits(stream, packed, planes[c].AsSpan(row * rowBytes, rowBytes));
                }
            }
        }
        else
        {
            return null; // ZIP-compressed image data
        }

        var bgra = new byte[width * height * 4];
        for (int p = 0; p < width * height; p++)
        {
            // 16-bit samples are big-endian, so taking the first byte of each keeps the high 8
            // bits.
            byte sample = planes[0][p * bytesPerSample]; // 16-bit: most significant byte
            byte green = displayChannels == 3 ? planes[1][p * bytesPerSample] : sample;
            byte blue = displayChannels == 3 ? planes[2][p * bytesPerSample] : sample;
            // Alpha comes from the extra plane when one was kept; otherwise it is 255.
            byte alpha = storedChannels > displayChannels ? planes[displayChannels][p * bytesPerSample] : (byte)255;
            bgra[p * 4] = blue;
            bgra[p * 4 + 1] = green;
            bgra[p * 4 + 2] = sample;
            bgra[p * 4 + 3] = alpha;
        }

        ForceOpaqueIfFullyTransparent(bgra);
        return ToBitmap(width, height, bgra);
    }

    /// <summary>
    /// Reads the JPEG thumbnail resource (1036) embedded in a Photoshop file.
    /// Returns null when absent or undecodable.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static Bitmap? ReadThumbnailResource(FileStream stream, long resourcesEnd)
    {
        Span<byte> header = stackalloc byte[6];
        // The smallest resource block is 12 bytes: signature 4, id 2, an empty padded name 2, and
        // length 4.
        while (stream.Position + 12 <= resourcesEnd)
        {
            stream.ReadExactly(header);
            // A block without the resource signature ends the scan, and the composite decode takes
            // over.
            if (!header[..4].SequenceEqual("8BIM"u8))
            {
                return null;
            }

            int id = BinaryPrimitives.ReadUInt16BigEndian(header.Slice(4, 2));
            int nameLength = stream.ReadByte(); // Pascal name length; the string is padded to an even size
            if (nameLength < 0)
            {
                return null;
            }

            // The length byte plus the name are padded to an even total. Length 0 skips 1 more
            // byte, and length 3 skips 3.
            stream.Seek(nameLength + (nameLength % 2 == 0 ? 1 : 0), SeekOrigin.Current);
            long dataLength = ReadBe32(stream);
            // Resource data is padded to an even size, so 5 data bytes advance 6.
            long dataEnd = stream.Position + dataLength + dataLength % 2;
            // 28 bytes is the thumbnail header: the 4-byte format read below plus 24 skipped
            // bytes. Data of 28 bytes or fewer leaves no image.
            if (id == 1036 && dataLength > 28 && dataEnd <= resourcesEnd)
            {
                long format = ReadBe32(stream); // 1 = JPEG, 0 = raw RGB
                stream.Seek(24, SeekOrigin.Current); // width, height, stride, totals, depth, planes
                if (format != 1)
                {
                    return null; // raw thumbnails are left to the composite scan
                }

                // The JPEG stream is whatever follows the 28-byte header.
                var jpeg = new byte[dataLength - 28];
                stream.ReadExactly(jpeg);
                try
                {
                    using var memory = new MemoryStream(jpeg);
                    using var image = Image.FromStream(memory);
                    return new Bitmap(image);
                }
                catch (Exception e) when (e is ArgumentException or OutOfMemoryException or ExternalException)
                {
                    return null;
                }
            }

            // A block running past the section end ends the scan rather than seeking outside it.
            if (dataEnd > resourcesEnd)
            {
                return null;
            }

            stream.Seek(dataEnd, SeekOrigin.Begin);
        }

        return null;
    }

    /// <summary>Expands one PackBits row.</summary>
    private static void UnpackBits(Stream stream, int packedLength, Span<byte> row)
    {
        var packed = new byte[packedLength];
        stream.ReadExactly(packed);
        int read = 0;
        int written = 0;
        while (read < packed.Length && written < row.Length)
        {
            // The header byte is signed. 0 to 127 copies n + 1 literal bytes, -1 to -127 repeats
            // the next byte 1 − n times, and -128 does nothing.
            int n = (sbyte)packed[read++];
            if (n >= 0)
            {
                // The copy is clipped to both the row and the bytes left, but read still advances
                // by the full n + 1 so the next header lines up.
                int run = Math.Min(n + 1, Math.Min(row.Length - written, packed.Length - read));
                packed.AsSpan(read, run).CopyTo(row[written..]);
                read += n + 1;
                written += run;
            }
            else if (n != -128)
            {
                // For example, n = -3 writes the next byte 4 times.
                int run = Math.Min(1 - n, row.Length - written);
                row.Slice(written, run).Fill(packed[read++]);
                written += run;
            }
        }
    }

    /// <summary>
    /// Formats without a reliable alpha flag (uncompressed TGA without the
    /// attribute bit, PSD without alpha channels viewed as such) can carry an
    /// all-zero alpha plane while holding perfectly good color — which would
    /// blend the thumbnail to nothing. Fully transparent output is promoted
    /// opaque; any genuinely transparent pixel keeps the declared alpha.
    /// </summary>
    private static void ForceOpaqueIfFullyTransparent(byte[] bgra)
    {
        // The first pass stops at any nonzero alpha, so only output that is fully transparent
        // reaches the second pass.
        for (int p = 3; p < bgra.Length; p += 4)
        {
            if (bgra[p] != 0)
            {
                return;
            }
        }

        for (int p = 3; p < bgra.Length; p += 4)
        {
            bgra[p] = 255;
        }
    }

    [SupportedOSPlatform("windows")]
    private static Bitmap ToBitmap(int width, int height, byte[] bgra)
    {
        // In memory, Format32bppArgb stores B, G, R, A per pixel, matching the bgra array layout.
        var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        BitmapData data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
        try
        {
            for (int row = 0; row < height; row++)
            {
                // Rows are copied one at a time because Stride can differ from width × 4.
                Marshal.Copy(bgra, row * width * 4, data.Scan0 + (row * data.Stride), width * 4);
            }
        }
        finally
        {
            bitmap.UnlockBits(data);
        }

        return bitmap;
    }

    /// <summary>
    /// The unsigned value is returned as long, so lengths above int.MaxValue stay positive.
    /// </summary>
    private static long ReadBe32(Stream stream)
    {
        Span<byte> buffer = stackalloc byte[4];
        stream.ReadExactly(buffer);
        return BinaryPrimitives.ReadUInt32BigEndian(buffer);
    }

    private static int ReadBe16(Stream stream)
    {
        Span<byte> buffer = stackalloc byte[2];
        stream.ReadExactly(buffer);
        return BinaryPrimitives.ReadUInt16BigEndian(buffer);
    }
}
