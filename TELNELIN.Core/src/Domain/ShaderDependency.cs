using TELNELIN.Core.Customization;

namespace TELNELIN.Core.Domain;

/// <summary>
/// A shader family that a costume's materials depend on, and what its bundle should do about it.
/// </summary>
public sealed class ShaderDependency
{
    /// <summary>
    /// The shader family the costume's materials use.
    /// </summary>
    public ShaderFamily Family { get; set; }

    /// <summary>
    /// The shader package version concerned, if known.
    /// </summary>
    public string? Version { get; set; }

    /// <summary>
    /// What the costume's bundle should do about the family.
    /// </summary>
    public ShaderDependencyKind Kind { get; set; }

    /// <summary>
    /// The payload roots the family needs, in the order they import.
    /// </summary>
    public IList<string> PayloadRoots { get; set; } = new List<string>();

    /// <summary>
    /// The package to ship the family's files from, if any.
    /// </summary>
    public string? PackagePath { get; set; }

    /// <summary>
    /// Whether the shader copy is the Pro edition.
    /// </summary>
    public bool IsPro { get; set; }

    /// <summary>
    /// The number of materials using the family.
    /// </summary>
    public int MaterialCount { get; set; }

    /// <summary>
    /// How many of <see cref="MaterialCount"/> are locked.
    /// </summary>
    public int LockedMaterialCount { get; set; }
}
