namespace TELNELIN.Core.Bridge;

/// <summary>hierarchy snapshot proto</summary>
public sealed record BridgeSceneRoots(IReadOnlyList<string> Roots, string? ActiveScene = null, int? SceneCount = null);

/// <summary>open scenes wire state</summary>
public sealed record BridgeSceneState(string Path, bool Dirty, IReadOnlyList<string> Loaded)
{
    /// <summary>open scene count, excluding NDMF preview scenes</summary>
    public int SceneCount => Loaded.Count(scene => !IsNdmfPreview(scene));

    /// <summary>true when dirty or any non-preview loaded scene carries the dirty mark</summary>
    public bool HasUnsavedChanges => Dirty || Loaded.Any(scene => scene.EndsWith(DirtyMark, StringComparison.Ordinal) && !IsNdmfPreview(scene));

    /// <summary>
    /// Loaded scene names flagged with this suffix count as unsaved; the match is ordinal and only
    /// at the end, so a name merely containing " *" elsewhere is not dirty.
    /// </summary>
    private const string DirtyMark = " *";
    /// <summary>
    /// Loaded scenes containing this text are left out of both the scene count and the unsaved
    /// check, though the top-level Dirty flag still applies.
    /// </summary>
    private const string NdmfPreviewScene = "___NDMF Preview___";

    private static bool IsNdmfPreview(string scene) => scene.Contains(NdmfPreviewScene, StringComparison.Ordinal);
}

/// <summary>object query response proto</summary>
public sealed record BridgeObjectQueryResult(int? RootMatchCount, int MatchCount, bool Exists,
    IReadOnlyList<BridgeObjectMatch> Matches);

/// <summary>single hierarchy match from an object query</summary>
public sealed record BridgeObjectMatch(string Root, string Path, bool ActiveSelf, bool ActiveInHierarchy,
    IReadOnlyList<string> ChildNames, IReadOnlyList<string> ComponentTypes,
    string? PrefabPath = null, bool FromPrefabContents = false);

/// <summary>
/// Reports the prefab written for a promoted scene avatar; StrippedMissingScripts defaults to zero
/// when none were removed.
/// </summary>
public sealed record BridgePromoteSceneAvatarResult(string PrefabPath, string Root, bool Replaced,
    IReadOnlyList<BridgeSceneAvatarRoot> Roots, int StrippedMissingScripts = 0, string? RootPath = null);
