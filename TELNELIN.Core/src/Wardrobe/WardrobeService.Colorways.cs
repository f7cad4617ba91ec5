/*
 * Carries the settings the previously worn colorway held onto the avatar's current base instance,
 * and starts the Unity editor on a project. CarryColorwayAsync reads the carry kinds for the worn
 * outfit, runs each enabled kind in a fixed order through CarryKindAsync, reads the avatar parts
 * from the bridge when parts or abilities need them, and journals ability and same-prefab results.
 * Attachments and the final scene-domain push decide whether the scene is saved at the end.
 * EnsureEditorAsync launches the editor, traces compile errors back to the installed library when
 * the editor can't name a culprit, and clears a settled pending import only after a successful
 * start.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Toggles;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <summary>
    /// Carries the settings the previously worn colorway held (shapes, parts, abilities, transforms,
    /// attachments, physics, same-prefab values) onto the base instance the avatar wears now.
    /// </summary>
    private async Task CarryColorwayAsync(
        AvatarProject project,
        AppliedOutfit worn,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        var root = project.BaseInstanceName;
        // Without a base instance there is nothing to carry onto, so no kind runs and nothing is
        // saved.
        if (root is null)
        {
            return;
        }

        var kinds = ColorwayCarry.Kinds(project, worn);
        // One timestamp is shared by every kind carried in this pass.
        var now = _time.GetUtcNow();
        var needsSave = false;

        if (kinds.HasFlag(ColorwayCarryKinds.Shapes))
        {
            await CarryKindAsync(() => CarryShapesAsync(project, worn, root, now, cancellationToken), new[] { "shapes" })
                .ConfigureAwait(false);
        }

        IReadOnlyList<BridgeAvatarPart>? parts = null;
        var abilitiesNeedParts = kinds.HasFlag(ColorwayCarryKinds.Abilities) && ColorwayCarry.AbilitiesNeedParts(project, worn);
        if (kinds.HasFlag(ColorwayCarryKinds.Parts) | abilitiesNeedParts)
        {
            // The labels name the kinds that depend on this read, so parts alone gives ["parts"]
            // and both give ["parts", "abilities"].
            string[] partKinds =
            [
                .. kinds.HasFlag(ColorwayCarryKinds.Parts) ? new[] { "parts" } : Array.Empty<string>(),
                .. abilitiesNeedParts ? new[] { "abilities" } : Array.Empty<string>(),
            ];
            await CarryKindAsync(async () =>
            {
                // parts stays null unless this read completes, and the parts and abilities steps
                // below check that before using it.
                parts = await _bridge.ListAvatarPartsAsync(root, cancellationToken).ConfigureAwait(false);
                return true;
            }, partKinds).ConfigureAwait(false);
        }

        if (kinds.HasFlag(ColorwayCarryKinds.Parts) && parts is not null
            && RecordCarried("parts", ColorwayCarry.AdoptParts(project, worn, parts.Select(p => p.Path), now)))
        {
            // The revision goes up only when RecordCarried reports that parts were adopted.
            project.BuiltInsRevision++;
        }

        // Abilities that need the parts are only carried once the parts were read.
        if (kinds.HasFlag(ColorwayCarryKinds.Abilities) && (parts is not null || !abilitiesNeedParts))
        {
            // A null gate carries abilities without a coverage check, which the log below calls
            // carrying them open.
            Func<AvatarProject, AbilityToggle, IReadOnlyDictionary<string, PieceCoverage>>? gate = null;
            // gateState is journaled as "none" when no gate was needed, "read" when it was built,
            // and "unread" when the bridge failed.
            var gateState = "none";
            string? gateError = null;
            if (abilitiesNeedParts)
            {
                try
                {
                    var inventory = await _bridge.ListMenuItemsAsync(root, cancellationToken).ConfigureAwait(false);
                    var fxAbilities = await _bridge.TraceFxAbilitiesAsync(root, cancellationToken).ConfigureAwait(false);
                    var effects = AbilityEffects.Build(inventory.Items, fxAbilities, OutfitSwitch.LiftedParts(project, false));
                    gate = (p, toggle) => effects.BuildPieceCoverage(inventory.Items, p, toggle);
                    gateState = "read";
                }
                catch (BridgeException ex)
                {
                    // Only bridge failures are caught here, so the abilities are still carried
                    // with the gate open, and any other exception ends the whole carry.
                    gateState = "unread";
                    gateError = ex.JournalCode;
                    if (_appPaths is not null)
                    {
                        SetupLog.Write(
                            _appPaths,
                            $"Colorway carry: the switch gate went unread ({ex.Reason ?? ex.JournalCode}), abilities carried with it open: {ex.Message}");
                    }
                }
            }

            // When parts were never read, both the part paths and the sibling structure passed
            // here are null.
            var result = ColorwayCarry.AdoptAbilities(
                project,
                worn,
                parts?.Select(p => p.Path).ToList(),
                _assets.Find(worn.AssetId)?.Detection,
                parts is null ? null : ColorwaySiblings.StructureOf(parts),
                gate);
            // A default result means nothing happened to any ability, so no journal entry is
            // written.
            if (result != default)
            {
                var fields = new Dictionary<string, string>
                {
                    ["kind"] = "abilities",
                    ["carried"] = result.Targets.ToString(CultureInfo.InvariantCulture),
                    ["restored"] = result.Restored.ToString(CultureInfo.InvariantCulture),
                    ["refused"] = result.Refused.ToString(CultureInfo.InvariantCulture),
                    ["dropped"] = result.Dropped.ToString(CultureInfo.InvariantCulture),
                    ["overBudget"] = result.OverBudget ? "true" : "false",
                    ["gated"] = result.Gated.ToString(CultureInfo.InvariantCulture),
                    ["unrested"] = result.Unrested.ToString(CultureInfo.InvariantCulture),
                    ["gate"] = gateState,
                };
                // The error field is added only when the bridge supplied a non-empty journal code.
                if (!string.IsNullOrEmpty(gateError))
                {
                    fields["gateError"] = gateError;
                }

                _journal?.Record(JournalEventKind.Action, "ColorwaySettingsCarried", fields);
            }
        }

        if (kinds.HasFlag(ColorwayCarryKinds.Transforms))
        {
            await CarryKindAsync(() => CarryTransformsAsync(project, worn, root, now, cancellationToken), new[] { "transforms" })
                .ConfigureAwait(false);
        }

        if (kinds.HasFlag(ColorwayCarryKinds.Attachments))
        {
            needsSave |= await CarryKindAsync(() => CarryAttachmentsAsync(project, worn, root, now, cancellationToken), new[] { "attachments" })
                .ConfigureAwait(false);
        }

        if (kinds.HasFlag(ColorwayCarryKinds.Physics))
        {
            await CarryKindAsync(() => CarryPhysicsAsync(project, worn, root, now, cancellationToken), new[] { "physics" })
                .ConfigureAwait(false);
        }

        if (kinds.HasFlag(ColorwayCarryKinds.SamePrefab))
        {
            // Same-prefab values need no bridge read, and this entry always reports zero dropped.
            var carried = ColorwayCarry.AdoptSamePrefab(project, worn);
            if (carried > 0)
            {
                _journal?.Record(JournalEventKind.Action, "ColorwaySettingsCarried", new Dictionary<string, string>
                {
                    ["kind"] = "samePrefab",
                    ["carried"] = carried.ToString(CultureInfo.InvariantCulture),
                    ["dropped"] = "0",
                });
            }
        }

        var behind = FreshInstance.MarkBehind(project, worn);
        // The scene-domain push runs on every pass, after all kinds, and receives parts even when
        // it is null.
        needsSave |= await PushSceneDomainsAsync(project, behind, parts, false, now, cancellationToken).ConfigureAwait(false);
        // Only the attachments step and the scene-domain push can set needsSave, so a pass that
        // carried only shapes or physics does not save here.
        if (needsSave)
        {
            await CarryKindAsync(() => SaveCarriedSceneAsync(project, progress, cancellationToken), new[] { "save" })
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Starts the Unity editor on the project. Compile errors whose culprit the editor can't name are
    /// traced back to the installed library before the failure is rethrown.
    /// </summary>
    private async Task EnsureEditorAsync(
        AvatarProject project,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken,
        IReadOnlyCollection<string>? acceptCompileErrorsIn = null)
    {
        // The project is checked before any progress is reported or the editor is launched.
        RequireUnityProject(project);
        progress?.Report(WardrobeStage.StartingEditor);

        try
        {
            // A null or empty list of accepted compile-error locations launches with no options at
            // all.
            var options = acceptCompileErrorsIn is null || acceptCompileErrorsIn.Count <= 0
                ? null
                : new UnityLaunchOptions { AcceptCompileErrorsIn = acceptCompileErrorsIn };
            await _editorHost.StartAsync(project.UnityProjectPath, options, null, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException ex) when (ex.Code == BridgeErrorCode.ProjectCompileErrors
            && CompileCulpritFinder.ShouldAskLibrary(ex.CompileCulprit))
        {
            // Only compile errors whose culprit the library should be asked about reach this
            // point. The error paths are traced against the library, Choose picks between that
            // result and the editor's own culprit, and the exception is rethrown with the chosen
            // one. Every other failure propagates unchanged.
            throw ex.WithCompileCulprit(CompileCulpritFinder.Choose(
                ex.CompileCulprit,
                FindCompileCulprit(project, [.. ex.CompileErrors.Select(error => error.Path)])));
        }

        // A pending import is cleared only after the editor started without throwing.
        await ClearSettledPendingImportAsync(project, cancellationToken).ConfigureAwait(false);
    }
}
