namespace TELNELIN.Core.Import;

/// <summary>One m_TexEnvs entry of a Unity material: the texture reference, kept verbatim, and its
/// scale and offset.</summary>
public sealed record MaterialTextureSlot(string Reference, float ScaleX, float ScaleY, float OffsetX, float OffsetY)
{
    /// <summary>No texture assigned, at the default scale and offset.</summary>
    public static MaterialTextureSlot Unassigned { get; } = new("{fileID: 0}", 1f, 1f, 0f, 0f);

    /// <summary>True when the reference names a texture rather than Unity's empty <c>{fileID: 0}</c>.</summary>
    public bool IsAssigned => !Reference.Replace(" ", string.Empty, StringComparison.Ordinal).Equals("{fileID:0}", StringComparison.Ordinal);
}

/// <summary>One m_Colors entry of a Unity material.</summary>
public readonly record struct MaterialColor(float R, float G, float B, float A);
