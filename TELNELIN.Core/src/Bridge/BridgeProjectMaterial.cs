namespace TELNELIN.Core.Bridge;

/// <summary>
/// VRChat プロジェクトの .mat 1 件を Favorites UI に渡す DTO。
/// Path / Name / ShaderName は .mat の YAML から必須で、
/// MainTexturePath はパース失敗時に null。
/// </summary>
public sealed record BridgeProjectMaterial(
    string Path,
    string Name,
    string ShaderName,
    bool Locked,
    bool ShaderMissing,
    string? MainTexturePath);
