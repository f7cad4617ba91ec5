using System.Text.Json;
using TELNELIN.Core.Import;

namespace TELNELIN.Detection;

/// <summary>
/// The live fingerprint catalog: the built-in database plus every catalog file in the
/// fingerprints directory, and the bases the user registers, which it keeps there too.
/// </summary>
/// <remarks>
/// A catalog file is JSON: <c>{"bases": [BaseFingerprint…], "families": [BodyFamily…]}</c>.
/// The user's own bases are kept in <see cref="UserFileName"/>.
/// </remarks>
public sealed class BaseFingerprintRegistry : IBaseFingerprintSource, IBaseRegistrar
{
    internal const string UserFileName = "user-bases.json";

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    private readonly string _directory;
    private readonly Lock _gate = new();
    private volatile BaseFingerprintDatabase _current;

    public BaseFingerprintRegistry(string directory)
    {
        ArgumentException.ThrowIfNullOrEmpty(directory);
        _directory = directory;
        _current = Load();
    }

    /// <inheritdoc />
    public BaseFingerprintDatabase Current => _current;

    /// <inheritdoc />
    public bool IsUserRegistered(string slug)
        => _current.Bases.Any(b => b.IsUserRegistered && string.Equals(b.Slug, slug, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Registers a new base named <paramref name="displayName"/>, fingerprinted by the bones and
    /// blend shapes of the models at <paramref name="assetPath"/>, and returns its slug.
    /// </summary>
    public string Register(string displayName, string assetPath)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(displayName);
        ArgumentException.ThrowIfNullOrEmpty(assetPath);

        var observed = ExtractedAssetSurvey.Scan(assetPath).FbxNames;
        lock (_gate)
        {
            var taken = _current.Bases.Select(b => b.Slug).ToHashSet(StringComparer.OrdinalIgnoreCase);
            var stem = SlugOf(displayName);
            var slug = stem;
            for (var n = 2; taken.Contains(slug); n++) slug = $"{stem}-{n}";

            var entry = new BaseFingerprint
            {
                Slug = slug,
                DisplayName = displayName.Trim(),
                Aliases = [displayName.Trim()],
                BoneNames = [.. observed.Nodes.Order(StringComparer.Ordinal)],
                BlendShapeNames = [.. observed.BlendShapes.Order(StringComparer.Ordinal)],
                IsUserRegistered = true,
            };
            var userFile = Path.Combine(_directory, UserFileName);
            var mine = ReadCatalog(userFile) ?? new Catalog(null, null);
            var saved = new Catalog([.. mine.Bases ?? [], entry], mine.Families);
            Directory.CreateDirectory(_directory);
            var temp = userFile + ".tmp";
            File.WriteAllText(temp, JsonSerializer.Serialize(saved, Json));
            File.Move(temp, userFile, overwrite: true);
            _current = Load();
            return slug;
        }
    }

    /// <summary>The built-in database, then each catalog file in name order; unreadable files are skipped.</summary>
    private BaseFingerprintDatabase Load()
    {
        var bases = new List<BaseFingerprint>(BaseFingerprintDatabase.Default.Bases);
        var families = new List<BodyFamily>(BaseFingerprintDatabase.Default.Families);
        if (Directory.Exists(_directory))
        {
            foreach (var file in Directory.EnumerateFiles(_directory, "*.json").Order(StringComparer.Ordinal))
            {
                if (ReadCatalog(file) is not { } catalog) continue;
                bases.AddRange(catalog.Bases ?? []);
                families.AddRange(catalog.Families ?? []);
            }
        }
        return new BaseFingerprintDatabase(bases, families);
    }

    private static Catalog? ReadCatalog(string file)
    {
        try
        {
            return File.Exists(file) ? JsonSerializer.Deserialize<Catalog>(File.ReadAllText(file), Json) : null;
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    /// <summary>Lower-case letters and digits joined by single hyphens; "base" when none are left.</summary>
    private static string SlugOf(string displayName)
    {
        var parts = new List<string>();
        var word = new System.Text.StringBuilder();
        foreach (var c in displayName.Trim().ToLowerInvariant())
        {
            if (char.IsLetterOrDigit(c)) { word.Append(c); continue; }
            if (word.Length > 0) { parts.Add(word.ToString()); word.Clear(); }
        }
        if (word.Length > 0) parts.Add(word.ToString());
        return parts.Count == 0 ? "base" : string.Join('-', parts);
    }

    private sealed record Catalog(List<BaseFingerprint>? Bases, List<BodyFamily>? Families);
}
