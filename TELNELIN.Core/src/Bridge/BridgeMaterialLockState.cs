namespace TELNELIN.Core.Bridge;

/// <summary>
/// Material ロック状態を SPA に渡す中立 DTO。
/// Locked = _Locked タグが "1" かどうか。
/// </summary>
public sealed record BridgeMaterialLockState(bool Locked, string ShaderName);
