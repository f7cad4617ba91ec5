using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>
/// Domain socket override records to bridge wire specs — the override analog of <see cref="SocketSpecLists"/>. Untouched fields serialize as null,
/// written fields as values; overrides with no field set are skipped entirely. An empty icon source path is carried as an empty string.
/// </summary>
public static class SocketOverrideSpecLists
{
    /// <summary><paramref name="iconPaths"/> (keyed by <see cref="SocketOverride.Id"/>) rides each spec's IconPath — see <see cref="SocketSpecLists.Build"/>.</summary>
    public static List<BridgeSocketOverrideSpec> Build(
        IEnumerable<SocketOverride> overrides,
        IReadOnlyDictionary<Guid, string>? iconPaths = null) =>
        overrides
            .Where(o => o.HasAnyField())
            .Select(o =>
                new BridgeSocketOverrideSpec(
                    o.Path,
                    o.Removed == true ? true : null,
                    o.Deformation,
                    o.Mode is { } mode ? SocketSpecLists.ToBridge(mode) : null,
                    o.LegacyCompatible,
                    o.MenuToggle,
                    o.MenuName,
                    o.IncludeInAuto,
                    o.IconSourcePath == null
                        ? null
                        : o.IconSourcePath.Length == 0
                            ? string.Empty
                            : iconPaths != null && iconPaths.TryGetValue(o.Id, out string? icon) ? icon : null)
            ).ToList();
}
