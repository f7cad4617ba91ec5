/*
 * Chooses which candidate prefab pieces of an asset start checked, and remembers the user's choice
 * per base it is worn on. BaseKey yields the key that InitialChecks compares against the stored
 * pick and that Remember stores. Both pass pieces through Offered, so only paths still among the
 * asset's candidates survive.
 */
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Wardrobe;

public static class PiecePickMemory
{
    public static string? BaseKey(Asset? baseAsset)
    {
        var slug = WardrobeCompatibility.BaseSlug(baseAsset);
        if (string.IsNullOrEmpty(slug))
        {
            // With no slug, the base asset's id in hex is the key; with no base asset the key is
            // null.
            return baseAsset?.Id.ToString("N");
        }

        return slug;
    }

    public static IReadOnlyList<string> InitialChecks(Asset asset, string? baseKey)
    {
        ArgumentNullException.ThrowIfNull(asset);
        var detection = asset.Detection;
        if (detection?.CandidatePrefabPaths is not { Count: > 0 })
        {
            return Array.Empty<string>();
        }

        var candidates = detection.CandidatePrefabPaths;
        var last = asset.LastPiecePick;
        // A remembered pick is reused only for the same base key, ignoring case, and only if at
        // least one of its pieces is still a candidate.
        if (last is not null && string.Equals(last.Base, baseKey, StringComparison.OrdinalIgnoreCase))
        {
            var offered = Offered(candidates, last.Pieces);
            if (offered.Count > 0)
            {
                return offered;
            }
        }

        // Otherwise the detected main prefab alone is checked, if it is among the candidates.
        var main = candidates.FirstOrDefault(p => string.Equals(p, detection.MainPrefabPath, StringComparison.Ordinal));
        if (main is not null)
        {
            return [main];
        }

        IReadOnlyList<string> ordered = candidates.ToArray();
        // For wearables, full-avatar prefabs are dropped unless every candidate is one, in which
        // case the whole list stays.
        if (asset.Category.IsWearable() && candidates.Any(p => !detection.IsFullAvatarPrefab(p)))
        {
            ordered = [.. candidates.Where(p => !detection.IsFullAvatarPrefab(p))];
        }

        // Only when no candidate carries a shows-something entry are prefabs whose health reads
        // no-visible-content passed as a demote filter.
        Func<string, bool>? demote = detection.CandidatePrefabShowsSomething.Count == 0
            ? p => detection.HealthFor(p) == "no-visible-content"
            : null;
        var picks = PrefabVisibility.HelpersLast(ordered, detection.ShowsSomethingFor, demote);
        // Only the first prefab of the reordered list is checked.
        return [picks[0]];
    }

    public static void Remember(IAssetRepository assets, Asset asset, string? baseKey, IEnumerable<string> pieces)
    {
        ArgumentNullException.ThrowIfNull(assets);
        ArgumentNullException.ThrowIfNull(asset);
        ArgumentNullException.ThrowIfNull(pieces);
        // Pieces outside the candidates are dropped; if none remain nothing is stored, so the
        // earlier pick stays.
        var offered = Offered(asset.Detection?.CandidatePrefabPaths ?? new List<string>(), pieces);
        if (offered.Count == 0)
        {
            return;
        }

        // The in-memory asset always takes the pick; the repository copy is upserted only when its
        // stored pick differs.
        asset.LastPiecePick = new PiecePick { Base = baseKey, Pieces = [.. offered] };

        var current = assets.Find(asset.Id);
        if (current is not null && !Same(current.LastPiecePick, baseKey, offered))
        {
            current.LastPiecePick = new PiecePick { Base = baseKey, Pieces = [.. offered] };
            assets.Upsert(current);
        }
    }

    private static bool Same(PiecePick? stored, string? baseKey, List<string> picked) =>
        stored is not null
        && string.Equals(stored.Base, baseKey, StringComparison.Ordinal)
        && (stored.Pieces ?? new List<string>()).SequenceEqual(picked, StringComparer.Ordinal);

    private static List<string> Offered(IList<string> candidates, IEnumerable<string>? pieces)
    {
        if (pieces is null)
        {
            return new List<string>();
        }

        var allowed = pieces.ToHashSet(StringComparer.Ordinal);
        // The result follows candidate order and drops duplicates: candidates [A,B,C] with pieces
        // [C,A,X] give [A,C].
        return candidates.Where(allowed.Contains).Distinct(StringComparer.Ordinal).ToList();
    }
}
