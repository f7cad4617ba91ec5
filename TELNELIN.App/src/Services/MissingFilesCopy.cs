using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Upload;

namespace TELNELIN.App.Services;

/// <summary>
/// The words around a MissingFilesPlace: which line explains a missing files refusal, which item on the
/// avatar it points at, and what the Upload page shows for it.
/// </summary>
internal static class MissingFilesCopy
{
    /// <summary>Key prefix for the Test menu's lines.</summary>
    public const string TryIt = "Preview_ErrorTestMissing";

    /// <summary>Key prefix for the Upload page's lines.</summary>
    public const string Upload = "Upload_ErrMissing";

    /// <summary>Null = no missing files refusal at hand, or a place with no words. <paramref name="strings"/> null throws.</summary>
    public static string? For(BuildRefusal? refusal, string frame, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(strings);
        // Only a furyMissingFiles refusal that carries a place has words; any other cause gives
        // null.
        if (refusal is not { Cause: "furyMissingFiles", Place: { } place }) return null;
        string? message;
        switch (place.Where)
        {
            // Held back needs both the item and its kept folder, otherwise it falls through to the
            // default and gives null.
            case "heldBack" when place is { Item: { } item, KeptFolder: { } kept }:
                message = strings.Format(frame + "HeldBackFormat", kept, item.Name);
                break;
            // Wearable items come before the plain item line, so the more specific wording wins.
            case "otherItem" when place.Item is { Wearable: true } item:
                message = strings.Format(frame + "FromItemWearFormat", item.Name);
                break;
            case "otherItem" when place.Item is { } item:
                message = strings.Format(frame + "FromItemFormat", item.Name);
                break;
            // Every missing file is in no library and no item at all: the generic line.
            case "notInLibrary" when place.AssetFiles == refusal.MissingFiles.Count:
                message = strings[frame + "NotInLibrary"];
                break;
            default:
                message = null;
                break;
        }
        return message;
    }

    /// <summary>The wearable item a test's missing files refusal points at, else null.</summary>
    public static MissingFileItem? WardrobeItem(Exception exception) =>
        exception is AvatarTestException
        {
            Error: AvatarTestError.MissingFiles,
            Refusal: { Cause: "furyMissingFiles", Place: { Where: "otherItem", Item: { Wearable: true } item } },
        }
            ? item
            : null;

    /// <summary>The library name of the item's asset, or null when the library does not hold it.</summary>
    public static string? WardrobeSearchFor(MissingFileItem item, IEnumerable<(Guid Id, string Name)> library)
    {
        ArgumentNullException.ThrowIfNull(item);
        ArgumentNullException.ThrowIfNull(library);
        // When several rows share the id, the first one in library order wins, and no match gives
        // null.
        return library.Where(row => row.Id == item.AssetId).Select(row => row.Name).FirstOrDefault();
    }

    /// <summary>The Upload page's words for an upload refused over missing files, else null.</summary>
    public static string? UploadRecovery(AvatarUploadException e, ILocalizedStrings strings)
    {
        if (e.Error != AvatarUploadError.MissingFiles) return null;
        // The Upload prefix picks the Upload page's keys from the same place rules the Test menu
        // uses.
        return For(e.Refusal, Upload, strings);
    }
}
