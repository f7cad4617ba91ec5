using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>
/// Domain plug override records to bridge wire override specs — the plug analog of
/// <see cref="SocketOverrideSpecLists"/>. Overrides with no field set are skipped; untouched fields serialize as null.
/// </summary>
public static class PlugOverrideSpecLists
{
    /// <summary>
    /// Removed is sent as true or null, never false, so an unremoved override leaves the removal
    /// flag off the wire.
    /// </summary>
    public static List<BridgePlugOverrideSpec> Build(IEnumerable<PlugOverride> overrides) =>
        overrides
            .Where(o => o.HasAnyField())
            .Select(o =>
                new BridgePlugOverrideSpec(
                    o.Path,
                    o.Removed == true ? true : null,
                    o.Deformation,
                    o.Autorig,
                    o.Overrun,
                    o.AutoLength,
                    o.Length,
                    o.AutoRadius,
                    o.Radius,
                    o.HipAvoidance)
            ).ToList();
}
