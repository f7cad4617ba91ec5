namespace TELNELIN.Core.Bridge;

/// <summary>
/// SPA の ShaderPresets.tsx が扱う 1 件分の DTO。
/// 公開側 pref01_manager の ShaderPreset (Name / NameJa / Category) と
/// AssetPath のタプル。
/// </summary>
public sealed record BridgeShaderPreset(
    string AssetPath,
    string Name,
    string NameJa,
    string Category);
