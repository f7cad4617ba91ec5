/*
 * Works out which adopted parameter names must be dropped so that the projected parameter use fits
 * under the bit limit. KeptSynced builds the inputs from the project (the adopted names, an FX
 * trace and the lifted parts), calls Denied, and passes the denied set to
 * ToggleService.KeptForTakeOvers. Denied runs FreeableParameters twice, once without and once with
 * the adopted set. Names that are freed only when adoption is dropped become candidates, and
 * Denied drops them one by one until the total fits.
 */
namespace TELNELIN.Core.Toggles;

using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Upload;

/// <summary>
/// 引き継ぎトグルの占有を、メニューに座を占めないツールの退避が空けた予算で足りるだけ
/// まで絞った集合。
/// </summary>
public static class TakeOverBudget
{
    /// <summary>
    /// 採用後の本体メニュー（<see cref="ToggleService.AdoptedParameters"/>）を入力に、
    /// 予算を超えるなら、予算との差を埋めるだけの足りる数を落とし（<see cref="Denied"/>）、
    /// 残りを実施へ移す。
    /// </summary>
    public static IReadOnlySet<string> KeptSynced(
        AvatarProject project,
        IReadOnlyDictionary<string, PieceCoverage> coverage,
        IReadOnlyList<BridgeMenuItem> menuItems,
        IReadOnlyList<BridgeFxAbility> fxAbilities,
        IReadOnlyList<BridgeAvatarParameter> assetRows,
        IEnumerable<string> hiddenMenuPaths,
        IEnumerable<string> movedMenuPaths,
        int descriptorBits,
        int maxBits)
    {
        ArgumentNullException.ThrowIfNull(project);
        var adopted = ToggleService.AdoptedParameters(project, coverage);
        // A null fxAbilities gives a null trace, which is passed on to FreeableParameters as it
        // is.
        var trace = fxAbilities is null ? null : RemovalPlanning.PlannerTrace(fxAbilities);
        var adoptedDenied = Denied(
            menuItems, trace, assetRows, hiddenMenuPaths, movedMenuPaths, adopted,
            descriptorBits, ParameterBudget.ProjectedCost(project.Toggles), maxBits,
            OutfitSwitch.LiftedParts(project, planning: false));
        return ToggleService.KeptForTakeOvers(project, adopted, adoptedDenied);
    }

    /// <summary>
    /// 採用を残すと空かなくなる名前を、桁の大きい順（同桁なら名前順）に、超過が上限内に
    /// 収まるまで落とした集合。採用行も素材の行もなければ空。
    /// </summary>
    public static IReadOnlySet<string> Denied(
        IReadOnlyList<BridgeMenuItem> menuItems,
        IReadOnlyList<BridgeFxAbility> fxAbilities,
        IReadOnlyList<BridgeAvatarParameter> assetRows,
        IEnumerable<string> hiddenMenuPaths,
        IEnumerable<string> movedMenuPaths,
        IReadOnlySet<string> adopted,
        int descriptorBits,
        int projectedToggleBits,
        int maxBits,
        IReadOnlySet<string>? lifted = null)
    {
        ArgumentNullException.ThrowIfNull(menuItems);
        ArgumentNullException.ThrowIfNull(hiddenMenuPaths);
        ArgumentNullException.ThrowIfNull(adopted);

        var adoptedDenied = new HashSet<string>(StringComparer.Ordinal);
        // With nothing adopted or no asset rows there is nothing to trade, so the empty set means
        // that no adopted name is denied.
        if (adopted.Count == 0 || assetRows is null || assetRows.Count == 0)
        {
            return adoptedDenied;
        }

        var hidden = hiddenMenuPaths.ToList();
        var movedPaths = movedMenuPaths is null ? null : movedMenuPaths.ToList();

        var freedAlone = FreeableParameters.Compute(
            menuItems, fxAbilities, assetRows, hidden, movedPaths, null, lifted);
        var freedKept = FreeableParameters.Compute(
            menuItems, fxAbilities, assetRows, hidden, movedPaths, adopted, lifted);

        // Despite its name, overBy holds the projected total while adoption is kept, and it is
        // compared with maxBits below. Example: descriptor 200 + toggles 40 + build-time 30 −
        // freed 10 gives 260.
        var overBy = descriptorBits + projectedToggleBits
            + ParameterBudget.BuildTimeBits(menuItems, lifted) - freedKept.Bits;
        // The candidates are the names that are freeable alone but not while adoption is kept.
        // They are taken largest first, with ties broken by ordinal name, so the result is
        // deterministic.
        foreach (var name in freedAlone.Names
                     .Where(n => !freedKept.Names.Contains(n, StringComparer.Ordinal))
                     .OrderByDescending(n => freedAlone.BitsByName[n])
                     .ThenBy(n => n, StringComparer.Ordinal))
        {
            // The check comes before each drop, so nothing is denied when the total is already
            // within the limit. With 260 against 256, dropping one 8-bit name gives 252 and stops.
            // If the candidates run out, the partial set is returned.
            if (overBy <= maxBits)
            {
                break;
            }

            adoptedDenied.Add(name);
            overBy -= freedAlone.BitsByName[name];
        }

        return adoptedDenied;
    }
}
