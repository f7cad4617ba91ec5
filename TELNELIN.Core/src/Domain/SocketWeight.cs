namespace TELNELIN.Core.Domain;

/// <summary>
/// A weight assigned to the socket under one path.
/// </summary>
public sealed class SocketWeight
{
    /// <summary>
    /// The socket's path under the prefab root.
    /// </summary>
    public string Path
    {
        get;
        // Null becomes empty, so readers never need a null check.
        set => field = value ?? string.Empty;
    } = string.Empty;

    /// <summary>
    /// The socket's weight; 1 by default.
    /// </summary>
    public double Weight { get; set; } = 1.0;
}
