namespace TELNELIN.Core.Domain;

/// <summary>
/// One setting of a removed piece, kept so it can be restored; exactly one of its payloads is expected to be set.
/// </summary>
public sealed class TakenOffPieceSetting
{
    /// <summary>
    /// Name and path fields locate the piece to restore; the payload fields hold the setting
    /// itself.
    /// </summary>
    public Guid AssetId { get; set; }

    public string BaseKey { get; set; } = string.Empty;
    public string InstanceName { get; set; } = string.Empty;
    public string PrefabPath { get; set; } = string.Empty;
    public string RelativePath { get; set; } = string.Empty;

    public BuiltInPartOverride? Part { get; set; }
    public TransformOverride? Transform { get; set; }
    public PhysBoneSelection? Physics { get; set; }
    public OutfitAttachment? Attachment { get; set; }
    public MaterialCustomization? Material { get; set; }
    public SocketOverride? SocketOverride { get; set; }
    public PlugOverride? PlugOverride { get; set; }
    public PhysBoneWeight? PhysBoneWeight { get; set; }
    public SocketWeight? SocketWeight { get; set; }
    public DecimationBias? DecimationBias { get; set; }
    public TextureBias? TextureBias { get; set; }

    /// <returns>
    /// The path of the first payload that is set, or <c>null</c> where none is.
    /// </returns>
    public string? SettingPath() =>
        Part?.Path ?? Transform?.Path ?? Physics?.RootPath ?? Attachment?.Path ?? Material?.RendererPath ??
        SocketOverride?.Path ?? PlugOverride?.Path ?? PhysBoneWeight?.RootPath ?? SocketWeight?.Path ??
        DecimationBias?.Path ?? TextureBias?.RendererPath;

    /// <returns>
    /// Whether the payload applies only to the same prefab.
    /// </returns>
    public bool SamePrefabOnly() =>
        Material is not null || SocketOverride is not null || PlugOverride is not null || PhysBoneWeight is not null ||
        SocketWeight is not null || DecimationBias is not null || TextureBias is not null;

    /// <returns>
    /// Whether exactly one payload is set.
    /// </returns>
    public bool HasOnePayload() =>
        new object?[]
        {
            Part, Transform, Physics, Attachment, Material, SocketOverride, PlugOverride, PhysBoneWeight,
            SocketWeight, DecimationBias, TextureBias
        }.Count(p => p is not null) == 1;
}
