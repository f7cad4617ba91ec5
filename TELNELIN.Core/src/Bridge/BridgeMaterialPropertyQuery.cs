using System.Collections.Generic;

namespace TELNELIN.Core.Bridge
{
    /// <summary>Properties to return per matched material. AllColors returns every _Color* property the shader
    /// declares, keyed by its own property name; otherwise only the listed ColorProps are returned.</summary>
    public sealed record BridgeMaterialPropertyQuery(
        IReadOnlyList<string> ColorProps = null,
        IReadOnlyList<string> FloatProps = null,
        IReadOnlyList<string> TextureProps = null,
        bool AllColors = false);
}
