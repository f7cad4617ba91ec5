using System.Buffers.Binary;
using System.Text;

namespace TELNELIN.Detection;

/// Reads the Objects/Connections sections from the BINARY encoding of the FBX format; it does not
/// evaluate the file, it reads enough of the structure to build the tree of nodes and meshes.
/// Versions from 7000 are read: 32-bit record fields before 7500, 64-bit fields from it. The scene root
/// has the id 0.
public static class FbxModelTree
{
    /// <summary>
    /// The fixed header is the 21-byte magic, two further bytes and a four-byte little-endian
    /// version, so 27 bytes precede the first top-level record.
    /// </summary>
    private const int HeaderLength = 27;
    private const uint WideHeaderVersion = 7500;
    private const uint MinimumVersion = 7000;
    private const int MaxDepth = 512;

    private static ReadOnlySpan<byte> Magic => "Kaydara FBX Binary  \0"u8;

    /// Roots of the tree in document order, or null when the file is not readable. Connections other than
    /// object to object are ignored; models without a declared parent are left out of the tree.
    public static IReadOnlyList<FbxModelNode>? Read(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length < HeaderLength || !bytes.StartsWith(Magic))
            return null;
        // The version sits right after the magic and the two bytes that follow it, at offset 23.
        var version = BinaryPrimitives.ReadUInt32LittleEndian(bytes[23..]);
        if (version < MinimumVersion)
            return null;

        // The width of the record header fields is fixed once per file by its version; every
        // nested record uses the same width.
        var reader = new RecordReader(version >= WideHeaderVersion);
        Dictionary<long, string> models = new();
        List<long> order = [];
        HashSet<long> meshGeometries = [];
        List<(long Child, long Parent)> connections = [];

        try
        {
            // Top-level records follow one another; reading stops at the null record or when no
            // complete header fits before the end of the buffer.
            for (var offset = (long)HeaderLength; reader.TryRead(bytes, offset, out var record)
                                                  && !record.IsNull;
                 offset = record.End)
            {
                var name = record.Name(bytes);
                if (name.SequenceEqual("Objects"u8))
                    ReadObjects(bytes, reader, record, models, order, meshGeometries);
                else if (name.SequenceEqual("Connections"u8))
                    ReadConnections(bytes, reader, record, connections);
            }
        }
        catch (Exception ex) when (ex is FormatException or ArgumentException
                                       or OverflowException or IndexOutOfRangeException)
        {
            // A malformed record, an offset past the end or an out-of-range cast aborts the whole
            // read: the tree is either complete or absent.
            return null;
        }

        // A file with no Model objects yields null rather than an empty list, so callers cannot
        // tell it apart from an unreadable file.
        if (models.Count == 0)
            return null;
        var parents = new Dictionary<long, long>();
        HashSet<long> meshes = [];
        foreach (var (child, parent) in connections)
        {
            if (models.ContainsKey(child))
            {
                // Model under a Model or under the scene root.
                if (parent == 0 || models.ContainsKey(parent))
                {
                    // Only the first parent connection of a model counts; later connections of the
                    // same child are dropped.
                    parents.TryAdd(child, parent);
                    continue;
                }
            }

            // A geometry id is tested even when it coincides with a model id whose parent was not
            // a model, so such an id may also mark a mesh.
            if (meshGeometries.Contains(child) && models.ContainsKey(parent))
                meshes.Add(parent);
        }

        // Models without a parent connection get the key -1, which no lookup below reads, so they
        // never reach the tree; children keep document order.
        var children = order.ToLookup(id => parents.TryGetValue(id, out var parent) ? parent : -1L);
        HashSet<long> built = [];
        return [.. children[0].Select(id => Build(id, 0)).OfType<FbxModelNode>()];

        FbxModelNode? Build(long id, int depth)
        {
            // The built set stops cycles and a model reached twice; the depth cap guards the
            // recursion against very deep chains.
            if (depth > MaxDepth || !built.Add(id))
                return null;
            var name = models[id];
            var mesh = meshes.Contains(id);
            return new FbxModelNode(name, mesh,
                [.. children[id].Select(c => Build(c, depth + 1)).OfType<FbxModelNode>()]);
        }
    }

    private static void ReadObjects(
        ReadOnlySpan<byte> bytes,
        RecordReader reader,
        Record objects,
        Dictionary<long, string> models,
        List<long> order,
        HashSet<long> meshGeometries)
    {
        foreach (var record in reader.Children(bytes, objects))
        {
            var name = record.Name(bytes);
            var model = name.SequenceEqual("Model"u8);
            if (!model && !name.SequenceEqual("Geometry"u8))
                continue;
            // Only the first three properties are decoded: id, name with class, and object type.
            var properties = RecordReader.Properties(bytes, record, 3);
            if (properties is not { Length: 3 } || properties[0] is not long id
                                                || properties[1] is not string raw
                                                || properties[2] is not string type)
                continue;
            // A repeated model id keeps its first name and position.
            if (model && models.TryAdd(id, ObjectName(raw)))
                order.Add(id);
            else if (!model && type == "Mesh")
                meshGeometries.Add(id);
        }
    }

    private static void ReadConnections(
        ReadOnlySpan<byte> bytes,
        RecordReader reader,
        Record parent,
        List<(long, long)> connections)
    {
        foreach (var record in reader.Children(bytes, parent))
        {
            if (!record.Name(bytes).SequenceEqual("C"u8))
                continue;
            var properties = RecordReader.Properties(bytes, record, 3);
            if (properties is not { Length: 3 })
                continue;
            // Object to object ("OO", child first): a model under its parent model,
            // a mesh geometry under its model; connections of properties are ignored.
            if (properties[0] is string kind && kind == "OO"
                && properties[1] is long child
                && properties[2] is long owner)
                connections.Add((child, owner));
        }
    }

    /// A NUL and a 0x01 byte separate the name from the class in the binary encoding. Numbered copies
    /// of the same model repeat the name; they are kept distinct by id in the tree.
    private static string ObjectName(string raw)
    {
        var separator = raw.IndexOf("\0\u0001", StringComparison.Ordinal);
        return separator < 0 ? raw : raw[..separator];
    }

    private readonly record struct Record(
        long End,
        long PropertyCount,
        long PropertiesStart,
        long ChildrenStart,
        long NameStart,
        int NameLength)
    {
        public bool IsNull => End == 0;

        public ReadOnlySpan<byte> Name(ReadOnlySpan<byte> bytes)
            => bytes.Slice((int)NameStart, NameLength);
    }

    /// Fields of 32 bits before FBX 7500, 64 bits from it.
    private sealed class RecordReader
    {
        private bool wide;
        private int FieldSize => wide ? 8 : 4;

        public RecordReader(bool wide) => this.wide = wide;

        /// The null record has an end of zero; it also ends a list of nested records.
        public bool TryRead(ReadOnlySpan<byte> bytes, long offset, out Record record)
        {
            record = default;
            // Three fields (end offset, property count, property byte length) and one name-length
            // byte; with 4-byte fields that is 13 bytes, with 8-byte fields 25.
            var headerLength = ((3 * FieldSize) + 1);
            if (offset < 0 || offset + headerLength > bytes.Length)
                return false;
            var end = Field(bytes, offset);
            if (end == 0)
            {
                record = new Record(0, 0, 0, 0, 0, 0);
                return true;
            }

            // End also marks the null record, so a non-null record with an end not beyond its own offset
            // would loop while reading: stop with an exception in that case.
            var properties = Field(bytes, offset + FieldSize);
            var propertiesLength = Field(bytes, offset + (2 * FieldSize));
            // The name length is a single byte, so names are at most 255 bytes long.
            var nameLength = bytes[(int)(offset + (3 * FieldSize))];
            var nameStart = offset + headerLength;
            // The bounds checks keep name and properties inside the record, so later slices stay
            // within it.
            if (end <= offset || end > bytes.Length
                              || properties < 0 || propertiesLength < 0
                              || (uint)nameLength > end - nameStart
                              || propertiesLength > end - nameStart - nameLength)
                throw new FormatException("FBX record out of bounds");
            var propertiesStart = nameStart + nameLength;
            var childrenStart = propertiesStart + propertiesLength;
            record = new Record(end, properties, propertiesStart, childrenStart, nameStart, nameLength);
            return true;
        }

        public List<Record> Children(ReadOnlySpan<byte> bytes, Record parent)
        {
            List<Record> children = [];
            // Each child starts where the previous one ends; the null record that closes the list,
            // or the parent's end, stops the loop.
            for (var offset = parent.ChildrenStart; offset < parent.End; offset = children.Last().End)
            {
                if (!TryRead(bytes, offset, out var child) || child.IsNull)
                    break;
                children.Add(child);
            }

            return children;
        }

        public static object?[] Properties(ReadOnlySpan<byte> bytes, Record Record, int wanted)
        {
            // Fewer values are decoded when the record declares fewer properties; the caller then
            // rejects the record by its length check.
            var values = new object?[(int)Math.Min(Record.PropertyCount, wanted)];
            var offset = Record.PropertiesStart;
            for (var i = 0; i < values.Length; i++)
            {
                // Properties end where the children begin; a property starting at or past that
                // point is malformed.
                if (offset >= Record.ChildrenStart)
                    throw new FormatException("FBX property out of bounds");
                var type = (char)bytes[(int)offset++];
                switch (type)
                {
                    case 'L':
                        values[i] = BinaryPrimitives.ReadInt64LittleEndian(
                            Slice(bytes, offset, sizeof(long), Record));
                        offset += sizeof(long);
                        break;
                    case 'S' or 'R':
                        var length = BinaryPrimitives.ReadUInt32LittleEndian(
                            Slice(bytes, offset, sizeof(uint), Record));
                        var data = Slice(bytes, offset + sizeof(uint), length, Record);
                        // Raw data is skipped with its length but not kept; its slot stays null.
                        values[i] = type == 'S' ? Encoding.UTF8.GetString(data) : null;
                        offset += sizeof(uint) + length;
                        break;
                    case 'Y':
                        // Scalar types are only skipped: Y is 2 bytes, C 1, F and I 4, D 8.
                        offset += 2;
                        break;
                    case 'C':
                        offset += 1;
                        break;
                    case 'F' or 'I':
                        offset += 4;
                        break;
                    case 'D':
                        offset += 8;
                        break;
                    case 'f' or 'd' or 'l' or 'i' or 'b':
                        // Array: element count, encoding (0 is plain, 1 is zip-compressed),
                        // compressed size, elements.
                        var compressedLength = BinaryPrimitives.ReadUInt32LittleEndian(
                            Slice(bytes, offset + 8, sizeof(uint), Record));
                        // The 12 bytes are three 32-bit fields; the third, at offset 8, is the
                        // byte length of the stored elements, so an array of 3 elements compressed
                        // to 20 bytes spans 32 bytes after its type byte.
                        offset += 12 + compressedLength;
                        break;
                    default:
                        // An unknown type code gives no length to skip, so reading cannot go on.
                        throw new FormatException("FBX property type unknown");
                }
            }

            return values;
        }

        private long Field(ReadOnlySpan<byte> bytes, long offset)
            => wide
                ? (long)BinaryPrimitives.ReadUInt64LittleEndian(bytes[(int)offset..])
                : BinaryPrimitives.ReadUInt32LittleEndian(bytes[(int)offset..]);

        private static ReadOnlySpan<byte> Slice(
            ReadOnlySpan<byte> bytes, long offset, long length, Record Record)
        {
            // Slices are bounded by the end of the property block, not by the buffer, so a length
            // cannot reach into children.
            if (offset < 0 || length < 0 || offset + length > Record.ChildrenStart)
                throw new FormatException("FBX property out of bounds");
            return bytes.Slice((int)offset, (int)length);
        }
    }
}

/// Node of the tree of an FBX file as the file declares it; HasMesh is a mesh attached to the node.
public sealed record FbxModelNode(string Name, bool HasMesh, IReadOnlyList<FbxModelNode> Children);
