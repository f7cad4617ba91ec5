namespace TELNELIN.Core.Bridge;

/// <summary>
/// Where the missing files ended up, rolled up over the list.
/// </summary>
public sealed record MissingFilesPlace(
    string Where,
    MissingFileItem? Item,
    string? KeptFolder,
    int AssetFiles,
    int Unread)
{
    /// <summary>
    /// Works out what the readings of the missing list come to — given
    /// whether the list was read to its end, since an incomplete read cannot
    /// be allowed to exonerate anything.
    /// </summary>
    /// <param name="readings">One reading per distinct file reference read.</param>
    /// <param name="listComplete">
    /// Whether the report was read through to its end.
    /// </param>
    /// <param name="unread">How many rows followed the last one read.</param>
    public static MissingFilesPlace Combine(IReadOnlyList<MissingFileReading> readings, bool listComplete, int unread)
    {
        ArgumentNullException.ThrowIfNull(readings);

        // A truncated list has no right to a clean answer: say the list could
        // not be read, and say how much of it there was.
        if (!listComplete)
        {
            // An incomplete read always answers "unknown", whatever the readings say, but still
            // reports how many were read and how many rows went unread.
            return new("unknown", null, null, readings.Count, unread);
        }

        // A held-back reading names the place first, then one found in
        // another item.
        var heldBack = readings.FirstOrDefault(r => r.Verdict == MissingFileVerdict.HeldBack);
        // Held back outranks every other verdict, even if it is not the first reading.
        if (heldBack is not null)
        {
            return new("heldBack", heldBack.Item, heldBack.KeptFolder, readings.Count, unread);
        }

        var otherItem = readings.FirstOrDefault(r => r.Verdict == MissingFileVerdict.OtherItem);
        if (otherItem is not null)
        {
            return new("otherItem", otherItem.Item, null, readings.Count, unread);
        }

        // An empty list is not "nowhere": with no readings the answer stays "unknown".
        var nowhere = readings.Count > 0
            && readings.All(r => r.Verdict == MissingFileVerdict.Nowhere);

        // A mix of Nowhere and Unknown verdicts also falls to "unknown".
        return new(nowhere ? "notInLibrary" : "unknown", null, null, readings.Count, unread);
    }
}
