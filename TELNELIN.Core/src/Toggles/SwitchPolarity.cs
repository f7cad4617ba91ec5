using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// What a parameter being on does to the objects a layer toggles. It is judged off the state
/// machine the file carries, or off a tool toggle's own object actions, and never off a name
/// written in the file. Couldn't-tell is always better than a wrong answer.
/// </summary>
public static class SwitchPolarity
{
    // Bound on the walk through the machine; a longer walk is treated as undecidable.
    private const int MaxSteps = 16;

    /// <summary>
    /// The verdict for the layer's parameter over the given pieces:
    ///   true  - turning it on shows the pieces (forward).
    ///   false - turning it on hides them, or the layer is wired the wrong way (inverse or wrong).
    ///   null  - couldn't tell.
    /// </summary>
    public static bool? DrivesShown(
        BridgeFxAbility layer, string? parameter, IReadOnlyList<string> pieces)
    {
        switch (Direction(layer, parameter, pieces))
        {
            case SwitchDirection.Forward: return true;
            case SwitchDirection.Inverse:
            case SwitchDirection.Wrong: return false;
            default: return null;
        }
    }

    /// <summary>
    /// The direction this parameter pushes the pieces (see <see cref="SwitchDirection"/>). No pieces
    /// reads as forward. A tool toggle is judged from its object actions; otherwise the layer's
    /// machine must settle on both values of the parameter.
    /// </summary>
    public static SwitchDirection Direction(BridgeFxAbility layer, string? parameter, IReadOnlyList<string> pieces)
    {
        ArgumentNullException.ThrowIfNull(layer);
        ArgumentNullException.ThrowIfNull(pieces);

        // No pieces means nothing can disagree, so this is Forward rather than Unknown.
        if (pieces.Count == 0)
        {
            return SwitchDirection.Forward;
        }

        var fury = layer.FuryToggle;
        if (fury is not null)
        {
            // A slider or unrecognized tool toggle has no on/off action to read.
            if (fury.Unknown || fury.Slider) return SwitchDirection.Unknown;
            // A tool toggle can never be proven inverse, so turnOff on every piece reads as Wrong,
            // not Inverse.
            return Combine(pieces.Select(piece => FuryShowsWhenOn(fury, layer.ObjectsAtRest, piece) switch
            {
                true => SwitchDirection.Forward,
                false => SwitchDirection.Wrong,
                _ => SwitchDirection.Unknown,
            }), inverseProvable: false);
        }

        var settled = Settled(layer, parameter, pieces);
        if (settled is null)
        {
            return SwitchDirection.Unknown;
        }

        var loserRule = Combine(
            settled.Select(
                s => s switch
                {
                    (true, false) => SwitchDirection.Forward,
                    (false, true) => SwitchDirection.Inverse,
                    (false, _) or (_, true) => SwitchDirection.Wrong,
                    _ => SwitchDirection.Unknown,
                }),
            inverseProvable: layer.States.All(s => s.ExitTransitions is not null));

        // An incomplete layer whose only gap is its weight serves nothing but a proven inverse.
        return layer.Incomplete && layer.IncompleteWeightOnly && loserRule != SwitchDirection.Inverse
            ? SwitchDirection.Unknown
            : loserRule;
    }

    /// <summary>
    /// Whether each piece is shown in the state the layer's machine settles in with the parameter
    /// at 1 and at 0. Null where no honest derivation exists: no parameter or no states, an
    /// incomplete layer whose gap is not only its weight, a weight below 1, a state with missing or
    /// unreadable transitions or not exactly one name, a machine that cannot be built, a reading that
    /// depends on where the walk starts, or a settled rest state that restarts itself.
    /// </summary>
    internal static IReadOnlyList<(bool? AtOn, bool? AtOff)>? Settled(
        BridgeFxAbility layer, string? parameter, IReadOnlyList<string> pieces)
    {
        // Any gap in the inputs ends the derivation here, before a machine is built, so the walk
        // below can assume every state has exactly one name and readable transitions.
        if (parameter is null || layer.States is null or { Count: 0 } ||
            (layer.Incomplete && !layer.IncompleteWeightOnly) ||
            layer.LayerWeight is not >= 1.0 ||
            layer.States.Any(
                s => s.TransitionsIn is null ||
                     s.Incomplete ||
                     s.StateNames is not { Count: 1 } ||
                     s.TransitionsIn.Any(t => t.Unreadable) ||
                     (s.ExitTransitions ?? Array.Empty<BridgeFxTransition>()).Any(t => t.Unreadable)))
        {
            return null;
        }

        var states = layer.States;
        if (Machine.Of(layer, states, parameter) is not { } machine)
        {
            return null;
        }

        // Both readings must settle independently of where the walk starts, and a settled rest
        // state must not restart itself under its own value.
        if (machine.Settle(1.0, null) is not { } atOnA
            || machine.Settle(0.0, null) is not { } atOffA
            || machine.Settle(1.0, atOffA) != atOnA
            || machine.Settle(0.0, atOnA) != atOffA
            || machine.RestartsAtRest(1.0, atOnA)
            || machine.RestartsAtRest(0.0, atOffA))
        {
            return null;
        }

        List<(bool? , bool?)> settled = [];
        settled.AddRange(pieces.Select(piece => (Shown(states[atOnA], layer, piece), Shown(states[atOffA], layer, piece))));
        return settled;
    }

    /// <summary>
    /// The rest rows with a recipe laid over them. A row the recipe does not name stays as it is; a
    /// recipe value that agrees with a known row keeps the row; a disagreeing value is taken on a
    /// known, unforced row and makes any other row unknown; an unknown recipe value makes the row
    /// unknown. Recipe paths without a row are added. A null rest is read as empty.
    /// </summary>
    public static IReadOnlyList<BridgeFxObjectRest>? OverlayRest(
        IReadOnlyList<BridgeFxObjectRest>? rest, IReadOnlyDictionary<string, bool?> recipe)
    {
        ArgumentNullException.ThrowIfNull(recipe);
        List<BridgeFxObjectRest> overlaid = [];
        HashSet<string> affected = new(StringComparer.Ordinal);
        foreach (var r in rest ?? [])
        {
            // Paths are collected before the recipe loop so only recipe paths without a row are
            // appended, and each one once.
            affected.Add(r.Path);
            if (!recipe.TryGetValue(r.Path, out var recipeRest))
            {
                overlaid.Add(r);
            }
            else if (recipeRest is not { } value)
            {
                // A null recipe value marks the row unknown but keeps its old Active.
                overlaid.Add(r with { RestUnknown = true });
            }
            else if (!r.RestUnknown && value == r.Active)
            {
                overlaid.Add(r);
            }
            else if (!r.RestUnknown && r.ForcedRest is null)
            {
                // a definite disagreement on a known, unforced row takes the recipe's value
                overlaid.Add(r with { Active = value });
            }
            else
            {
                overlaid.Add(r with { RestUnknown = true });
            }
        }

        foreach (var (path, recipeRest) in recipe)
        {
            if (!affected.Contains(path))
            {
                // A new row from a null recipe value is stored inactive and flagged unknown, so
                // its Active carries no meaning.
                overlaid.Add(new(path, recipeRest ?? false, null, null, recipeRest is null));
            }
        }

        return overlaid;
    }

    /// <summary>
    /// All inverse readings give inverse where that is provable and wrong otherwise; any inverse or
    /// wrong reading among others gives wrong; all forward gives forward; anything else is unknown.
    /// </summary>
    private static SwitchDirection Combine(IEnumerable<SwitchDirection> verdicts, bool inverseProvable)
    {
        var all = verdicts.ToList();
        // An empty list passes this All test, but Direction and FuryShowsWhenOn never pass one,
        // since the pieces and the actions are checked non-empty first.
        if (all.All(v => v == SwitchDirection.Inverse))
        {
            return inverseProvable ? SwitchDirection.Inverse : SwitchDirection.Wrong;
        }

        if (all.Any(v => v is SwitchDirection.Inverse or SwitchDirection.Wrong))
        {
            return SwitchDirection.Wrong;
        }

        return all.All(v => v == SwitchDirection.Forward) ? SwitchDirection.Forward : SwitchDirection.Unknown;
    }

    /// <summary>Any reading that names off wins; otherwise every reading must name on, or it is a couldn't-tell.</summary>
    private static bool? CombineActions(IEnumerable<bool?> verdicts)
    {
        var all = verdicts.ToList();
        // One turnOff among several actions on the same path decides; mixed turnOn and unreadable
        // actions stay null.
        if (all.Any(v => v == false))
        {
            return false;
        }

        return all.All(v => v == true) ? true : null;
    }

    private static bool? FuryShowsWhenOn(
        BridgeFuryToggle fury, IReadOnlyList<BridgeFxObjectRest>?rest, string piece)
    {
        var actions = fury.ObjectActions.Where(a => string.Equals(a.Path, piece, StringComparison.Ordinal)).ToList();
        return actions.Count == 0 ? null : CombineActions(actions.Select(bool? (BridgeFuryObjectAction action) => action.Mode switch
        {
            "turnOn" => true,
            "turnOff" => false,

            // the action flips the object away from its rest: a known rest row reads the opposite,
            // a missing or unknown row is unreadable
            "toggle" => RowOf(rest, action.Path)?.RestUnknown == false
                ? !RowOf(rest, action.Path)!.Active : null,
            _ => null,
        }));
    }

    /// <summary>
    /// Whether the state shows <paramref name="piece"/>: written on with every known ancestor also
    /// written on; not shown when written off or under an ancestor written off; and, where the
    /// state writes defaults and the piece has no known ancestor, whatever the layer's rest row says.
    /// </summary>
    private static bool? Shown(BridgeFxAbilityState state, BridgeFxAbility layer, string piece)
    {
        var on = state.ObjectsOn.Contains(piece, StringComparer.Ordinal);
        var off = state.ObjectsOff.Contains(piece, StringComparer.Ordinal);
        // A path written both on and off in one state has no defined result here.
        if (on && off)
        {
            // written both ways: no single reading
            return null;
        }

        // An ancestor written off hides the piece whatever the piece's own write says, so this
        // check comes before the on check.
        if (off || state.ObjectsOff.Any(o => IsStrictParent(o, piece)))
        {
            // written off, or under an ancestor written off
            return false;
        }

        var parents = KnownParents(layer, piece);
        if (on)
        {
            // Written on only counts when every known ancestor is also written on in this state;
            // an ancestor left unwritten could still be off.
            return parents.All(parent => state.ObjectsOn.Contains(parent, StringComparer.Ordinal))
                ? true
                : null;
        }

        // Falling back to the rest row only holds when the state writes defaults and no ancestor
        // could override it.
        return state.WriteDefaults == true && parents.Count == 0 && RowOf(layer.ObjectsAtRest, piece)?.Rest is { } rest
            ? rest
            : null;
    }

    /// <summary>
    /// Every path the layer addresses that is an ancestor of the piece: the toggled objects, the rest
    /// rows, then the paths the states write on or off.
    /// </summary>
    private static List<string> KnownParents(BridgeFxAbility layer, string piece)
    {
        var layerPaths = layer.ToggledObjects;
        var fromLayer = layerPaths.Concat(layer.ObjectsAtRest?.Select(r => r.Path) ?? []);
        var fromStates = layer.States?.SelectMany(s => s.ObjectsOn.Concat(s.ObjectsOff)) ?? [];
        return fromLayer.Concat(fromStates).Where(path => IsStrictParent(path, piece)).Distinct(StringComparer.Ordinal).ToList();
    }

    private static bool IsStrictParent(string path, string piece)
        => piece.Length > path.Length + 1 && piece[path.Length] == '/' && piece.StartsWith(path, StringComparison.Ordinal);

    private static BridgeFxObjectRest? RowOf(IReadOnlyList<BridgeFxObjectRest>? rest, string path) =>
        rest?.FirstOrDefault(r => string.Equals(r.Path, path, StringComparison.Ordinal));

    /// <summary>
    /// The layer's state machine: the edges into each state from the entry, from any state or from a
    /// named state, the edges to the exit, and the layer's parameter defaults.
    /// </summary>
    private sealed class Machine
    {
        private const int Ambiguous = -1;
        private const int Exit = -2;

        private readonly IReadOnlyList<BridgeFxAbilityState> _states;
        private readonly List<(string From, int To, IReadOnlyList<BridgeFxCondition> Conditions)> _edges;
        private readonly Dictionary<string, double> _defaults;
        private readonly string _parameter;

        private Machine(IReadOnlyList<BridgeFxAbilityState> states, List<(string, int, IReadOnlyList<BridgeFxCondition>)> edges, Dictionary<string, double> defaults, string parameter)
        {
            _states = states;
            _edges = edges;
            _defaults = defaults;
            _parameter = parameter;
        }

        /// <summary>Null where state names repeat or an edge comes from a state the layer does not name.</summary>
        public static Machine? Of(BridgeFxAbility layer, IReadOnlyList<BridgeFxAbilityState> states, string parameter)
        {
            HashSet<string> names = new(StringComparer.Ordinal);
            // Duplicate names would make a named edge source point at two states, so the machine
            // is refused.
            if (!states.All(s => names.Add(s.StateNames[0])))
            {
                return null;
            }

            List<(string, int, IReadOnlyList<BridgeFxCondition>)> edges = [];
            for (var to = 0; to < states.Count; to++)
            {
                foreach (var transition in states[to].TransitionsIn)
                {
                    // "any" and "entry" are kept as the only special sources; every other source
                    // must be a known state name.
                    if (transition.From != "any" && transition.From != "entry" && !names.Contains(transition.From))
                    {
                        // The reader resolves statically-named state sources; an unresolved source is
                        // a source the graph can still reach - never an edge to guess
                        return null;
                    }

                    edges.Add((transition.From, to, transition.Conditions));
                }

                foreach (var exit in states[to].ExitTransitions ?? [])
                {
                    // Exit edges are keyed by the owning state's name so Settle can match them
                    // like ordinary outgoing edges.
                    edges.Add((states[to].StateNames[0], Exit, exit.Conditions));
                }
            }

            Dictionary<string, double> defaults = new(StringComparer.Ordinal);
            foreach (var def in layer.ParameterDefaults ?? [])
            {
                if (def.DefaultValue is { } value)
                {
                    defaults[def.Name] = value;
                }
            }

            return new(states, edges, defaults, parameter);
        }

        /// <summary>
        /// The state the walk settles in from the given start, or from the entry: null where an edge
        /// is ambiguous, the entry cannot be followed, the walk comes back to a state, or it runs
        /// longer than <see cref="MaxSteps"/>.
        /// </summary>
        public int? Settle(double value, int? start)
        {
            // The parameter under test overrides its own default; other parameters keep their
            // layer defaults, and any parameter with neither makes conditions on it unassessable.
            Dictionary<string, double> values = new(_defaults, StringComparer.Ordinal) { [_parameter] = value };
            var current = start ?? Enter(values);
            if (current is null)
            {
                return null;
            }

            // The start state is seen before the first step, so any path leading back to it is
            // caught as a cycle.
            HashSet<int> seen = [current.Value];
            for (var guard = 0; guard < MaxSteps; guard++)
            {
                var own = _states[current.Value].StateNames[0];
                var next = Pick(values, from => from == "any" || from == own, current);
                if (next is null)
                {
                    // No edge leads elsewhere: the walk stays here
                    return current;
                }

                if (next == Exit)
                {
                    // Leaving through the exit restarts from the entry with the same values, so an
                    // exit edge continues the walk rather than ending it.
                    next = Enter(values);
                }

                // A revisited state means the walk cycles under this value; an Exit that cannot be
                // re-entered or an ambiguous pick is equally undecidable, so all three give null.
                if (next is null or Ambiguous || !seen.Add(next.Value))
                {
                    return null;
                }

                current = next;
            }

            return null;
        }

        /// <summary>Whether a rest state has an edge back to itself that may hold with this value.</summary>
        public bool RestartsAtRest(double value, int state)
        {
            if (!_states[state].AtRest)
            {
                return false;
            }

            var own = _states[state].StateNames[0];
            Dictionary<string, double> values = new(_defaults, StringComparer.Ordinal) { [_parameter] = value };
            // Holds returning null counts as may-hold here, so doubt about the condition still
            // rules the state out.
            return _edges.Any(e => e.From == own && e.To == state && Holds(e.Conditions, values) != false);
        }

        private int? Enter(Dictionary<string, double> values)
        {
            var entered = Pick(values, from => from == "entry", null);
            // An exit reached from the entry is treated like ambiguity, which also stops an
            // endless entry-exit loop.
            if (entered is Ambiguous or Exit)
            {
                // Only a state can be entered; a start path whose defaults open two targets at once is
                // no statement about where it settles
                return null;
            }

            if (entered is null)
            {
                // No entry edge holds: only a unique default state is a readable entry
                List<int> defaults = Enumerable.Range(0, _states.Count).Where(i => _states[i].IsDefault).ToList();
                // With no entry edge holding, zero or several default states give null.
                return defaults.Count == 1 ? defaults[0] : null;
            }

            return entered;
        }

        /// <summary>
        /// The one target the matching edges open; null when none opens or only the current state
        /// does; Ambiguous when more than one opens or a condition cannot be assessed.
        /// </summary>
        private int? Pick(Dictionary<string, double> values, Func<string, bool> fromMatches, int? current)
        {
            HashSet<int> winners = [];
            foreach (var (from, to, conditions) in _edges.Where(e => fromMatches(e.From)))
            {
                var holds = Holds(conditions, values);
                // One unassessable edge makes the whole pick ambiguous even if another edge
                // clearly holds.
                if (holds is null)
                {
                    // a present condition that cannot be assessed with the values the graph allows
                    // is the reader's doubt made conclusive: the edge is ambiguous, not absent
                    return Ambiguous;
                }

                if (holds == true)
                {
                    winners.Add(to);
                }
            }

            if (winners.Count > 1)
            {
                return Ambiguous;
            }

            // A lone winner equal to the current state counts as no move, so a state whose
            // any-state edge targets itself settles there instead of being reported as a revisit.
            return winners.Count == 0 ? null : winners.First() == current ? null : winners.First();
        }

        /// <summary>Whether every condition holds; null when a parameter has no value, a mode is
        /// unknown or a needed threshold is missing.</summary>
        private static bool? Holds(IReadOnlyList<BridgeFxCondition> conditions, Dictionary<string, double> values)
        {
            foreach (var atom in conditions)
            {
                if (!values.TryGetValue(atom.Parameter, out var value))
                {
                    return null;
                }

                var holds = atom.Mode switch
                {
                    "if" => value != 0,
                    "ifNot" => value == 0,
                    "equals" when atom.Threshold is { } eq => value == eq,
                    "notEqual" when atom.Threshold is { } ne => value != ne,
                    "greater" when atom.Threshold is { } gt => value > gt,
                    "less" when atom.Threshold is { } lt => value < lt,
                    _ => (bool?)null,
                };
                // The first condition that fails or cannot be judged decides, so a later unknown
                // parameter does not turn a false into null.
                if (holds != true)
                {
                    return holds;
                }
            }

            return true;
        }
    }
}
