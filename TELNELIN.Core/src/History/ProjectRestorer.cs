using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Wardrobe;

namespace TELNELIN.Core.History;

/// <summary>Which parts of a recipe a rebuild would put into an avatar.</summary>
public enum RecipeDomain
{
    /// <summary>The avatar itself, its wear, and the gear thrown over a shared base.</summary>
    Base,

    /// <summary>Outfits that stand on their own — their attachments, anchors included.</summary>
    Outfits,

    /// <summary>Material customisations, and with them the lollipop of each slot.</summary>
    Materials,

    /// <summary>Built-in part overrides.</summary>
    BuiltIns,

    /// <summary>Blendshape customisations.</summary>
    Blendshapes,

    /// <summary>PhysBone selections.</summary>
    PhysBones,

    /// <summary>Abilities and the GoGoLoco choice.</summary>
    Toggles,

    /// <summary>Menu organisation — the names, the folders, the icons.</summary>
    MenuOverrides,

    /// <summary>The layout of the avatar — transforms, attachment points, sockets.</summary>
    Transforms,

    /// <summary>Where each worn outfit's attachments are anchored.</summary>
    Attachments,

    /// <summary>Everything under Publish & Optimize — what is kept, what is trimmed, how small it gets. The two targets sit under it too.</summary>
    UploadSettings,
}

/// <summary>What putting a recipe back changed, what it refused, and the first reason.</summary>
public sealed record RestoreResult(int Index, IReadOnlyList<RecipeDomain> Changed, IReadOnlyList<RecipeDomain> Failed)
{
    /// <summary>True when no domain failed.</summary>
    public bool Succeeded => Failed.Count == 0;

    /// <summary>The exception behind the first refusal, when there was one.</summary>
    public Exception? Error { get; init; }

    /// <summary>What the restore cannot put back — an asset, a bundle.</summary>
    public EditionLoss? Dropped { get; init; }
}

/// <summary>
/// Raised after a restore, carrying the project it ran on and its outcome.
/// </summary>
public sealed class ProjectRestoredEventArgs(Guid projectId, RestoreResult result) : EventArgs
{
    public Guid ProjectId { get; } = projectId;

    public RestoreResult Result { get; } = result;
}

/// <summary>What <see cref="ProjectRestorer.Restore"/> would put an avatar back to, before it does anything — and, when it does it, what it did.</summary>
public sealed record WardrobeChanges(bool RemovesBase, BaseWear? WearsBase, IReadOnlyList<AppliedOutfit> Removals, IReadOnlyList<AppliedOutfit> Wears)
{
    /// <summary>
    /// The shared empty value: no base change and no outfit changes.
    /// </summary>
    public static readonly WardrobeChanges None = new(false, null, Array.Empty<AppliedOutfit>(), Array.Empty<AppliedOutfit>());

    public bool IsEmpty => !RemovesBase && WearsBase is null && Removals.Count == 0 && Wears.Count == 0;

    public bool ChangesBase => RemovesBase || WearsBase is not null;

    public bool ChangesOutfits => Removals.Count > 0 || Wears.Count > 0;

    /// <summary>
    /// Only wearing something makes new instances; removing alone does not.
    /// </summary>
    public bool Reinstantiates => WearsBase is not null || Wears.Count > 0;

    /// <summary>Leave change notices alone — the caller already holds them around the whole batch.</summary>
    public bool HoldNotices { get; init; }
}

/// <summary>
/// <see cref="ProjectSnapshot.Capture"/> runs the other way: this takes a recipe and makes it real, so the avatar can be put back without loading a file.
/// </summary>
public static class RecipeDiff
{
    /// <summary>
    /// Which domains differ between two projects — the preview. Coarse by design: a domain either differs or it does not, because asking a user whether they want <em>some</em> of their tweaks back is a question nobody can answer.
    /// </summary>
    public static IReadOnlyList<RecipeDomain> Compare(AvatarProject current, AvatarProject target)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(target);

        // The result follows enum order, except that Base and Outfits are never added here.
        var domains = new List<RecipeDomain>();
        // Materials covers three lists; any one of them differing brings all three back together
        // in Apply.
        if (Differs(current.MaterialCustomizations, target.MaterialCustomizations)
            || Differs(current.MaterialGroupCustomizations, target.MaterialGroupCustomizations)
            || Differs(current.LollipopSetups, target.LollipopSetups))
            domains.Add(RecipeDomain.Materials);
        if (Differs(current.BuiltInOverrides, target.BuiltInOverrides))
            domains.Add(RecipeDomain.BuiltIns);
        if (Differs(current.BlendshapeCustomizations, target.BlendshapeCustomizations))
            domains.Add(RecipeDomain.Blendshapes);
        if (Differs(current.PhysBoneSelections, target.PhysBoneSelections))
            domains.Add(RecipeDomain.PhysBones);
        // GoGoLoco counts as part of Toggles, so a change to it alone still marks the whole
        // domain.
        if (Differs(current.Toggles, target.Toggles) || current.GoGoLoco != target.GoGoLoco)
            domains.Add(RecipeDomain.Toggles);
        if (Differs(current.MenuOverrides, target.MenuOverrides))
            domains.Add(RecipeDomain.MenuOverrides);
        if (Differs(current.TransformOverrides, target.TransformOverrides)
            || Differs(current.Anchors, target.Anchors)
            || Differs(current.Sockets, target.Sockets)
            || Differs(current.SocketOverrides, target.SocketOverrides)
            || Differs(current.PlugOverrides, target.PlugOverrides)
            || Differs(ListOf(current.StandardSocketSet), ListOf(target.StandardSocketSet)))
            domains.Add(RecipeDomain.Transforms);
        // Attachments are compared by path, not by outfit, so moving an attachment from one outfit
        // to another with the same path and anchor does not count as a change.
        if (AttachmentsDiffer(current, target))
            domains.Add(RecipeDomain.Attachments);
        // Plain values are compared with their own equality. The bias and weight lists go through
        // the serialised form like the other lists.
        if (current.OptimizeOnUpload != target.OptimizeOnUpload
            || current.PhysBoneTrimOnUpload != target.PhysBoneTrimOnUpload
            || current.SkinnedMeshMergeOnUpload != target.SkinnedMeshMergeOnUpload
            || current.LegacyDpsLightsOnUpload != target.LegacyDpsLightsOnUpload
            || current.AudioVariantTrimOnUpload != target.AudioVariantTrimOnUpload
            || current.SocketBudgetOnUpload != target.SocketBudgetOnUpload
            || current.OffAtRestOnUpload != target.OffAtRestOnUpload
            || current.DormantPhysBonesOnUpload != target.DormantPhysBonesOnUpload
            || current.CompressTexturesOnUpload != target.CompressTexturesOnUpload
            || current.DecimationTargetTriangles != target.DecimationTargetTriangles
            || current.TargetHeightMeters != target.TargetHeightMeters
            || Differs(current.DecimationBiases, target.DecimationBiases)
            || Differs(current.TextureBiases, target.TextureBiases)
            || Differs(current.PhysBoneWeights, target.PhysBoneWeights)
            || Differs(current.SocketWeights, target.SocketWeights))
            domains.Add(RecipeDomain.UploadSettings);
        return domains;
    }

    /// <summary>Copies the recipe's domains onto the avatar — each as a new allocation, never shared with the recipe.</summary>
    public static void Apply(AvatarProject current, AvatarProject target, IReadOnlyList<RecipeDomain> domains)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(domains);
        // Domains run in the order given, and a repeated domain is simply copied again.
        foreach (var domain in domains)
            switch (domain)
            {
                case RecipeDomain.Materials:
                    current.MaterialCustomizations = Copy(target.MaterialCustomizations);
                    current.MaterialGroupCustomizations = Copy(target.MaterialGroupCustomizations);
                    current.LollipopSetups = Copy(target.LollipopSetups);
                    // Each domain bumps its own revision counter so anything watching that domain
                    // can tell it changed. Upload settings bump none.
                    current.MaterialsRevision++;
                    break;
                case RecipeDomain.BuiltIns:
                    current.BuiltInOverrides = Copy(target.BuiltInOverrides);
                    current.BuiltInsRevision++;
                    break;
                case RecipeDomain.Blendshapes:
                    current.BlendshapeCustomizations = Copy(target.BlendshapeCustomizations);
                    current.BlendshapesRevision++;
                    break;
                case RecipeDomain.PhysBones:
                    current.PhysBoneSelections = Copy(target.PhysBoneSelections);
                    current.PhysBonesRevision++;
                    break;
                case RecipeDomain.Toggles:
                    current.Toggles = Copy(target.Toggles);
                    current.GoGoLoco = target.GoGoLoco;
                    current.TogglesRevision++;
                    break;
                case RecipeDomain.MenuOverrides:
                    current.MenuOverrides = Copy(target.MenuOverrides);
                    current.MenuOverridesRevision++;
                    break;
                case RecipeDomain.Transforms:
                    current.TransformOverrides = Copy(target.TransformOverrides);
                    current.Anchors = Copy(target.Anchors);
                    current.Sockets = Copy(target.Sockets);
                    current.SocketOverrides = Copy(target.SocketOverrides);
                    current.PlugOverrides = Copy(target.PlugOverrides);
                    // Null stays null here; only a present set is cloned.
                    current.StandardSocketSet = target.StandardSocketSet?.Clone();
                    current.TransformsRevision++;
                    break;
                case RecipeDomain.Attachments:
                    // The outfits stay the project's own — only what hangs on each is the recipe's to give back.
                    foreach (var outfit in current.AppliedOutfits)
                    {
                        var recipe = target.AppliedOutfits.FirstOrDefault(o => WardrobeDiff.SameOutfit(o, outfit));
                        // An outfit the recipe does not have gets no attachments at all, rather
                        // than keeping its current ones. Example: an outfit worn now but absent
                        // from the recipe ends with an empty attachment list.
                        outfit.Attachments = recipe is null ? [] : Copy(recipe.Attachments);
                    }
                    current.AttachmentsRevision++;
                    break;
                case RecipeDomain.UploadSettings:
                    current.OptimizeOnUpload = target.OptimizeOnUpload;
                    current.PhysBoneTrimOnUpload = target.PhysBoneTrimOnUpload;
                    current.SkinnedMeshMergeOnUpload = target.SkinnedMeshMergeOnUpload;
                    current.LegacyDpsLightsOnUpload = target.LegacyDpsLightsOnUpload;
                    current.AudioVariantTrimOnUpload = target.AudioVariantTrimOnUpload;
                    current.SocketBudgetOnUpload = target.SocketBudgetOnUpload;
                    current.OffAtRestOnUpload = target.OffAtRestOnUpload;
                    current.DormantPhysBonesOnUpload = target.DormantPhysBonesOnUpload;
                    current.CompressTexturesOnUpload = target.CompressTexturesOnUpload;
                    current.DecimationTargetTriangles = target.DecimationTargetTriangles;
                    current.TargetHeightMeters = target.TargetHeightMeters;
                    current.DecimationBiases = Copy(target.DecimationBiases);
                    current.TextureBiases = Copy(target.TextureBiases);
                    current.PhysBoneWeights = Copy(target.PhysBoneWeights);
                    current.SocketWeights = Copy(target.SocketWeights);
                    break;
                // Base and Outfits are accepted but change nothing here; Compare never reports
                // them either.
                case RecipeDomain.Base:
                    break;
                case RecipeDomain.Outfits:
                    break;
                // Any value outside the enum is refused. Domains applied before it in the same
                // list stay applied, because nothing is rolled back.
                default:
                    throw new ArgumentOutOfRangeException(nameof(domains), domain, null);
            }
    }

    /// <summary>
    /// Puts back what the recipe remembered about colorways — how each was taken off.
    /// Like <see cref="Apply"/>, the stored list is a copy — never the recipe's, and never the project's own list.
    /// </summary>
    public static void ApplyColorwayMemory(AvatarProject current, AvatarProject target)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(target);
        // A recipe with no stored memory clears the project's memory to empty lists instead of
        // leaving it as it was.
        current.ColorwayMemory = Copy(target.ColorwayMemory ?? []);
        current.ColorwayPieceMemory = Copy(target.ColorwayPieceMemory ?? []);
        current.ColorwayAbilityMemory = Copy(target.ColorwayAbilityMemory ?? []);
    }

    /// <summary>True when two recipes anchor the outfits' attachments differently.</summary>
    public static bool AttachmentsDiffer(AvatarProject current, AvatarProject target)
    {
        ArgumentNullException.ThrowIfNull(current);
        ArgumentNullException.ThrowIfNull(target);
        var left = Attachments(current);
        var right = Attachments(target);
        // A count mismatch settles it early; after that, matching counts plus every right-hand
        // path found with an equal target means both maps hold the same keys.
        if (left.Count != right.Count) return true;
        foreach (var (path, attachmentTarget) in right)
            if (!left.TryGetValue(path, out var held) || held != attachmentTarget) return true;
        return false;
    }

    private static Dictionary<string, AttachmentTarget> Attachments(AvatarProject project)
    {
        var attachments = new Dictionary<string, AttachmentTarget>(StringComparer.Ordinal);
        foreach (var outfit in project.AppliedOutfits)
            foreach (var attachment in outfit.Attachments)
                if (attachment.Path.Length > 0) attachments[attachment.Path] = new(attachment.AnchorId, attachment.BonePath);
        return attachments;
    }

    /// <summary>
    /// Compares the mapped BSON of both lists, so order counts: the same items in a different order
    /// report a difference and the whole domain is marked.
    /// </summary>
    private static bool Differs<T>(IList<T> a, IList<T> b) => !Serialize(a).Equals(Serialize(b));

    /// <summary>
    /// Wraps an optional single set as a zero- or one-item list so it can go through the same list
    /// comparison as the rest.
    /// </summary>
    private static List<T> ListOf<T>(T? value) where T : class => value is null ? [] : [value];

    /// <summary>LiteDB's reflection mapper, not a hand-written list of properties — so a future field comes along without editing this class, and what counts as different is exactly what is put on disk.</summary>
    private static LiteDB.BsonValue Serialize<T>(IList<T> list) => TelnelinDatabase.Mapper.Serialize(list);

    /// <summary>
    /// Round-trips through the mapper, so the result shares no object with the source; a mapper
    /// null becomes an empty list. Example: copying a list of two customisations gives two new
    /// instances, and editing one leaves the recipe untouched.
    /// </summary>
    private static List<T> Copy<T>(IList<T> list) => TelnelinDatabase.Mapper.Deserialize<List<T>>(Serialize(list)) ?? [];

    /// <summary>
    /// Same round trip as Copy, for a single value. The result is assumed non-null.
    /// </summary>
    internal static T Clone<T>(T value) => TelnelinDatabase.Mapper.Deserialize<T>(TelnelinDatabase.Mapper.Serialize(value))!;
}
