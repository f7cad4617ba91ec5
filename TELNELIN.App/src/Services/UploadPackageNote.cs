using TELNELIN.Core.Import;
using TELNELIN.Core.Upload;

namespace TELNELIN.App.Services;

/// <summary>
/// The up-front note that a build will need packages TELNELIN cannot fetch itself, for the consent page to show
/// while the person is still reading.
/// </summary>
internal static class UploadPackageNote
{
    /// <param name="shown">
    /// The plan behind the snapshot on screen, or <see langword="null"/> while the read is still
    /// running or has failed.
    /// </param>
    /// <param name="detailsOnly">
    /// Whether the attempt is details-only; no note is shown then.
    /// </param>
    public static string? For(UploadPlan? shown, bool detailsOnly, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(strings);
        // A missing plan, a details-only attempt or an empty list all give no note, so the page
        // shows nothing while the read is pending or after it has failed.
        if (detailsOnly || shown?.PackagesTelnelinCannotFetch is not { Count: > 0 } missing)
        {
            return null;
        }
        // Only public package ids are named; otherwise the packages are counted instead.
        if (missing.All(PublicPackageIds.IsPublic))
        {
            return missing.Count == 1
                ? strings.Format("Upload_PackageNotFetchedFormat", missing[0])
                : strings.Format("Upload_PackagesNotFetchedFormat", string.Join(", ", missing));
        }
        return missing.Count == 1
            ? strings["Upload_PackageNotFetchedUnnamed"]
            : strings.Format("Upload_PackagesNotFetchedCountFormat", missing.Count);
    }
}
