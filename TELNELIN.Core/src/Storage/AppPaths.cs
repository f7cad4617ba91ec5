/*
 * Maps the product's storage layout under a single root folder, handing out file and directory
 * paths below it. The constructor creates the root, and every directory property creates its
 * folder each time it is read. The file properties (the database and settings) only build paths
 * and create nothing. ForThisRun is the entry point that picks the root for the running process.
 */
namespace TELNELIN.Core.Storage;

public sealed class AppPaths
{
    /// <summary>
    /// With no arguments, the root is DefaultRoot, a TELNELIN folder inside the user's local
    /// application data folder.
    /// </summary>
    public AppPaths() : this(DefaultRoot) { }

    public static string DefaultRoot => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "TELNELIN");

    public static AppPaths ForThisRun()
    {
        // Passes the process environment reader to RootForThisRun, which as shown resolves to
        // DefaultRoot.
        return new AppPaths(RootForThisRun(Environment.GetEnvironmentVariable));
    }

    internal static string RootForThisRun(Func<string, string?> environment)
    {
        return DefaultRoot;
    }

    /// <summary>
    /// The root is created up front, so DatabaseFile and SettingsFile always point into an existing
    /// folder even though those properties create nothing themselves.
    /// </summary>
    public AppPaths(string root)
	    {
	        Root = root;
	        Directory.CreateDirectory(Root);
	    }

	    public string Root { get; }

    /// <summary>
    /// True when <see cref="Root"/> is the product's default root
    /// (path comparison ignoring case and a trailing separator).
    /// </summary>
    public bool IsDefaultRoot =>
        String.Equals(
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(Root)),
            Path.TrimEndingDirectorySeparator(Path.GetFullPath(DefaultRoot)),
            StringComparison.OrdinalIgnoreCase);

	    public string DatabaseFile => Path.Combine(Root, "telnelin.db");
	    public string SettingsFile => Path.Combine(Root, "settings.json");

	    public string LibraryDirectory => EnsureDir(Path.Combine(Root, "library"));
	    /// <summary>
	    /// SamplesDirectory reads LibraryDirectory first, so the library folder is ensured before
	    /// samples is created below it.
	    /// </summary>
	    public string SamplesDirectory => EnsureDir(Path.Combine(LibraryDirectory, "samples"));

	    public string ProjectsDirectory => EnsureDir(Path.Combine(Root, "projects"));
	    public string TextureLibraryDirectory => EnsureDir(Path.Combine(Root, "textures"));

	    public string CacheDirectory => EnsureDir(Path.Combine(Root, "cache"));
	    /// <summary>
	    /// Each cache subfolder is built from CacheDirectory, so reading any of them also ensures
	    /// the cache folder.
	    /// </summary>
	    public string DownloadCacheDirectory => EnsureDir(Path.Combine(CacheDirectory, "downloads"));
	    public string ExtractionDirectory => EnsureDir(Path.Combine(CacheDirectory, "extracted"));
	    public string ThumbnailCacheDirectory => EnsureDir(Path.Combine(CacheDirectory, "thumbnails"));
	    public string TextureThumbnailsDirectory => EnsureDir(Path.Combine(CacheDirectory, "texture-thumbnails"));
    public string NewsCacheDirectory => EnsureDir(Path.Combine(CacheDirectory, "news"));
    public string WebViewProfileDirectory => EnsureDir(Path.Combine(Root, "profile"));
    public string CheckoutWebViewProfileDirectory => EnsureDir(Path.Combine(Root, "profile-checkout"));

    public string SystemDirectory => EnsureDir(Path.Combine(Root, "system"));
    /// <summary>
    /// The logs, tools, telemetry and other internal folders all sit under SystemDirectory, and
    /// reading one ensures that folder first.
    /// </summary>
    public string LogsDirectory => EnsureDir(Path.Combine(SystemDirectory, "logs"));
    public string ToolsDirectory => EnsureDir(Path.Combine(SystemDirectory, "tools"));
    public string ProvisioningDirectory => EnsureDir(Path.Combine(SystemDirectory, "provisioning"));
    public string LaunchInboxDirectory => EnsureDir(Path.Combine(SystemDirectory, "launch-inbox"));
    public string UploadThumbnailsDirectory => EnsureDir(Path.Combine(SystemDirectory, "upload-thumbnails"));
    public string AvatarThumbnailsDirectory => EnsureDir(Path.Combine(SystemDirectory, "avatar-thumbnails"));
    public string TelemetryDirectory => EnsureDir(Path.Combine(SystemDirectory, "telemetry"));
    public string ReportsDirectory => EnsureDir(Path.Combine(SystemDirectory, "reports"));
    public string FingerprintsDirectory => EnsureDir(Path.Combine(SystemDirectory, "fingerprints"));
    public string LicensingDirectory => EnsureDir(Path.Combine(SystemDirectory, "licensing"));
    /// <summary>
    /// Where bytes that fail validation are preserved for the user to inspect, instead of
    /// being silently overwritten.
    /// </summary>
    public string QuarantineDirectory => EnsureDir(Path.Combine(SystemDirectory, "quarantine"));

    /// <summary>
    /// Runs on every property read: Directory.CreateDirectory also creates missing parents, does
    /// nothing when the folder exists, and throws on IO or permission errors, so reading a
    /// directory property can throw.
    /// </summary>
    private static string EnsureDir(string path)
    {
        Directory.CreateDirectory(path);
        return path;
    }
}
