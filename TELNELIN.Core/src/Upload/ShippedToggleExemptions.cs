using TELNELIN.Core.Bridge;
using TELNELIN.Core.Toggles;

namespace TELNELIN.Core.Upload;

/// <summary>The verdict of <see cref="Compute"/>: the shipped toggles that hid an item they never owned, so the daemon exempts them
/// from verification instead of failing the upload.</summary>
public sealed class ShippedToggleExemptions
{
    /// <summary>
    /// Looked up by reference, so two abilities with equal fields are still told apart; only the
    /// very instances passed to Compute test as exempt.
    /// </summary>
    private readonly HashSet<BridgeFxAbility> _abilities;

    /// <summary>
    /// The lists are taken as given, not copied; Compute builds fresh ones per call.
    /// </summary>
    private ShippedToggleExemptions(
        HashSet<BridgeFxAbility> abilities,
        IReadOnlyList<string> exemptedToggles,
        IReadOnlyList<string> flipParameters,
        IReadOnlyList<BridgeFuryToggleFlip> flipFuryToggles)
    {
        _abilities = abilities;
        ExemptedToggles = exemptedToggles;
        FlipParameters = flipParameters;
        FlipFuryToggles = flipFuryToggles;
    }

    /// <summary>Menu paths of the exempted toggles.</summary>
    public IReadOnlyList<string> ExemptedToggles { get; }

    /// <summary>Parameters of the exempted saved abilities.</summary>
    public IReadOnlyList<string> FlipParameters { get; }

    /// <summary>The fury flip toggles among the exempted saved abilities.</summary>
    public IReadOnlyList<BridgeFuryToggleFlip> FlipFuryToggles { get; }

    /// <summary>The exemption set in which no ability is exempt.</summary>
    public static readonly ShippedToggleExemptions None = new(new(ReferenceEqualityComparer.Instance), Array.Empty<string>(), Array.Empty<string>(), Array.Empty<BridgeFuryToggleFlip>());

    public bool IsExempt(BridgeFxAbility ability)
    {
        // A null ability throws rather than reading as not exempt.
        ArgumentNullException.ThrowIfNull(ability);
        return _abilities.Contains(ability);
    }

    /// <summary>Which shipped toggles hid an item they never owned. <paramref name="menuItems"/> is the built menu (final paths).
    /// <paramref name="fxAbilities"/> are the committed toggle abilities. <paramref name="hiddenMenuPaths"/> is the build's set of
    /// hidden menu paths, and <paramref name="movedMenuPaths"/> the optional set of moved menu paths that are hidden too.</summary>
    public static ShippedToggleExemptions Compute(
        IReadOnlyList<BridgeFxAbility>       fxAbilities,
        IReadOnlyList<BridgeMenuItem>        menuItems,
        IEnumerable<string>                  hiddenMenuPaths,
        IEnumerable<string>?                 movedMenuPaths = null)
    {
        ArgumentNullException.ThrowIfNull(menuItems);
        ArgumentNullException.ThrowIfNull(hiddenMenuPaths);

        // Only what ships at build is considered.
        menuItems    = ShipsAtBuild.Items(menuItems);
        // Filtering runs before the null check below, so a null ability list reaches
        // ShipsAtBuild.Abilities before Compute returns None.
        fxAbilities  = ShipsAtBuild.Abilities(fxAbilities);
        var hidden = HiddenMenuScope.Create(hiddenMenuPaths, movedMenuPaths);
        // No abilities or no hidden paths leaves nothing to waive, so the shared empty set is
        // returned.
        if (fxAbilities is null || fxAbilities.Count == 0 || hidden.IsEmpty) return None;

        var effects = AbilityEffects.Build(menuItems, fxAbilities);
        var fullyHidden = hidden.FullyHidden(effects, fxAbilities);

        // Every ability writing each parameter, for the split-ownership check.
        var sharers = new Dictionary<string, List<BridgeFxAbility>>(StringComparer.Ordinal);
        foreach (var a in fxAbilities)
            foreach (var parameter in a.Parameters)
            {
                // A parameter written by two abilities ends up with both in its list; the saved
                // check below needs every writer.
                if (!sharers.TryGetValue(parameter, out var owners)) sharers[parameter] = owners = [];
                owners.Add(a);
            }

        var exemptAbilities = new HashSet<BridgeFxAbility>(ReferenceEqualityComparer.Instance);
        var exemptedToggles = new List<string>();
        var flipParameters = new List<string>();
        var flipFuryToggles = new List<BridgeFuryToggleFlip>();
        foreach (var a in fxAbilities)
        {
            // Toggling no objects means the ability claims no item, so it is never exempted even
            // when hidden.
            if (a.ToggledObjects.Count == 0 || !fullyHidden[a]) continue;   // no claim, or not fully hidden — nothing to waive
            // A saved ability is exempted only when its saved state can be dropped as a whole;
            // otherwise it is left to normal verification.
            if (a.Saved && !CanConstructNonSaved(a, sharers, fullyHidden)) continue;

            // A saved ability releases its parameters and, for a fury toggle, its flip component.
            if (a.Saved)
            {
                // A parameter is listed once even when several exempted abilities share it,
                // keeping first-seen order.
                foreach (var p in a.Parameters)
                    if (!flipParameters.Contains(p, StringComparer.Ordinal))
                        flipParameters.Add(p);

                if (IsFuryToggle(a))
                    flipFuryToggles.Add(new BridgeFuryToggleFlip(a.ComponentPath!, a.MenuPath!));
            }

            // Menu paths are deduplicated by ordinal comparison, so paths differing only in case
            // count as separate toggles.
            exemptAbilities.Add(a);
            foreach (var m in effects.MenuItemsFor(a))
                if (!exemptedToggles.Contains(m.Path, StringComparer.Ordinal)) exemptedToggles.Add(m.Path);
        }

        // Returning None when nothing qualifies keeps the empty result a single shared instance.
        return exemptAbilities.Count == 0 ? None : new(exemptAbilities, exemptedToggles, flipParameters, flipFuryToggles);
    }

    /// <summary>Whether a saved ability may be exempted: it must not be a non-toggle VRCFury or a modularAvatar ability, it needs
    /// parameters unless it is a fury toggle, and every ability sharing one of its parameters must be fully hidden as well.</summary>
    private static bool CanConstructNonSaved(
        BridgeFxAbility ability, Dictionary<string, List<BridgeFxAbility>> parameterSharers, Dictionary<BridgeFxAbility, bool> fullyHidden)
    {
        var fury = IsFuryToggle(ability);
        // Only the fury toggle shape of VRCFury can be flipped; any other VRCFury ability keeps
        // its saved state.
        if (string.Equals(ability.Source, "vrcfury",     StringComparison.Ordinal) && !fury) return false;
        if (string.Equals(ability.Source, "modularAvatar", StringComparison.Ordinal))        return false;
        // A fury toggle may have no parameters because its flip component is released instead.
        if (!fury && ability.Parameters.Count == 0) return false;
        // With one sharer not fully hidden, releasing the parameter would change a visible toggle.
        // A fury toggle with no parameters passes here.
        return ability.Parameters.All(parameter => parameterSharers[parameter].All(s => fullyHidden[s]));
    }

    /// <summary>A VRCFury ability without a layer name that has both a component path and a menu path.</summary>
    private static bool IsFuryToggle(BridgeFxAbility ability) =>
        string.Equals(ability.Source, "vrcfury", StringComparison.Ordinal)
        && ability.LayerName is null && ability.ComponentPath is not null && ability.MenuPath is not null;
}
