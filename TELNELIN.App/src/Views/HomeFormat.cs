/*
 * Builds visuals for recent-project cards: capture images read from disk and cached per path by
 * last-write time, plus a diagonal gradient for each project. The gradient's hue comes from the
 * project Guid's bytes, so a project always gets the same colours, and both stops are converted
 * from HSL to RGB.
 */
using TELNELIN.App.Services;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.UI;

namespace TELNELIN.App.Views;

/// <summary>
/// Presentation helpers for <see cref="HomePage"/>'s recent-projects cards.
/// </summary>
internal static class HomeFormat
{
    // Keyed by path; an entry is reused only while the file's last write time is unchanged.
    private static readonly Dictionary<string, (DateTime Stamp, BitmapImage Image)> CaptureCache = new();

    public static async Task<BitmapImage?> LoadCaptureAsync(string? path)
    {
        if (string.IsNullOrEmpty(path) || !File.Exists(path))
        {
            return null;
        }

        try
        {
            var stamp = File.GetLastWriteTimeUtc(path);
            // A cached image is reused only while the file's UTC write time still matches, and any
            // change forces a reload.
            if (CaptureCache.TryGetValue(path, out var cached) && cached.Stamp == stamp)
            {
                return cached.Image;
            }

            var image = await CaptureBitmap.LoadAsync(path);
            if (image is null)
            {
                // A failed load drops any stale entry, so a later call tries again.
                CaptureCache.Remove(path);
                return null;
            }

            CaptureCache[path] = (stamp, image);
            return image;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    public static Brush ThumbBrush(Guid projectId)
    {
        var hue = StableHue(projectId);
        return new LinearGradientBrush
        {
            StartPoint = new Point(0, 0),
            EndPoint = new Point(1, 1),
            GradientStops =
            {
                new GradientStop { Color = FromHsl(hue, 0.55, 0.55), Offset = 0 },
                new GradientStop { Color = FromHsl(hue + 24, 0.50, 0.30), Offset = 1 },
            },
        };
    }

    private static double StableHue(Guid id)
    {
        var bytes = id.ToByteArray();
        var hash = 0;
        foreach (var b in bytes)
        {
            // Taking the modulus at each step keeps hash in 0..359, so it cannot overflow; for
            // example, bytes 1 then 2 give 1, then 31+2=33.
            hash = (hash * 31 + b) % 360;
        }

        return hash;
    }

    private static Color FromHsl(double hue, double saturation, double lightness)
    {
        // Wraps any hue into 0..360, so hue + 24 for a hue of 350 becomes 14.
        hue = ((hue % 360) + 360) % 360;
        var c = (1 - Math.Abs(2 * lightness - 1)) * saturation;
        var x = c * (1 - Math.Abs((hue / 60) % 2 - 1));
        var m = lightness - c / 2;
        // Example: hue 0, saturation 0.55 and lightness 0.55 give c 0.495, x 0 and m 0.3025, so
        // red is 203 and green and blue are 77.
        var (r1, g1, b1) = hue switch
        {
            < 60 => (c, x, 0.0),
            < 120 => (x, c, 0.0),
            < 180 => (0.0, c, x),
            < 240 => (0.0, x, c),
            < 300 => (x, 0.0, c),
            _ => (c, 0.0, x),
        };
        return Color.FromArgb(255, (byte)Math.Round((r1 + m) * 255), (byte)Math.Round((g1 + m) * 255), (byte)Math.Round((b1 + m) * 255));
    }
}
