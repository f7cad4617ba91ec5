namespace TELNELIN.Core.Domain;

/// <summary>
/// A smaller variant derived from one project.
/// </summary>
public sealed class LiteVersion
{
    public Guid SourceProjectId { get; set; }

    /// <summary>
    /// Kept as text while TargetRank is an enum.
    /// </summary>
    public string SourceRank { get; set; }

    public LiteRank TargetRank { get; set; }
}
