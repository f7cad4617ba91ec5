using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>What the project's abilities need to know about the base's own menu.</summary>
internal static class BaseAwareness
{
    /// <summary>
    /// The positions in the project's toggle list of the plain toggles that target pieces of the
    /// base itself (pieces with no outfit). Only the base ships menu switches, and a piece a shipped
    /// switch covers can only be driven forward through that switch, so these toggles need the
    /// base's switch coverage read. Null when there are none.
    /// </summary>
    public static IReadOnlyList<int>? IndicesForForwardOnly(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        var indices = project.Toggles
            .Select((toggle, index) => (toggle, index))
            .Where(t => t.toggle.Kind == ToggleKind.Toggle && t.toggle.PieceTargets.Any(p => p.OutfitAssetId is null))
            .Select(t => t.index)
            .ToList();
        return indices.Count > 0 ? indices : null;
    }
}
