using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

public static partial class CategoryClassifier
{
    /// <summary>
    /// The category the survey's structure and names vote for. Structure decides first: a shader
    /// distribution, a world, a complete avatar body; then the names place a wearable in its slot,
    /// and what is left is read from the kinds of files shipped.
    /// </summary>
    /// <param name="survey">The extracted asset.</param>
    /// <param name="productName">The product's name; empty when none is known.</param>
    /// <param name="baseMatches">The catalog bases the skeleton and names fit.</param>
    public static CategoryVerdict Classify(ExtractedAssetSurvey survey, string? productName, IReadOnlyList<BaseMatch> baseMatches)
    {
        ArgumentNullException.ThrowIfNull(survey);
        ArgumentNullException.ThrowIfNull(baseMatches);
        var name = productName ?? string.Empty;
        var fbx = survey.FbxNames;

        if (IsShaderDistribution(survey, out var families))
            return Verdict(AssetCategory.Shader, 0.9, $"shader payload only ({string.Join(", ", families)})");
        if (IsWorldOnly(survey, name, baseMatches))
            return Verdict(AssetCategory.World, 0.8, "Udon content and no avatar part");

        // A complete body is a full humanoid rig that also carries a face: expression controls,
        // or a blend-shape set that large. A garment rigged to the whole skeleton has no face.
        var completeRig = HasCompleteHumanoidRig(fbx.Nodes);
        var faceControls = fbx.BlendShapes.Count(IsFaceControl);
        var facialSet = faceControls >= FullFacialSet || fbx.BlendShapes.Count >= FacialSetByCount;
        var completeBody = completeRig && (facialSet || faceControls >= MinFaceControls);
        var descriptor = ShipsAvatarDescriptor(survey);
        var borrowed = IsBorrowedBodyDisplay(survey, completeRig);

        if (completeBody)
            return Verdict(AssetCategory.Base, descriptor ? 0.9 : 0.75,
                $"complete humanoid rig with {faceControls} facial control(s)", completeBody: true);
        // A descriptor on a body the package ships itself is an avatar even when its model
        // could not be read.
        if (descriptor && !borrowed)
            return Verdict(AssetCategory.Base, 0.7, "avatar descriptor on a body the package ships");

        var skinned = fbx.IsSkinned || survey.Packages.Any(p => p.Prefabs.Values.Any(i => i.SkinnedMeshRendererCount > 0));
        var fitsBase = baseMatches.Any(m => m.MatchedBones + m.MatchedBlendShapes > 0);
        var structural = skinned || fitsBase || borrowed;

        // Image file names say nothing about the product.
        var signalled = IsImageName(name) ? null : NameSignal(name);
        if (signalled is null && ModelNameWearables(survey) is { Count: > 0 } modelSlots)
            signalled = modelSlots.First();
        if (signalled is { } slot)
        {
            // Names alone are layout evidence; a skinned or base-fitted model backs a garment slot.
            var wearable = WearableCategories.Contains(slot);
            return Verdict(slot, wearable && structural ? 0.75 : LayoutOnlyConfidence,
                $"the name signals {slot}" + (wearable && structural ? " and the model is rigged for a body" : string.Empty));
        }

        if (borrowed)
            return Verdict(AssetCategory.Outfit, 0.7, "every avatar prefab borrows the body mesh of an installed avatar");
        if ((skinned || fitsBase) && RigReachesLimbs(fbx.Nodes))
            return Verdict(AssetCategory.Outfit, 0.7, "skinned model whose rig reaches the limbs");
        if (skinned || fitsBase)
            return Verdict(AssetCategory.Accessory, 0.6, "skinned model whose rig reaches no limb");
        if (IsBonelessStaticProp(survey, baseMatches))
            return Verdict(AssetCategory.Accessory, 0.6, "rigid meshes with no skeleton");

        // No model at all: the file kinds shipped name what it is.
        var models = survey.PrefabCount + survey.PackageFbxCount + survey.LooseFbxCount;
        if (models == 0 && survey.TextureCount > 0)
            return Verdict(AssetCategory.Texture, 0.6, "textures and no model");
        if (models == 0 && survey.ScriptFileCount > 0)
            return Verdict(AssetCategory.Script, 0.6, "scripts and no model");
        return Verdict(AssetCategory.Unknown, 0, "no structure or name places it");
    }

    /// <summary>The first name signal's category, in table order; null when none matches.</summary>
    private static AssetCategory? NameSignal(string name)
    {
        if (name.Length == 0) return null;
        foreach (var (category, keywords) in NameSignals)
            if (keywords.Any(k => ContainsKeyword(name, k)))
                return category;
        return null;
    }

    private static CategoryVerdict Verdict(AssetCategory category, double confidence, string reason, bool completeBody = false)
        => new() { Category = category, Confidence = confidence, Reasons = [reason], CompleteBody = completeBody };
}
