using System.Globalization;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Wardrobe;

public sealed partial class WardrobeService : IWardrobeService
{
    /// <exception cref="WardrobeException">The item could not be fitted: Setup Outfit and the bone
    /// link both refused, or the plug could not be linked to the hips. The spawned instance is
    /// deleted first.</exception>
    private async Task<(AppliedOutfit Outfit, WearFitting Fitting)> WearOutfitAsync(
        AvatarProject project,
        Asset asset,
        ApplyPlan plan,
        bool recordLollipops,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // The ensure steps run in this order before anything is spawned: packages, editor, scene
        // against the recipe, then the package import the plan's prefab comes from.
        await EnsurePackagesAsync(project, [plan.Packages], progress, cancellationToken).ConfigureAwait(false);
        await EnsureEditorAsync(project, progress, cancellationToken).ConfigureAwait(false);
        await EnsureSceneMatchesRecipeAsync(project, progress, cancellationToken).ConfigureAwait(false);
        await EnsurePackageImportedAsync(project, plan, progress, cancellationToken).ConfigureAwait(false);

        var instanceName = (await InstantiatePlanAsync(
            project, plan, project.BaseInstanceName, progress, cancellationToken).ConfigureAwait(false)).Name;
        // The name check runs after instantiation, so a clash is found against the name the editor
        // actually gave the new instance.
        await EnsureNameIsFreeAsync(project, instanceName).ConfigureAwait(false);

        // Plugs link to the hips and never go through Setup Outfit; every other category takes the
        // Setup Outfit path with its bone-link rescue.
        var fitting = asset.Category == AssetCategory.Plug
            ? await FitPlugAsync(project, asset, instanceName, progress, cancellationToken).ConfigureAwait(false)
            : await FitOutfitAsync(project, asset, instanceName, progress, cancellationToken).ConfigureAwait(false);
        // Lollipop-recipe matching: the instance's own Plugs get a Lollipops Easy setup here.
        // Best-effort: the item is already worn.
        if (asset.Category == AssetCategory.Plug)
        {
            // Only the new instance's own root is passed, so Plugs already recorded on the project
            // or worn by other items are not set up again.
            await MatchLollipopsAsync(project, [ScenePathSegments.Escape(instanceName)], recordLollipops, cancellationToken).ConfigureAwait(false);
        }

        // Anchor match over the fitted set (the new instance included).
        await MatchProbeAnchorsAsync(
            project, [.. project.AppliedOutfits.Select(o => o.InstanceName), instanceName], cancellationToken).ConfigureAwait(false);

        // The scene is saved before the outfit is recorded on the project, so a failed save leaves
        // the project without an entry for this instance.
        await SaveSceneAsync(progress, cancellationToken).ConfigureAwait(false);

        var outfit = new AppliedOutfit
        {
            AssetId = asset.Id,
            PrefabPath = plan.PrefabPath,
            PackagePath = plan.PackageRelativePath,
            InstanceName = instanceName,
            AppliedAt = _time.GetUtcNow(),
            Category = asset.Category,
            Attachments = fitting.Claim is { } claim ? [claim] : [],
        };
        // The outfit is added only after fitting, matching and saving all succeeded; a refused
        // fitting throws before this point and leaves the project unchanged.
        project.AppliedOutfits.Add(outfit);
        return (outfit, fitting);
    }

    /// <summary>The ordinary wardrobe fitting: Modular Avatar's Setup Outfit. A refusal goes to the
    /// bone-link rescue; when that yields no fitting the instance is deleted and the wear refused.</summary>
    /// <exception cref="WardrobeException">Setup Outfit refused and the rescue did not fit the
    /// outfit either.</exception>
    private async Task<WearFitting> FitOutfitAsync(
        AvatarProject project,
        Asset asset,
        string instanceName,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        progress?.Report(WardrobeStage.RunningSetupOutfit);
        BridgeSetupOutfitResult setup;
        try
        {
            // The base instance name is passed as the avatar the outfit is set up against.
            setup = await _bridge.SetupOutfitAsync(instanceName, project.BaseInstanceName, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (BridgeException ex)
        {
            // A precondition refusal (a missing descriptor excluded) gets the bone-link rescue;
            // anything else deletes the instance and refuses the wear with its own reason.
            var (rescued, rescueRefusal) = await LinkUnwiredOutfitAsync(
                project, asset, instanceName, ex, bonePath: null, progress, cancellationToken).ConfigureAwait(false);
            // A rescued fitting wins over the refusal: the instance stays in the scene and the
            // wear succeeds.
            if (rescued is not null)
            {
                return rescued;
            }
            // The instance is deleted before throwing, so a refused wear leaves no spawned item
            // behind.
            await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);
            throw SetupFailure(ex, rescueRefusal,
                "Modular Avatar Setup Outfit failed for '" + instanceName + "'");
        }
        // The fitting carries no attachment claim on this path, so the outfit is recorded with an
        // empty Attachments list.
        return new WearFitting(
            "OutfitApplied",
            WearFittingPath.SetupOutfit,
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                // "setup" says how much work the carry does.
                ["setup"] = setup.Mode == "staticProp" ? "staticProp"
                    : setup.AlreadyWired ? "prewired"
                    : "mergeArmature",
            },
            null,
            null,
            setup);
    }

    /// <summary>The bone-link rescue after Setup Outfit refused a precondition (a missing descriptor
    /// excluded): an outfit seated by a mechanism of its own wears as shipped; one with no mechanism
    /// is linked to the asset's human bone (or `bonePath` when given). Returns no fitting when
    /// nothing applies, and the link's refusal when the link failed (journaled).</summary>
    private async Task<(WearFitting? Fitting, BridgeException? RescueRefusal)> LinkUnwiredOutfitAsync(
        AvatarProject project,
        Asset asset,
        string instanceName,
        BridgeException refusal,
        string? bonePath,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        // Only a precondition refusal is rescued; a missing descriptor is also a precondition
        // refusal, but linking cannot help it, so it falls through to the refusal.
        if (refusal.Code != BridgeErrorCode.Precondition || BridgeRefusalReason.IsNoDescriptor(refusal))
        {
            return (null, null);
        }
        progress?.Report(WardrobeStage.LinkingToBone);
        var humanBone = OutfitBoneChoice.For(asset.Category);
        try
        {
            var described = await _bridge.DescribeAttachmentAsync(
                project.BaseInstanceName, ScenePathSegments.Escape(instanceName), cancellationToken).ConfigureAwait(false);
            // The mechanism is checked before any bone lookup, so an outfit that already seats
            // itself is never linked a second time.
            if (ShipsItsOwnMechanism(described))
            {
                // Its own mechanism carries it; the fitting names which one.
                return (ShippedOutfitFitting(asset, MechanismToken(described.Mechanism)), null);
            }
            // An unverified mechanism, or a known one with no target, is neither linked nor
            // treated as shipped: no fitting is returned.
            if (described.Mechanism != BridgeAttachmentMechanism.None)
            {
                return (null, null);
            }
            // An explicit bonePath skips the skeleton listing; otherwise the first bone mapped to
            // the category's human bone is used.
            bonePath ??= (await FindHumanBoneAsync(project, humanBone, cancellationToken).ConfigureAwait(false))?.Path;
            // An avatar with no bone for this category gets no rescue, so the caller refuses the
            // wear with Setup Outfit's own reason.
            if (bonePath is null)
            {
                return (null, null);
            }
            BridgeLinkToBoneResult link;
            try
            {
                // This passes false where the plug link in LinkPlugRootAsync passes true; the two
                // calls differ only in that last flag.
                link = await _bridge.LinkToBoneAsync(
                    project.BaseInstanceName,
                    ScenePathSegments.Escape(instanceName),
                    bonePath,
                    true,
                    false,
                    cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException ex) when (ShipsWiringInside(ex))
            {
                // The asset ships its own wiring inside the instance: it wears as shipped.
                return (ShippedOutfitFitting(asset, ShippedInside), null);
            }
            // The bridge may report the human bone it actually linked to; the category's choice is
            // used only when it reports none.
            var fittedBone = link.TargetHumanBone ?? humanBone;
            var fitting = new WearFitting(
                "OutfitApplied",
                WearFittingPath.LinkedToBone,
                new Dictionary<string, string>(StringComparer.Ordinal)
                {
                    ["setup"] = "linkedToBone",
                    ["bone"] = fittedBone,
                    ["category"] = asset.Category.ToString(),
                },
                new OutfitAttachment { Path = link.Path, BonePath = link.BonePath },
                fittedBone);
            return (fitting, null);
        }
        catch (BridgeException ex)
        {
            // Journaled here; the caller decides the wear's verdict.
            _journal?.Record(JournalEventKind.Milestone, "OutfitAutoLinkRefused",
                JournalError.WithBridgeCall(JournalError.WithReason(new Dictionary<string, string>
                {
                    ["bone"] = humanBone,
                    ["category"] = asset.Category.ToString(),
                    ["error"] = ex.JournalCode,
                }, ex), ex));
            // The refusal is handed back instead of thrown, so SetupFailure can still see whether
            // it means the root has no descriptor.
            return (null, ex);
        }
    }

    /// <summary>An outfit seated by a mechanism of its own (neither none nor unverified) on a
    /// known target.</summary>
    private static bool ShipsItsOwnMechanism(BridgeAttachmentInfo described)
    {
        var mechanism = described.Mechanism;
        // An outfit counts as self-seated only when both the mechanism is known and its target was
        // found.
        return mechanism != BridgeAttachmentMechanism.None
            && mechanism != BridgeAttachmentMechanism.Unverified
            && described.Target is not null;
    }

    /// <summary>The link refusal saying the asset ships its own wiring inside the instance.</summary>
    private static bool ShipsWiringInside(BridgeException ex) =>
        ex.Code == BridgeErrorCode.CommandFailed
        && string.Equals(ex.Reason, "shipsWiring", StringComparison.Ordinal);

    /// <summary>The mechanism's name with a lower-case first letter, e.g. "rotConstraint".</summary>
    private static string MechanismToken(BridgeAttachmentMechanism mechanism)
    {
        var name = mechanism.ToString();
        // Only the first letter is lowered: for example RotConstraint becomes "rotConstraint". An
        // empty enum name cannot occur here.
        return char.ToLowerInvariant(name[0]) + name[1..];
    }

    /// <summary>A shipped-as-designed outfit: no link published (it follows its
    /// own wiring, nothing to withdraw), and the fitting says WHICH mechanism let
    /// it wear.</summary>
    private static WearFitting ShippedOutfitFitting(Asset asset, string mechanism) =>
        new(
            "OutfitApplied",
            WearFittingPath.Shipped,
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["setup"] = "shipped",
                ["mechanism"] = mechanism,
                ["category"] = asset.Category.ToString(),
            });

    /// <summary>The wear refusal when Setup Outfit and the bone-link rescue both refused: a root
    /// without a descriptor (from either refusal) keeps its own typed case, anything else is
    /// Setup Outfit's refusal.</summary>
    private static WardrobeException SetupFailure(
        BridgeException setupRefusal, BridgeException? rescueRefusal, string what)
    {
        // A missing descriptor on Setup Outfit's refusal is checked first, so it wins over
        // whatever the rescue reported.
        if (BridgeRefusalReason.IsNoDescriptor(setupRefusal))
        {
            return new WardrobeException(
                WardrobeError.BaseNotAvatar,
                what + ": the avatar root carries no VRC Avatar Descriptor: " + setupRefusal.Message,
                setupRefusal);
        }
        // The rescue's refusal counts only when it says the root has no descriptor; any other
        // rescue error is dropped in favour of Setup Outfit's message.
        var unwired = BridgeRefusalReason.IsNoDescriptor(rescueRefusal) ? rescueRefusal : null;
        if (unwired is not null)
        {
            return new WardrobeException(
                WardrobeError.BaseNotAvatar,
                what + ": the avatar root carries no VRC Avatar Descriptor: " + unwired.Message,
                unwired);
        }
        return new WardrobeException(WardrobeError.SetupFailed, what + ": " + setupRefusal.Message, setupRefusal);
    }

    /// <summary>
    /// A missing descriptor is reported as BaseNotAvatar, so the user sees that the base is not an
    /// avatar instead of a plug link error.
    /// </summary>
    private static WardrobeException PlugLinkFailure(BridgeException refusal, string message) => new(
        BridgeRefusalReason.IsNoDescriptor(refusal)
            ? WardrobeError.BaseNotAvatar
            : WardrobeError.PlugLinkFailed,
        message,
        refusal);

    /// <summary>The first bone whose humanoid mapping is `humanBone`, from the skeleton listing;
    /// null when the avatar has no such bone.</summary>
    private async Task<BridgeBone?> FindHumanBoneAsync(
        AvatarProject project, string humanBone, CancellationToken cancellationToken)
    {
        var list = await _bridge.ListBonesAsync(project.BaseInstanceName, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        // The match is ordinal, so the bone name must match exactly, case included; with several
        // bones on the same mapping, the first listed wins.
        return list.Bones.FirstOrDefault(b => string.Equals(b.HumanBone, humanBone, StringComparison.Ordinal));
    }

    /// <summary>A Plug links its root to the avatar's Hips unless it ships a mechanism of its own.
    /// A refused link deletes the instance and refuses the wear with the link error's own reason;
    /// an idempotent or shipped-inside link leaves a fitting with no claim.</summary>
    private async Task<WearFitting> FitPlugAsync(
        AvatarProject project,
        Asset asset,
        string instanceName,
        IProgress<WardrobeStage>? progress,
        CancellationToken cancellationToken)
    {
        BridgeLinkToBoneResult? link = null;
        progress?.Report(WardrobeStage.LinkingPlug);
        OutfitAttachment? claim = null;
        var seeded = false;
        try
        {
            var described = await _bridge.DescribeAttachmentAsync(
                project.BaseInstanceName, ScenePathSegments.Escape(instanceName), cancellationToken).ConfigureAwait(false);
            // A shipped wiring wins: only an item with no mechanism of its own is linked.
            var linked = described.Mechanism == BridgeAttachmentMechanism.None;
            // Only a Plug with no mechanism of its own is linked; any other mechanism, unverified
            // included, wears as shipped with no claim.
            if (linked)
            {
                link = await LinkPlugRootAsync(project, ScenePathSegments.Escape(instanceName), bonePath: null, cancellationToken)
                    .ConfigureAwait(false);
                // A null link means already attached or wired inside: the plug counts as worn, but
                // no claim is recorded.
                linked = link is not null;
            }
            if (linked)
            {
                // The claim records the link's path and bone so it can be withdrawn later; seeded
                // is taken from the same link.
                claim = new OutfitAttachment { Path = link!.Path, BonePath = link.BonePath };
                seeded = link.Seeded;
            }
        }
        catch (WardrobeException)
        {
            // A missing Hips bone throws WardrobeException; the instance is deleted and that
            // exception is rethrown unchanged.
            await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);
            throw;
        }
        catch (BridgeException ex)
        {
            await TryDeleteInstanceAsync(project, instanceName).ConfigureAwait(false);
            // Any other link refusal is turned into a WardrobeException here, after the instance
            // has been deleted.
            throw PlugLinkFailure(ex, "linking '" + instanceName + "' to the hips failed: " + ex.Message);
        }

        // The path and the "wiring" value both follow from whether a claim was made, so a shipped
        // plug and an idempotent link look the same.
        return new WearFitting(
            "PlugApplied",
            claim is null ? WearFittingPath.Shipped : WearFittingPath.PlugLinkedToHips,
            new Dictionary<string, string>(StringComparer.Ordinal)
            {
                ["wiring"] = claim is null ? "shipped" : "linkedToHips",
                ["seeded"] = seeded ? "true" : "false",
                ["plugs"] = (asset.Detection?.SpsPlugCount ?? 0).ToString(System.Globalization.CultureInfo.InvariantCulture),
            },
            claim);
    }

    /// <exception cref="BridgeException">The link was refused.</exception>
    /// <exception cref="WardrobeException">The avatar has no Hips bone.</exception>
    private async Task<BridgeLinkToBoneResult?> LinkPlugRootAsync(
        AvatarProject project,
        string path,
        string? bonePath,
        CancellationToken cancellationToken)
    {
        // The Hips lookup throws before any link is tried, so an avatar without Hips never reaches
        // the bridge.
        bonePath ??= await FindHipsAsync(project, cancellationToken).ConfigureAwait(false);
        try
        {
            return await _bridge.LinkToBoneAsync(
                project.BaseInstanceName,
                path,
                bonePath,
                true,
                true,
                cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException ex) when (ex.Code == BridgeErrorCode.CommandFailed
            && (string.Equals(ex.Reason, "alreadyAttached", StringComparison.Ordinal) || ShipsWiringInside(ex)))
        {
            // Already attached, or the wiring ships inside: the scene holds without our claim.
            return null;
        }
    }

    /// <exception cref="WardrobeException">The avatar has no Hips bone.</exception>
    private async Task<string> FindHipsAsync(AvatarProject project, CancellationToken cancellationToken)
    {
        var hips = (await FindHumanBoneAsync(project, "Hips", cancellationToken).ConfigureAwait(false))?.Path;
        if (hips is null)
        {
            throw new WardrobeException(
                WardrobeError.PlugLinkFailed,
                "'" + project.BaseInstanceName + "' has no Hips bone to link the plug to",
                null);
        }
        return hips;
    }

    /// <summary>Plug roots not yet recorded on the project (within `itemRoots` when given) get a
    /// Lollipops Easy setup; colors are left to the framework. Best-effort: a failed listing ends
    /// the pass and a failed setup skips that Plug, both journaled. `record` decides whether each
    /// setup is recorded on the project.</summary>
    private async Task MatchLollipopsAsync(
        AvatarProject project,
        IReadOnlyCollection<string>? itemRoots,
        bool record,
        CancellationToken cancellationToken)
    {
        IReadOnlyList<string> pending;
        try
        {
            var bones = await _bridge.ListBonesAsync(project.BaseInstanceName, cancellationToken: cancellationToken)
                .ConfigureAwait(false);
            // Null itemRoots scans every Plug on the avatar; a given set limits the pass to Plugs
            // under those roots.
            pending = itemRoots is null
                ? LollipopRows.Unrecorded(project, bones.Plugs)
                : LollipopRows.Unrecorded(project, bones.Plugs, itemRoots);
        }
        catch (BridgeException ex)
        {
            // A failed bone listing ends the whole pass; the wear that called it has already
            // succeeded.
            LollipopRows.JournalSkipped(_journal, ex, _appPaths);
            return;
        }
        foreach (var path in pending)
        {
            BridgeLollipopSetupResult result;
            try
            {
                result = await _bridge.SetupLollipopAsync(
                    project.BaseInstanceName,
                    path,
                    new BridgeLollipopSetupRequest("easy", null, null, false),
                    cancellationToken).ConfigureAwait(false);
            }
            catch (BridgeException ex)
            {
                LollipopRows.JournalSkipped(_journal, ex, _appPaths);
                // One failed setup skips that Plug only; the remaining Plugs are still tried.
                continue;
            }
            // With record off, the setup is still applied and journaled but leaves no row on the
            // project.
            if (record)
            {
                LollipopRows.Record(project, path, result, "easy", _time.GetUtcNow());
            }
            LollipopRows.Journal(_journal, "LollipopAutoMatched", result);
        }
    }

    /// <summary>The lighting probe's anchor match over the worn instances, best-effort: skips when
    /// the project names no base, and a bridge refusal is journaled and logged — the wear already
    /// succeeded.</summary>
    private async Task MatchProbeAnchorsAsync(
        AvatarProject project,
        IReadOnlyList<string> instanceNames,
        CancellationToken cancellationToken)
    {
        // With no base named there is nothing to match against, so the pass is skipped without a
        // journal entry.
        if (project.BaseInstanceName is null)
        {
            return;
        }
        try
        {
            var result = await _bridge.MatchProbeAnchorsAsync(
                project.BaseInstanceName,
                [.. instanceNames.Select(ScenePathSegments.Escape)],
                cancellationToken).ConfigureAwait(false);
            // An unchanged result leaves the journal untouched, so repeat wears do not add empty
            // entries.
            if (!result.Unchanged)
            {
                _journal?.Record(JournalEventKind.Action, "ProbeAnchorsMatched", new Dictionary<string, string>(StringComparer.Ordinal)
                {
                    ["source"] = result.AnchorSource,
                    ["matched"] = result.Matched.ToString(CultureInfo.InvariantCulture),
                    ["filled"] = result.Filled.ToString(CultureInfo.InvariantCulture),
                    ["lifted"] = result.Lifted.ToString(CultureInfo.InvariantCulture),
                    ["items"] = instanceNames.Count.ToString(CultureInfo.InvariantCulture),
                });
            }
        }
        catch (BridgeException ex)
        {
            // Journal the refusal's reason (or its journal code), not the human sentence.
            var code = ex.Reason ?? ex.JournalCode;
            _journal?.Record(JournalEventKind.Action, "ProbeAnchorsSkipped",
                new Dictionary<string, string>(StringComparer.Ordinal) { ["reason"] = code });
            if (_appPaths is not null)
            {
                SetupLog.Write(_appPaths, "Lighting anchor match skipped (" + code + "): " + ex.Message);
            }
        }
    }

    /// <summary>Re-applies the requested domains on a fresh instance, each best-effort on its own:
    /// blendshape weights, built-in part overrides (listing the parts when none are given) and the
    /// transform family. True when any domain was carried.</summary>
    private async Task<bool> PushSceneDomainsAsync(
        AvatarProject project,
        FreshInstanceDomains domains,
        IReadOnlyList<BridgeAvatarPart>? parts,
        bool sendEmpty,
        DateTimeOffset now,
        CancellationToken cancellationToken)
    {
        var root = project.BaseInstanceName;
        var carried = false;
        if (domains.HasFlag(FreshInstanceDomains.Shapes))
        {
            // Each domain is wrapped on its own, so one refused domain does not stop the others
            // and is reported as not carried.
            carried |= await CarryKindAsync(async () =>
            {
                await PushBlendshapeWeightsAsync(project, cancellationToken).ConfigureAwait(false);
                return true;
            }, "shapes").ConfigureAwait(false);
        }
        if (domains.HasFlag(FreshInstanceDomains.Parts))
        {
            carried |= await CarryKindAsync(async () =>
            {
                // The parts listing is fetched only when the caller gave none, and only once the
                // parts domain runs.
                parts ??= await _bridge.ListAvatarPartsAsync(root, cancellationToken).ConfigureAwait(false);
                if (await PushBuiltInOverridesAsync(project, parts, cancellationToken).ConfigureAwait(false) > 0)
                {
                    // The revision moves only when the sync changed at least one row.
                    project.BuiltInsRevision++;
                }
                return true;
            }, "parts").ConfigureAwait(false);
        }
        if (domains.HasFlag(FreshInstanceDomains.Transforms))
        {
            carried |= await CarryKindAsync(
                () => PushTransformFamilyAsync(project, sendEmpty, now, cancellationToken),
                "transforms").ConfigureAwait(false);
        }
        return carried;
    }

    /// <summary>The customized-object family: prop transforms (owned paths excluded), socket
    /// overrides and plug overrides, each sent when it has rows or when <paramref name="sendEmpty"/>
    /// asks for a clearing send. <paramref name="now"/> set adopts the followed overrides at that
    /// time; null skips adoption. Socket icons are staged unless <paramref name="iconPaths"/> is
    /// given.</summary>
    private async Task<bool> PushTransformFamilyAsync(
        AvatarProject project,
        bool sendEmpty,
        DateTimeOffset? now,
        CancellationToken cancellationToken,
        Dictionary<Guid, string>? iconPaths = null)
    {
        var root = project.BaseInstanceName;
        var pushed = false;
        // Owned paths are left out, so the bridge never receives transforms for objects the tool
        // creates itself.
        var transforms = project.TransformOverrides.Where(o => !OwnedObjectNames.IsOwnedPath(o.Path)).ToList();
        // With sendEmpty, an empty list is still sent, which clears overrides already on the fresh
        // instance.
        if (transforms.Count > 0 || sendEmpty)
        {
            var synced = await _bridge.SyncTransformsAsync(root, TransformSpecLists.Build(transforms), cancellationToken)
                .ConfigureAwait(false);
            // A null now syncs the transforms but adopts none of the followed overrides.
            if (now is { } at)
            {
                FollowedOverrides.Adopt(project, synced.Followed, at, _assets);
            }
            pushed = true;
        }
        if (project.SocketOverrides.Count > 0 || sendEmpty)
        {
            // Icons are staged only when there are socket rows; a clearing send with no rows
            // passes null icon paths.
            iconPaths ??= project.SocketOverrides.Count > 0
                ? await StageSocketIconsAsync(project, cancellationToken).ConfigureAwait(false)
                : null;
            await _bridge.SyncSocketOverridesAsync(
                root, SocketOverrideSpecLists.Build(project.SocketOverrides, iconPaths), cancellationToken).ConfigureAwait(false);
            pushed = true;
        }
        if (project.PlugOverrides.Count > 0 || sendEmpty)
        {
            await _bridge.SyncPlugOverridesAsync(
                root, PlugOverrideSpecLists.Build(project.PlugOverrides), cancellationToken).ConfigureAwait(false);
            pushed = true;
        }
        return pushed;
    }

    /// <summary>Runs one carry best-effort: a bridge refusal is journaled per kind and logged, and
    /// counts as not carried.</summary>
    private async Task<bool> CarryKindAsync(Func<Task<bool>> carry, params string[] kinds)
    {
        try
        {
            return await carry().ConfigureAwait(false);
        }
        catch (BridgeException ex)
        {
            // One journal entry is written per kind, so a carry that covers several kinds is
            // reported against each of them.
            foreach (var kind in kinds)
            {
                _journal?.Record(JournalEventKind.Action, "ColorwayCarrySkipped",
                    JournalError.WithBridgeCall(JournalError.WithReason(new Dictionary<string, string>
                    {
                        ["error"] = ex.JournalCode,
                        ["kind"] = kind,
                    }, ex), ex));
            }
            if (_appPaths is not null)
            {
                SetupLog.Write(_appPaths,
                    $"Colorway carry skipped ({string.Join(", ", kinds)}, {ex.Reason ?? ex.JournalCode}): {ex.Message}");
            }
            // A refusal counts as not carried; any other exception passes through to the caller.
            return false;
        }
    }

    private bool RecordCarried(string kind, ColorwayCarryResult carry)
    {
        // An empty carry writes no journal entry and reports nothing carried.
        if (carry.IsEmpty)
        {
            return false;
        }
        _journal?.Record(JournalEventKind.Action, "ColorwaySettingsCarried", new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["kind"] = kind,
            ["carried"] = carry.Carried.ToString(CultureInfo.InvariantCulture),
            ["dropped"] = carry.Dropped.ToString(CultureInfo.InvariantCulture),
        });
        return true;
    }

    /// <summary>Sends the recorded built-in part overrides, with the roots of worn outfits that hide
    /// parts added to the hidden list; returns how many rows the outcome changed.</summary>
    private async Task<int> PushBuiltInOverridesAsync(
        AvatarProject project,
        IReadOnlyList<BridgeAvatarPart> parts,
        CancellationToken cancellationToken)
    {
        var (hidden, restHidden, restShown) = BuiltInOverrideLists.Split(project.BuiltInOverrides);
        // Roots of worn outfits that hide parts are added to the hidden list, so the instance
        // hides them too.
        hidden.AddRange(BuiltInOverrideLists.DeriveHiddenOutfitRoots(
            project.BuiltInOverrides,
            parts.Select(p => p.Path),
            project.AppliedOutfits.Select(o => o.InstanceName)));
        var result = await _bridge.SyncBuiltinOverridesAsync(
            project.BaseInstanceName, hidden, restHidden, restShown, cancellationToken).ConfigureAwait(false);
        // The count is the number of rows the applied outcome changed; the caller bumps the
        // revision only when it is above zero.
        return BuiltInSyncOutcome.Apply(project, result, _journal).Count;
    }
}
