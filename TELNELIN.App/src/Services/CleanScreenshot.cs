using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Runtime.InteropServices;

namespace TELNELIN.App.Services;

/// <summary>
/// Saves the app window as a PNG in the Pictures folder (Pictures\TELNELIN): the window's own
/// content as it draws it, with nothing that lies over it on the desktop.
/// </summary>
internal static class CleanScreenshot
{
    private const uint PwRenderFullContent = 0x2;

    /// <summary>Saves the window and returns the file's path.</summary>
    public static Task<string> SaveAsync(nint hwnd) => Task.Run(() =>
    {
        if (!GetClientRect(hwnd, out var rect) || rect.Right <= rect.Left || rect.Bottom <= rect.Top)
            throw new InvalidOperationException("The window has no area to capture.");
        using var bitmap = new Bitmap(rect.Right - rect.Left, rect.Bottom - rect.Top, PixelFormat.Format32bppArgb);
        using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
        {
            var hdc = graphics.GetHdc();
            try
            {
                if (!PrintWindow(hwnd, hdc, PwRenderFullContent))
                    throw new InvalidOperationException("The window could not be drawn for the screenshot.");
            }
            finally
            {
                graphics.ReleaseHdc(hdc);
            }
        }
        var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "TELNELIN");
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder,
            "TELNELIN " + DateTime.Now.ToString("yyyy-MM-dd HH-mm-ss", CultureInfo.InvariantCulture) + ".png");
        bitmap.Save(path, ImageFormat.Png);
        return path;
    });

    [StructLayout(LayoutKind.Sequential)]
    private struct Rect
    {
        public int Left, Top, Right, Bottom;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetClientRect(nint hwnd, out Rect rect);

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool PrintWindow(nint hwnd, nint hdc, uint flags);
}
