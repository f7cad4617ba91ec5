using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;

namespace TELNELIN.Core.Storage;

/// <summary>
/// Small PNG thumbnails of texture files, cached in <see cref="AppPaths.TextureThumbnailsDirectory"/>
/// under a key of the file's path, its last write time and the size asked for. A texture inside a
/// project is read from the project's folder, or asked of the editor when the file cannot be
/// decoded here. Decoding uses GDI+, so off Windows only the editor's previews are had.
/// </summary>
public sealed class TextureThumbnailService(AppPaths paths, IAvatarProjectRepository projects, IUnityBridgeClient bridge)
{
    /// <summary>A thumbnail of the image file at most <paramref name="size"/> pixels on its longer
    /// edge; null when the file cannot be decoded.</summary>
    public Task<string?> GetFileThumbnailAsync(string file, int size) => Task.Run(() =>
    {
        if (!OperatingSystem.IsWindows() || !File.Exists(file))
        {
            return null;
        }

        var target = CacheFile(file + "|" + File.GetLastWriteTimeUtc(file).Ticks, size);
        return File.Exists(target) ? target : Render(file, size, target);
    });

    /// <summary>A thumbnail of the texture at <paramref name="assetPath"/> in the project's Unity
    /// project; null when the project is gone or no picture can be had.</summary>
    public async Task<string?> GetThumbnailAsync(Guid projectId, string assetPath, int size)
    {
        if (projects.Find(projectId)?.UnityProjectPath is not { Length: > 0 } projectPath)
        {
            return null;
        }

        if (await GetFileThumbnailAsync(Path.Combine(projectPath, assetPath), size).ConfigureAwait(false) is { } local)
        {
            return local;
        }

        try
        {
            if (await bridge.GetAssetPreviewAsync(assetPath, size).ConfigureAwait(false) is not { Png.Length: > 0 } preview)
            {
                return null;
            }

            var target = CacheFile(projectId.ToString("N") + "|" + assetPath, size);
            await File.WriteAllBytesAsync(target, preview.Png).ConfigureAwait(false);
            return target;
        }
        catch (BridgeException)
        {
            return null;
        }
    }

    private string CacheFile(string key, int size)
    {
        var hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(key + "|" + size)));
        return Path.Combine(paths.TextureThumbnailsDirectory, hash[..32] + ".png");
    }

    [SupportedOSPlatform("windows")]
    private static string? Render(string file, int size, string target)
    {
        try
        {
            using var source = FallbackImageDecoder.Supports(Path.GetExtension(file).ToLowerInvariant())
                ? FallbackImageDecoder.TryDecode(file)
                : new Bitmap(file);
            if (source is null)
            {
                return null;
            }

            var scale = Math.Min(1.0, size / (double)Math.Max(source.Width, source.Height));
            using var thumbnail = new Bitmap(source, Math.Max(1, (int)(source.Width * scale)), Math.Max(1, (int)(source.Height * scale)));
            ImageEncoders.EnsureReady();
            thumbnail.Save(target, ImageFormat.Png);
            return target;
        }
        catch (Exception error) when (error is ArgumentException or IOException or ExternalException or OutOfMemoryException)
        {
            return null;
        }
    }
}
