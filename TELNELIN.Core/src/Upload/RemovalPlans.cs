using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;

namespace TELNELIN.Core.Upload;

/// <summary>
/// What the upload wizard will remove from the avatar(s) it writes: the planned shrink removal and the
/// hidden-geometry removal, per selected avatar, plus the shipped toggles left on deliberately and
/// any parameters the build can give back to the synced-parameter budget (
/// <see cref="Parameters"/> — the freeable-budget idea). Planned once and handed to the
/// wizard's removals page and then to the upload.
/// </summary>
public sealed record RemovalPlans(
    ShrinkRemovalPlan Shrink,
    HiddenGeometryPlan Hidden,
    ShippedToggleExemptions Exemptions,
    FreeableParameters Freeable = null)
{
    /// <summary>Empty plans: upload nothing. Step A's wizard reduction uses this.</summary>
    public static RemovalPlans None { get; } = new(null, null, ShippedToggleExemptions.None);
}

/// <summary>
/// Builds the upload removal plans from the Unity bridge — the <c>UploadCommands.RemovalPlansAsync</c>
/// logic, lifted into Core so the wizard can plan the upload during Step A's mesh inspection
/// instead of only around publish. Bridge failures upload everything as-is.
/// </summary>
public static class RemovalPlanning
{
    /// <summary>
    /// What the wizard will remove for this upload — the shrink plan (unsupported-shape geometry),
    /// the hidden-geometry plan (face skeleton bones) and the shipped-toggle exemptions (hold
    /// switches and the keep-locked paths the next build must still carry). Inspection only — no
    /// editor mutation. Each plan is null (or empty) when its step cannot plan safely; planning
    /// failure degrades to no removal, so the upload proceeds as before.
    /// </summary>
    public static async Task<RemovalPlans> PlanAsync(
        IUnityBridgeClient bridge, AvatarProject project, CancellationToken cancellationToken)
    {
        // Any BridgeException from the reads or planners below lands in the outer catch and yields
        // RemovalPlans.None, so a bridge failure means nothing is removed rather than a partial
        // plan.
        try
        {
            var root = project.BaseInstanceName;
            var renderers = await bridge.ListBlendshapeStateAsync(root, cancellationToken).ConfigureAwait(false);
            var parts = await bridge.ListAvatarPartsAsync(root, cancellationToken).ConfigureAwait(false);

            // Reactive rows drive shapes only through FxLayerEdits' "obsolete (menu off)" auto-flip —
            // the renderer-side animation-traversal trick belongs to studio
            // actors alone, on BOTH planning paths.
            var traced = await bridge.TraceFxAbilitiesAsync(root, cancellationToken).ConfigureAwait(false);
            // The planners get the trace without reactive rows, while exemptions and freeable
            // parameters below still receive the full traced list.
            var trace = PlannerTrace(traced);

            // The upload's decisions, read from the avatar itself: the hide-ability menu scope and,
            // when anything is hidden, the menu and the avatar's parameter layout. A failed read
            // uploads everything as-is.
            var (hiddenPaths, movedPaths) = HiddenMenuScope.PathsFrom(project.MenuOverrides);
            var exemptions = ShippedToggleExemptions.None;
            var freeable = FreeableParameters.None;

            // With no hidden menu paths there is nothing to exempt or free, so the menu and
            // parameter layout are never read and both stay at None.
            if (hiddenPaths.Count > 0)
            {
                var menu = await bridge.ListMenuItemsAsync(root, cancellationToken).ConfigureAwait(false);
                exemptions = ShippedToggleExemptions.Compute(traced, menu.Items, hiddenPaths, movedPaths);

                // Freeable budget: parameters the build could GIVE BACK — ones it leaves
                // synced but acts on outside its planner scope (modular absorbed switches, hide-switch
                // raw ops). Skipped when the avatar's layout read fails — freeing is an optimisation,
                // and uploading as-is beats a planning hole.
                try
                {
                    // A BridgeException from this block only drops the freeable set; exemptions
                    // computed above are kept, unlike the outer catch which discards every plan.
                    var layout = await bridge.GetAvatarParametersAsync(root, cancellationToken).ConfigureAwait(false);
                    var lifted = OutfitSwitch.LiftedParts(project, false);
                    var coverage = AbilityEffects.Build(menu.Items, traced, lifted).BuildPieceCoverage(
                        menu.Items, project, draft: null, onlyPath: null);
                    var takeover = TakeOverBudget.KeptSynced(
                        project, coverage, menu.Items, trace, layout.Parameters, hiddenPaths, movedPaths,
                        layout.UsedBits, layout.MaxBits);
                    freeable = FreeableParameters.Compute(
                        menu.Items, trace, layout.Parameters, hiddenPaths, movedPaths, takeover, lifted);
                }
                catch (BridgeException)
                {
                    freeable = FreeableParameters.None;
                }
            }

            // Copies of the project lists go to the planners, so anything they do to these lists
            // leaves the project's own lists as they were.
            var outfits = new List<AppliedOutfit>(project.AppliedOutfits);
            var toggles = new List<AbilityToggle>(project.Toggles);
            // The shrink and hidden-geometry planners both take the same exemptions, so held
            // toggles and keep-locked paths are excluded from both removals.
            return new RemovalPlans(
                ShrinkRemovalPlanner.Plan(renderers, parts, outfits, toggles, trace, exemptions),
                HiddenGeometryPlanner.Plan(parts, outfits, toggles, trace, exemptions),
                exemptions,
                freeable);
        }
        catch (BridgeException)
        {
            return RemovalPlans.None;
        }
    }

    /// <summary>
    /// <paramref name="trace"/> minus reactive rows — what the planners read: their renderer
    /// drive is the animation-traversal trick, which merely observes these rows and writes nothing;
    /// the parameter side still runs over the full trace.
    /// </summary>
    public static IReadOnlyList<BridgeFxAbility> PlannerTrace(IReadOnlyList<BridgeFxAbility> trace)
    {
        // Most traces carry no reactive rows; returning the input itself then avoids a copy, so
        // callers must not assume a new list.
        if (!trace.Any(a => string.Equals(a.Source, "reactive", System.StringComparison.Ordinal)))
        {
            return trace;
        }

        var fetched = new List<BridgeFxAbility>();
        fetched.AddRange(trace.Where(a =>
            !string.Equals(a.Source, "reactive", System.StringComparison.Ordinal)));
        return fetched;
    }

    /// <summary>
    /// The planned removals as removal entries for the Unity-side applier, or <c>null</c> when
    /// nothing is removable (no plan or no entries).
    /// </summary>
    public static IReadOnlyList<BridgeRemoveMeshSpec> ToRemoveMeshSpecs(ShrinkRemovalPlan plan)
    {
        // Matches a null plan as well as an empty Entries list, both giving null rather than an
        // empty list.
        if (plan is not { Entries.Count: > 0 })
        {
            return null;
        }

        var entries = new List<BridgeRemoveMeshSpec>();
        entries.AddRange(plan.Entries.Select(e => new BridgeRemoveMeshSpec(e.RendererPath, e.Shapes)));
        return entries;
    }

    /// <summary>
    /// The shipped toggles to hold at their rest state, plus the freeable parameters to give back,
    /// as the Unity-side non-saved-flips document, or <c>null</c> when there is neither.
    /// </summary>
    public static BridgeNonSavedSpec ToNonSavedSpec(ShippedToggleExemptions exemptions, FreeableParameters freeable)
    {
        // A null exemptions or freeable argument counts as empty, so either may be passed as null.
        var parameters = exemptions?.FlipParameters ?? System.Array.Empty<string>();
        var furyToggles = exemptions?.FlipFuryToggles ?? System.Array.Empty<BridgeFuryToggleFlip>();
        var freedParameters = freeable?.Names ?? System.Array.Empty<string>();
        // Null when all three lists are empty; for example, one freed parameter and no flips still
        // produces a spec.
        if (parameters.Count <= 0 && furyToggles.Count <= 0 && freedParameters.Count <= 0)
        {
            return null;
        }

        // Fury toggles and freed parameters go as null when empty, while the flip parameter list
        // is passed even when it has no entries.
        return new BridgeNonSavedSpec(
            parameters, furyToggles.Count > 0 ? furyToggles : null,
            freedParameters.Count > 0 ? freedParameters : null);
    }

    /// <summary>
    /// The planned removal as a hidden-geometry document for the Unity-side applier, or <c>null</c>
    /// when the plan is missing or carries a skip reason.
    /// </summary>
    public static BridgeHiddenGeometrySpec ToHiddenGeometrySpec(HiddenGeometryPlan plan)
    {
        // Any skip reason other than None drops the whole hidden-geometry removal instead of
        // applying part of it.
        if (plan is null || plan.SkipReason != HiddenGeometrySkipReason.None)
        {
            return null;
        }

        var candidates = plan.Candidates;
        var occluders = plan.Occluders;
        IReadOnlyList<BridgeAnimatedShapesSpec> animated = null;
        // No animated shapes gives a null list in the spec, not an empty one.
        if (plan.AnimatedShapes.Count > 0)
        {
            var entries = new List<BridgeAnimatedShapesSpec>();
            entries.AddRange(plan.AnimatedShapes.Select(s => new BridgeAnimatedShapesSpec(s.Path, s.Shapes)));
            animated = entries;
        }

        return new BridgeHiddenGeometrySpec(candidates, occluders, animated);
    }
}
