using TELNELIN.Core.Customization;

namespace TELNELIN.Detection;

/// <summary>
/// Shader asset GUIDs this build knows, so a material that names one is read as needing that
/// shader family. The catalog is the stock UTS2 shaders of <see cref="UtsShaders"/>.
/// </summary>
internal static class ShaderGuids
{
    /// <summary>A known shader: its family, and the version and edition the GUID pins, where it pins one.</summary>
    internal readonly record struct Marker(ShaderFamily Family, string? Version, bool IsPro);

    internal static bool TryGet(string guid, out Marker marker)
    {
        if (UtsShaders.TryGet(guid, out _))
        {
            marker = new Marker(ShaderFamily.Uts, null, false);
            return true;
        }
        marker = default;
        return false;
    }
}
