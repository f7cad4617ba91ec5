using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Toggles;

/// <summary>What a layer's stated states do to the pieces bound to it.</summary>
internal static class SwitchStates
{
    /// <summary>
    /// Whether the states can show every bound piece: each piece is written on by at least one
    /// state. A layer that only ever writes a piece off drives it backwards.
    /// </summary>
    public static bool DrivesShown(IReadOnlyList<BridgeFxAbilityState> states, IReadOnlyCollection<string> bound)
    {
        ArgumentNullException.ThrowIfNull(states);
        ArgumentNullException.ThrowIfNull(bound);
        return bound.All(piece => states.Any(state => state.ObjectsOn.Any(on => ScenePaths.Overlap(on, piece))));
    }
}
