using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Setup;

/// <summary>
///  Installs the bundled Unity bridge package into a project by direct file copy, not a
///  UPM resolve, staging the copy next to the target and swapping it into place.
/// </summary>
public sealed class BridgePackageInstaller(
    KnownGoodVersions versions,
    BridgeBundleOptions? bundle = null,
    SetupRetry? retry = null)
    : IBridgePackageInstaller
{
    public const string PackageName = "com.telnelin.unitybridge";

    private readonly BridgeBundleOptions _bundle = bundle ?? new BridgeBundleOptions();

    private readonly SetupRetry _retry = retry ?? new SetupRetry();

    /// <summary>Null when never installed.</summary>
    public string? InstalledVersion(string projectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        return ReadPackageVersion(Path.Combine(projectPath, "Packages", PackageName));
    }

    /// <summary>
    /// Any difference from the expected version, including none installed, triggers a reinstall, so
    /// a downgrade reinstalls too.
    /// </summary>
    public bool NeedsInstall(string projectPath)
    => !string.Equals(InstalledVersion(projectPath), versions.UnityBridge.Version, StringComparison.Ordinal);

    public void EnsureInstalled(string projectPath)
    {
        if (!NeedsInstall(projectPath))
        {
            return;
        }

        // Checked before touching the project, so a broken app install never removes a working
        // package.
        string? bundled = ReadPackageVersion(_bundle.Directory);
        if (bundled is null)
        {
            throw new SetupStepException(
                SetupStepReason.BridgeBundleMissing,
                "this TELNELIN installation is missing its bundled Unity bridge package (expected at " + _bundle.Directory + "). Reinstall the app.");
        }

        // Ordinal exact match; after install the project version equals the expected one, so
        // NeedsInstall turns false.
        if (!string.Equals(bundled, versions.UnityBridge.Version, StringComparison.Ordinal))
        {
            throw new SetupStepException(
                SetupStepReason.BridgeBundleMismatch,
                $"the bundled Unity bridge package is {bundled} but this app expects {versions.UnityBridge.Version}. The installation is corrupted; reinstall the app.");
        }

        // Stage + swap: Unity removes any registered package whose directory vanishes, so
        // a crash mid-copy must never leave the new version half-written in place.
        string target = Path.Combine(projectPath, "Packages", PackageName);
        // Staging sits beside the target on the same volume so the final Directory.Move is a
        // rename.
        string staging = target + ".tmp";
        // A staging directory left by an earlier failed run is cleared first, because CopyTree
        // fails on existing files.
        if (Directory.Exists(staging))
        {
            _retry.RetryWhileHeld("bridgeCopy", staging,
                () => Directory.Delete(staging, true));
        }

        try
        {
            CopyTree(_bundle.Directory, staging);
        }
        catch (Exception ex)
        {
            // Record the failing step, then clean the dead staging best-effort: a stale
            // `.tmp` that cannot be deleted would wedge every retry at its first step.
            SetupIoCause.Stamp(ex, "bridgeCopy");
            // Cleanup failure is swallowed so the original copy error is the one rethrown.
            TryDeleteDirectory(staging);
            throw;
        }

        // Remove-then-move is not atomic: a crash inside this window leaves the project
        // without a bridge package, and the next EnsureInstalled re-copies it from the
        // bundle — which is exactly what the install is for.
        if (Directory.Exists(target))
        {
            _retry.RetryWhileHeld("bridgeSwap", target, () =>
            {
                // Re-checked inside the retry, since an earlier attempt may already have removed
                // it.
                if (Directory.Exists(target))
                {
                    Directory.Delete(target, true);
                }
            });
        }

        // Move fails if the target exists, so it must follow the delete above.
        _retry.RetryWhileHeld("bridgeSwap", staging,
            () => Directory.Move(staging, target));
    }

    private static string? ReadPackageVersion(string packageDirectory)
    {
        string manifest = Path.Combine(packageDirectory, "package.json");
        if (!File.Exists(manifest))
        {
            return null;
        }

        try
        {
            JsonNode? document = JsonNode.Parse(File.ReadAllText(manifest));
            // A missing or non-string "version" gives null or an InvalidOperationException, both
            // read as not installed.
            return document?["version"]?.GetValue<string?>();
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            // A mangled manifest is treated like "not installed": it needs a clean
            // package either way.
            return null;
        }
    }

    private static void CopyTree(string source, string target)
    {
        Directory.CreateDirectory(target);
        // Directories are created first so empty folders are also reproduced.
        foreach (string dir in Directory.EnumerateDirectories(source, "*", SearchOption.AllDirectories))
        {
            Directory.CreateDirectory(Path.Combine(target, Path.GetRelativePath(source, dir)));
        }

        string manifest = Path.Combine(source, "package.json");
        foreach (string file in Directory.EnumerateFiles(source, "*", SearchOption.AllDirectories))
        {
            if (!string.Equals(file, manifest, StringComparison.OrdinalIgnoreCase))
            {
                // File.Copy without overwrite fails on any existing file, which is why staging is
                // emptied beforehand.
                File.Copy(file, Path.Combine(target, Path.GetRelativePath(source, file)));
            }
        }

        // Manifest last: a target carrying the new version number is always complete.
        if (File.Exists(manifest))
        {
            // Absent manifest leaves the copy without one, so ReadPackageVersion will keep
            // reporting it as not installed.
            File.Copy(manifest, Path.Combine(target, "package.json"));
        }
    }

    private static void TryDeleteDirectory(string path)
    {
        try
        {
            Directory.Delete(path, true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Next EnsureInstalled's restore pass removes whatever this leaves behind.
        }
    }
}
