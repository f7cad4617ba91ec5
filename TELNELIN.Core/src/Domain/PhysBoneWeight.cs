namespace TELNELIN.Core.Domain;

/// <summary>
/// A weight assigned to the PhysBone under one root path.
/// </summary>
public sealed class PhysBoneWeight
{
    /// <summary>
    /// The PhysBone owner's path under the prefab root.
    /// </summary>
    public string RootPath
    {
        get;
        // Null becomes empty, so readers never need a null check.
        set => field = value ?? string.Empty;
    } = string.Empty;

    /// <summary>
    /// The bone's weight; 1 by default.
    /// </summary>
    public double Weight { get; set; } = 1.0;
}
