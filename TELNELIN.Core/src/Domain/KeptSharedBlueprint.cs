namespace TELNELIN.Core.Domain;

/// <summary>
/// A blueprint kept because other projects still share it.
/// </summary>
public sealed class KeptSharedBlueprint {
    public string BlueprintId { get; set; } = string.Empty;
    /// <summary>
    /// Ids of projects still using the blueprint.
    /// </summary>
    public List<Guid> SharedWith { get; set; } = new List<Guid>();
}
