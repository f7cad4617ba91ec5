using System.Collections.Generic;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>What setting the standard sockets recorded, created, skipped and fell back on.</summary>
public sealed record StandardSocketSetResult(
    StandardSocketSet Recorded,
    IReadOnlyList<BridgeStandardSocketCreated> Created,
    IReadOnlyList<BridgeStandardSocketSkipped> Skipped,
    IReadOnlyList<string> Fallbacks,
    bool SoundEffects);

/// <summary>What removing the standard sockets took off and what it kept.</summary>
public sealed record StandardSocketRemoveResult(
    IReadOnlyList<BridgeStandardSocketRemoved> Removed,
    IReadOnlyList<BridgeStandardSocketKept> Kept,
    bool SoundEffectsRemoved,
    bool HolderRemoved,
    int RowsPruned);
