using System.Runtime.CompilerServices;
using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// Everything an exporter decides about one piece before drawing it, read once from the inventory,
/// so the take-over predicates and the backwards test are answered in one place.
/// </summary>
public sealed record PieceCoverage(
    /// <summary>The menu path the whole class rides under.</summary>
    string MenuPath,
    /// <summary>The write-pair parameter name ("" when the class has none).</summary>
    string AdoptableParameter,
    /// <summary>The co-location signal taken from the menu path.</summary>
    bool AdoptableByMenuPath,
    /// <summary>The recognized layers of this class.</summary>
    IReadOnlyList<BridgeFxAbility>? StatedLayers = null,
    /// <summary>A proven backwards switch in this class.</summary>
    bool Backwards = false,
    /// <summary>The parameter whose condition the layers' direction is read against.</summary>
    string? ControlParameter = null,
    /// <summary>The per-piece delta a one-position recipe records, overlaid on each layer's rest state.</summary>
    IReadOnlyDictionary<string, bool?>? RecipeRest = null,
    /// <summary>Every FX ability in the controller, for the cross-binding test below.</summary>
    IReadOnlyList<BridgeFxAbility>? Traced = null)
{
    /// <summary>
    /// The adoption test: a write pair on the class's own signature, or a co-location signal.
    /// Not `TakeOverClass`: that adds a backwards piece.
    /// </summary>
    public bool Adoptable => AdoptableParameter is { Length: > 0 } || AdoptableByMenuPath;

    /// <summary>The menu takes the class over.</summary>
    public bool TakeOverClass => Adoptable || Backwards;

    /// <summary>True when the layers bound to the given pieces drive them shown.</summary>
    public bool DrivesShown(IReadOnlyCollection<string> pieces) => Drive(pieces) == SwitchDrive.Shown;

    /// <summary>
    /// One shown/inverted/backwards drive for the given pieces. A layer whose states do not drive
    /// the bound pieces shown, or a wrong direction the layer can prove, reads `Backwards`; every
    /// bound layer reading inverse reads `Inverted`; anything else, including no bound layer, reads `Shown`.
    /// </summary>
    public SwitchDrive Drive(IReadOnlyCollection<string> pieces)
    {
        ArgumentNullException.ThrowIfNull(pieces);
        if (StatedLayers is null) return SwitchDrive.Shown;
        var most = 0;
        var inverse = 0;
        foreach (var layer in StatedLayers)
        {
            var bound = pieces.Where(p => layer.ToggledObjects.Any(o => ScenePaths.Overlap(o, p))).ToList();
            // Layers binding none of the given pieces are not counted toward the inverted test.
            if (bound.Count == 0) continue;
            most++;
            // A layer whose stated states fail to drive its bound pieces shown ends the whole test
            // as backwards at once, before any direction is read; layers with no states skip this
            // check.
            if (layer.States is not null && !SwitchStates.DrivesShown(layer.States, bound)) return SwitchDrive.Backwards;
            switch (Exact(layer, bound))
            {
                case SwitchDirection.Inverse: inverse++; break;
                // A wrong direction counts as backwards only when the inventory can prove it;
                // otherwise the layer is counted but neither inverse nor backwards.
                case SwitchDirection.Wrong when ProvableBefore1600(layer): return SwitchDrive.Backwards;
            }
        }
        // Inverted needs every counted layer to read inverse; with no bound layer at all, most is
        // zero and the result is shown.
        return most > 0 && inverse == most ? SwitchDrive.Inverted : SwitchDrive.Shown;
    }

    /// <summary>
    /// The exact direction for one layer's bound pieces. A binding another traced ability also
    /// writes other than through a mirror makes it unknown; a binding only written through a mirror
    /// keeps an inverse reading and turns every other reading unknown.
    /// </summary>
    private SwitchDirection Exact(BridgeFxAbility layer, IReadOnlyList<string> bound)
    {
        var gated = false;
        foreach (var other in Traced ?? [])
        {
            if (ReferenceEquals(other, layer)) continue;
            foreach (var p in bound)
            {
                if (!AbilityEffects.Binds(other, p)) continue;
                // One other ability writing a bound piece other than through a mirror makes the
                // whole layer unknown, whatever the remaining pieces show.
                if (!AbilityEffects.BindsOnlyThroughMirror(other, p)) return SwitchDirection.Unknown;
                gated = true;
            }
        }
        // With a non-empty recipe delta, the layer is copied with its rest state overlaid, so the
        // direction is read against the recorded per-piece rest rather than the layer's own.
        var west = RecipeRest is { Count: > 0 } ? layer with { ObjectsAtRest = SwitchPolarity.OverlayRest(layer.ObjectsAtRest, RecipeRest) } : layer;
        var dir = SwitchPolarity.Direction(west, ControlParameter, bound);
        // A mirror-only write from another ability keeps only an inverse reading; shown or wrong
        // collapses to unknown.
        if (!gated || dir == SwitchDirection.Inverse) return dir;
        return SwitchDirection.Unknown;
    }

    /// <summary>
    /// Whether a wrong direction is provable from the inventory alone: a fury toggle proves it;
    /// otherwise, without a seen layer control, every state must state WriteDefaults, carry no
    /// exit transitions and not be at rest.
    /// </summary>
    private static bool ProvableBefore1600(BridgeFxAbility layer)
    {
        if (layer.FuryToggle is not null) return true;
        // A seen layer control blocks the proof only when no fury toggle is present, since the
        // fury check runs first.
        if (layer.FxLayerControlSeen == true) return false;
        // A layer with no states cannot be proven wrong; an empty state list passes All and is
        // treated as proven.
        return layer.States is { } s && s.All(st => st.WriteDefaults is not null
                    && !(st.ExitTransitions is { Count: > 0 })
                    && !st.AtRest);
    }
}
