/*
 * Carries a toggle failure as one exception type: a ToggleError code, plus an optional ability
 * name and per-row blocked-switch details that are set through init. BlockedSwitches defaults to
 * an empty list, never null.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// トグル処理の失敗。種類ごとにサブクラスを増やさない。
/// </summary>
public sealed class ToggleException : Exception
{
    public ToggleException(ToggleError error, string message, Exception? inner = null)
        : base(message, inner)
    {
        Error = error;
    }

    public ToggleError Error { get; }

    /// <summary>対象トグルの表示名。</summary>
    public string? Ability { get; init; }

    /// <summary>遮られた切替の各行の内訳。</summary>
    public IReadOnlyList<PieceSwitchBlocked> BlockedSwitches { get; init; } = [];
}
