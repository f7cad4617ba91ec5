namespace TELNELIN.Core.Bridge;

/// <summary>
/// Copies pixel rows between buffers whose row pitches may differ.
/// </summary>
public static class PitchedFrameCopy
{
    /// <summary>Copies <paramref name="rows"/> rows, <paramref name="sourcePitch"/> source bytes per
    /// row across <paramref name="destinationPitch"/> destination bytes per row.</summary>
    public static void Copy(
        ReadOnlySpan<byte> source, int sourcePitch,
        Span<byte> destination, int destinationPitch, int rows)
    {
        // A zero pitch is rejected. A destination pitch smaller than the source pitch would make
        // rows overlap, and a larger one leaves its padding bytes untouched.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(sourcePitch);
        ArgumentOutOfRangeException.ThrowIfNegative(rows);
        ArgumentOutOfRangeException.ThrowIfLessThan(destinationPitch, sourcePitch);
        if (rows == 0)
        {
            return;
        }

        // checked throws OverflowException for huge pitch × rows products instead of wrapping to a
        // small size that would pass the length checks.
        int sourceBytes = checked(sourcePitch * rows);
        ArgumentOutOfRangeException.ThrowIfLessThan(source.Length, sourceBytes, nameof(source));
        // The last destination row only needs sourcePitch bytes, not a full pitch: 3 rows at pitch
        // 16 copying 12 bytes each need 2×16+12 = 44 bytes.
        int lastRowEnd = checked((rows - 1) * destinationPitch + sourcePitch);
        ArgumentOutOfRangeException.ThrowIfLessThan(destination.Length, lastRowEnd, nameof(destination));

        // With equal pitches the rows are contiguous in both buffers, so one bulk copy replaces
        // the row loop.
        if (sourcePitch == destinationPitch)
        {
            source[..sourceBytes].CopyTo(destination);
            return;
        }

        for (int row = 0; row < rows; row++)
        {
            source.Slice(row * sourcePitch, sourcePitch)
                .CopyTo(destination.Slice(row * destinationPitch, sourcePitch));
        }
    }
}
