namespace TELNELIN.Core.Bridge;

/// <summary>
/// asset-resolver の出力 PNG らしき BLOB を 1 件。Type 別に
/// 拡張子機構が複数 PNG を返す場合は配列で並ぶ。
/// </summary>
public sealed record BridgeAssetPreview(
    byte[] Png,
    int Width,
    int Height,
    string? Source = null);
