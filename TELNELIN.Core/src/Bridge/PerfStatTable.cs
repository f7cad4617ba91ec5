using System.Globalization;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Compact text encoding of a snapshot's stats table. Stats without a numeric <c>value</c> travel
/// as a colonless token and decode with <c>Value = null</c>.
/// Token grammar: <c>Name=Rating[:Value[/PoorLimit]]</c>, tokens joined by <c>;</c>.
/// Values are CultureInfo.InvariantCulture; integral doubles are written without a trailing ".0".
/// </summary>
public static class PerfStatTable
{
    /// <summary>
    /// Writes each stat as Name=Rating, adding ":Value" only when a value exists; a PoorLimit
    /// without a value is dropped, so it never survives a round trip.
    /// </summary>
    public static string Encode(IReadOnlyList<BridgePerfStat> stats)
    {
        var tokens = new string[stats.Count];
        for (int i = 0; i < stats.Count; i++)
        {
            BridgePerfStat stat = stats[i];
            // Name and Rating are written unescaped, so a name holding '=' or ';', or a rating
            // holding ':', encodes into a token that Decode splits differently or skips.
            var token = stat.Name + "=" + stat.Rating;
            if (stat.Value is { } value)
            {
                token += ":" + Number(value);
                if (stat.PoorLimit is { } limit)
                {
                    token += "/" + Number(limit);
                }
            }
            tokens[i] = token;
        }
        return string.Join(';', tokens);
    }

    /// <summary>
    /// Parses the Encode format and skips malformed tokens without throwing. Order is kept, and
    /// duplicate names are all returned.
    /// </summary>
    public static IReadOnlyList<BridgePerfStat> Decode(string encoded)
    {
        var stats = new List<BridgePerfStat>();
        foreach (var token in encoded.Split(';', StringSplitOptions.RemoveEmptyEntries))
        {
            int equals = token.IndexOf('=');
            // Rejects a missing or leading '=' (empty name) and a trailing '=' (empty rating).
            // Because IndexOf finds the first '=', any later '=' stays in the rating text.
            if (equals <= 0 || equals == token.Length - 1)
            {
                continue;
            }
            string name = token[..equals];
            string body = token[(equals + 1)..];
            int colon = body.IndexOf(':');
            if (colon < 0)
            {
                // A token without a value decodes with Value = null.
                stats.Add(new BridgePerfStat(name, body, null, null));
                continue;
            }
            // The rating is the text up to the first ':', so "Poor:12/40" gives rating "Poor",
            // value 12 and limit 40.
            string rank = body[..colon];
            if (rank.Length == 0)
            {
                continue;
            }
            string numbers = body[(colon + 1)..];
            int slash = numbers.IndexOf('/');
            string valueText = slash < 0 ? numbers : numbers[..slash];
            string? limitText = slash < 0 ? null : numbers[(slash + 1)..];
            // A token whose value or limit fails to parse is dropped whole, rather than kept with
            // a null number.
            if (!double.TryParse(valueText, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
            {
                continue;
            }
            double? limit = null;
            if (limitText is not null)
            {
                if (!double.TryParse(limitText, NumberStyles.Float, CultureInfo.InvariantCulture, out double parsedLimit))
                {
                    continue;
                }
                limit = parsedLimit;
            }
            stats.Add(new BridgePerfStat(name, rank, value, limit));
        }
        return stats;
    }

    /// <summary>
    /// Rank severity ordinal (VeryPoor 0 … Excellent 4); null for any other rank string.
    /// </summary>
    public static int? RankOrder(string rank) => rank switch
    {
        "VeryPoor" => 0,
        "Poor" => 1,
        "Medium" => 2,
        "Good" => 3,
        "Excellent" => 4,
        _ => null,
    };

    /// <summary>
    /// The stats whose rating equals the snapshot's overall rank; empty when the snapshot has no
    /// stats or its rank is Excellent.
    /// </summary>
    public static IReadOnlyList<BridgePerfStat> PinnedBy(BridgePerfSnapshot snapshot)
    {
        // A snapshot rated Excellent pins nothing, even when some of its stats are also rated
        // Excellent.
        IReadOnlyList<BridgePerfStat>? stats = snapshot.Stats;
        if (stats is null || stats.Count <= 0 || snapshot.Rank == "Excellent")
        {
            return Array.Empty<BridgePerfStat>();
        }
        var pinned = new List<BridgePerfStat>();
        // The comparison is ordinal and case-sensitive, so a rating spelled differently from the
        // snapshot rank is not pinned.
        pinned.AddRange(stats.Where(s => s.Rating == snapshot.Rank));
        return pinned;
    }

    /// <summary>
    /// Categories no maker-facing lever can lower; <see cref="WithoutLever"/> keeps stats from this set.
    /// </summary>
    private static readonly HashSet<string> NoLeverCategories = new(StringComparer.Ordinal)
    {
        "AnimatorCount",
        "ParticleSystemCount",
        "ParticleTotalCount",
        "ParticleMaxMeshPolyCount",
        "ParticleTrailsEnabled",
        "ParticleCollisionEnabled",
        "TrailRendererCount",
        "LineRendererCount",
        "ClothCount",
        "ClothMaxVertices",
        "PhysicsColliderCount",
        "PhysicsRigidbodyCount",
        "RaycastCount",
        "AABB",
    };

    /// <summary>
    /// These three particle categories also appear in NoLeverCategories; the particleLevers flag
    /// moves them from the no-lever filter to the lever filter.
    /// </summary>
    private static readonly HashSet<string> ParticleLeverCategories = new(StringComparer.Ordinal)
    {
        "ParticleSystemCount",
        "ParticleTotalCount",
        "ParticleMaxMeshPolyCount",
    };

    /// <summary>
    /// Keeps stats without a maker-facing lever. When particleLevers is true, the three
    /// particle-lever categories are left out here and returned by WithLever instead.
    /// </summary>
    public static IReadOnlyList<BridgePerfStat> WithoutLever(
        IReadOnlyList<BridgePerfStat> stats,
        bool particleLevers = false)
    {
        var filtered = new List<BridgePerfStat>();
        filtered.AddRange(
            stats.Where(s => NoLeverCategories.Contains(s.Name)
                && (!particleLevers || !ParticleLeverCategories.Contains(s.Name))));
        return filtered;
    }

    /// <summary>
    /// Categories a maker can lower directly; <see cref="WithLever"/> keeps stats from this set.
    /// </summary>
    private static readonly HashSet<string> LeverCategories = new(StringComparer.Ordinal)
    {
        "PolyCount",
        "TextureMegabytes",
        "BoneCount",
        "SkinnedMeshCount",
        "PhysBoneComponentCount",
        "PhysBoneTransformCount",
        "PhysBoneCollisionCheckCount",
        "LightCount",
        "AudioSourceCount",
        "ContactCount",
        "MaterialCount",
    };

    /// <summary>
    /// Maps a limit token like "components" to its category ("PhysBoneComponentCount"), or null
    /// for an unrecognized token.
    /// </summary>
    public static string? CategoryOfLimitToken(string token) => token switch
    {
        "components" => "PhysBoneComponentCount",
        "transforms" => "PhysBoneTransformCount",
        "collisionChecks" => "PhysBoneCollisionCheckCount",
        "skinnedMeshes" => "SkinnedMeshCount",
        "lights" => "LightCount",
        "audioSources" => "AudioSourceCount",
        "contacts" => "ContactCount",
        "materials" => "MaterialCount",
        "particleSystems" => "ParticleSystemCount",
        "particles" => "ParticleTotalCount",
        _ => null,
    };

    /// <summary>
    /// Inverse of CategoryOfLimitToken; both switches must stay in step, or a category and its
    /// token stop mapping back to each other.
    /// </summary>
    public static string? LimitTokenOfCategory(string category) => category switch
    {
        "PhysBoneComponentCount" => "components",
        "PhysBoneTransformCount" => "transforms",
        "PhysBoneCollisionCheckCount" => "collisionChecks",
        "SkinnedMeshCount" => "skinnedMeshes",
        "LightCount" => "lights",
        "AudioSourceCount" => "audioSources",
        "ContactCount" => "contacts",
        "MaterialCount" => "materials",
        "ParticleSystemCount" => "particleSystems",
        "ParticleTotalCount" => "particles",
        _ => null,
    };

    /// <summary>
    /// Maps a list of raw limit tokens into their categories. Unrecognized tokens drop.
    /// </summary>
    public static IReadOnlyList<string> AtPoorLimitCategories(IReadOnlyList<string>? tokens)
    {
        if (tokens is not null)
        {
            var mapped = new List<string>();
            // Unrecognized tokens map to null, and OfType<string> drops them; duplicates and input
            // order are kept.
            mapped.AddRange(tokens.Select(CategoryOfLimitToken).OfType<string>());
            return mapped;
        }
        return Array.Empty<string>();
    }

    /// <summary>
    /// Filters <paramref name="stats"/> to the maker-facing lever subset.
    /// </summary>
    public static IReadOnlyList<BridgePerfStat> WithLever(
        IReadOnlyList<BridgePerfStat> stats,
        bool particleLevers = false)
    {
        var filtered = new List<BridgePerfStat>();
        filtered.AddRange(
            stats.Where(s => LeverCategories.Contains(s.Name)
                || (particleLevers && ParticleLeverCategories.Contains(s.Name))));
        return filtered;
    }

    /// <summary>
    /// Whole values below 1e15 print with no decimals (3.0 gives "3"). Others print with at most
    /// three decimals (0.12345 gives "0.123"), so precision beyond three places is lost on
    /// encoding.
    /// </summary>
    private static string Number(double value) =>
        value.ToString(value == Math.Floor(value) && Math.Abs(value) < 1e15 ? "0" : "0.###",
            CultureInfo.InvariantCulture);
}
