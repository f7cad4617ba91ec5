using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Who owns an avatar scene path once several avatar outfits are applied — a pure decision, so the rule stays
/// testable where the scene items and the library are loaded.
/// </summary>
public static class OutfitOwnership
{
    /// <summary>The plain "{name} ({piece})" form outfit names are shown in.</summary>
    public const string PlainPieceFormat = "{0} ({1})";

    /// <summary>The applied outfit owning <paramref name="path"/> — the deepest one whose subtree contains it.</summary>
    public static AppliedOutfit? Owner(AvatarProject project, string path)
    {
        // A null project throws here; a null path is checked in the overload below.
        ArgumentNullException.ThrowIfNull(project);
        return Owner(project.AppliedOutfits, path);
    }

    /// <summary>The applied outfit owning <paramref name="path"/> among <paramref name="outfits"/>.</summary>
    public static AppliedOutfit? Owner(IEnumerable<AppliedOutfit> outfits, string path)
    {
        ArgumentNullException.ThrowIfNull(outfits);
        ArgumentNullException.ThrowIfNull(path);
        // A path belongs to every outfit whose subtree holds it, so the longest instance name
        // wins. Equal lengths keep the first in order, and no match yields null.
        return outfits.Where(o => ScenePathSegments.IsWithin(path, o.ScenePath()))
            .MaxBy(o => o.InstanceName.Length);
    }

    /// <summary>The display name an outfit library entry shows as: its asset's own name, falling back to the
    /// instance name.</summary>
    /// <param name="assets">The repository <paramref name="outfit"/> is installed in; <c>null</c> in a purely
    /// in-memory context, which yields the instance name.</param>
    public static string DisplayName(AppliedOutfit outfit, IAssetRepository? assets) =>
        DisplayName(outfit, id => assets?.Find(id)?.Name);

    /// <summary>The display name an outfit library entry shows as, with <paramref name="assetName"/> supplying the
    /// installed name; a missing or unnamed asset falls back to the instance name.</summary>
    public static string DisplayName(AppliedOutfit outfit, Func<Guid, string?> assetName)
    {
        ArgumentNullException.ThrowIfNull(outfit);
        ArgumentNullException.ThrowIfNull(assetName);
        // An empty name counts as missing, so an asset saved without a name still shows its
        // instance name.
        var name = assetName(outfit.AssetId);
        return name is { Length: > 0 } ? name : outfit.InstanceName;
    }

    /// <summary>The display name of <paramref name="outfit"/>, qualified by its piece name through
    /// <paramref name="pieceFormat"/> when it has one.</summary>
    public static string DisplayName(
        AvatarProject project,
        AppliedOutfit outfit,
        IAssetRepository? assets,
        string pieceFormat
    ) => Qualify(project, outfit, DisplayName(outfit, assets), pieceFormat);

    /// <summary>The display name of the outfit owning a scene path, or null when no applied outfit owns it.
    /// </summary>
    public static string? NameFor(
        AvatarProject project,
        string path,
        IAssetRepository? assets) =>
        Owner(project, path) is { } outfit ? DisplayName(outfit, assets) : null;

    /// <summary>The display name of the outfit owning a scene path, qualified by its piece name, or null when no
    /// applied outfit owns it.</summary>
    public static string? NameFor(
        AvatarProject project,
        string path,
        IAssetRepository? assets,
        string pieceFormat) =>
        Owner(project, path) is { } outfit ? Qualify(project, outfit, DisplayName(outfit, assets), pieceFormat) : null;

    /// <summary>An item root's own name — the display name of the outfit owning it — or null for a descendant
    /// path or an unowned root.</summary>
    public static string? ItemRootName(
        AvatarProject project,
        string path,
        IAssetRepository? assets) => ItemRootName(project, path, id => assets?.Find(id)?.Name);

    /// <summary>An item root's own name, with <paramref name="assetName"/> supplying the installed name.</summary>
    public static string? ItemRootName(
        AvatarProject project,
        string path,
        Func<Guid, string?> assetName) =>
        RootOwner(project, path) is { } a ? DisplayName(a, assetName) : null;

    /// <summary>The item root's own name, qualified by its owner's piece name.</summary>
    public static string? ItemRootName(
        AvatarProject project,
        string path,
        IAssetRepository? assets,
        string pieceFormat
    ) =>
        RootOwner(project, path) is { } a ? Qualify(project, a, DisplayName(a, assets), pieceFormat) : null;

    /// <summary>An item root's owning asset's installed name, or null when none owns it (or the asset is
    /// unnamed).</summary>
    public static string? ItemRootLibraryName(
        AvatarProject project,
        string path,
        IAssetRepository? assets)
    {
        // A null repository or an unknown asset gives null, so callers fall back to the stored
        // name or the leaf.
        var name = RootOwner(project, path) is { } o ? assets?.Find(o.AssetId)?.Name : null;
        return name is { Length: > 0 } ? name : null;
    }

    /// <summary>An item root's owning asset's installed name, with <paramref name="assetName"/> supplying it.
    /// </summary>
    public static string? ItemRootLibraryName(
        AvatarProject project,
        string path,
        Func<Guid, string?> assetName)
    {
        ArgumentNullException.ThrowIfNull(assetName);
        var name = RootOwner(project, path) is { } o ? assetName(o.AssetId) : null;
        return name is { Length: > 0 } ? name : null;
    }

    /// <summary>An item root's object name: the owner's installed name when there is one, otherwise
    /// <paramref name="storedName"/>, otherwise the path's leaf.</summary>
    public static string StoredObjectName(AvatarProject project, string path, string storedName, IAssetRepository? assets)
    {
        ArgumentNullException.ThrowIfNull(storedName);
        // If there is no installed name and storedName is empty, the path's own leaf is used, so
        // the result is never empty.
        return ItemRootLibraryName(project, path, assets) is { } recovered
            ? recovered
            : storedName.Length > 0 ? storedName : ScenePathSegments.Leaf(path);
    }

    /// <summary>An item root's object name, qualified by its owner's piece name.</summary>
    public static string StoredObjectName(
        AvatarProject project,
        string path,
        string storedName,
        IAssetRepository? assets,
        string pieceFormat
    ) => Qualify(project, RootOwner(project, path), StoredObjectName(project, path, storedName, assets), pieceFormat);

    /// <summary>The first segment of an owned nested <paramref name="path"/> — the enclosing item root — or null
    /// for a top-level path or one no applied outfit owns.</summary>
    public static string? ItemRootAbove(
        AvatarProject project,
        string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // A path with no '/' is itself a root, so there is no item root above it.
        return path.Contains('/', StringComparison.Ordinal) && Owner(project, path) is not null
            ? ScenePathSegments.First(path)
            : null;
    }

    private static string Qualify(
        AvatarProject project,
        AppliedOutfit? outfit,
        string name,
        string pieceFormat
    )
    {
        ArgumentNullException.ThrowIfNull(pieceFormat);
        // Only an asset applied at least twice gets a piece name; a single use shows the bare
        // name.
        return outfit is not null && PieceName(project, outfit) is { } piece
            ? string.Format(
                CultureInfo.CurrentCulture,
                pieceFormat,
                name,
                piece)
            : name;
    }

    /// <summary>The piece name telling outfits of the same asset apart — each name with the part every name shares
    /// at either end stripped off — the instance name when the names cannot be told apart that way, or null when
    /// the asset is applied only once.</summary>
    public static string? PieceName(AvatarProject project, AppliedOutfit outfit)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(outfit);
        var names = project.AppliedOutfits
            .Where(o => o.AssetId == outfit.AssetId)
            .Select(o => o.InstanceName)
            .ToArray();
        // Zero or one instance of the asset leaves nothing to tell apart.
        if (names.Length < 2)
            return null;
        // Duplicate instance names, or any name emptied by stripping, send every outfit back to
        // its full instance name.
        return DistinctParts(names)?.GetValueOrDefault(outfit.InstanceName) ?? outfit.InstanceName;
    }

    /// <summary>Each name's part between the head and tail every name shares, a shared end peeled back so it never
    /// cuts through letters or digits — null when a name would empty out or two names keep the same part.</summary>
    private static Dictionary<string, string>? DistinctParts(IReadOnlyList<string> names)
    {
        // Take the head first, because the tail search is limited to what lies past it. This way
        // the two never overlap, and head..^tail stays valid for every name.
        var head = SharedHead(names);                                // first: SharedTail must not peel into its letters
        var tail = SharedTail(names, head);
        var parts = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var name in names)
        {
            // TryAdd fails on a repeated instance name, which makes the whole split ambiguous.
            if (name[head..^tail] is not { Length: > 0 } part || !parts.TryAdd(name, part))
                return null;
        }
        // Two names left with the same middle, such as "A_x_1" and "A_y_1" when case is ignored,
        // could not be told apart. Every part must differ.
        return parts.Values.Distinct(StringComparer.Ordinal).Count() == parts.Count ? parts : null;
    }

    /// <summary>
    /// Gives the length of the prefix all names share, cut back to a non-alphanumeric boundary. For
    /// example, "Coat (Red)" and "Coat (Blue)" give 6 ("Coat ("), while "Shirt1" and "Shirt2" give
    /// 0 rather than 5.
    /// </summary>
    private static int SharedHead(IReadOnlyList<string> names)
    {
        var first = names[0];
        var head = first.Length;
        foreach (var name in names)
        {
            int i = 0;
            for (; i < head && i < name.Length && first[i] == name[i]; i++)
            {
            }
            // Each name can only shorten the shared prefix, so the loop ends with the minimum over
            // all names.
            head = i;
        }
        // Peeling back here stops a shared head from splitting a word or number, so "Shirt1" is
        // never reduced to "1".
        while (head > 0 && char.IsLetterOrDigit(first[head - 1]))
            head--;
        return head;
    }

    private static int SharedTail(IReadOnlyList<string> names, int head)
    {
        var first = names[0];
        // The tail may use only what lies past the head, so head plus tail never exceeds the first
        // name's length.
        var tail = first.Length - head;
        foreach (var name in names)
        {
            int i = 0;
            // Each name's length minus the head also limits the tail, so a shorter name's slice
            // cannot go negative.
            for (; i < tail && i < name.Length - head && first[^(i + 1)] == name[^(i + 1)]; i++)
            {
            }
            tail = i;
        }
        // The same boundary rule applies at the end. For "Coat (Red)" and "Coat (Blue)" the tail
        // stays 1 (")"), leaving "Red" and "Blue".
        while (tail > 0 && char.IsLetterOrDigit(first[^tail]))
            tail--;
        return tail;
    }

    private static AppliedOutfit? RootOwner(
        AvatarProject project,
        string path)
    {
        ArgumentNullException.ThrowIfNull(path);
        // Only top-level paths are item roots, so descendants get no root owner.
        return path.Contains('/', StringComparison.Ordinal) ? null : Owner(project, path);
    }
}
