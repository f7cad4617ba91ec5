/*
 * Turns an EditionLoss (the hidden parts, physbone chains, blendshapes, materials and abilities an
 * outfit save drops) into localized confirmation copy. Items flattens the loss into keyed names,
 * Lines merges items sharing a key into one formatted clause, and Unlisted compares what was
 * dropped with what a dialog already showed.
 */
using System.IO;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.App.Services;

/// <summary>
/// What a dialog can confirm only after the outfit save writes the files.
/// </summary>
public static class EditionLossCopy
{
    public static IReadOnlyList<Item> Items(ILocalizedStrings strings, EditionLoss loss)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(loss);
        var items = new List<Item>();
        // Hidden parts are split on Kind: those with the enum's default value take the hidden
        // clause, all others the resting clause.
        items.AddRange(loss.HiddenParts
            .Where(o => o.Kind == default(BuiltInPartOverrideKind))
            .Select(o => new Item("Studio_EditionLossHiddenParts", Label(o.PartName, o.Path))));
        items.AddRange(loss.HiddenParts
            .Where(o => o.Kind != default(BuiltInPartOverrideKind))
            .Select(o => new Item("Studio_EditionLossRestingParts", Label(o.PartName, o.Path))));
        items.AddRange(loss.PhysBones.Select(s => new Item("Studio_EditionLossPhysBones", Label(s.ChainName, s.RootPath))));
        // The renderer label and shape name are joined, so two shapes on one renderer stay
        // distinct items.
        items.AddRange(loss.Blendshapes.Select(b => new Item(
            "Studio_EditionLossBlendshapes",
            $"{Label(b.RendererName, b.RendererPath)} {b.ShapeName}")));
        items.AddRange(loss.Materials.Select(m => new Item("Studio_EditionLossMaterials", Label(m.RendererName, m.RendererPath))));
        // An ability with nothing left has its name wrapped in the removed format before Lines
        // formats its clause.
        items.AddRange(loss.Abilities.Select(a => new Item(
            "Studio_EditionLossAbilities",
            a.NothingLeft
                ? strings.Format("Studio_EditionLossAbilityRemoved", a.Toggle.Name)
                : a.Toggle.Name)));
        // Items with an empty name are dropped, and Distinct uses the record's value equality over
        // Key and Name.
        return [.. items.Where(i => i.Name.Length > 0).Distinct()];
    }

    /// <summary>
    /// Each clause once, naming all of its items.
    /// </summary>
    public static IReadOnlyList<string> Lines(ILocalizedStrings strings, IEnumerable<Item> items)
    {
        ArgumentNullException.ThrowIfNull(strings);
        ArgumentNullException.ThrowIfNull(items);
        // GroupBy keeps first-appearance order, so clauses follow the order Items added them in.
        return [.. items
            .GroupBy(i => i.Key, StringComparer.Ordinal)
            .Select(g => strings.Format(g.Key, string.Join(strings["Studio_EditionLossSeparator"], g.Select(i => i.Name))))];
    }

    /// <param name="confirmed">Null: everything dropped counts as unlisted.</param>
    public static IReadOnlyList<Item> Unlisted(ILocalizedStrings strings, EditionLoss? dropped, EditionLoss? confirmed)
    {
        ArgumentNullException.ThrowIfNull(strings);
        if (dropped is null || dropped.IsEmpty) return [];
        var all = Items(strings, dropped);
        if (confirmed is null) return all;
        var listed = Items(strings, confirmed).ToHashSet();
        // All or nothing: if even one dropped item was not shown, the whole dropped list comes
        // back.
        return all.Any(i => !listed.Contains(i)) ? all : [];
    }

    public static string EditionName(BaseVersionRow pick, string fallback)
    {
        ArgumentNullException.ThrowIfNull(pick);
        // The prefab's file name wins; the package display name, then the fallback, are used only
        // when it is empty.
        var name = Path.GetFileNameWithoutExtension(pick.PrefabPath);
        if (!string.IsNullOrEmpty(name)) return name;
        return pick.PackagePath is { } package ? PackageChoice.DisplayName(package) : fallback;
    }

    /// <summary>
    /// Takes the last segment after the final slash, so "Body/Hair/Bangs" gives "Bangs".
    /// </summary>
    internal static string PrefabName(string path) => path.Split('/')[^1];

    internal static string Label(string name, string path) => name.Length > 0 ? name : PrefabName(path);

    /// <param name="Key">Localized format with one <c>{0}</c>.</param>
    /// <param name="Name">Prefab or object name.</param>
    public sealed record Item(string Key, string Name);
}
