using System.Collections.Generic;

namespace TELNELIN.Core.Bridge
{
    /// <summary>
    /// What the pre-load poor-machine clamp did to the planned stage.
    /// </summary>
    public sealed record BridgeParticleBudgetSummary(
        bool ClampArmed = false,
        bool RungArmed = false,
        int MaterialLimit = 0,
        int SystemLimit = 0,
        int ParticleLimit = 0,
        int ClampedSystems = 0,
        long ParticlesBeforeClamp = 0,
        IReadOnlyList<BridgeParticleClampRow> Clamped = null,
        IReadOnlyList<BridgeParticleUnknownRow> Unknown = null,
        int MaterialsBefore = 0,
        int SystemsBefore = 0,
        long ParticlesBefore = 0,
        bool NotNeeded = false,
        bool Engaged = false,
        string Skip = null,
        IReadOnlyList<string> RankPinnedBy = null,
        int Candidates = 0,
        IReadOnlyList<BridgeParticleRemoval> Removed = null,
        int DeadRemoved = 0,
        int ToggledRemoved = 0,
        int RemovedMaterialSlots = 0,
        int Skipped = 0,
        string SkipReason = null,
        int MaterialsAfter = 0,
        int SystemsAfter = 0,
        long ParticlesAfter = 0,
        IReadOnlyList<string> AtPoorLimit = null,
        string Warning = null,
        string PredictionWarning = null);
}
