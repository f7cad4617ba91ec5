/*
 * Describes visibility overrides on parts the avatar already has and turns a list of them into
 * path lists. Split sorts each override's path by its kind and keeps input order within each list.
 * DeriveHiddenOutfitRoots finds the applied outfit instance roots whose listed parts are all
 * rest-hidden and that have no override on the root itself.
 */
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>A change to the visibility of a part the avatar already has.</summary>
public sealed class BuiltInPartOverride
{
    public Guid Id { get; set; } = Guid.NewGuid();

    public string Path { get; set; } = string.Empty;
    public string PartName { get; set; } = string.Empty;
    public BuiltInPartOverrideKind Kind { get; set; }

    public bool ShippedByOutfitSwitch { get; set; }
    public bool RestByOutfitSwitch { get; set; }
    public BuiltInPartOverrideKind? RestBeforeOutfitSwitch { get; set; }
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;
}

public static class BuiltInOverrideLists
{
    /// <summary>Split the ordered overrides into the three lists Patch and BuiltInPartState take separately.</summary>
    public static (List<string> Hidden, List<string> RestHidden, List<string> RestShown) Split(
        IEnumerable<BuiltInPartOverride> overrides)
    {
        List<string> hidden = [], restHidden = [], restShown = [];
        // Any kind other than RestHidden or RestShown, including an unnamed enum value, goes to
        // Hidden. Duplicate paths are kept as they come.
        foreach (var o in overrides)
        {
            (o.Kind switch
            {
                BuiltInPartOverrideKind.RestHidden => restHidden,
                BuiltInPartOverrideKind.RestShown => restShown,
                _ => hidden,
            }).Add(o.Path);
        }
        return (hidden, restHidden, restShown);
    }

    /// <summary>The instance roots of applied outfits whose every listed part is hidden and that carry no override of their own.</summary>
    public static List<string> DeriveHiddenOutfitRoots(
        IEnumerable<BuiltInPartOverride> overrides,
        IEnumerable<string> partPaths,
        IEnumerable<string> appliedInstanceNames)
    {
        // hiddenPaths collects only RestHidden paths, while overridden collects every override
        // path of any kind.
        var hiddenPaths = new HashSet<string>(StringComparer.Ordinal);
        var overridden = new HashSet<string>(StringComparer.Ordinal);
        foreach (var o in overrides)
        {
            overridden.Add(o.Path);
            if (o.Kind == BuiltInPartOverrideKind.RestHidden)
            {
                hiddenPaths.Add(o.Path);
            }
        }

        // Empty names are dropped. The rest are escaped the way scene path segments are, so they
        // compare directly against a root's base name.
        var names = new HashSet<string>(appliedInstanceNames.Where(n => n.Length > 0).Select(ScenePathSegments.Escape), StringComparer.Ordinal);
        var rootRest = new Dictionary<string, bool>(StringComparer.Ordinal);
        foreach (var path in partPaths)
        {
            // Parts are grouped by their first path segment. A part whose root base name is not an
            // applied instance name is skipped.
            var root = ScenePathSegments.First(path);
            if (names.Contains(ScenePathSegments.BaseName(root)))
            {
                var rested = hiddenPaths.Contains(path);
                // A root stays true only while every one of its parts is rest-hidden. For example,
                // A/x rest-hidden and then A/y not rest-hidden gives true and then false, so A is
                // dropped.
                rootRest[root] = rootRest.TryGetValue(root, out var prior) ? prior && rested : rested;
            }
        }

        // Roots with an override of their own are excluded. A root appears only if at least one of
        // its parts was listed.
        return rootRest.Where(kv => kv.Value && !overridden.Contains(kv.Key)).Select(kv => kv.Key).ToList();
    }
}
