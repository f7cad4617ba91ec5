using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// プリセットの「シェーダー指定 + プロパティ差分」を .lap (JSON) や SPA ブリッジへ
/// 受け渡す中立 DTO。IShaderValueReader から取得した値を詰めて、
/// IShaderValueWriter で .mat に適用する想定。
/// </summary>
public sealed record BridgeShaderPresetDiff(
    string Shader,
    int? RenderQueue,
    IReadOnlyDictionary<string, string> Colors,
    IReadOnlyDictionary<string, double> Floats,
    IReadOnlyDictionary<string, IReadOnlyList<double>> Vectors,
    IReadOnlyDictionary<string, string> Textures,
    IReadOnlyDictionary<string, IReadOnlyList<double>> TexturesST);
