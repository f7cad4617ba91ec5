using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// <c>build/run</c>'s <c>textureQuality</c> field — the atlas texture tier and per-texture overrides.
/// </summary>
public sealed record BridgeTextureQualitySpec(
    bool? Compress = null,
    IReadOnlyList<BridgeTextureQualityEntry>? Entries = null);
