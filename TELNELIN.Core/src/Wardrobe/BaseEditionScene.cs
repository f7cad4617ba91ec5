/*
 * Reads what one avatar root carries through four bridge calls, awaited one after another, and
 * flattens each result into a set keyed by path so later checks only test membership. Part paths,
 * blendshape names and chain roots compare ordinally; a repeated path collapses into one set
 * entry.
 */
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Wardrobe;

/// <summary>What one edition's avatar carries, the orphan check's view of it: its shipped
/// object paths' identities (bridge-seen roots), its native blendshapes per renderer, its
/// material slot positions, its bone chain roots.</summary>
public sealed record BaseEditionScene(
    IReadOnlySet<string> PartPaths,
    IReadOnlyDictionary<string, IReadOnlySet<string>> ShapesByRenderer,
    IReadOnlySet<(string Renderer, int Slot)> MaterialSlots,
    IReadOnlySet<string> ChainRoots)
{
    public static async Task<BaseEditionScene> ReadAsync(
        IUnityBridgeClient bridge, string root, CancellationToken cancellationToken = default)
    {
        // A null bridge or a null or empty root throws here, before any bridge call is made.
        ArgumentNullException.ThrowIfNull(bridge);
        ArgumentException.ThrowIfNullOrEmpty(root);
        var parts = await bridge.ListAvatarPartsAsync(root, cancellationToken).ConfigureAwait(false);
        var shapes = await bridge.ListBlendshapeStateAsync(root, cancellationToken).ConfigureAwait(false);
        var materials = await bridge.ListMaterialsAsync(
            root, new BridgeMaterialPropertyQuery(null, null, null, false),
            cancellationToken).ConfigureAwait(false);
        var chains = await bridge.ListBoneChainsAsync(root, cancellationToken).ConfigureAwait(false);
        // Duplicate renderer paths in the blendshape list make ToDictionary throw. Slots whose
        // MaterialName is null are dropped, so an empty slot counts as not carried; a renderer
        // with slots 0 (named) and 1 (null) yields only (renderer, 0).
        return new BaseEditionScene(
            parts.Select(p => p.Path).ToHashSet(StringComparer.Ordinal),
            shapes.ToDictionary(
                r => r.Path,
                r => (IReadOnlySet<string>)r.Shapes.Select(s => s.Name).ToHashSet(StringComparer.Ordinal),
                StringComparer.Ordinal),
            materials.SelectMany(r => r.Slots
                .Where(s => s.MaterialName is not null)
                .Select(s => (Renderer: r.Path, Slot: s.Slot))).ToHashSet(),
            chains.Select(c => c.Path).ToHashSet(StringComparer.Ordinal));
    }
}
