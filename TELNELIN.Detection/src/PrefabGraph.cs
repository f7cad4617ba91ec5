using System.Collections.Generic;

namespace TELNELIN.Detection;

/// <summary>Scene graph extracted from prefab YAML for reference counting.</summary>
internal sealed class PrefabGraph
{
    /// <summary>GameObject name and active flag by file id.</summary>
    public required IReadOnlyDictionary<long, (string Name, bool Active)> Objects { get; init; }

    /// <summary>Transform file id to owning GameObject, parent transform, and child file ids.</summary>
    public required IReadOnlyDictionary<long, (long GameObjectFileId, long ParentTransformFileId, IReadOnlyList<long> ChildFileIds)> Transforms { get; init; }

    /// <summary>Component file id to owning GameObject file id and editor script file id.</summary>
    public required IReadOnlyDictionary<long, (long GameObjectFileId, long EditorScriptFileId)> Stripped { get; init; }

    /// <summary>PrefabInstance file id to source prefab GUID and object modifications.</summary>
    public required IReadOnlyDictionary<long, PrefabGraphInstance> Instances { get; init; }

    /// <summary>GameObject file id owning each mesh renderer.</summary>
    public required IReadOnlyList<long> RendererOwners { get; init; }

    /// <summary>GameObject file id owning each Cloth or VRCPhysBoneCollider component.</summary>
    public IReadOnlyList<long> EffectOwners { get; init; } = [];
}
