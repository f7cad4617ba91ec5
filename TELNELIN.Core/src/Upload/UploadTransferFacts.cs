namespace TELNELIN.Core.Upload;

/// <summary>
/// How a failed upload got as far as it did
/// -- the bundle's size class plus how far the creator's transfer got, as coarse classes rather
/// than exact bytes and seconds.
///
/// <para>Either field is simply absent when it could not be measured (no bundle file exists yet
/// when the failure comes back, or the transfer clock was never armed) -- the caller omits the
/// field rather than sending a fabricated value.</para>
/// </summary>
public sealed record UploadTransferFacts(string? BundleSizeClass, int? TransferSeconds, string? Bundle, bool? TransferStarted = null)
{
    /// <summary>
    /// The <see cref="Bundle" /> value for a failure that worked a fresh bundle.
    /// </summary>
    public const string Fresh = "fresh";

    /// <summary>
    /// The <see cref="Bundle" /> value for a details-only failure, where no bundle was built.
    /// </summary>
    public const string NoBundle = "none";

    /// <summary>
    /// This is binary mebibytes. 10 * MiB is 10,485,760 bytes, so 10,485,759 bytes falls in
    /// under10MB and 10,485,760 falls in under50MB.
    /// </summary>
    private const long MiB = 1_048_576;

    /// <summary>
    /// The exact size-class set <see cref="SizeClass" /> below emits.
    /// </summary>
    public static IReadOnlySet<string> SizeClasses { get; } = new HashSet<string>(
        ["under10MB", "under50MB", "under100MB", "under200MB", "200MBplus"],
        StringComparer.Ordinal);

    /// <summary>
    /// The transfer-duration classes <see cref="TimeClass" /> below emits.
    /// </summary>
    public static IReadOnlySet<string> TimeClasses { get; } = new HashSet<string>(
        ["under10s", "under60s", "under300s", "300splus"],
        StringComparer.Ordinal);

    /// <summary>
    /// The class for a byte count, or null when nothing was measured.
    /// </summary>
    /// <param name="bytes">The measured size, or null.</param>
    /// <returns>The class string, or null.</returns>
    public static string? SizeClass(long? bytes) => bytes switch
    {
        null or <= 0 => null,
        < 10 * MiB => "under10MB",
        < 50 * MiB => "under50MB",
        < 100 * MiB => "under100MB",
        < 200 * MiB => "under200MB",
        _ => "200MBplus",
    };

    /// <summary>
    /// The class for a transfer-phase duration in seconds.
    /// </summary>
    /// <param name="seconds">The measured seconds, or null.</param>
    /// <returns>The class string, or null.</returns>
    public static string? TimeClass(int? seconds) => seconds switch
    {
        null or < 0 => null,
        < 10 => "under10s",
        < 60 => "under60s",
        < 300 => "under300s",
        _ => "300splus",
    };

    /// <summary>
    /// What to attach for a failure, given the already-resolved
    /// <paramref name="bundleSizeBytes"/> and how long ago the transfer began. For a details-only
    /// failure no bundle was built, so <see cref="BundleSizeClass" /> stays absent,
    /// <see cref="TransferStarted" /> too, and <see cref="Bundle" /> is <see cref="NoBundle" />.
    /// </summary>
    /// <param name="detailsOnly">Whether the failure is a details-only upload's.</param>
    /// <param name="bundleSizeBytes">The size the caller resolved, or null.</param>
    /// <param name="transferStarted">Whether the SDK began moving bytes, or null when it is not known.</param>
    /// <param name="sinceTransferPhase">The elapsed duration, or null when the clock was never armed.</param>
    /// <returns>The fields to attach.</returns>
    public static UploadTransferFacts Of(bool detailsOnly, long? bundleSizeBytes, bool? transferStarted, TimeSpan? sinceTransferPhase)
    {
        // A details-only failure never carries a size class, even when the caller passed a byte
        // count.
        string? sizeClass = detailsOnly ? null : SizeClass(bundleSizeBytes);
        // The cast truncates toward zero, so 59.9 s becomes 59 and lands in under60s. A negative
        // elapsed time stays null rather than clamping to zero.
        int? seconds = sinceTransferPhase is { } elapsed && elapsed >= TimeSpan.Zero
            ? (int)elapsed.TotalSeconds
            : null;

        // Seconds stay absent when the clock was never armed or ran backwards: "not known", not
        // "did not happen". A fresh bundle is marked when a size was measured, the transfer
        // clock armed, or the transfer was seen to start.
        bool freshBundle = sizeClass is not null || sinceTransferPhase.HasValue || transferStarted == true;
        // A details-only failure always reads "none" and drops TransferStarted. Otherwise the
        // bundle is "fresh" only when there is some evidence of it, and null when there is none.
        return new UploadTransferFacts(sizeClass, seconds, detailsOnly ? NoBundle : freshBundle ? Fresh : null, detailsOnly ? null : transferStarted);
    }
}
