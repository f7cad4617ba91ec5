/*
 * Converts decimation entries to and from one line of text and derives two summary values from an
 * entry. Encode writes each entry as a record "Before/Allocated@Weight", then optional sections in
 * the fixed order ~, ^, $, %, #, then "|" and the escaped path, and joins records with ";". Decode
 * reverses this by cutting the optional sections off the right-hand end of the text after "@", in
 * the reverse order, so what is left is the bare weight. CutShare and LostShells read decoded or
 * live entries and return null when their inputs are absent.
 */
using System.Globalization;
using System.Text;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Single-line wire format for the decimation entries.  Fields use invariant decimal
/// text; record separators and backslashes inside paths are escaped.
/// </summary>
public static class DecimationEntryTable
{
    public static string Encode(IReadOnlyList<BridgeDecimationEntryInfo> entries)
    {
        ArgumentNullException.ThrowIfNull(entries);
        List<string> encoded = new(entries.Count);
        foreach (var entry in entries)
        {
            // Entries with no path are dropped, matching Decode, which rejects a record whose text
            // after "|" is empty.
            if (string.IsNullOrEmpty(entry.Path)) continue;
            StringBuilder debug = new();
            debug.Append(entry.Before.ToString(CultureInfo.InvariantCulture)).Append('/')
                 .Append(entry.Allocated.ToString(CultureInfo.InvariantCulture))
                 .Append('@').Append(Number(entry.Weight));
            // ShellsAfter is only written behind ShellsBefore, so an entry carrying ShellsAfter
            // alone comes back without it.
            if (entry.ShellsBefore is int shellsBefore)
            {
                debug.Append('~').Append(shellsBefore.ToString(CultureInfo.InvariantCulture));
                if (entry.ShellsAfter is int shellsAfter)
                    debug.Append('/').Append(shellsAfter.ToString(CultureInfo.InvariantCulture));
            }
            if (entry.Thinness is double thinness)
            {
                // Thinness values keep at most five decimals, so 0.1234567 is written as 0.12346
                // and decodes to that rounded value.
                debug.Append('^').Append(thinness.ToString("0.#####", CultureInfo.InvariantCulture));
                if (entry.LocalThinness is double localThinness)
                {
                    debug.Append('/').Append(localThinness.ToString("0.#####", CultureInfo.InvariantCulture));
                    if (entry.LocalThinnessP10 is double localThinnessP10)
                        debug.Append('/').Append(localThinnessP10.ToString("0.#####", CultureInfo.InvariantCulture));
                }
            }
            if (entry.TrialTriangles is int triangles)
            {
                debug.Append('$').Append(triangles.ToString(CultureInfo.InvariantCulture));
                if (entry.TrialShells is int shells)
                {
                    debug.Append('/').Append(shells.ToString(CultureInfo.InvariantCulture));
                    // The four area and volume figures are written together or not at all, and
                    // only after trial shells, giving the 1, 2 or 6 slash-separated parts that
                    // Decode accepts.
                    if (entry is { Area: double area, Volume: double volume, TrialArea: double trialArea, TrialVolume: double trialVolume })
                        debug.Append('/').Append(Raw(area)).Append('/')
                             .Append(Raw(volume)).Append('/').Append(Raw(trialArea)).Append('/')
                             .Append(Raw(trialVolume));
                }
            }
            if (entry is { PieceArea: double pieceArea, TrialPieceArea: double trialPieceArea })
                debug.Append('%').Append(Raw(pieceArea)).Append('/').Append(Raw(trialPieceArea));
            string flags = entry.Flags;
            if (flags is { Length: > 0 })
                debug.Append('#').Append(flags);
            // Only the path is escaped, because it is the one field whose characters are not
            // produced by this class.
            encoded.Add(debug.Append('|').Append(EscapePath(entry.Path)).ToString());
        }
        return string.Join(";", encoded);
    }

    public static IReadOnlyList<BridgeDecimationEntryInfo> Decode(string? encoded)
    {
        List<BridgeDecimationEntryInfo> entries = new();
        // Null or empty input yields an empty list rather than an error.
        if (string.IsNullOrEmpty(encoded)) return entries;

        // Malformed records are skipped one by one through continue; a bad record never aborts the
        // rest of the list.
        foreach (var rawRecord in SplitUnescaped(encoded))
        {
            // The first "|" ends the prefix, since the prefix never contains one; a "|" inside the
            // path stays part of the path.
            int split = rawRecord.IndexOf('|', StringComparison.Ordinal);
            if (split <= 0 || split == rawRecord.Length - 1) continue;
            string prefix = rawRecord[..split];
            string path = UnescapePath(rawRecord[(split + 1)..]);
            // Flags run from the first "#" to the end of the prefix and are cut off before "@" is
            // searched for.
            int flagStart = prefix.IndexOf('#', StringComparison.Ordinal);
            string? flags = flagStart < 0 ? null : prefix[(flagStart + 1)..];
            if (flagStart >= 0) prefix = prefix[..flagStart];
            int debugStart = prefix.IndexOf('@', StringComparison.Ordinal);
            if (debugStart <= 0) continue;
            string debug = prefix[(debugStart + 1)..];
            double? piece = null;
            double? trialPiece = null;
            // Sections are stripped from right to left (%, $, ^, ~), the reverse of Encode's
            // order, so each cut leaves the earlier sections intact. For "0.5~4/3", the ~ step
            // yields shells 4 and 3 and leaves "0.5".
            int pieceStart = debug.IndexOf('%', StringComparison.Ordinal);
            if (pieceStart >= 0)
            {
                string[] bothPieces = debug[(pieceStart + 1)..].Split('/');
                debug = debug[..pieceStart];
                if (bothPieces.Length != 2 ||
                    !double.TryParse(bothPieces[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double builtPiece) ||
                    !double.TryParse(bothPieces[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedTrialPiece))
                    continue;
                piece = builtPiece; trialPiece = parsedTrialPiece;
            }
            int trial = debug.IndexOf('$', StringComparison.Ordinal);
            int? trialTriangles = null, trialShells = null, beforeShells = null, afterShells = null;
            double? area = null, volume = null, trialArea = null, trialVolume = null;
            if (trial >= 0)
            {
                string[] parts = debug[(trial + 1)..].Split('/');
                debug = debug[..trial];
                // A $ section with 3, 4, 5 or more than 6 parts, or a non-integer triangle count,
                // rejects the whole record.
                if (parts.Length is not (1 or 2 or 6) || !int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int triangles))
                    continue;
                trialTriangles = triangles;
                if (parts.Length >= 2)
                {
                    if (!int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int shells))
                        continue;
                    trialShells = shells;
                }
                if (parts.Length == 6)
                {
                    if (!double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double builtArea) ||
                        !double.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double builtVolume) ||
                        !double.TryParse(parts[4], NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedTrialArea) ||
                        !double.TryParse(parts[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double trialVol))
                    {
                        continue;
                    }
                    area = builtArea; volume = builtVolume; trialArea = parsedTrialArea; trialVolume = trialVol;
                }
            }
            double? thinness = null;
            double? localThinness = null;
            double? localThinnessP10 = null;
            int thinStart = debug.IndexOf('^', StringComparison.Ordinal);
            if (thinStart >= 0)
            {
                string[] values = debug[(thinStart + 1)..].Split('/');
                debug = debug[..thinStart];
                // One to three thinness values are accepted, filled in the order thinness, local,
                // tenth percentile.
                if (values.Length is < 1 or > 3 ||
                    !double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    continue;
                thinness = value;
                if (values.Length >= 2)
                {
                    if (!double.TryParse(
                            values[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double local))
                        continue;
                    localThinness = local;
                }
                if (values.Length == 3)
                {
                    if (!double.TryParse(
                            values[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double decile))
                        continue;
                    localThinnessP10 = decile;
                }
            }
            int beforeShellsStart = debug.IndexOf('~', StringComparison.Ordinal);
            if (beforeShellsStart >= 0)
            {
                string shellsText = debug[(beforeShellsStart + 1)..];
                debug = debug[..beforeShellsStart];
                int shellSplit = shellsText.IndexOf('/', StringComparison.Ordinal);
                if (!int.TryParse(
                        shellSplit < 0 ? shellsText : shellsText[..shellSplit],
                        NumberStyles.Integer, CultureInfo.InvariantCulture, out int shellsBefore))
                    continue;
                beforeShells = shellsBefore;
                if (shellSplit >= 0)
                {
                    if (!int.TryParse(
                            shellsText[(shellSplit + 1)..], NumberStyles.Integer, CultureInfo.InvariantCulture,
                            out int shellsAfter))
                        continue;
                    afterShells = shellsAfter;
                }
            }
            // The counts come from the original prefix before "@", while the weight is whatever
            // text survived all the section cuts.
            string counts = prefix[..debugStart];
            int debugSplit = counts.IndexOf('/', StringComparison.Ordinal);
            if (debugSplit <= 0 ||
                !int.TryParse(counts[..debugSplit], NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedBefore) ||
                !int.TryParse(counts[(debugSplit + 1)..], NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsedAllocated) ||
                !double.TryParse(debug, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedWeight))
            {
                continue;
            }
            // The seventeenth constructor argument is always null because the text format has no
            // section for it.
            entries.Add(new BridgeDecimationEntryInfo(
                path, parsedBefore, parsedAllocated, parsedWeight, flags, beforeShells, afterShells,
                thinness, localThinness, localThinnessP10, trialTriangles, trialShells,
                area, volume, trialArea, trialVolume, null, piece, trialPiece));
        }
        return entries;
    }

    public static double? CutShare(BridgeDecimationEntryInfo entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // Share of triangles removed, for example Before 1200 and Allocated 300 give 1 - 300/1200
        // = 0.75; a Before of zero or less gives null instead of dividing by it.
        return entry.Before <= 0 ? null : 1.0 - (double)entry.Allocated / entry.Before;
    }

    public static bool? LostShells(BridgeDecimationEntryInfo entry)
    {
        ArgumentNullException.ThrowIfNull(entry);
        // Null unless both shell counts are known; 4 before and 3 after gives true, and equal
        // counts give false.
        return entry is { ShellsBefore: int before, ShellsAfter: int after } ? after < before : null;
    }

    /// <summary>
    /// Backslashes are doubled before semicolons are escaped, so the backslash added for ";" is not
    /// doubled again; "a\;b" becomes "a\\\;b".
    /// </summary>
    private static string EscapePath(string path) =>
        path.Replace("\\", "\\\\", StringComparison.Ordinal)
            .Replace(";", "\\;", StringComparison.Ordinal);

    private static string UnescapePath(string path)
    {
        // Paths with no backslash are returned unchanged without building a copy.
        if (!path.Contains('\\', StringComparison.Ordinal)) return path;
        StringBuilder unescaped = new(path.Length);
        for (int index = 0; index < path.Length; index++)
        {
            // A backslash emits the following character literally; a lone trailing backslash is
            // kept as is.
            if (path[index] == '\\' && index + 1 < path.Length)
                unescaped.Append(path[++index]);
            else unescaped.Append(path[index]);
        }
        return unescaped.ToString();
    }

    /// <summary>
    /// Splits on ";" only when it is not preceded by an escaping backslash, so escaped semicolons
    /// inside paths stay within their record.
    /// </summary>
    private static List<string> SplitUnescaped(string encoded)
    {
        List<string> records = new();
        int start = 0;
        bool escaped = false;
        for (int index = 0; index < encoded.Length; index++)
        {
            // The character after a backslash is skipped, which lets "\\" followed by ";" still
            // split, because the second backslash was consumed as the escaped character.
            if (escaped) { escaped = false; continue; }
            if (encoded[index] == '\\') { escaped = true; continue; }
            if (encoded[index] != ';') continue;
            // Empty records from ";;" or a leading ";" are not emitted.
            if (index > start) records.Add(encoded[start..index]);
            start = index + 1;
        }
        if (start < encoded.Length) records.Add(encoded[start..]);
        return records;
    }

    private static string Number(double value) =>
        value.ToString(value == Math.Floor(value) && Math.Abs(value) < 1e15 ? "0" : "0.###",
            CultureInfo.InvariantCulture);

    /// <summary>
    /// Six significant digits, so 1234.5678 becomes "1234.57"; large values may take exponent form,
    /// which Decode parses with NumberStyles.Float.
    /// </summary>
    private static string Raw(double value) => value.ToString("G6", CultureInfo.InvariantCulture);
}
