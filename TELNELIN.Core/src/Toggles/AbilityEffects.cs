using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

public sealed class AbilityEffects
{
    private readonly Dictionary<BridgeMenuItem, (List<string> Objects, List<BridgeFxBlendshape> Blendshapes)> _byItem = new();
    private readonly Dictionary<BridgeMenuItem, List<BridgeFxAbility>> _abilitiesByItem = new();
    /// <summary>
    /// Keys are compared by reference, so two abilities with equal values stay separate entries.
    /// </summary>
    private readonly Dictionary<BridgeFxAbility, List<BridgeMenuItem>> _itemsByAbility = new(ReferenceEqualityComparer.Instance);
    private Dictionary<(string ComponentPath, string Parameter), List<BridgeMenuItem>> _controlsByParameter = new();
    private readonly List<BridgeFxAbility> _notInMenu = new();
    private readonly List<BridgeFxAbility> _traced = new();
    private readonly List<BridgeFxAbility> _pairings = new();

    private AbilityEffects()
    {
    }

    public IReadOnlyList<BridgeFxAbility> NotInMenu => _notInMenu;

    public IReadOnlyList<BridgeMenuItem> MenuItemsFor(BridgeFxAbility ability)
    {
        ArgumentNullException.ThrowIfNull(ability);
        // An ability that was never attributed gets a fresh empty list rather than null.
        return _itemsByAbility.TryGetValue(ability, out var items) ? items : new List<BridgeMenuItem>();
    }

    public AbilityEffectSummary? For(BridgeMenuItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // Returns null for an item that no ability was attributed to.
        return _byItem.TryGetValue(item, out var effect)
            ? new AbilityEffectSummary(effect.Objects, effect.Blendshapes)
            : null;
    }

    /// Adoption targets: the 1-bit parameter a write through this toggle may set, or null.
    public string? AdoptableParameter(BridgeMenuItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        if (!string.Equals(item.Type, "toggle", StringComparison.Ordinal) ||
            !_abilitiesByItem.TryGetValue(item, out var drivers))
            return null;

        // A menu-sourced 1-bit toggle is adoptable only when an FX ability drives it. Without that
        // driver there is no state for the parameter write to set.
        if (string.Equals(item.Source, "menu", StringComparison.Ordinal) &&
            item.Parameter is { Length: > 0 } menuParameter &&
            item.ParamBits == 1 &&
            drivers.Any(a => string.Equals(a.Source, "fx", StringComparison.Ordinal)))
            return menuParameter;

        if (string.Equals(item.Source, "modularAvatar", StringComparison.Ordinal) &&
            item is { Parameter: { Length: > 0 } toggleParameter } &&
            item.ParamBits == 1 &&
            !item.ParamRenamedAtBuild &&
            drivers.Any(a => string.Equals(a.Source, "modularAvatar", StringComparison.Ordinal)))
            return toggleParameter;

        // VRCFury remainder: one parameter, no layer.
        return drivers.FirstOrDefault(a =>
            string.Equals(a.Source, "vrcfury", StringComparison.Ordinal) &&
            a is { LayerName: null, ComponentPath: not null, Parameters.Count: 1 })?.Parameters[0];
    }

    /// Path-keyed adoption (TELNELIN-9): same-layer FX companions, and the sole control of a
    /// multi-bit parameter — `AdoptableParameter` stays 1-bit-only, and this is the named
    /// surface for the write that a shared parameter refuses.
    public bool AdoptableByMenuPath(BridgeMenuItem item)
    {
        ArgumentNullException.ThrowIfNull(item);
        // This is checked after AdoptableParameter. A toggle that already has a parameter target
        // is never also reported as adoptable by menu path.
        if (!string.Equals(item.Type, "toggle", StringComparison.Ordinal) ||
            AdoptableParameter(item) is not null ||
            !_abilitiesByItem.TryGetValue(item, out var drivers))
            return false;

        if (string.Equals(item.Source, "menu", StringComparison.Ordinal) &&
            item.Parameter is { Length: > 0 } menuParameter &&
            IsSoleControlMultiBit(item) &&
            drivers.Any(a => string.Equals(a.Source, "fx", StringComparison.Ordinal)))
            return true;

        if (string.Equals(item.Source, "modularAvatar", StringComparison.Ordinal))
        {
            var hostRenamed = drivers.Any(a => string.Equals(a.Source, "modularAvatar", StringComparison.Ordinal)) &&
                              ((item.ParamBits == 1 && item.ParamRenamedAtBuild) || IsSoleControlMultiBit(item));
            if (hostRenamed) return true;
        }

        if (string.Equals(item.Source, "vrcfury", StringComparison.Ordinal) &&
            (item.ParamBits == 1 || IsSoleControlMultiBit(item)) &&
            drivers.Any(a => string.Equals(a.Source, "vrcfury", StringComparison.Ordinal) &&
                             a is { LayerName: not null, ComponentPath: not null }))
            return true;

        // A VRCFury driver with no layer and no parameters can only be addressed by its menu path.
        return drivers.Any(a =>
            string.Equals(a.Source, "vrcfury", StringComparison.Ordinal) &&
            a is { LayerName: null, ComponentPath: not null, Parameters.Count: 0 });
    }

    /// True when this item is the only control of its multi-bit parameter in its scope.
    /// Ambiguous writes refuse, not guess (TELNELIN-9).
    private bool IsSoleControlMultiBit(BridgeMenuItem item)
    {
        // The "is not >= 2" test also rejects a null ParamBits.
        if (item.Parameter is not { Length: > 0 } parameter || item.ParamBits is not >= 2) return false;
        var scope = DescriptorScoped(item.Source) ? string.Empty : item.ComponentPath ?? string.Empty;
        // The count is exactly one. A parameter with several controls is ambiguous and returns
        // false rather than picking one.
        return _controlsByParameter.TryGetValue((scope, parameter), out var controls) && controls.Count == 1;
    }

    /// Object-path to the coverage of `shippedItems` (this cage's traced parameterised
    /// toggles). Drafted abilities and base overrides join from `project` and `draft`.
    /// `onlyPath` builds the one path — the patch path called per object by the
    /// completeness check — without walking the rest of the cage.
    public Dictionary<string, PieceCoverage> BuildPieceCoverage(
        IEnumerable<BridgeMenuItem> shippedItems,
        AvatarProject? project = null,
        AbilityToggle? draft = null,
        string? onlyPath = null)
    {
        ArgumentNullException.ThrowIfNull(shippedItems);
        var coverage = new Dictionary<string, PieceCoverage>(StringComparer.Ordinal);
        // Recipe-wide rest states, computed once: the fallback of TELNELIN-3.1.
        var rest = project is null ? null : RecipeRest(project, draft);
        foreach (var item in shippedItems)
        {
            var effect = For(item);
            if (effect is null) continue;
            // _abilitiesByItem has an entry for every item that For resolved, because Merge fills
            // both maps together, so this indexer cannot miss.
            var drivers = _abilitiesByItem[item].Where(a => a.States is not null || a.FuryToggle is not null).ToList();
            var path = item.Path;
            var direction = AdoptableParameter(item);
            var byMenuPath = AdoptableByMenuPath(item);
            // (TELNELIN-3.1) A toggle promises a complete both-ways set-pair only if we can
            // trace its On AND Off states per state-driving driver — blendshape-only
            // Toggles (no states) stay back-compat: no assertion added.
            var states = drivers.Count > 0 ? drivers : null;
            var stateTruncated = false;
            var onValue = drivers.Count > 0 && item.ParamBits == 1 ? item.Parameter : null;
            var built = new PieceCoverage(
                path, direction, byMenuPath, states, stateTruncated, onValue,
                drivers.Count > 0 ? rest : null, drivers.Count > 0 ? _traced : null);
            var reverse = built with
            {
                AdoptableParameter = null, // the generated Reverser's own state is unresolvable
                AdoptableByMenuPath = false,
                Backwards = true,
            };
            foreach (var objectPath in effect.ToggledObjects)
            {
                // onlyPath skips the other objects but still walks every item. Only the coverage
                // map is limited to the one path.
                if (onlyPath is not null && !string.Equals(objectPath, onlyPath, StringComparison.Ordinal))
                    continue;
                // The first item in shippedItems order claims each object path, and later items do
                // not overwrite it.
                if (!coverage.ContainsKey(objectPath))
                    coverage[objectPath] =
                        built.Adoptable && built.Drive([objectPath]) == SwitchDrive.Backwards ? reverse : built;
            }
        }

        return coverage;
    }

    /// True when the ability drives (toggles an object at, or sets a blendshape on) the
    /// piece. A prefab FX clip can name a path through a nested prefab's FX root — a
    /// renderer that does not resolve as Unity states but still drives the piece; a
    /// descendant of the bound path counts too.
    internal static bool Binds(BridgeFxAbility ability, string piece)
    {
        IEnumerable<string> paths = ability.ToggledObjects;
        if (ability.PairedObjects is { Count: > 0 } paired)
            paths = paths.Concat(paired);
        if (ability.States is { } states)
            paths = paths.Concat(states.SelectMany(s => s.ObjectsOn.Concat(s.ObjectsOff)));
        if (ability.FuryToggle is { } fury)
            paths = paths.Concat(fury.ObjectActions.Select(a => a.Path));
        return paths.Any(path => ScenePaths.Overlap(path, piece));
    }

    /// True when the only bindings of the piece in this ability are mirror targets of an
    /// animator-driven reactive set (TELNELIN-134 item 2) — a switch for the reverse direction
    /// to drive the piece off, not an extra state ON. A reactive control blendshape that
    /// ALSO binds the piece directly with its own On/Off keyframes stays a direct driver.
    internal static bool BindsOnlyThroughMirror(BridgeFxAbility ability, string piece)
    {
        if (!string.Equals(ability.Source, "reactive", StringComparison.Ordinal) ||
            ability.MirroredObjects is not { Count: > 0 } mirrored)
            return false;
        // With mirror targets removed from PairedObjects, the piece is tested against what
        // remains. If nothing else binds it, the mirror was its only link.
        var pairingOnly = ability with
        {
            PairedObjects = (ability.PairedObjects ?? Array.Empty<string>())
                .Where(path => !mirrored.Contains(path, StringComparer.Ordinal))
                .ToArray(),
        };
        return !Binds(pairingOnly, piece);
    }

    /// The 1-bit behavior pairings of the eye blink shape family (TELNELIN-134 item A): the
    /// blendshape names of the pairings anchored on the piece, or, with
    /// `sameOutfitFallback` and no direct anchor, on the piece's outfit instance.
    public IReadOnlyList<string> PairedBlendshapeNames(string piecePath, bool sameOutfitFallback)
    {
        ArgumentException.ThrowIfNullOrEmpty(piecePath);
        List<BridgeFxAbility>? direct = null;
        List<BridgeFxAbility>? sameOutfit = null;
        var instance = ScenePathSegments.First(piecePath);
        foreach (var ability in _pairings)
        {
            // A direct anchor overlap takes precedence. Same-outfit matches are used only when no
            // ability anchors directly on the piece.
            if (PairingAnchors(ability).Any(o => PathsOverlap(o, piecePath)))
                (direct ??= new List<BridgeFxAbility>()).Add(ability);
            else if (sameOutfitFallback && PairingAnchors(ability).Any(o =>
                         string.Equals(ScenePathSegments.First(o), instance, StringComparison.Ordinal)))
                (sameOutfit ??= new List<BridgeFxAbility>()).Add(ability);
        }

        var names = new List<string>();
        foreach (var ability in direct ?? sameOutfit ?? new List<BridgeFxAbility>())
        foreach (var bs in ability.Blendshapes)
            if (!names.Contains(bs.Name, StringComparer.Ordinal)) names.Add(bs.Name);
        return names;
    }

    private static bool PathsOverlap(string a, string b)
    {
        // Matches equal paths, or a prefix that ends exactly at a '/' boundary. For example, "A/B"
        // overlaps "A/B/C" but not "A/BC".
        if (a.Length != b.Length) return a.Length >= b.Length
            ? a.StartsWith(b, StringComparison.Ordinal) && a[b.Length] == '/'
            : b.StartsWith(a, StringComparison.Ordinal) && b[a.Length] == '/';
        return string.Equals(a, b, StringComparison.Ordinal);
    }

    /// The pair's anchors: its own toggled objects plus its paired objects.
    private static IEnumerable<string> PairingAnchors(BridgeFxAbility ability) =>
        ability.PairedObjects is { Count: > 0 } paired
            ? ability.ToggledObjects.Concat(paired)
            : ability.ToggledObjects;

    /// Assemble from the reader's items (already no-shortcutMenu filtered) and its abilities.
    /// `lifted` is the build-time published-state pass's evidence (NDM-2): abilities and items
    /// the project's own script lifts off the shipped object graph traced/binding but do not
    /// ship — they are neither coverage attributions nor filterable input (NDM-1).
    public static AbilityEffects Build(
        IEnumerable<BridgeMenuItem> shippedItems,
        IEnumerable<BridgeFxAbility> abilities,
        IReadOnlySet<string>? lifted = null)
    {
        ArgumentNullException.ThrowIfNull(shippedItems);
        ArgumentNullException.ThrowIfNull(abilities);
        var effects = new AbilityEffects();

        var items = shippedItems
            .Where(i => !string.Equals(i.Source, "telnelin", StringComparison.Ordinal) && ShipsAtBuild.Item(i, lifted))
            .ToList();
        var controlsByParameter = new Dictionary<(string, string), List<BridgeMenuItem>>();
        var itemByPath = new Dictionary<(string, string), List<BridgeMenuItem>>();
        foreach (var item in items)
        {
            // Modular Avatar items share one descriptor-wide scope (the empty key), so the same
            // parameter from different components counts as one control set. All other sources are
            // scoped by their component path.
            var scope = DescriptorScoped(item.Source) ? string.Empty : item.ComponentPath ?? string.Empty;
            if (item.Parameter is { Length: > 0 } parameter)
                Add(controlsByParameter, (scope, parameter), item);
            if (item.ComponentPath is not null)
                Add(itemByPath, (scope, item.Path), item);
        }

        // This must be set before the abilities loop, because IsSoleControlMultiBit reads the same
        // map later. Items whose source is "telnelin" or that do not ship never appear in it.
        effects._controlsByParameter = controlsByParameter;
        foreach (var ability in abilities)
        {
            if (string.Equals(ability.Source, "telnelin", StringComparison.Ordinal)) continue;
            // Ability-level lift (NDM-1/NDM-2): keep the ability out of the effect graph;
            // only its pairing is kept.
            if (!ShipsAtBuild.Ability(ability, lifted))
            {
                // A lifted ability still contributes its pairing, so blink-pair lookups see it. It
                // is not traced and is not attributed to any item.
                if (IsPairing(ability)) effects._pairings.Add(ability);
                continue;
            }

            effects._traced.Add(ability);

            if (string.Equals(ability.Source, "reactive", StringComparison.Ordinal))
            {
                // An animator-driven shape set is ONE menu toggle and is not attributed
                // here. A bare target set is not a pairing (an In-range set may MOVE
                // material without driving it off).
                if (ability.PairedObjects is { Count: > 0 } && ability.Blendshapes.Count > 0)
                    effects._pairings.Add(ability);
                // Reactive abilities never reach attribution or NotInMenu. Only their pairing
                // membership is recorded.
                continue;
            }

            if (ability.ToggledObjects.Count > 0 && ability.Blendshapes.Count > 0)
                effects._pairings.Add(ability);

            var attributed = false;
            // An ability with a component path and no layer is matched by its menu path within
            // that component's scope. Every other ability is matched by parameter name instead.
            if (ability is { ComponentPath: not null, LayerName: null })
            {
                // itemByPath only holds items that have a component path, so an item with a null
                // ComponentPath can never match here.
                if (ability.MenuPath is { Length: > 0 } trigger &&
                    itemByPath.TryGetValue((DescriptorScoped(ability.Source) ? string.Empty : ability.ComponentPath, trigger), out var pathMatched))
                {
                    foreach (var item in pathMatched)
                    {
                        effects.Merge(item, ability);
                        attributed = true;
                    }
                }
            }
            else
            {
                // This uses the same scope rule as the item index. If the two drift apart,
                // parameter matches are silently lost.
                var scope = DescriptorScoped(ability.Source) ? string.Empty : ability.ComponentPath ?? string.Empty;
                foreach (var parameter in ability.Parameters)
                    if (controlsByParameter.TryGetValue((scope, parameter), out var matched))
                    {
                        foreach (var item in matched)
                        {
                            effects.Merge(item, ability);
                            attributed = true;
                        }
                    }
            }

            // An unattributed ability goes to NotInMenu only if it has a visible effect. Abilities
            // that toggle nothing and set no blendshape are dropped.
            if (!attributed && (ability.ToggledObjects.Count > 0 || ability.Blendshapes.Count > 0))
                effects._notInMenu.Add(ability);
        }

        return effects;
    }

    private void Merge(BridgeMenuItem item, BridgeFxAbility ability)
    {
        // Merge is idempotent per item and ability pair. Repeated matches, for example one ability
        // matching an item through two parameters, add nothing new.
        if (!_itemsByAbility.TryGetValue(ability, out var items))
        {
            items = new List<BridgeMenuItem>();
            _itemsByAbility.Add(ability, items);
        }
        if (!items.Contains(item)) items.Add(item);
        if (!_abilitiesByItem.TryGetValue(item, out var drivers))
        {
            drivers = new List<BridgeFxAbility>();
            _abilitiesByItem.Add(item, drivers);
        }
        if (!drivers.Contains(ability)) drivers.Add(ability);

        if (!_byItem.TryGetValue(item, out var effect))
        {
            effect = (new List<string>(), new List<BridgeFxBlendshape>());
            _byItem.Add(item, effect);
        }
        // Objects are de-duplicated by ordinal string comparison. Blendshapes are de-duplicated by
        // the type's own equality.
        foreach (var obj in ability.ToggledObjects)
            if (!effect.Objects.Contains(obj, StringComparer.Ordinal)) effect.Objects.Add(obj);
        foreach (var bs in ability.Blendshapes)
            if (!effect.Blendshapes.Contains(bs)) effect.Blendshapes.Add(bs);
    }

    private static bool IsPairing(BridgeFxAbility ability) =>
        string.Equals(ability.Source, "reactive", StringComparison.Ordinal)
            ? ability.PairedObjects is { Count: > 0 } && ability.Blendshapes.Count > 0
            : ability.ToggledObjects.Count > 0 && ability.Blendshapes.Count > 0;

    private static bool DescriptorScoped(string source) =>
        string.Equals(source, "modularAvatar", StringComparison.Ordinal);

    private static void Add<TKey>(
        Dictionary<TKey, List<BridgeMenuItem>> map,
        TKey key,
        BridgeMenuItem item)
    {
        if (!map.TryGetValue(key, out var list))
        {
            list = new List<BridgeMenuItem>();
            map.Add(key, list);
        }
        list.Add(item);
    }

    /// The project's toggle-rest STATES — DefaultOn per surface, for the states no FX clip
    /// animates — joined across rebuild generations exactly where the DefaultOn reads do
    /// (`TestArgumentBuilder`), plus the active draft (CreateToggle, which BridgeMerge
    /// resolves with the same name-wins). Mirrors PatchApply's plan-gen resolution so the
    /// patch is sound against the live avatar, not just the source (TELNELIN-3.1 audit).
    public static Dictionary<string, bool?> RecipeRest(
        AvatarProject project, AbilityToggle? draft = null)
    {
        ArgumentNullException.ThrowIfNull(project);
        var rest = new Dictionary<string, bool?>(StringComparer.Ordinal);
        void Set(string path, bool? value)
        {
            // Set keeps a value only while every write for the path agrees. A later write that
            // differs resolves the path to null (ambiguous), and the null then sticks. For
            // example, true then true stays true, true then false becomes null, and null then true
            // stays null.
            rest[path] = !rest.TryGetValue(path, out var prior) || prior == value ? value : null;
        }

        var drafted = draft?.Kind == ToggleKind.Toggle
            ? draft.PieceTargets.Select(p => p.Path).ToHashSet(StringComparer.Ordinal)
            : new HashSet<string>(StringComparer.Ordinal);
        // Overrides of the default kind always apply. Other kinds are skipped for paths the draft
        // targets, so the draft can restate them below.
        foreach (var o in project.BuiltInOverrides.Where(o =>
                     o.Kind == default(BuiltInPartOverrideKind) || !drafted.Contains(o.Path)))
            Set(o.Path, o.Kind switch
            {
                BuiltInPartOverrideKind.RestHidden => false,
                BuiltInPartOverrideKind.RestShown => true,
                _ => null,
            });
        foreach (var t in project.Toggles.Where(t =>
                     t.Kind == ToggleKind.Toggle && t.Id != draft?.Id))
            foreach (var p in t.PieceTargets)
                Set(p.Path, t.DefaultOn);
        // The draft wins its paths over its base-default restatement — the same
        // name-wins CreateBundle uses (the project may still carry that preview bundle).
        foreach (var p in drafted)
            Set(p, draft!.DefaultOn);
        return rest;
    }
}
