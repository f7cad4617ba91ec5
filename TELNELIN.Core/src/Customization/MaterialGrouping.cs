namespace TELNELIN.Core.Customization;

/// <summary>
/// One renderer's slots as the editor shows them: a sub-header per renderer so a
/// multi-mesh outfit's editor reads as renderers rather than a flat slot list.
/// </summary>
/// <param name="RendererPath">Unity-style path of the renderer the group belongs to.</param>
/// <param name="RendererName">Display name of the renderer.</param>
/// <param name="OutfitName">Outfit the renderer's slots belong to, when known.</param>
/// <param name="Slots">The renderer's slots, in source order.</param>
public sealed record MaterialGroupView(
    string RendererPath,
    string RendererName,
    IReadOnlyList<MaterialSlotView> Slots,
    string OutfitName = null);

/// <summary>
/// Groups the enumerator's flat slot list by renderer, in first-seen order with each
/// renderer's slots in their original order.
/// </summary>
public static class MaterialGrouping
{
    /// <summary>Groups <paramref name="slots"/> by renderer path, preserving first-seen order.</summary>
    public static IReadOnlyList<MaterialGroupView> ByRenderer(IEnumerable<MaterialSlotView> slots)
    {
        // Enumerable.GroupBy yields groups in the order their keys first appear and keeps each
        // group's elements in source order, so no extra sort is needed to honour the first-seen
        // rule.
        var groups = new List<MaterialGroupView>();
        groups.AddRange(slots
            .GroupBy(s => s.RendererPath, StringComparer.Ordinal)
            .Select(g =>
            {
                var list = new List<MaterialSlotView>();
                list.AddRange(g);
                // Every slot in a group shares the path, so the first slot's renderer and outfit
                // names stand for the group; a group is never empty, so First cannot throw.
                return new MaterialGroupView(g.Key, g.First().RendererName, list.AsReadOnly(), g.First().OutfitName);
            }));
        // An empty input gives an empty list, not null.
        return groups.AsReadOnly();
    }
}
