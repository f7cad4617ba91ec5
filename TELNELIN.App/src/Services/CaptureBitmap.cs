using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Storage;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Storage.Streams;
namespace TELNELIN.App.Services;
/// <summary>
/// Loads capture image files into bitmaps without taking their handles. A direct
/// BitmapImage(Uri) path keeps the file open, blocking later Rename/Remove and
/// Library-folder moves with sharing violations.
/// </summary>
internal static class CaptureBitmap
{
    /// <summary>
    /// Loads the image at <paramref name="path"/> into a bitmap.
    /// </summary>
    public static Task<BitmapImage> LoadAsync(string path)
        => CaptureFile.LoadAsync(path, DecodeAsync);
    /// <summary>
    /// Decoding from a stream means the bitmap holds no file handle; the stream's lifetime stays
    /// with CaptureFile.
    /// </summary>
    static async Task<BitmapImage> DecodeAsync(Stream stream, CancellationToken cancellationToken)
    {
        var bitmap = new BitmapImage();
        await bitmap.SetSourceAsync(stream.AsRandomAccessStream()).AsTask(cancellationToken);
        return bitmap;
    }
}
