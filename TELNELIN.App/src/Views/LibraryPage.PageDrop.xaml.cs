/*
 * Handles a drag-and-drop onto the library page by sending the dropped files' paths to the import
 * routing.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;

namespace TELNELIN.App.Views;

public sealed partial class LibraryPage : Page, ITitleBarHost
{
    private async void Page_Drop(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.StorageItems)) return;
        var dropped = await e.DataView.GetStorageItemsAsync();
        // OfType keeps only StorageFile items, so dropped folders are skipped.
        await RouteImportsAsync(dropped.OfType<StorageFile>().Select(f => f.Path));
    }
}
