namespace TELNELIN.Core.Domain;

/// <summary>
/// The outcome of importing one unitypackage of an archive.
/// </summary>
public sealed class PackageImport
{
    /// <summary>
    /// Where inside the archive the unitypackage sits.
    /// </summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>
    /// The package's own name.
    /// </summary>
    public string Package { get; set; } = string.Empty;

    /// <summary>
    /// Identifies the asset from which the package came.
    /// </summary>
    public Guid AssetId { get; set; }

    /// <summary>
    /// Whether the import stopped short of the end.
    /// </summary>
    public bool Interrupted { get; set; }
}
