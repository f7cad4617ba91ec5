using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using LiteDB;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The identity of a project build: the Unity project outside Assets/, what Unity will
/// be asked to compile into it, which packages it wants, and a sentinel over the built
/// Assets/ file set. An edit that changes any of these is one the upload has to rebuild for.
/// </summary>
public static class UploadBuildFingerprint
{
    /// <summary>
    /// v3 is v2 plus an assets sentinel: the built Assets/ file set, each file's
    /// relative path, length and write time.
    /// </summary>
    public const string Format = "v3";

    /// <summary>
    /// The fingerprint, or null when the project cannot have one (no Unity project path,
    /// no bridge version, or an input that cannot be read right now).
    /// </summary>
    public static string? Of(AvatarProject project, string bridgeVersion)
        => Of(project, bridgeVersion, out _);

    /// <summary>
    /// When the stamped assets sentinel differs from the current one but the manifest shows
    /// that only rewrites of the same content happened, the stamped sentinel is kept.
    /// rewrittenAsIs is how many files were found rewritten that way.
    /// </summary>
    internal static string? Of(AvatarProject project, string bridgeVersion, out int rewrittenAsIs)
    {
        rewrittenAsIs = 0;
        // Read returns null for any unreadable input, so a locked file yields no fingerprint
        // rather than a stale one that could match.
        if (Read(project, bridgeVersion) is not var (root, build, files)) return null;
        var bridge = SentinelOf(files);
        // The stamped sentinel is kept only when the stored fingerprint parses under the current
        // Format, has an assets part that differs from the current one, and the manifest confirms
        // that only same-content rewrites happened. Otherwise the freshly computed sentinel
        // stands.
        if (project.UploadBuildFingerprint is { } pinned
            && Parts(pinned) is { } parts
            && parts.TryGetValue("assets", out var stamped) && stamped != bridge
            && UploadAssetsManifest.OnlyRewrittenAsIs(root, stamped, files,
                                                      out var rewritten)) // the default byte budget
        {
            rewrittenAsIs = rewritten;
            bridge = stamped;
        }
        // The assets part goes last and is joined the same way as in Stamp, so Parts can split it
        // back out and Differences can name it as "assets".
        return build + "|assets:" + bridge;
    }

    /// <summary>
    /// Writes the assets manifest for the current file set, and returns the same build
    /// value Of returns for it — null exactly when Of would be null.
    /// </summary>
    internal static string? Stamp(AvatarProject project, string bridgeVersion,
        out UploadAssetsManifest.StampStats? stats,
        long hashBudgetBytes = 268_435_456)
    {
        stats = null;
        // This uses the same Read as Of, so Stamp returns null in exactly the cases where Of does,
        // and writes no manifest when it does.
        if (Read(project, bridgeVersion) is not var (root, build, files)) return null;
        var sentinel = SentinelOf(files);
        // The manifest is written against the sentinel being returned, so a later Of can compare
        // its stamped value with that manifest.
        stats = UploadAssetsManifest.Write(root, sentinel, files, hashBudgetBytes);
        return build + "|assets:" + sentinel;
    }

    private static (string Root, string Build, IReadOnlyList<AssetFile> Files)? Read(
        AvatarProject project, string bridgeVersion)
    {
        ArgumentNullException.ThrowIfNull(project);
        var unityProjectPath = project.UnityProjectPath;
        if (unityProjectPath is null || unityProjectPath.Length == 0
            || string.IsNullOrEmpty(bridgeVersion)) return null;
        // The scene is required: without a readable scene there is no fingerprint. A missing scene
        // also lands here, because HashFile fails to open it.
        var scene = HashFile(Path.Combine(unityProjectPath, "Assets/TELNELIN.unity"));
        if (scene is null) return null;

        var packages = new StringBuilder();
        foreach (var relative in ProjectFiles)
        {
            var path = Path.Combine(unityProjectPath, relative);
            // A missing project file contributes "-;", so its absence still counts and shifts the
            // packages hash. A file that exists but cannot be read aborts the whole fingerprint
            // instead.
            if (!File.Exists(path)) { packages.Append("-;"); continue; }
            var hash = HashFile(path);
            if (hash is null) return null;
            packages.Append(hash).Append(';');
        }
        // Each managed package by name, with the hash of its package.json.
        foreach (var name in VpmManaged(unityProjectPath).Order(StringComparer.OrdinalIgnoreCase))
        {
            var manifest = Path.Combine(unityProjectPath, "Packages", name, "package.json");
            var hash = File.Exists(manifest) ? HashFile(manifest) : "-";
            if (hash is null) return null;
            packages.Append(name).Append(':').Append(hash).Append(';');
        }

        // Metadata only, no content reads. null = could not be enumerated.
        var files = AssetFiles(unityProjectPath);
        if (files is null) return null;

        // The order of these parts fixes the part order, and Format must stay first because Parts
        // rejects any string whose first item is not Format.
        var build = new[]
        {
            Format,
            "tools:" + Hash(Tools(bridgeVersion)),
            "recipe:" + Recipe(project),
            "scene:" + scene,
            "packages:" + Hash(packages.ToString()),
        };
        return (unityProjectPath, string.Join('|', build), files);
    }

    /// <summary>
    /// The assets sentinel alone; null when the built Assets/ file set cannot be enumerated.
    /// </summary>
    internal static string? AssetsSentinel(string root)
        => AssetFiles(root) is { } files ? SentinelOf(files) : null;

    /// <summary>One built Assets/ file: its relative path, its size and write time, and its
    /// full path.</summary>
    internal readonly record struct AssetFile(
        string Path, long Length, long Ticks, string FullPath);

    /// <summary>
    /// The built Assets/ file set under <paramref name="root"/>: Assets/ itself
    /// plus the Packages/ folders that are neither transient nor managed, without the
    /// scene. null = could not be enumerated.
    /// </summary>
    internal static IReadOnlyList<AssetFile>? AssetFiles(string root)
    {
        var rootFull = Path.GetFullPath(root);
        var scene = Path.GetFullPath(Path.Combine(root, "Assets/TELNELIN.unity"));
        var collected = new List<AssetFile>();
        try
        {
            var folders = new List<string>();
            var assets = Path.Combine(rootFull, "Assets");
            if (Directory.Exists(assets)) folders.Add(assets);
            var packages = Path.Combine(rootFull, "Packages");
            if (Directory.Exists(packages))
            {
                // Managed packages are covered by their package.json in Read.
                var managed = VpmManaged(root);
                // A folder is dropped if it is transient or vpm-managed. Both comparisons ignore
                // case, matching VpmManaged's set comparer.
                folders.AddRange(Directory.EnumerateDirectories(packages)
                    .Where(folder => !TransientPackages.Contains(
                               Path.GetFileName(folder), StringComparer.OrdinalIgnoreCase)
                           && !managed.Contains(Path.GetFileName(folder))));
            }
            foreach (var folder in folders)
            {
                // The listing reads metadata only (length and write time). An IO or permission
                // failure anywhere makes the whole set null, never a partial list.
                foreach (var file in new DirectoryInfo(folder).EnumerateFiles("*", SearchOption.AllDirectories))
                {
                    // The scene is hashed as its own part.
                    if (string.Equals(file.FullName, scene, StringComparison.OrdinalIgnoreCase)) continue;
                    collected.Add(new AssetFile(
                        Path.GetRelativePath(rootFull, file.FullName).Replace('\\', '/'),
                        file.Length, file.LastWriteTimeUtc.Ticks, file.FullName));
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
        return collected;
    }

    private static string SentinelOf(IReadOnlyList<AssetFile> files)
    {
        // Formatting uses the invariant culture so the numbers read the same under any locale. The
        // ordinal sort makes the sentinel independent of enumeration order. For example,
        // "Assets/a.png|1024|638000000000000000" is one line of the hashed text.
        var parts = files
            .Select(file => string.Create(System.Globalization.CultureInfo.InvariantCulture,
                $"{file.Path}|{file.Length}|{file.Ticks}"))
            .ToList();
        parts.Sort(StringComparer.Ordinal);
        return Hash(string.Join('\n', parts));
    }

    /// <summary>
    /// Names of the parts of <paramref name="current"/> that <paramref name="stamped"/> lacks
    /// or has differently. "format" alone when either cannot be read or their part counts differ.
    /// </summary>
    public static IReadOnlyList<string> Differences(string stamped, string current)
    {
        ArgumentNullException.ThrowIfNull(stamped);
        ArgumentNullException.ThrowIfNull(current);
        // Differing part counts are reported as "format" alone rather than as individual names,
        // because a part missing from the current fingerprint would otherwise go unreported.
        return Parts(stamped) is not { } before || Parts(current) is not { } now || before.Count != now.Count
            ? ["format"]
            : now.Where(part => !before.TryGetValue(part.Key, out var old) || old != part.Value)
                 .Select(part => part.Key).ToList();
    }

    private static Dictionary<string, string>? Parts(string fingerprint)
    {
        var items = fingerprint.Split('|');
        // A fingerprint of another format version is unreadable here, so comparing across versions
        // always reports "format".
        if (items.Length < 2 || items[0] != Format) return null;
        var parts = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var item in items.Skip(1))
        {
            var separator = item.IndexOf(':', StringComparison.Ordinal);
            // An item with no key before its ':' invalidates the whole fingerprint. Values may
            // themselves contain ':', since only the first one splits.
            if (separator <= 0) return null;
            // When a key repeats, the last occurrence wins.
            parts[item[..separator]] = item[(separator + 1)..];
        }
        return parts;
    }

    /// <summary>
    /// The tool context: this assembly's informational version and module identity,
    /// plus the bridge version.
    /// </summary>
    private static string Tools(string bridgeVersion)
    {
        var assembly = typeof(UploadBuildFingerprint).Assembly;
        var semanticVersion = assembly.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()
                                      ?.InformationalVersion
                              ?? assembly.GetName().Version?.ToString()
                              ?? "?";
        // The module version id changes with each build of this assembly, so a rebuilt tool
        // invalidates fingerprints even when the version string stays the same.
        var code = assembly.ManifestModule.ModuleVersionId.ToString("N");
        return $"{semanticVersion};{code};{bridgeVersion}";
    }

    /// <summary>
    /// Project fields that do not affect the build and stay out of the recipe hash.
    /// </summary>
    public static readonly IReadOnlySet<string> NotBuilt = new HashSet<string>(StringComparer.Ordinal)
    {
        nameof(AvatarProject.UploadName),
        nameof(AvatarProject.UploadDescription),
        nameof(AvatarProject.UploadVisibility),
        nameof(AvatarProject.UploadThumbnailPath),
        nameof(AvatarProject.LastUploadedAt),
        nameof(AvatarProject.UpdatedAt),
        nameof(AvatarProject.LastOpenedAt),
        nameof(AvatarProject.LastUsedAt),
        nameof(AvatarProject.UploadBuildFingerprint),
    };

    /// <summary>
    /// Files of the Unity project outside Assets/ that affect the build.
    /// </summary>
    internal static readonly string[] ProjectFiles =
    [
        "Packages/manifest.json",
        "Packages/packages-lock.json",
        "Packages/vpm-manifest.json",
        "ProjectSettings/ProjectVersion.txt",
        "ProjectSettings/lilToonSetting.json",
        "ProjectSettings/AvatarOptimizerSettings.asset",
    ];

    /// <summary>
    /// Packages/ folders that are temporary and stay out of the built file set.
    /// </summary>
    internal static readonly string[] TransientPackages =
    [
        "com.vrcfury.temp",
    ];

    /// <summary>
    /// Packages/&lt;folder&gt; names that are managed: every key of vpm-manifest.json's "locked"
    /// and "dependencies" objects (empty when the file is missing or unreadable).
    /// </summary>
    internal static IReadOnlySet<string> VpmManaged(string root)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var manifest = Path.Combine(root, "Packages", "vpm-manifest.json");
        try
        {
            if (!File.Exists(manifest)) return names;
            using var document = JsonDocument.Parse(File.ReadAllText(manifest));
            foreach (var section in new[] { "locked", "dependencies" })
            {
                if (document.RootElement.ValueKind == JsonValueKind.Object
                    && document.RootElement.TryGetProperty(section, out var object_)
                    && object_.ValueKind == JsonValueKind.Object)
                {
                    foreach (var package in object_.EnumerateObject()) names.Add(package.Name);
                }
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            // Unreadable now: treated as no managed packages.
            names.Clear();
        }
        return names;
    }

    /// <summary>
    /// Hash of a copy of the project's stored document without the NotBuilt fields,
    /// with every document's fields sorted by name.
    /// </summary>
    internal static string Recipe(AvatarProject project)
    {
        // The serialize-then-deserialize round trip gives a separate document, so removing fields
        // leaves the mapped project untouched.
        var document = BsonSerializer.Deserialize(BsonSerializer.Serialize(TelnelinDatabase.Mapper.ToDocument(project)));
        foreach (var field in NotBuilt) document.Remove(field);
        // Keys are sorted at every nesting level, so field order in storage does not change the
        // recipe hash. Array order is kept.
        return Hash(LiteDB.JsonSerializer.Serialize(Canonical(document)));
    }

    private static BsonValue Canonical(BsonValue value) => value switch
    {
        BsonDocument document => Sorted(document),
        BsonArray array => new BsonArray(array.Select(Canonical)),
        _ => value,
    };

    private static BsonDocument Sorted(BsonDocument document)
    {
        var result = new BsonDocument();
        foreach (var key in document.Keys.Order(StringComparer.Ordinal))
            result[key] = Canonical(document[key]);
        return result;
    }

    /// <summary>
    /// null when one of the build's inputs exists but cannot be read right now (locked):
    /// the fingerprint must not be compared — and must not become a positive answer.
    /// </summary>
    private static string? HashFile(string path)
    {
        try
        {
            // The share flags allow other processes to keep writing or deleting the file. A lock
            // that still blocks opening turns into null.
            using var stream = new FileStream(path, FileMode.Open, FileAccess.Read,
                                              FileShare.Read | FileShare.Write | FileShare.Delete);
            return Convert.ToHexString(SHA256.HashData(stream));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string Hash(string text)
        => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text)));
}

/// <summary>
/// Why an upload failed: the cause the uploader classified, or for older records the
/// one read from the stored transport error text.
/// </summary>
public static class UploadCause
{
    public const string ConnectionReset = "connectionReset";
    public const string Timeout = "timeout";
    public const string Dns = "dns";
    public const string Connection = "connection";
    public const string Http4xx = "http4xx";
    public const string Http5xx = "http5xx";
    public const string Unknown = "unknown";

    /// <summary>Every cause a wire record may carry.</summary>
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        ConnectionReset, Timeout, Dns, Connection, Http4xx, Http5xx, Unknown,
    };

    /// <summary>Severed mid-transfer: the send may or may not have committed.</summary>
    public static bool IsDropped(string? cause) => cause is ConnectionReset or Timeout;

    /// <summary>No route and no server: declared offline.</summary>
    public static bool IsUnreachable(string? cause) => cause is Dns or Connection;

    public static bool IsServer(string? cause) => cause is Http5xx;

    /// <summary>
    /// The status when it is a real HTTP status (100-599), otherwise null.
    /// </summary>
    public static int? Status(int? wireStatus) => wireStatus is >= 100 and <= 599 ? wireStatus : null;

    /// <summary>
    /// The wire cause when one is given (Unknown when it is not a known cause), otherwise
    /// the cause read from the detail text, or Unknown.
    /// </summary>
    public static string Classify(string? wireCause, string? detail)
    {
        // An unrecognised wire cause becomes Unknown rather than falling back to the detail text.
        // Detail is consulted only when no wire cause was given.
        return wireCause is not null
            ? (All.Contains(wireCause) ? wireCause : Unknown)
            : FromDetail(detail) ?? Unknown;
    }

    /// <summary>Phrases of transport error texts and the cause each one means, checked
    /// in this order.</summary>
    private static readonly (string Phrase, string Cause)[] Phrases =
    [
        ("NameResolutionFailure", Dns),
        ("No such host is known", Dns),
        ("Name or service not known", Dns),
        ("nodename nor servname provided", Dns),
        ("Could not resolve host", Dns),
        ("HttpClient.Timeout", Timeout),
        ("The operation has timed out", Timeout),
        ("The operation timed out", Timeout),
        ("connected party did not properly respond after a period of time", Timeout),
        ("actively refused", Connection),
        ("Connection refused", Connection),
        ("ConnectFailure", Connection),
    ];

    /// <summary>The cause named in a detail text; null when the text names none.</summary>
    public static string? FromDetail(string? detail)
    {
        // The first matching phrase wins, so the order of Phrases decides which cause a text
        // naming two of them gets.
        if (string.IsNullOrWhiteSpace(detail)) return null;
        foreach (var (phrase, cause) in Phrases)
        {
            if (detail.Contains(phrase, StringComparison.OrdinalIgnoreCase)) return cause;
        }
        return null;
    }
}
