namespace TELNELIN.Core.Customization;

/// <summary>One row of the Transform tab's object listing (<see cref="TransformObjectRows.Compose"/>).</summary>
/// <param name="Path">The object's scene path.</param>
/// <param name="Kind">What selecting the row selects.</param>
/// <param name="IsCarrier">The row is an attachable carrier.</param>
/// <param name="HasOverride">The project holds a transform override on the path.</param>
/// <param name="CanAttach">The carrier can be attached to a bone.</param>
/// <param name="IsRemoved">A socket or plug the project removed.</param>
/// <param name="SocketId">The project-owned socket's id.</param>
/// <param name="ParentPath">The listed row this one nests under; empty at the top level.</param>
public sealed record TransformObjectRow(
    string Path,
    TransformSelectionKind Kind,
    bool IsCarrier,
    bool HasOverride,
    bool CanAttach,
    bool IsRemoved = false,
    Guid? SocketId = null,
    string ParentPath = "");

/// <summary>An attachable carrier for <see cref="TransformObjectRows.Compose"/>.</summary>
public sealed record TransformCarrierInput
{
    public required string Path { get; init; }

    /// <summary>The carrier can be attached to a bone.</summary>
    public bool CanAttach { get; init; }
}

/// <summary>A socket for <see cref="TransformObjectRows.Compose"/>.</summary>
public sealed record TransformSocketInput
{
    public required string Path { get; init; }

    /// <summary>The id of the project-owned socket at the path; null for a shipped one.</summary>
    public Guid? OwnedId { get; init; }

    /// <summary>The project removed the socket.</summary>
    public bool IsRemoved { get; init; }
}

/// <summary>A plug for <see cref="TransformObjectRows.Compose"/>.</summary>
public sealed record TransformPlugInput
{
    public required string Path { get; init; }

    /// <summary>The project removed the plug.</summary>
    public bool IsRemoved { get; init; }
}

/// <summary>One bone of a worn item for <see cref="TransformObjectRows.Compose"/>.</summary>
public sealed record TransformItemBoneInput
{
    public required string Path { get; init; }

    /// <summary>The item's root path.</summary>
    public required string ItemPath { get; init; }

    /// <summary>The bone's parent path.</summary>
    public string ParentPath { get; init; } = string.Empty;

    /// <summary>The row is the item's root itself.</summary>
    public bool IsItemRoot { get; init; }
}
