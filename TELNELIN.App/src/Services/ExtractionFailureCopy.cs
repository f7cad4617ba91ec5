using TELNELIN.Core.Domain;

namespace TELNELIN.App.Services;

/// <summary>
/// Maps a wardrobe import's recorded failure to resource keys and localized text, so the
/// archive-validation reasons the engine records read concretely in Wardrobe instead of
/// sharing one catch-all like "could not be read".
/// </summary>
internal static class ExtractionFailureCopy
{
    /// <summary>
    /// Binary gigabyte, 1,073,741,824 bytes.
    /// </summary>
    private const long BytesPerGigabyte = 1024L * 1024 * 1024;

    /// <summary>
    /// The resource key for a failure code. An archive support limit names its own limit, because
    /// that is the part the user can act on; every other distinct archive failure keeps its own
    /// key, and the catch-all is reserved for the codes the engine gave us nothing concrete for.
    /// <paramref name="format"/> names the engine's format ID for an unsupported archive.
    /// </summary>
    public static string Key(string? failureCode, string? format = null) => failureCode switch
    {
        "archive-too-large" => "Wardrobe_FailedTooLargeFormat",
        "archive-too-many-entries" => "Wardrobe_FailedTooManyEntriesFormat",
        "archive-io-error" => "Wardrobe_FailedIoError",
        "archive-corrupt" => "Wardrobe_FailedCorrupt",
        "archive-in-use" => "Wardrobe_FailedInUse",
        "archive-truncated" => "Wardrobe_FailedTruncated",
        "archive-unsupported" when FormatName(format) is not null => "Wardrobe_FailedUnsupportedFormat",
        "archive-unsupported" => "Wardrobe_FailedUnsupported",
        _ => "Wardrobe_StatusFailed",
    };

    /// <summary>The localized failure phrase for <paramref name="failureCode"/>.</summary>
    public static string Text(ILocalizedStrings strings, string? failureCode, string? format = null)
    {
        // Key runs for every code, but only the limit and unsupported-format keys receive
        // arguments. The rest are plain strings.
        ArgumentNullException.ThrowIfNull(strings);
        var key = Key(failureCode, format);
        // The arms here must stay in step with Key. A code that gets a "Format" key in Key but no
        // argument here would show an unfilled placeholder.
        return failureCode switch
        {
            "archive-too-large" => strings.Format(key, 20L),
            "archive-too-many-entries" => strings.Format(key, 100000),
            "archive-unsupported" when FormatName(format) is { } formatName => strings.Format(key, formatName),
            _ => strings[key],
        };
    }

    /// <summary>
    /// The grid-card status for an import: the failure text for a failed one, the in-use note for
    /// one waiting on an archive that is still open elsewhere, otherwise no status.
    /// </summary>
    public static string? StatusText(ILocalizedStrings strings, ImportItem item)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(item);
        // An in-use archive only gets a status while it is waiting. A failed import with the same
        // reason takes the Failed arm and its failure text.
        return item.Status switch
        {
            ImportStatus.Failed => Text(strings, item.FailureReason, item.FailureFormat),
            ImportStatus.Downloaded when item.FailureReason == "archive-in-use"
                => strings["Wardrobe_StatusWaitingInUse"],
            _ => null,
        };
    }

    /// <summary>
    /// Only these three engine IDs have a display name. Any other format, or null, falls back to
    /// the generic unsupported key with no name slot.
    /// </summary>
    private static string? FormatName(string? format) => format switch
    {
        "zip" => "ZIP",
        "7z" => "7z",
        "rar" => "RAR",
        _ => null,
    };
}
