using TELNELIN.Core.Domain;

namespace TELNELIN.Core.History;

/// <summary>
/// The avatar body that a history entry wore. Besides the asset id, the prefab path and the
/// package path identify the base.
/// </summary>
public sealed record BaseWear(Guid AssetId, string PrefabPath, string? SceneRoot = null,
    string? PackagePath = null, bool PickedNow = false);
