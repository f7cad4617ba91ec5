namespace TELNELIN.Core.Bridge;

/// <summary>Reads an <see cref="InstantiateRefusal"/> off the editor's refusal and says what may heal it.</summary>
public static class InstantiateRefusals
{
    /// <summary>The refusal a NotFound or Precondition failure names by its reason word, or null.</summary>
    public static InstantiateRefusal? From(Exception exception)
    {
        ArgumentNullException.ThrowIfNull(exception);
        return exception is BridgeException { Code: BridgeErrorCode.NotFound or BridgeErrorCode.Precondition } bridge
            ? FromReason(bridge.Reason)
            : null;
    }

    /// <summary>The refusal a wire reason word names (the member's name in camel case), or null.</summary>
    public static InstantiateRefusal? FromReason(string? reason) => reason switch
    {
        "prefabMissing" => InstantiateRefusal.PrefabMissing,
        "notAGameObject" => InstantiateRefusal.NotAGameObject,
        "brokenVariant" => InstantiateRefusal.BrokenVariant,
        "brokenPrefab" => InstantiateRefusal.BrokenPrefab,
        "parentNotFound" => InstantiateRefusal.ParentNotFound,
        "dependencyMissing" => InstantiateRefusal.DependencyMissing,
        _ => null,
    };

    /// <summary>Whether an asset refresh may make the prefab placeable: it or what it needs may only be unimported yet.</summary>
    public static bool RefreshMayHeal(InstantiateRefusal? refusal) =>
        refusal is InstantiateRefusal.PrefabMissing or InstantiateRefusal.DependencyMissing or InstantiateRefusal.BrokenVariant;

    /// <summary>Whether restoring the asset's own missing files may make the prefab placeable.</summary>
    public static bool OwnFilesMayHeal(InstantiateRefusal? refusal) =>
        refusal is InstantiateRefusal.PrefabMissing or InstantiateRefusal.DependencyMissing or InstantiateRefusal.BrokenVariant;
}
