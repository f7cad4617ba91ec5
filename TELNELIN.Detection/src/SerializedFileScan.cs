namespace TELNELIN.Detection;

/// <summary>
/// The ScriptType sections of a serialized-file header: which (file_identifier,
/// path_id) entries it names as scripts. Other object types carry no script
/// reference, so nothing else is read. Malformed input yields null rather than
/// an error.
/// </summary>
internal static class SerializedFileScan
{
    const int MinVersion = 14, MaxVersion = 40;
    const int MonoBehaviourClassId = 114;
    const string HexDigits = "0123456789abcdef";

    const int MaxEntries = 4096;
    const int MinTypeBytes = 0x14, MinObjectBytes = 0x14, MinScriptBytes = 12, MinExternalBytes = 22;

    ref struct Reader
    {
        readonly ReadOnlySpan<byte> data;
        readonly bool littleEndian;

        public Reader(ReadOnlySpan<byte> data, bool littleEndian)
        {
            this.data = data;
            this.littleEndian = littleEndian;
        }

        public int Position { get; set; }

        public byte Byte() => Take(1)[0];

        public int Int32() => littleEndian
            ? System.Buffers.Binary.BinaryPrimitives.ReadInt32LittleEndian(Take(4))
            : System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(Take(4));

        public long Int64() => littleEndian
            ? System.Buffers.Binary.BinaryPrimitives.ReadInt64LittleEndian(Take(8))
            : System.Buffers.Binary.BinaryPrimitives.ReadInt64BigEndian(Take(8));

        /// <summary>
        /// A table count, bounded by how many entries the bytes left could
        /// possibly hold — so a corrupt count cannot run far past the data.
        /// </summary>
        public int Count(int minBytes)
        {
            int count = Int32();
            // Each entry takes at least minBytes, so 100 bytes left with minBytes 12 allow at most
            // 8 entries.
            if (count < 0 || count > (data.Length - Position) / minBytes)
                throw new FormatException("implausible count");
            return count;
        }

        public void Skip(long bytes) => Take(bytes);
        public void Align() => Position = (Position + 3) & ~3; // four-byte boundaries

        public void SkipCString()
        {
            int end = data[Position..].IndexOf((byte)0);
            if (end < 0) throw new FormatException("unterminated string");
            Position += end + 1;
        }

        public string Guid()
        {
            var raw = Take(16);
            var sb = new System.Text.StringBuilder(32);
            // The low nibble comes before the high one, so byte 0x1f gives "f1", not "1f".
            foreach (byte b in raw) sb.Append(HexDigits[b & 15]).Append(HexDigits[b >> 4]);
            return sb.ToString();
        }

        ReadOnlySpan<byte> Take(long bytes)
        {
            if (bytes < 0 || Position + bytes > data.Length)
                throw new FormatException("past the end of the file");
            var slice = data.Slice(Position, (int)bytes);
            Position += (int)bytes;
            return slice;
        }
    }

    /// <summary>Script references in file order; null when the data is not a serialized file.</summary>
    public static IReadOnlyList<(string Guid, long PathId)>? ScriptReferences(ReadOnlySpan<byte> data)
    {
        try { return Read(data); }
        catch (FormatException) { return null; }
    }

    static List<(string Guid, long PathId)>? Read(ReadOnlySpan<byte> data)
    {
        // Data shorter than the fixed 48-byte header leaves nothing to read, so it counts as not a
        // serialized file.
        if (data.Length < 48) return null;
        // The version is read big-endian at offset 8 whatever the endianness flag at offset 16
        // says, because it decides where the metadata starts.
        int version = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data[8..]);
        if (version is < MinVersion or > MaxVersion) return null;

        // A zero byte at offset 16 selects little-endian; from version 22 the header is 48 bytes,
        // before that 20.
        var reader = new Reader(data, littleEndian: data[16] == 0) { Position = version >= 22 ? 48 : 20 };
        reader.SkipCString();           // unityVersion
        reader.Int32();                 // target platform
        bool typeTrees = reader.Byte() != 0;

        int typeCount = reader.Count(MinTypeBytes);
        for (int i = 0; i < typeCount; i++)
        {
            int classId = reader.Int32();
            if (version >= 16) reader.Skip(1);          // stripped
            if (version >= 17) reader.Skip(2);          // scriptTypeIndex
            // Only entries that name a script carry a 16-byte script id: a negative class id
            // before version 16, class 114 from then on.
            if (version < 16 && classId < 0 || version >= 16 && classId == MonoBehaviourClassId)
                reader.Skip(16);                        // scriptId
            reader.Skip(16);                            // oldTypeHash
            if (!typeTrees) continue;
            int nodeSize = version >= 19 ? 32 : 24;
            int nodes = reader.Count(nodeSize);
            // The node table is followed by a string buffer whose length is its own count, so both
            // are skipped together.
            reader.Skip((long)nodes * nodeSize + reader.Count(1));
            if (version >= 21) reader.Skip(reader.Count(4) * 4L);
        }

        int objectCount = reader.Count(MinObjectBytes);
        for (int i = 0; i < objectCount; i++)
        {
            reader.Align();
            // The offset field widens from 4 to 8 bytes at version 22.
            reader.Skip(8 + (version >= 22 ? 8 : 4) + 4 + 4);  // path id, offset, size, type id
            if (version < 16) reader.Skip(2);                        // classId
            if (version < 17) reader.Skip(2);                        // old type id
            if (version is >= 15 and <= 16) reader.Skip(1);          // stripped
        }

        int scriptCount = reader.Count(MinScriptBytes);
        // A count this large is taken as a sign of misread bytes, so the whole file is rejected.
        if (scriptCount > MaxEntries) return null;                   // not a serialized file's shape
        var scripts = new List<(int File, long PathId)>();
        for (int i = 0; i < scriptCount; i++)
        {
            int file = reader.Int32();
            // The file index is 4 bytes, so alignment pads before the 8-byte path id.
            reader.Align();
            scripts.Add((file, reader.Int64()));
        }

        int externalCount = reader.Count(MinExternalBytes);
        if (externalCount > MaxEntries) return null;
        // Only the listed files' GUIDs matter, so the other entries' GUIDs are skipped.
        var wanted = scripts.Select(s => s.File).Where(f => f > 0).ToHashSet();
        var guids = new Dictionary<int, string>();
        for (int i = 1; i <= externalCount; i++)
        {
            reader.SkipCString();                 // assetPath
            if (wanted.Contains(i)) guids[i] = reader.Guid();
            else reader.Skip(16);
            reader.Int32();                       // type
            reader.SkipCString();                 // path
        }
        // References whose file index has no external entry are dropped rather than failing the
        // read.
        return scripts.Where(s => guids.ContainsKey(s.File))
                      .Select(s => (guids[s.File], s.PathId)).ToList();
    }
}
