using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Domain;

/// <summary>
/// Records one outfit that was put into the avatar's scene.
/// </summary>
public sealed class AppliedOutfit
{
    /// <summary>Which library item was applied.</summary>
    public Guid AssetId { get; set; }

    /// <summary>Prefab path, relative to the avatar project's Assets folder, that the file was imported at.</summary>
    public string PrefabPath { get; set; } = string.Empty;

    /// <summary>GameObject name inside the scene hierarchy.</summary>
    public string InstanceName { get; set; } = string.Empty;

    /// <summary>
    /// UTC at construction.
    /// </summary>
    public DateTimeOffset AppliedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// The .unitypackage this outfit was applied from, when known.
    /// </summary>
    public string? PackagePath { get; set; }

    /// <summary>
    /// The outfit instance's name as an escaped scene path segment.
    /// </summary>
    public string ScenePath()
    {
        // Escapes only InstanceName, so the result is one path segment, not the path from the
        // scene root. It is computed on each call, so it follows renames.
        return ScenePathSegments.Escape(InstanceName);
    }

    /// <summary>The outfit's category; null when not reported.</summary>
    public AssetCategory? Category { get; set; }

    /// <summary>The anchor the outfit was put under.</summary>
    public Guid? AnchorId { get; set; }

    public string? AnchorPath { get; set; }

    /// <summary>Where the outfit's pieces are attached.</summary>
    public List<OutfitAttachment> Attachments { get; set; } = new();
}

/// <summary>Where one piece of an applied outfit is attached: an anchor or a bone; Path is where the piece sits.</summary>
public sealed class OutfitAttachment
{
    public string Path { get; set; } = string.Empty;
    public Guid? AnchorId { get; set; }
    public string? BonePath { get; set; }
    /// <summary>
    /// Any non-empty BonePath makes this a bone attachment, even when AnchorId is also set. An
    /// empty string counts as no bone.
    /// </summary>
    public bool IsBone => !string.IsNullOrEmpty(BonePath);

    /// <summary>True when the attachment is parented to an anchor.</summary>
    public bool IsAnchor => AnchorId is not null;
}

/// <summary>Where an outfit is attached: an anchor, a bone, or neither.</summary>
public readonly record struct AttachmentTarget(Guid? AnchorId, string? BonePath)
{
    /// <summary>
    /// Same as default: both AnchorId and BonePath are null.
    /// </summary>
    public static AttachmentTarget None => default;
    /// <summary>
    /// An empty BonePath counts as absent, so (null, "") is None as well as default.
    /// </summary>
    public bool IsNone => AnchorId is null && string.IsNullOrEmpty(BonePath);
}
