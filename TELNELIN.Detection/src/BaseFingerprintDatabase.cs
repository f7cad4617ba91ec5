namespace TELNELIN.Detection;

/// <summary>
/// The catalog of bases and body families that base attribution matches against, with the names
/// that tell one base from the others worked out once.
/// </summary>
public sealed class BaseFingerprintDatabase
{
    /// <summary>
    /// A bone listed by at most this many bases is rare: it narrows the field without naming one
    /// base on its own.
    /// </summary>
    internal const int RareBoneMaxBases = 3;

    private readonly Dictionary<string, IReadOnlyList<string>> _distinctiveBones = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, IReadOnlyList<string>> _distinctiveBlendShapes = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, int> _boneSpread = new(StringComparer.Ordinal);

    public BaseFingerprintDatabase(IEnumerable<BaseFingerprint> bases, IEnumerable<BodyFamily>? families = null)
    {
        ArgumentNullException.ThrowIfNull(bases);
        Bases = [.. bases];
        Families = [.. families ?? []];

        // The first entry of a repeated slug is the one that counts, as everywhere a slug is
        // looked up.
        var bySlug = Bases.DistinctBy(b => b.Slug, StringComparer.OrdinalIgnoreCase).ToList();
        foreach (var name in bySlug.SelectMany(b => b.BoneNames.Distinct(StringComparer.Ordinal)))
            _boneSpread[name] = _boneSpread.GetValueOrDefault(name) + 1;
        foreach (var entry in bySlug)
        {
            var others = bySlug.Where(b => !ReferenceEquals(b, entry)).ToList();
            var otherBones = others.SelectMany(b => b.BoneNames).ToHashSet(StringComparer.Ordinal);
            var otherShapes = others.SelectMany(b => b.BlendShapeNames).ToHashSet(StringComparer.Ordinal);
            _distinctiveBones[entry.Slug] = [.. entry.BoneNames.Distinct(StringComparer.Ordinal).Where(n => !otherBones.Contains(n))];
            _distinctiveBlendShapes[entry.Slug] = [.. entry.BlendShapeNames.Distinct(StringComparer.Ordinal).Where(n => !otherShapes.Contains(n))];
        }
    }

    /// <summary>The catalog built into this build: no bases ship with it, they come from the fingerprints directory.</summary>
    public static BaseFingerprintDatabase Default { get; } = new([], []);

    public IReadOnlyList<BaseFingerprint> Bases { get; }

    public IReadOnlyList<BodyFamily> Families { get; }

    /// <summary>The base's bones that no other base lists; empty for an unknown slug.</summary>
    public IReadOnlyList<string> DistinctiveBones(string slug)
        => _distinctiveBones.GetValueOrDefault(slug) ?? [];

    /// <summary>The base's blend shapes that no other base lists; empty for an unknown slug.</summary>
    public IReadOnlyList<string> DistinctiveBlendShapes(string slug)
        => _distinctiveBlendShapes.GetValueOrDefault(slug) ?? [];

    /// <summary>
    /// The observed bones of <paramref name="fingerprint"/> that at most
    /// <see cref="RareBoneMaxBases"/> bases list.
    /// </summary>
    public IEnumerable<string> RareBones(BaseFingerprint fingerprint, FbxNames observed)
    {
        ArgumentNullException.ThrowIfNull(fingerprint);
        ArgumentNullException.ThrowIfNull(observed);
        return fingerprint.BoneNames
            .Distinct(StringComparer.Ordinal)
            .Where(n => observed.Nodes.Contains(n) && _boneSpread.GetValueOrDefault(n) <= RareBoneMaxBases);
    }

    /// <summary>The body family that lists the base as a member, or null.</summary>
    public BodyFamily? FamilyOf(string slug)
        => Families.FirstOrDefault(f => f.Members.Contains(slug, StringComparer.OrdinalIgnoreCase));

    /// <summary>The catalog's display name for the slug; the slug itself when the catalog has none.</summary>
    public string DisplayNameFor(string slug)
        => Bases.FirstOrDefault(b => string.Equals(b.Slug, slug, StringComparison.OrdinalIgnoreCase))?.DisplayName ?? slug;
}
