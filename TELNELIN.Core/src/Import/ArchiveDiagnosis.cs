using System.Buffers.Binary;

namespace TELNELIN.Core.Import;

// The file-level readings FailureCode asks for: whether the container stops before its own end
// says it should, and whether a zip's directory names a compression method TELNELIN cannot unpack.
internal static partial class ArchiveDiagnosis
{
    /// <summary>True when the zip or 7z container is cut short; false for any other format and
    /// when the file cannot be read.</summary>
    private static bool EndsEarly(string archiveFile)
    {
        try
        {
            using var stream = OpenShared(archiveFile);
            return FormatOf(stream) switch
            {
                "zip" => ZipEndsEarly(stream),
                "7z" => SevenZipEndsEarly(stream),
                _ => false,
            };
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>True when an entry of the zip's central directory uses a method in
    /// <see cref="ZipMethodsTelnelinCannotUnpack"/>.</summary>
    private static bool ZipNamesMethodTelnelinCannotUnpack(string archiveFile)
    {
        try
        {
            using var stream = OpenShared(archiveFile);
            if (FindZipEnd(stream) is not { } end) return false;

            Span<byte> fields = stackalloc byte[ZipEndLength];
            if (!ReadAt(stream, end, fields)) return false;
            var entries = BinaryPrimitives.ReadUInt16LittleEndian(fields[10..]);
            long position = BinaryPrimitives.ReadUInt32LittleEndian(fields[16..]);

            Span<byte> header = stackalloc byte[ZipCentralHeaderLength];
            for (var i = 0; i < entries; i++)
            {
                if (!ReadAt(stream, position, header) || BinaryPrimitives.ReadUInt32LittleEndian(header) != ZipCentralHeader) return false;
                if (ZipMethodsTelnelinCannotUnpack.Contains(BinaryPrimitives.ReadUInt16LittleEndian(header[10..]))) return true;
                position += ZipCentralHeaderLength
                    + BinaryPrimitives.ReadUInt16LittleEndian(header[28..])
                    + BinaryPrimitives.ReadUInt16LittleEndian(header[30..])
                    + BinaryPrimitives.ReadUInt16LittleEndian(header[32..]);
            }

            return false;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
