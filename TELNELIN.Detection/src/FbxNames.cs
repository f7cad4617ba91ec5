using System.Buffers.Binary;
using System.Text;
using System.Text.RegularExpressions;

namespace TELNELIN.Detection;

/// <summary>Names of objects stored in a binary FBX file. Ordering is not kept and duplicates are
/// merged: the consumer needs presence, not counts.</summary>
public sealed class FbxNames
{
    /// <summary>Model nodes, without their class part. Duplicates are merged.</summary>
    public required IReadOnlySet<string> Nodes { get; init; }
    /// <summary>Blend-shape channel names. When a channel carries no name, the names of the shape
    /// geometries are taken instead. Duplicates are merged.</summary>
    public required IReadOnlySet<string> BlendShapes { get; init; }
    /// <summary>Whether the file holds a skin Cluster deformer.</summary>
    public bool IsSkinned { get; init; }

    /// <summary>Emptiness in this context means that no object names were found, not that the file is
    /// empty; the consumer reads it as failure to interpret the model's contents.</summary>
    public bool IsEmpty => Nodes.Count == 0 && BlendShapes.Count == 0;
}

/// <summary>Reads the names of a model out of a binary FBX file by searching the markers of its
/// object records.</summary>
public static partial class FbxNameScan
{
    /// Markers of models, blend-shape channels and shape geometries in the binary layout: a printable
    /// name of at most 120 characters, the separator of a NUL and a 0x01 byte, and the class.
    [GeneratedRegex(
        @"([ -ÿ]{0,120})\x00\x01(?:(Model)|SubDeformerS\x11\x00\x00\x00(BlendShapeChannel)|GeometryS\x05\x00\x00\x00(Shape))",
        RegexOptions.CultureInvariant)]
    private static partial Regex NamePattern();

    /// A string property "Shape" followed by another string property: the four bytes are its
    /// little-endian length, matched as Latin-1 characters and converted afterwards; the name follows.
    [GeneratedRegex(@"\x05ShapeS([\x00-ÿ]{4})", RegexOptions.CultureInvariant)]
    private static partial Regex LegacyShapePattern();

    /// Upper bound of the bytes read from a stream.
    private const int MaxBytes = 192 * 1024 * 1024;

    /// The class name of a skin deformer record, with its separator and length prefix.
    private const string SkinCluster = "\0\u0001SubDeformerS\u0007\0\0\0Cluster";

    public static FbxNames Scan(Stream content) => Scan(ReadCapped(content));

    /// The bytes of the stream, at most <see cref="MaxBytes" />.
    internal static byte[] ReadCapped(Stream content)
    {
        ArgumentNullException.ThrowIfNull(content);

        using var buffer = new MemoryStream();
        CopyCapped(content, buffer, MaxBytes);
        return buffer.ToArray();
    }

    public static FbxNames Scan(byte[] bytes)
    {
        ArgumentNullException.ThrowIfNull(bytes);

        HashSet<string> nodes = new(StringComparer.Ordinal);
        HashSet<string> blendShapes = new(StringComparer.Ordinal);
        HashSet<string> channels = new(StringComparer.Ordinal);
        var unnamed = false;

        // Latin-1 maps each byte to one char, so text indexes equal byte offsets and the regexes
        // can match binary markers.
        var text = Encoding.Latin1.GetString(bytes);
        foreach (Match match in NamePattern().Matches(text))
        {
            var raw = match.Groups[1].Value;   // at most 120 characters
            var name = DecodeName(raw);
            if (match.Groups[2].Success)
            {
                // A name is taken only when at least two raw characters were matched.
                if (raw.Length >= 2 && name.Length > 0)
                    nodes.Add(name);
            }
            else if (match.Groups[3].Success)
            {
                // A channel without a name takes the names of the shape geometries, which are
                // collected aside and added at the end.
                if (name.Length > 0)
                    blendShapes.Add(name);
                else
                    unnamed = true;
            }
            else if (name.Length > 0)
            {
                // Shape geometry names are gathered apart and used only when some channel has no
                // name.
                channels.Add(name);
            }
        }

        // A single unnamed channel brings in every shape name in the file, not only its own
        // shapes.
        if (unnamed)
            blendShapes.UnionWith(channels);

        foreach (Match match in LegacyShapePattern().Matches(text))
        {
            // The four matched characters come back as their original bytes, giving the string
            // length.
            var length = BinaryPrimitives.ReadInt32LittleEndian(
                Encoding.Latin1.GetBytes(match.Groups[1].Value));
            var start = match.Index + match.Length;
            // Lengths are capped at 120 like the main pattern and must end inside the data.
            if (length > 0 && length <= 120 && start + length <= text.Length)
            {
                var name = DecodeName(text.Substring(start, length));
                if (name.Length > 0)
                    blendShapes.Add(name);
            }
        }

        return new FbxNames
        {
            Nodes = nodes,
            BlendShapes = blendShapes,
            IsSkinned = text.Contains(SkinCluster, StringComparison.Ordinal),
        };
    }

    /// Names are stored as UTF-8 while the scan reads the bytes as Latin-1, so they are converted back;
    /// a name that is not valid UTF-8 is kept as read.
    private static string DecodeName(string latin1)
    {
        var utf8 = Encoding.Latin1.GetBytes(latin1);
        try
        {
            // Strict decoding makes invalid UTF-8 throw so the Latin-1 reading is kept instead.
            return new UTF8Encoding(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true)
                .GetString(utf8)
                .Trim();
        }
        catch (DecoderFallbackException)
        {
            return latin1.Trim();
        }
    }

    // copies whole buffers while the total stays within maxBytes
    static void CopyCapped(Stream source, Stream destination, int maxBytes)
    {
        var buffer = new byte[81920];
        long written = 0;
        int read;
        while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
        {
            written += read;
            // Once the cap is passed, the buffer that crossed it is dropped, so the result holds
            // at most maxBytes and a larger stream is silently cut short.
            if (written > maxBytes)
                break;
            destination.Write(buffer, 0, read);
        }
    }
}
