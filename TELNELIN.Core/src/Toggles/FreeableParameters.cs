using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// Decides which avatar-asset parameter rows a hidden menu scope frees,
/// and keeps account of every hidden row it leaves in place.
/// </summary>
/// <remarks>
/// <para>
/// <b>Why names, not parameters.</b> <see cref="Names"/> are avatar-asset
/// parameter <em>names</em>, unique: a name reached from several hidden
/// menu items is counted once.
/// </para>
/// <para>
/// <b>Coverage is closed, not best-effort.</b> <see cref="Kept"/> accounts
/// for every hidden menu item that is not freed, with its reason.
/// </para>
/// <para>
/// <b>The build ships at the build menu state</b>
/// (<see cref="ShipsAtBuild"/>): menu items and abilities are folded to it
/// before any decision is taken.
/// </para>
/// </remarks>
public sealed class FreeableParameters
{
    private FreeableParameters(IReadOnlyList<string> names, IReadOnlyList<KeptParameter> kept, int bits)
    {
        Names = names;
        Kept = kept;
        Bits = bits;
    }

    /// <summary>
    /// Avatar-asset parameter names, unique — exactly the freeable rows.
    /// </summary>
    public IReadOnlyList<string> Names { get; }

    /// <summary>
    /// Avatar-asset parameter name → bits, for every freeable name.
    /// </summary>
    public IReadOnlyDictionary<string, int> BitsByName { get; private init; } = new Dictionary<string, int>(StringComparer.Ordinal);

    /// <summary>
    /// The sum over <see cref="BitsByName"/> — what this selection frees.
    /// </summary>
    public int Bits { get; }

    /// <summary>
    /// Hidden rows left in place, one per hidden menu item that is not
    /// freed, with the reason it was kept.
    /// </summary>
    public IReadOnlyList<KeptParameter> Kept { get; }

    /// <summary>
    /// Holds menu paths, not parameter names, so Frees answers per hidden item even when several
    /// items share one freed name.
    /// </summary>
    private HashSet<string> _counted = new(StringComparer.Ordinal);

    /// <summary>Whether the hidden menu item at <paramref name="menuPath"/> was freed.</summary>
    public bool Frees(string menuPath) => _counted.Contains(menuPath);

    /// <param name="menuItems">Live menu items, folded to the build state.</param>
    /// <param name="fxAbilities">
    /// Lifted abilities — the effects decision. May be <c>null</c> or empty.
    /// </param>
    /// <param name="assetRows">
    /// The avatar-asset parameter rows. <c>null</c> or empty keeps every
    /// hidden row as not readable.
    /// </param>
    /// <param name="hiddenMenuPaths">
    /// The menu-hide decisions as paths.
    /// </param>
    /// <param name="movedMenuPaths">
    /// Paths the same decisions move — the scope runs on effective paths
    /// (<see cref="HiddenMenuScope"/>).
    /// </param>
    /// <param name="telnelinDriven">
    /// Parameter names TELNELIN drives itself; counted as in use alongside the
    /// parameters of visible menu items.
    /// </param>
    /// <param name="lifted">
    /// Paths to keep as serialized when folding to the build state.
    /// </param>
    public static FreeableParameters Compute(
        IReadOnlyList<BridgeMenuItem> menuItems,
        IReadOnlyList<BridgeFxAbility>? fxAbilities,
        IReadOnlyList<BridgeAvatarParameter>? assetRows,
        IEnumerable<string> hiddenMenuPaths,
        IEnumerable<string>? movedMenuPaths = null,
        IEnumerable<string>? telnelinDriven = null,
        IReadOnlySet<string>? lifted = null
    )
    {
        ArgumentNullException.ThrowIfNull(menuItems);
        ArgumentNullException.ThrowIfNull(hiddenMenuPaths);
        // Fold first so hide, share and ability decisions all see the build menu state rather than
        // the live one.
        menuItems = ShipsAtBuild.Items(menuItems, lifted);
        fxAbilities = ShipsAtBuild.Abilities(fxAbilities, lifted);

        var scope = HiddenMenuScope.Create(hiddenMenuPaths, movedMenuPaths);
        if (scope.IsEmpty)
            return None;

        // Only items under the effective scope count; an item beneath a moved path is never
        // hidden.
        var hidden = menuItems.Where(i => scope.IsHidden(i.Path)).ToList();
        if (hidden.Count == 0)
            return None;

        // No asset rows, no decision: every hidden row is kept as not readable.
        if (assetRows == null || assetRows.Count == 0)
        {
            string[] noRows = [];
            // With no asset rows there is nothing to read bits or sync state from, so every hidden
            // item is kept with zero bits.
            IReadOnlyList<KeptParameter> plainKept = [.. hidden.Select(i => new KeptParameter(
                i.Path, i.Parameter, 0, KeptReason.NotReadable))];
            return new FreeableParameters(noRows, plainKept, 0);
        }

        var byName = new Dictionary<string, BridgeAvatarParameter>(StringComparer.Ordinal);
        foreach (var row in assetRows)
            byName.TryAdd(row.Name, row);

        var transitions = fxAbilities ?? [];
        // With no abilities the verdict map stays empty, so the custom lookup below finds no
        // sharing.
        var effects = transitions.Count == 0
            ? new Dictionary<BridgeFxAbility, bool>(ReferenceEqualityComparer.Instance)
            : scope.FullyHidden(AbilityEffects.Build(menuItems, transitions, lifted), transitions);

        // Which abilities reference each parameter.
        var custom = new Dictionary<string, List<BridgeFxAbility>>(StringComparer.Ordinal);
        foreach (var ability in transitions)
        foreach (var reference in ability.Parameters)
        {
            // Builds a reverse index parameter to abilities; an ability listing a name twice
            // appears twice, which does not change the Any check.
            if (!custom.TryGetValue(reference, out var sharing))
                custom[reference] = sharing = [];
            sharing.Add(ability);
        }

        // Parameters still in use: TELNELIN-driven names and those of visible
        // menu items.
        var visibleByParameter = new HashSet<string>(
            telnelinDriven ?? [],
            StringComparer.Ordinal
        );
        foreach (var item in menuItems)
        {
            var reference = item.Parameter;
            // A null or empty parameter on a visible item blocks nothing.
            if (reference is { Length: > 0 } && !scope.IsHidden(item.Path))
                visibleByParameter.Add(reference);
        }

        var freeableNames = new List<string>();
        var bitsByName = new Dictionary<string, int>(StringComparer.Ordinal);
        HashSet<string> counted = new(StringComparer.Ordinal);
        List<KeptParameter> keptBook = [];
        foreach (var item in hidden)
        {
            var reference = item.Parameter;
            // Checked before the asset lookup, so an unnamed item never reaches KeptFor and is
            // booked by its own ParamBits, zero when absent.
            if (reference == null || reference.Length == 0)
            {
                // No parameter name: kept by its committed bits.
                keptBook.Add(
                    new KeptParameter(
                        item.Path,
                        null,
                        item.ParamBits ?? 0,
                        IsBuildTimeSource(item.Source) ? KeptReason.BuildTimeRow : KeptReason.NoParameter
                    )
                );
                continue;
            }
            // A name the asset rows lack is kept as build-time even if it would otherwise be
            // freeable.
            if (!byName.TryGetValue(reference, out var row))
            {
                // Not among the avatar-asset rows: a build-time name.
                keptBook.Add(
                    new KeptParameter(
                        item.Path,
                        reference,
                        item.ParamBits ?? 0,
                        KeptReason.BuildTimeName
                    )
                );
                continue;
            }
            var kept = KeptFor(reference, row, visibleByParameter, custom, effects);
            if (kept is { } reason)
            {
                keptBook.Add(new KeptParameter(item.Path, reference, row.Bits, reason));
                continue;
            }
            // Every freed item path is recorded, even when its name was already counted by an
            // earlier item.
            _ = counted.Add(item.Path);
            // TryAdd counts each name's bits once; two hidden items on one name add its bits a
            // single time.
            if (bitsByName.TryAdd(reference, row.Bits))
                freeableNames.Add(reference);
        }

        // Sums per unique name, e.g. names of 8 and 1 bits reached by three items total 9, not 17.
        var totalBits = 0;
        foreach (var bits in bitsByName.Values)
            totalBits += bits;

        return new FreeableParameters(freeableNames, keptBook, totalBits)
        {
            BitsByName = bitsByName,
            _counted = counted,
        };
    }

    /// <summary>
    /// One row's kept reason, or <c>null</c> — freeable. Checked in order:
    /// driven elsewhere, face tracking (<c>FT/</c>), shared with a visible
    /// item or with an ability that is not fully hidden, not synced.
    /// </summary>
    private static KeptReason? KeptFor(string parameter, BridgeAvatarParameter row, HashSet<string> visibleByParameter, Dictionary<string, List<BridgeFxAbility>> custom, Dictionary<BridgeFxAbility, bool> effects)
    {
        // Order matters: the first matching reason wins, so an unsynced face-tracking row reports
        // FaceTracking, not NoParameter.
        if (row.OtherDriven)
            return KeptReason.OtherDriven;
        if (parameter.StartsWith("FT/", StringComparison.Ordinal))
            return KeptReason.FaceTracking;
        if (visibleByParameter.Contains(parameter))
            return KeptReason.SharedWithVisible;
        // An ability absent from effects defaults to false, so unknown abilities keep the
        // parameter.
        if (custom.TryGetValue(parameter, out var ability) && ability.Any(a => !effects.GetValueOrDefault(a)))
            return KeptReason.SharedWithVisible;
        // An unsynced row costs no synced budget, so freeing it gains nothing.
        if (!row.Synced)
            return KeptReason.NoParameter;
        return null;

    }

    /// <summary>
    /// Ordinal, case-sensitive match on the source tag.
    /// </summary>
    private static bool IsBuildTimeSource(string source) =>
        string.Equals(source, "vrcfury", StringComparison.Ordinal)
        || string.Equals(source, "socket", StringComparison.Ordinal)
        || string.Equals(source, "modularAvatar", StringComparison.Ordinal);

    /// <summary>Nothing freeable — no hidden path.</summary>
    public static readonly FreeableParameters None = new([], [], 0);


}
