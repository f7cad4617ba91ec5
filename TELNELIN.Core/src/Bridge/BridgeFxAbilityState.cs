using System.Collections.Generic;

namespace TELNELIN.Core.Bridge
{
    /// <summary>One state of the avatar's AV3 FX controller, reduced to what an ability does per parameter value:
    /// the objects its layer writes on (its mesh binding written active, minus anything also written inactive
    /// along the way - per-frame OFF/ON pairs settle on, matching Edit Mode where the last binding wins),
    /// whether it is its layer's default state, its write_defaults hint, and the transition table leading into
    /// it. Pass-through layers (no settled object changes) report as defaults.</summary>
    public sealed record BridgeFxAbilityState(
        IReadOnlyList<string> ObjectsOn,
        IReadOnlyList<string> ObjectsOff,
        IReadOnlyList<string> StateNames = null,
        bool IsDefault = false,
        IReadOnlyList<BridgeFxTransition> TransitionsIn = null,
        bool? WriteDefaults = null,
        bool Incomplete = false,
        IReadOnlyList<BridgeFxTransition> ExitTransitions = null,
        bool AtRest = false);
}
