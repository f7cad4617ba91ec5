using System.Buffers.Binary;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Import;

// Reading the container - which format answered, and whether the part TELNELIN cannot read is something it
// could in principle handle once released.
internal static partial class ArchiveDiagnosis
{
    // Entry methods TELNELIN cannot decompress at all. SharpCompress reports an entry with any of these
    // the same way it reports a damaged file, and the field is what tells an author the difference.
    private static readonly HashSet<ushort> ZipMethodsTelnelinCannotUnpack =
        new HashSet<ushort> { 10, 16, 18, 19, 20, 94, 96, 97 };

    /// <summary>
    /// Standard reflected CRC-32 table, built once per type load.
    /// </summary>
    private static readonly uint[] Crc32Table = BuildCrc32Table();

    private const uint ZipLocalHeader = 0x04034B50;
    private const uint ZipCentralHeader = 0x02014B50;
    private const uint ZipEndOfCentralDirectory = 0x06054B50;
    private const int ZipEndLength = 22;
    /// <summary>
    /// 65535 + 22 = 65557 bytes: the largest comment plus the fixed record.
    /// </summary>
    private const int ZipEndSearch = ushort.MaxValue + ZipEndLength; // a comment shifts the signature back this far at most
    private const int ZipLocalHeaderLength = 30;
    private const int ZipCentralHeaderLength = 46;
    private const ushort ZipSizesAfterData = 0x0008;

    private const int SevenZipStartHeaderLength = 32;

    private const uint Crc32Polynomial = 0xEDB88320;

    private static ReadOnlySpan<byte> SevenZipSignature => [0x37, 0x7A, 0xBC, 0xAF, 0x27, 0x1C];
    private static ReadOnlySpan<byte> RarSignature => "Rar!\u001A\u0007"u8;

    // The stable code for a failed import: the archive held open by another process, cut short,
    // using a compression method TELNELIN cannot unpack, or otherwise damaged.
    public static string FailureCode(string archiveFile, Exception failure)
    {
        // The order matters. A locked file is reported before any attempt to read its structure,
        // and truncation wins over an unsupported method, because a cut-short zip can also surface
        // as NotSupportedException.
        if (SetupIoCause.IsFileInUse(failure)) return "archive-in-use";
        if (EndsEarly(archiveFile)) return "archive-truncated";
        // A SharpCompress NotSupportedException alone is not enough. The zip must actually name
        // one of the listed methods.
        if (IsUnsupportedMethod(failure) && ZipNamesMethodTelnelinCannotUnpack(archiveFile)) return "archive-unsupported";
        return "archive-corrupt";
    }

    // Which container format the file's leading bytes name; "unknown" when none does or the file
    // cannot be read.
    public static string FormatOf(string archiveFile)
    {
        try
        {
            using var stream = OpenShared(archiveFile);
            return FormatOf(stream);
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return "unknown"; // the same access failure import would report; classification adds nothing
        }
    }

    private static string FormatOf(Stream stream)
    {
        Span<byte> head = stackalloc byte[6];
        stream.Position = 0;
        // Short files do not throw. A 2-byte file can still be classed as zip, but 7z and rar need
        // all six bytes.
        var read = stream.ReadAtLeast(head, head.Length, throwOnEndOfStream: false);

        if (read >= 2 && head[0] == (byte)'P' && head[1] == (byte)'K') return "zip";
        if (read == head.Length && head.SequenceEqual(SevenZipSignature)) return "7z";
        if (read == head.Length && head.SequenceEqual(RarSignature)) return "rar";
        return "unknown";
    }

    // The archive's size as a coarse class.
    public static string SizeClass(long bytes) =>
        bytes <= 0 ? "empty"
        : bytes < 1L << 20 ? "under1MB"
        : bytes < 100L << 20 ? "under100MB"
        : bytes < 1L << 30 ? "under1GB"
        : "1GBplus"; // a class, never the number - a client's archive is not this team's to record

    internal static bool IsUnsupportedMethod(Exception failure)
    {
        // The NotSupportedException may be wrapped, so the whole InnerException chain is searched.
        for (var current = failure; current is not null; current = current.InnerException)
        {
            if (current is NotSupportedException { Source: "SharpCompress" }) return true;
        }
        return false;
    }

    private static FileStream OpenShared(string path) => new(
        path,
        FileMode.Open,
        FileAccess.Read,
        FileShare.ReadWrite | FileShare.Delete); // the archive-in-use case still boundary-C

    private static bool ZipEndsEarly(FileStream stream)
    {
        // A valid end record near the end settles it: not truncated. The forward walk below runs
        // only when that search fails.
        if (FindZipEnd(stream) is not null) return false;

        // No central directory anywhere near the end. Which it was is the thing to say: truncated out
        // of the download is not damaged on disk, so the boundary that hands work to the operator is
        // wrong for it. The directory walk runs only once the cheap search has
        // already failed; it can still meet a first bad patch and answer corrupt truthfully.
        Span<byte> header = stackalloc byte[ZipCentralHeaderLength];
        var length = stream.Length;
        long position = 0;
        do
        {
            // Landing exactly on the end of the file after a whole entry means the central
            // directory never arrived.
            if (position == length) return true; // ran out without reaching a central directory record
            if (!ReadAt(stream, position, header[..4])) return true;

            var signature = BinaryPrimitives.ReadUInt32LittleEndian(header);
            if (signature == ZipCentralHeader)
            {
                if (!ReadAt(stream, position, header)) return true;
                // Central record: 46 fixed bytes, then the name, extra and comment lengths stored
                // at offsets 28, 30 and 32.
                position += ZipCentralHeaderLength
                    + BinaryPrimitives.ReadUInt16LittleEndian(header[28..])
                    + BinaryPrimitives.ReadUInt16LittleEndian(header[ZipLocalHeaderLength..])
                    + BinaryPrimitives.ReadUInt16LittleEndian(header[32..]);
                continue;
            }

            // An unrecognised signature mid-file is damage, not a cut, so the answer is corrupt.
            if (signature != ZipLocalHeader) return false; // nothing sensible comes after this

            if (!ReadAt(stream, position, header[..ZipLocalHeaderLength])) return true;
            var flags = BinaryPrimitives.ReadUInt16LittleEndian(header[6..]);
            var compressed = BinaryPrimitives.ReadUInt32LittleEndian(header[18..]);

            // Sizes that only arrive in a data descriptor after the contents cannot be walked without
            // reading them, and a sane archive does not carry an entry with no central record either.
            if ((flags & ZipSizesAfterData) != 0 || compressed == uint.MaxValue) return false;

            // Local entry: 30 fixed bytes, name length at 26, extra length at 28, then the
            // compressed data.
            position += ZipLocalHeaderLength
                + BinaryPrimitives.ReadUInt16LittleEndian(header[26..])
                + BinaryPrimitives.ReadUInt16LittleEndian(header[28..])
                + compressed;
        } while (position <= length);
        return true;
    }

    // The offset of the end-of-central-directory record within the largest span a trailing comment
    // allows, taken only when the central directory it describes ends at or before it; null when
    // there is none.
    private static long? FindZipEnd(FileStream stream)
    {
        var length = stream.Length;
        // Files shorter than 65557 bytes are searched from offset 0.
        var searchStart = Math.Max(0L, length - ZipEndSearch);
        var tail = new byte[length - searchStart];
        if (!ReadAt(stream, searchStart, tail)) return null;

        // The scan runs backwards, so the signature closest to the end is tried first.
        for (var offset = tail.Length - ZipEndLength; offset >= 0; offset--)
        {
            var fields = tail.AsSpan(offset, ZipEndLength);
            if (BinaryPrimitives.ReadUInt32LittleEndian(fields) != ZipEndOfCentralDirectory) continue;
            // The central directory's offset (at 12) plus its size (at 16) must end at or before
            // the record itself. This rejects stray signature bytes inside data. The long cast
            // keeps the sum from overflowing.
            if ((long)BinaryPrimitives.ReadUInt32LittleEndian(fields[12..])
                + BinaryPrimitives.ReadUInt32LittleEndian(fields[16..]) <= searchStart + offset)
                return searchStart + offset;
        }
        return null;
    }

    // Decompression can be a 7z entry's first reader, so the header is proven to belong to one before
    // anything is read out of the container.
    private static bool SevenZipEndsEarly(FileStream stream)
    {
        Span<byte> header = stackalloc byte[SevenZipStartHeaderLength];
        if (!ReadAt(stream, 0, header)) return true; // "7z", then nothing: the download never got here

        // Bytes 12 to 31 are checked against the CRC stored at offset 8. On a mismatch the header
        // is not trusted, and the answer is "not truncated" rather than a guess.
        if (Crc32(header[12..]) != BinaryPrimitives.ReadUInt32LittleEndian(header[8..])) return false;

        // Cannot underflow, because ReadAt above already proved at least 32 bytes exist. Metadata
        // offsets count from the end of this 32-byte header.
        var containerSize = (ulong)stream.Length - SevenZipStartHeaderLength;
        var metadataOffset = BinaryPrimitives.ReadUInt64LittleEndian(header[12..]);
        var metadataSize = BinaryPrimitives.ReadUInt64LittleEndian(header[20..]);
        // The offset is checked first, so containerSize - metadataOffset cannot wrap around.
        return metadataOffset > containerSize || metadataSize > containerSize - metadataOffset;
    }

    private static bool ReadAt(FileStream stream, long offset, Span<byte> buffer)
    {
        stream.Position = offset;
        // True only when the whole buffer was filled; a short read at end of file gives false.
        return stream.ReadAtLeast(buffer, buffer.Length, throwOnEndOfStream: false) == buffer.Length;
    }

    private static uint[] BuildCrc32Table()
    {
        var table = new uint[256];
        for (uint index = 0; index < table.Length; index++)
        {
            var value = index;
            for (var bit = 0; bit < 8; bit++)
                value = (value & 1) != 0 ? (Crc32Polynomial ^ (value >> 1)) : (value >> 1);
            table[index] = value;
        }
        return table;
    }

    // The checksum .7z stores in front of its start header.
    private static uint Crc32(ReadOnlySpan<byte> data)
    {
        var value = uint.MaxValue;
        foreach (var input in data) value = Crc32Table[(int)(value ^ input) & 0xFF] ^ (value >> 8);
        return ~value;
    }
}
