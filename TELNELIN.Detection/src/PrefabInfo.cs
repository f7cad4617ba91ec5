namespace TELNELIN.Detection;

/// <summary>Lightweight, attachable description of a Unity prefab asset.</summary>
public sealed class PrefabInfo
{
    /// <summary>Root GameObject name. May be null when not present.</summary>
    public string? RootName { get; init; }

    /// <summary>Every GameObject name found while reading the .prefab (roots plus children).</summary>
    public required IReadOnlySet<string> GameObjectNames { get; init; }

    /// <summary>Script (MonoBehaviour) asset GUIDs the prefab references.</summary>
    public required IReadOnlySet<string> ScriptGuids { get; init; }

    /// <summary>True when a VRC AvatarDescriptor component is referenced.</summary>
    public bool HasAvatarDescriptor { get; init; }

    /// <summary>True when an SDK 2 VRCAvatarDescriptor script is referenced.</summary>
    public bool IsLegacySdk2Avatar { get; init; }

    /// <summary>Local file ID of the root GameObject, when known.</summary>
    public long? RootObjectId { get; init; }

    /// <summary>True when the asset is binary-serialized.</summary>
    public bool Binary { get; init; }

    /// <summary>True when the prefab metadata was truncated.</summary>
    public bool Truncated { get; init; }

    /// <summary>Asset GUIDs of referenced source prefabs.</summary>
    public required IReadOnlySet<string> SourceGuids { get; init; }

    /// <summary>Asset GUIDs referenced as mesh sources.</summary>
    public required IReadOnlySet<string> MeshGuids { get; init; }

    /// <summary>Asset GUIDs directly referenced as material sources.</summary>
    public required IReadOnlySet<string> MaterialGuids { get; init; }

    /// <summary>VCC package identifiers found in the prefab's containing package context when known.</summary>
    public required IReadOnlySet<string> PackageIds { get; init; }

    /// <summary>Count of observed SkinnedMeshRenderer components.</summary>
    public int SkinnedMeshRendererCount { get; init; }

    /// <summary>Mesh GUIDs referenced by SkinnedMeshRenderer components.</summary>
    public IReadOnlySet<string> SkinnedMeshGuids { get; init; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>Referenced mesh GUIDs assigned to any MeshRenderer or SkinnedMeshRenderer component.</summary>
    public IReadOnlySet<string> RendererMeshGuids { get; init; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    /// <summary>VRC avatar roots with their prefab source identity.</summary>
    public IReadOnlyList<AvatarRootInfo> AvatarDescriptorRoots { get; init; } = [];

    /// <summary>True when analysis observed every VRC AvatarDescriptor root.</summary>
    public bool AvatarRootsComplete { get; init; } = true;

    /// <summary>Sources of avatar instances that carry no name.</summary>
    public IReadOnlyList<string> UnnamedAvatarInstanceSources { get; init; } = [];
    /// <summary>SPS plug marker count observed in the prefab.</summary>
    public int SpsPlugCount { get; init; }
    /// <summary>Udon behaviour component count observed in the prefab.</summary>
    public int UdonBehaviourCount { get; init; }
    /// <summary>MeshRenderer component count observed in the prefab.</summary>
    public int MeshRendererCount { get; init; }

    /// <summary>
    /// Internal and nullable, so it is absent from the public surface and code outside this
    /// assembly never sees it. Any reader inside the assembly must handle null, because nothing
    /// here requires it to be set. Like the other properties it is init-only, so a graph attached
    /// at construction cannot be swapped later.
    /// </summary>
    internal PrefabGraph? Graph { get; init; }
}
