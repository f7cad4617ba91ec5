/*
 * Estimates how many bits of the avatar's shared parameter space toggles and build-time menu items
 * will take. CostOf weighs a single toggle by its kind, and ProjectedCost sums that weight over a
 * list. BuildTimeBits sums the ParamBits of menu items that ShipsAtBuild keeps and that come from
 * one of three sources. TakeOverBudget adds these figures to the descriptor bits and compares the
 * total with a limit.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// アバター全体が共有するパラメータスペース（合計 256bit）の見積り。
/// </summary>
public static class ParameterBudget
{
    /// <summary>上限（桁数）。</summary>
    public const int DefaultMaxBits = 256;

    /// <summary>図形トグル1件のおおよその容量（桁数）。Slider=8 / Menu=0 / それ以外=1。</summary>
    public static int CostOf(AbilityToggle toggle)
    {
        ArgumentNullException.ThrowIfNull(toggle);
        return toggle.Kind switch
        {
            ToggleKind.Slider => 8,
            ToggleKind.Menu => 0, // 届くアイテムに数えるひも（ParamBits）ですでに勘定ずみ
            _ => 1,
        };
    }

    /// <summary>設定済みの図形トグル列の容量見積り合計。Menu は届くアイテムに数えるひも
    /// （<see cref="BuildTimeBits"/>）で勘定ずみのため 0。</summary>
    public static int ProjectedCost(IEnumerable<AbilityToggle> toggles)
    {
        ArgumentNullException.ThrowIfNull(toggles);
        return toggles.Sum(CostOf);
    }

    /// <summary>
    /// ビルド時に足されるメニュー項目（vrcfury / socket / modularAvatar）のひもの桁の合計。
    /// </summary>
    public static int BuildTimeBits(
        IEnumerable<BridgeMenuItem> items, IReadOnlySet<string>? lifted = null)
    {
        ArgumentNullException.ThrowIfNull(items);

        // Items that ShipsAtBuild leaves out never count, and neither do items from any source
        // other than these three.
        var paramAdded = ShipsAtBuild.Items(items, lifted)
            .Where(i => i.Source is "vrcfury" or "socket" or "modularAvatar")
            .ToList();

        // 同じひもに複数が乗っている場合はビルドがひとつへまとめるので、
        // ひも名で一度だけ合算する。
        var paramBits = paramAdded
            .Where(i => !string.IsNullOrEmpty(i.Parameter))
            .GroupBy(i => i.Parameter!, StringComparer.Ordinal)
            .Sum(g => g.First().ParamBits ?? 0);
        // Items without a parameter name can't be merged, so each one counts on its own, and a
        // null ParamBits counts as 0. Example: two items on "Hat" with 1 bit each plus one unnamed
        // 8-bit item give 1 + 8 = 9. Only the first item's bits are used for each name.
        var noParamBits = paramAdded
            .Where(i => string.IsNullOrEmpty(i.Parameter))
            .Sum(i => i.ParamBits ?? 0);

        return paramBits + noParamBits;
    }
}
