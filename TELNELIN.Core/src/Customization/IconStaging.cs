using System.Security.Cryptography;
using System.Text;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Menu and socket icons: the chosen image files are copied into the project under
/// <see cref="IconFolder"/>, keyed by their source path so the same file always lands at the same
/// asset, and the AssetDatabase is then asked to pick the new ones up.
/// </summary>
public static class IconStaging
{
    /// <summary>Where staged icons live in the project.</summary>
    public const string IconFolder = "Assets/TELNELIN/Icons";

    private static readonly TimeSpan ProbeInterval = TimeSpan.FromMilliseconds(500);

    /// <summary>
    /// Copies every named icon into the project. Returns each owner's asset path, the names whose
    /// source file is gone (skipped, not failed), and whether any file was newly written, which is
    /// what makes an import necessary. Without a project nothing is staged.
    /// </summary>
    public static (Dictionary<Guid, string> Paths, List<string> Skipped, bool Staged) Prepare(
        string? unityProjectPath, IEnumerable<(Guid Id, string? IconSourcePath, string Name)> icons)
    {
        ArgumentNullException.ThrowIfNull(icons);
        var paths = new Dictionary<Guid, string>();
        var skipped = new List<string>();
        var staged = false;
        if (string.IsNullOrEmpty(unityProjectPath))
        {
            return (paths, skipped, staged);
        }

        foreach (var (id, source, name) in icons)
        {
            if (string.IsNullOrEmpty(source))
            {
                continue;
            }

            if (!File.Exists(source))
            {
                skipped.Add(name);
                continue;
            }

            var assetPath = $"{IconFolder}/{Key(source)}{Path.GetExtension(source).ToLowerInvariant()}";
            var absolute = Path.Combine(unityProjectPath, assetPath.Replace('/', Path.DirectorySeparatorChar));
            // A file already staged with the same bytes is left alone, so an unchanged icon costs
            // no import.
            if (!File.Exists(absolute) || !SameBytes(source, absolute))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(absolute)!);
                File.Copy(source, absolute, overwrite: true);
                staged = true;
            }

            paths[id] = assetPath;
        }

        return (paths, skipped, staged);
    }

    /// <summary>
    /// Refreshes the AssetDatabase and waits until every staged icon is visible. Returns the first
    /// icon still missing at <paramref name="deadline"/>, or null when all showed up. A bridge that
    /// is briefly away during the refresh counts as "not visible yet".
    /// </summary>
    public static async Task<string?> ImportAsync(IUnityBridgeClient bridge, TimeProvider time, DateTimeOffset deadline,
        IEnumerable<string> assetPaths, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(bridge);
        ArgumentNullException.ThrowIfNull(time);
        var pending = assetPaths.Distinct(StringComparer.Ordinal).ToList();
        if (pending.Count == 0)
        {
            return null;
        }

        await bridge.RefreshAssetsAsync(cancellationToken).ConfigureAwait(false);
        while (true)
        {
            var visible = new List<string>();
            foreach (var path in pending)
            {
                if (await ExistsAsync(bridge, path, cancellationToken).ConfigureAwait(false))
                {
                    visible.Add(path);
                }
            }

            pending.RemoveAll(visible.Contains);
            if (pending.Count == 0)
            {
                return null;
            }

            if (time.GetUtcNow() >= deadline)
            {
                return pending[0];
            }

            await Task.Delay(ProbeInterval, time, cancellationToken).ConfigureAwait(false);
        }
    }

    private static async Task<bool> ExistsAsync(IUnityBridgeClient bridge, string assetPath, CancellationToken cancellationToken)
    {
        try
        {
            return await bridge.AssetExistsAsync(assetPath, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException exception) when (
            exception.Code is BridgeErrorCode.BridgeUnreachable
                or BridgeErrorCode.BridgeNotResponding
                or BridgeErrorCode.Reloading)
        {
            return false;
        }
    }

    private static string Key(string source) =>
        Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFullPath(source))))[..16];

    private static bool SameBytes(string a, string b)
    {
        var left = new FileInfo(a);
        var right = new FileInfo(b);
        return left.Length == right.Length && File.ReadAllBytes(a).AsSpan().SequenceEqual(File.ReadAllBytes(b));
    }
}
