using System.Collections.Generic;

namespace TELNELIN.Core.Bridge
{
    /// <summary>
    /// Three-way resolution of one pin's reach through the rank chain.
    /// </summary>
    public sealed record BridgeRankReach(
        IReadOnlyList<BridgeRankPin> PinnedBy,
        IReadOnlyList<BridgeRankPin> PinnedByWithoutOffAtRest,
        bool ParticleLevers);
}
