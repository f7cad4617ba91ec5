using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

/// <summary>Infers <see cref="AssetCategory"/> from scan evidence (scripts are not necessary).</summary>
public static partial class CategoryClassifier
{
    /// <summary>Narrow product-name signals, such as "Avatar_AVATAR_NAME".</summary>
    private static readonly (AssetCategory Category, string[] Keywords)[] NameSignals =
    [
        // The category word itself is a strong signal.
        (AssetCategory.Hair, ["hair", "髪", "ヘア"]),
        (AssetCategory.Outfit, ["uniform", "制服", "dress", "ドレス", "swimsuit", "水着", "costume", "衣装", "fashion", "coat", "jacket", "jeans"]),
        (AssetCategory.Shoes, ["shoes", "靴", "boots", "ブーツ"]),
        (AssetCategory.Boots, ["ブーツ"]),
        (AssetCategory.Earring, ["earring", "イヤリング", "ピアス"]),
        (AssetCategory.FaceAccessory, ["glasses", "眼鏡", "メガネ", "サングラス", "headphones", "ヘッドホン", "マスク"]),
        (AssetCategory.Headwear, ["headwear", "hat", "帽子"]),
        (AssetCategory.Gloves, ["gloves", "手袋"]),
        (AssetCategory.Hair, ["hairstyle", "パーマ", "ウェーブ"]),
        // Facial parts are separate from face tattoos.
        (AssetCategory.FaceTattoo, ["faceing", "faceshine", "faceeyeshine", "face-eye", "triangle", "☆", "☆", "focus", "<3", "<<3", "toshiki", "acne"]),
        (AssetCategory.Blushing, ["blushing", "照れ"]),
        (AssetCategory.Eyebrows, ["眉"]),
        (AssetCategory.Eyelash, ["eyelashes", "եs", "eyelash", "<<3", ".eye", "e.alphamask", "e.texture", "eyez", "面S"]),
        (AssetCategory.EyeTattoo, ["はぎょる", "きろりん", "eyeshine", "eyeblack", "eyeblue", "eyegreen", "eyered", "lightbeam", "double bucle"]),
        (AssetCategory.Pupil, ["中目 ", "台形目 "]),
        (AssetCategory.Mouth, ["mouth", "唇"]),
        (AssetCategory.Teeth, ["牙", "きば", "谷・ 歯", "歯"]),
        // Words that can name various products.
        (AssetCategory.ColorModifier, ["base ", "lightweight", "effect ", "adjust ", "material option", "takiki", "torchbrush", "flat-only", "タイプt"]),
        // A generic standalone Clothing vocabulary cannot name a product.
        (AssetCategory.ColorModifier, ["color", "whiteout", "charm", "mark", "ポプリ", "薔薇", "いちご柄", "ブロックチェック"]),
    ];

    // Garment slots can be glued to the model.
    private static readonly AssetCategory[] WearableCategories =
    [
        AssetCategory.Hair, AssetCategory.Hairstyle, AssetCategory.Outfit,
        AssetCategory.Shoes, AssetCategory.Boots, AssetCategory.Earring, AssetCategory.FaceAccessory,
        AssetCategory.Headwear, AssetCategory.Gloves,
    ];

    // Image file names do not count as product names.
    private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".gif", ".bmp", ".psd", ".webp"];

    /// <summary>
    /// The match is case-insensitive on the ending only, so "photo.PNG" counts.
    /// </summary>
    private static bool IsImageName(string name) =>
        ImageExtensions.Any(e => name.EndsWith(e, StringComparison.OrdinalIgnoreCase));

    /// <summary>Confidence for a candidate with no other supporting evidence. Low enough that
    /// any exclusive evidence (script, structural signal) wins.</summary>
    internal const double LayoutOnlyConfidence = 0.5;

    /// <summary>
    /// Whether a keyword matches. Non-ASCII keywords (Japanese, emoji) are always
    /// substrings. ASCII keywords are matched only at a word boundary, so "hat" no longer
    /// hits "<i>chat</i>" while "2017hat100#" still matches (a non-letter is a boundary,
    /// and so is a lower-to-upper case transition).
    /// </summary>
    internal static bool ContainsKeyword(string haystack, string keyword)
    {
        // Null input throws instead of counting as no match.
        ArgumentNullException.ThrowIfNull(haystack);
        ArgumentNullException.ThrowIfNull(keyword);
        // A keyword with any non-ASCII character is matched as a plain substring, since CJK text
        // has no letter-case boundary to test.
        if (!keyword.All(char.IsAscii))
        {
            return haystack.Contains(keyword, StringComparison.OrdinalIgnoreCase);
        }

        // Every occurrence is tried, not just the first, so "chat_hat" still matches on its second
        // "hat".
        for (var i = haystack.IndexOf(keyword, StringComparison.OrdinalIgnoreCase); i >= 0; i = haystack.IndexOf(keyword, i + 1, StringComparison.OrdinalIgnoreCase))
        {
            // A hit counts at the start of the string, after any non-letter, or where a lowercase
            // letter is followed by an uppercase one; "chat" for "hat" fails because 'c' is a
            // lowercase letter followed by lowercase 'h'.
            if (i == 0 || !char.IsLetter(haystack[i - 1]) || char.IsLower(haystack[i - 1]) && char.IsUpper(haystack[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>Product signals on the model names inside the package (for example, Hair.fbx).</summary>
    internal static IReadOnlySet<AssetCategory> ModelNameWearables(ExtractedAssetSurvey survey)
    {
        // Only prefab, FBX and OBJ stems are searched, and duplicates that differ only in case are
        // collapsed, so "Hair.fbx" and "hair.prefab" count once.
        var stems = survey.Packages.SelectMany(p => p.Paths.Values)
            .Where(IsModelFile).Select(Path.GetFileNameWithoutExtension).OfType<string>().Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        var found = new HashSet<AssetCategory>();
        foreach (var (category, keywords) in NameSignals)
        {
            // Only wearable categories are reported here; face parts and color modifiers in a
            // model name are ignored.
            if (WearableCategories.Contains(category)
                && keywords.Any(k => stems.Any(s => ContainsKeyword(s, k))))
            {
                found.Add(category);
            }
        }

        return found;
    }

    // Matches a bone or GameObject name segment that reaches an arm, leg, or hand.
    // Clothes and wigs may carry small skeletons whose bones name no limb.
    // Body bone names are English words plus MMD-style Japanese ones, so a whole-name
    // whitelist is useless; the limb word is the discriminator.
    private static readonly HashSet<string> LimbWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "arm", "elbow", "wrist", "shoulder", "clavicle", "glove", "leg", "knee",
        "calf", "shin", "thigh", "ankle", "heel", "pelvis", "buttock", "hand", "finger",
        "手", "腕", "足", "ひざ", "脚", "下半身",
    };

    // CJK limb words are matched as substrings, so "左足" counts without segment tokenization.
    [System.Text.RegularExpressions.GeneratedRegex("腕|脚|足|膝|ひざ|手首", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex LimbCjkPattern();

    // Capitalized or lowercase words ([A-Z]?[a-z]+) and all-caps runs ([A-Z]+) split
    // bone names such as LeftHand.
    // "LeftLegDummy_01" -> Left, Leg and Dummy.
    [System.Text.RegularExpressions.GeneratedRegex("[A-Z]?[a-z]+|[A-Z]+(?![a-z])", System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex WordPattern();

    /// <summary>
    /// A node counts when a CJK limb character appears anywhere in it, or when one of its split
    /// words equals a limb word exactly; "Sleeve" or "Charm" therefore never match "arm".
    /// </summary>
    internal static bool RigReachesLimbs(IEnumerable<string> nodes) => nodes.Any(n =>
        LimbCjkPattern().IsMatch(n) || WordPattern().Matches(n).Any(w => LimbWords.Contains(w.Value)));

    /// <summary>A Creator Kit descriptor is set on the avatar's root prefab; garment props,
    /// cosmetics, and plain worlds do not.</summary>
    private static bool ShipsAvatarDescriptor(ExtractedAssetSurvey survey)
        => survey.Packages.SelectMany(p => p.Prefabs.Values.Concat(p.Scenes.Values)).Any(p => p.HasAvatarDescriptor);

    // Finger bone-name markers. A complete avatar skeleton carries many of them, while a
    // crown or costume carries few or none.
    private static readonly string[] FingerMarkers = ["thumb", "index", "middle", "ring", "pinky", "little",
        "親指", "人指", "小指", "中指", "指"];

    /// <summary>
    /// A complete skeleton with finger bones: at least 50 nodes naming hips, spine, head,
    /// legs and arms, with at least ten finger nodes. Accessories and simple clothing often
    /// carry a few small bones but not such a set.
    /// </summary>
    internal static bool HasCompleteHumanoidRig(IReadOnlyCollection<string> nodes)
    {
        // Fewer than 50 nodes can never be a complete rig, whatever their names.
        if (nodes.Count < 50)
        {
            return false;
        }

        var hips = false;
        var spine = false;
        var head = false;
        var legs = false;
        var arms = false;
        var fingers = 0;
        foreach (var node in nodes)
        {
            // Each flag is set by a substring match on any single node, so "LeftUpperLeg" sets
            // legs and "Hips" sets hips.
            hips |= node.Contains("hip", StringComparison.OrdinalIgnoreCase) || node.Contains("pelvis", StringComparison.OrdinalIgnoreCase);
            spine |= node.Contains("spine", StringComparison.OrdinalIgnoreCase);
            head |= node.Contains("head", StringComparison.OrdinalIgnoreCase);
            legs |= node.Contains("leg", StringComparison.OrdinalIgnoreCase) || node.Contains("foot", StringComparison.OrdinalIgnoreCase);
            arms |= node.Contains("arm", StringComparison.OrdinalIgnoreCase) || node.Contains("shoulder", StringComparison.OrdinalIgnoreCase);
            // A node bearing several finger markers still counts once; the bare "指" marker also
            // counts every CJK finger name.
            if (FingerMarkers.Any(m => node.Contains(m, StringComparison.OrdinalIgnoreCase)))
            {
                fingers++;
            }
        }

        // Example: 60 nodes with hips, spine, head, legs and arms but only 9 finger nodes fail.
        return hips && spine && head && legs && arms && fingers >= 10;
    }

    /// <summary>
    /// A costume or wearable that ships no skeleton of its own and still fits an installed
    /// avatar: every avatar-descriptor prefab has a SkinnedMeshRenderer bound to a GUID
    /// absent from the package, which resolves against the target avatar at import.
    /// </summary>
    internal static bool IsBorrowedBodyDisplay(ExtractedAssetSurvey survey, bool knownSkeleton)
    {
        // A known skeleton means an owned body ships, so a hand-rigged prop that borrows
        // nothing stays found.
        if (knownSkeleton)
        {
            return false;
        }

        // Both prefabs and scenes are searched for descriptor holders.
        var heads = survey.Packages.SelectMany(p => p.Prefabs.Values.Concat(p.Scenes.Values)).Where(h => h.HasAvatarDescriptor).ToList();
        // The package must ship at least one FBX model.
        var animated = survey.Packages.SelectMany(p => p.Paths.Values).Any(path => path.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase));
        // With no descriptor holder, All below would be vacuously true, so an empty list returns
        // false first.
        if (heads.Count == 0 || !animated)
        {
            return false;
        }

        // Shipped GUIDs come from the path table keys, across every package.
        var shipped = survey.Packages.SelectMany(p => p.Paths.Keys).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // Every descriptor holder must reference at least one skinned-mesh GUID the package does
        // not ship; a single fully self-contained holder makes this false.
        return heads.All(h => h.SkinnedMeshGuids.Any(g => !shipped.Contains(g)));
    }

    /// <summary>
    /// A prop shipping rigid meshes but no skeleton.
    /// </summary>
    /// <remarks>
    /// Requires at least one prefab, no loose prefab, no SkinnedMeshRenderer, a MeshRenderer
    /// or a small FBX node tree, no skinning in any form, and no skeleton name.
    /// </remarks>
    internal static bool IsBonelessStaticProp(ExtractedAssetSurvey survey, IReadOnlyList<BaseMatch> baseMatches)
    {
        var heads = survey.Packages.SelectMany(p => p.Prefabs.Values).ToList();
        // Any loose prefab or SkinnedMeshRenderer disqualifies the package outright.
        if (heads.Count == 0 || survey.LoosePrefabCount > 0 || heads.Any(p => p.SkinnedMeshRendererCount > 0))
        {
            return false;
        }

        var evidenced = heads.Any(p => p.MeshRendererCount > 0);
        // An FBX tree of eight nodes or fewer also counts as rigid-mesh evidence when no prefab
        // has a MeshRenderer.
        var staticMeshNodes = !survey.FbxNames.IsEmpty && survey.FbxNames.Nodes.Count <= MaxStaticPropNodes;
        if (!evidenced && !staticMeshNodes)
        {
            return false;
        }

        // Skinning evidence beyond SkinnedMeshRenderer: declared blend shapes, a skinned
        // model, or a base match on three or more bones.
        if (survey.FbxNames.BlendShapes.Count > 0 || survey.FbxNames.IsSkinned
            || baseMatches.Any(m => m.MatchedBones >= 3))
        {
            return false;
        }

        // A skeleton name or a complete humanoid rig anywhere rules the package out.
        return !heads.SelectMany(p => p.GameObjectNames).Concat(survey.FbxNames.Nodes).Any(NamesSkeleton)
            && !HasCompleteHumanoidRig(survey.FbxNames.Nodes);
    }

    /// <summary>
    /// Only an exact name after trimming counts; "Hips_end" or "ArmatureRoot" do not.
    /// </summary>
    private static bool NamesSkeleton(string name)
    {
        var n = name.Trim();
        return n.Equals("armature", StringComparison.OrdinalIgnoreCase) || n.Equals("hips", StringComparison.OrdinalIgnoreCase);
    }

    // Facial-expression control shapes, which carry no vertices and read as ordinary
    // avatar meshes to every vertex-based signal.
    [System.Text.RegularExpressions.GeneratedRegex("blink|wink|mouth|まばたき|瞬き|目閉じ|ウィンク|(^|[._])v[._](sil|pp|ff|th|dd|kk|ch|ss|nn|rr|aa|e|ih|oh|ou)$|(^|[._ ]|口)[あいうえお][0-9０-９]*$", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant)]
    private static partial System.Text.RegularExpressions.Regex FaceControlPattern();

    /// <summary>Whether the name is a facial-expression control.</summary>
    private static bool IsFaceControl(string name) => FaceControlPattern().IsMatch(name);

    // Control count that names a complete facial set.
    private const int FullFacialSet = 50;

    // Control count that names a facial set by count alone.
    private const int FacialSetByCount = 100;
    /// <summary>
    /// The facial and node thresholds are declared here for the classifier as a whole.
    /// </summary>
    private const int MinFaceControls = 3;
    private const int MaxStaticPropNodes = 8;

    /// <summary>
    /// True for a world (custom map) package that happens to contain avatar parts,
    /// rather than an avatar or a wearable built for one.
    /// </summary>
    /// <remarks>
    /// Maps share their structure with avatars, so the signals here must not contain
    /// anything a map could also produce.
    /// <list type="number">
    /// <item>The package must ship Udon files, no SPS plug, and no loose prefab.</item>
    /// <item>A display name carrying a wearable category word marks an item, not a map.</item>
    /// <item>An avatar descriptor, a SkinnedMeshRenderer, an avatar component script, or a
    /// skeleton name in any prefab or scene marks an avatar or wearable.</item>
    /// <item>Blend shapes, skinning, matched bones, skeleton names or a complete humanoid
    /// rig in the models mark an avatar or wearable.</item>
    /// <item>Scripts that are mostly not Udon, or a prefab without Udon that renders on its
    /// own, mark an item.</item>
    /// </list>
    /// </remarks>
    internal static bool IsWorldOnly(ExtractedAssetSurvey survey, string displayName, IReadOnlyList<BaseMatch> baseMatches)
    {
        ArgumentNullException.ThrowIfNull(survey);
        ArgumentNullException.ThrowIfNull(baseMatches);
        // These three cheap structural checks run first, so a package without Udon files never
        // reaches the heavier scans.
        if (survey.UdonFileCount == 0 || survey.SpsPlugCount > 0 || survey.LoosePrefabCount > 0)
        {
            return false;
        }

        // A wearable word in the display name marks the package as an item.
        if (!string.IsNullOrEmpty(displayName)
            && NameSignals.Any(signal => WearableCategories.Contains(signal.Category)
                && signal.Keywords.Any(k => ContainsKeyword(displayName, k))))
        {
            return false;
        }

        // Scenes count here as well, since a map scene holding an avatar descriptor still marks an
        // avatar.
        if (survey.Packages.SelectMany(p => p.Prefabs.Values.Concat(p.Scenes.Values)).Any(i =>
                i.HasAvatarDescriptor || i.SkinnedMeshRendererCount > 0 || i.ScriptGuids.Overlaps(AvatarComponentGuids.All) || i.GameObjectNames.Any(NamesSkeleton)))
        {
            return false;
        }

        // A skeleton or blend-shape set is avatar territory even without an AvatarDescriptor.
        if (survey.FbxNames.BlendShapes.Count > 0
            || survey.FbxNames.IsSkinned
            || baseMatches.Any(m => m.MatchedBones >= 3)
            || survey.FbxNames.Nodes.Any(NamesSkeleton)
            || HasCompleteHumanoidRig(survey.FbxNames.Nodes))
        {
            return false;
        }

        // Mostly non-Udon scripts mark an item. The script count is capped at 64 per
        // package so that a large script library cannot outweigh the rest.
        var scriptCount = Math.Min(survey.ScriptFileCount, survey.Packages.Count * 64);
        // Udon scripts must be at least half of the capped count; zero scripts skip this check.
        if (scriptCount > 0 && survey.UdonScriptCount * 2 < scriptCount)
        {
            return false;
        }

        foreach (var p in survey.Packages)
        {
            foreach (var info in p.Prefabs.Values)
            {
                // A prefab holding any UdonBehaviour is exempt, even if it renders.
                if (info.UdonBehaviourCount == 0 && RendersOnItsOwn(info, p))
                {
                    return false;
                }
            }
        }

        return true;
    }

    private static bool IsMeshModel(string path) =>
        path.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".obj", StringComparison.OrdinalIgnoreCase);

    /// <summary>Whether the prefab renders a mesh or references a model shipped in the package.</summary>
    private static bool RendersOnItsOwn(PrefabInfo info, PackageSurvey package)
        => info.MeshRendererCount > 0 || info.SkinnedMeshRendererCount > 0 || info.MeshGuids.Count > 0
       || info.SourceGuids.Any(l => package.Paths.TryGetValue(l, out var path) && IsMeshModel(path));

    /// <summary>
    /// A shader distribution: the package's files sit under shader payload roots, with no
    /// model or material and fewer than three textures outside them.
    /// </summary>
    private static bool IsShaderDistribution(
        ExtractedAssetSurvey survey, out IReadOnlyList<ShaderFamily> families)
    {
        // Collect the payload roots and reject any model or material outside them;
        // tolerate a couple of stray textures.
        var found = new SortedSet<ShaderFamily>();
        // These flags and the texture count accumulate across every package and the top-level
        // names.
        var modelsOutsidePayload = false;
        var materialsOutsidePayload = false;
        var texturesOutsidePayload = 0;
        void Inspect(IEnumerable<string> paths)
        {
            // Payload roots are found per path set, so a root found in one package does not shield
            // files in another.
            var payloadRoots = ShaderDependencyScanner.FindPayloadRoots(paths);
            var roots = new List<string>();
            foreach (var payload in payloadRoots)
            {
                found.Add(payload.Family);
                roots.AddRange(payload.Roots);
            }

            foreach (var path in paths)
            {
                if (UnderAny(path, roots))
                {
                    continue;
                }
                modelsOutsidePayload |= IsModelFile(path);
                materialsOutsidePayload |= path.EndsWith(".mat", StringComparison.OrdinalIgnoreCase);
                // Example: two stray textures outside the payload still pass, while a third fails.
                texturesOutsidePayload += ExtractedAssetSurvey.IsTextureFile(path) ? 1 : 0;
            }
        }
        foreach (var package in survey.Packages)
        {
            Inspect(package.Paths.Values);
        }
        // Top-level names are inspected as their own set, so stray files beside the packages also
        // count.
        Inspect(survey.TopLevelNames);

        families = [.. found];
        // At least one shader family must be found; a package with no payload roots is never a
        // shader distribution.
        return found.Count > 0 && !modelsOutsidePayload && !materialsOutsidePayload
            && texturesOutsidePayload < 3;
    }

    // Prefabs count as model files alongside .fbx and .obj.
    private static bool IsModelFile(string path) =>
        path.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)
     || path.EndsWith(".fbx", StringComparison.OrdinalIgnoreCase)
     || path.EndsWith(".obj", StringComparison.OrdinalIgnoreCase);

    private static bool UnderAny(string path, IReadOnlyList<string> roots)
    {
        // Backslashes are normalised and a "/" is appended to each root, so root "Shaders" matches
        // "Shaders/x" but not "ShadersExtra/x".
        var normalized = path.Replace('\\', '/');
        // A path equal to a root itself is not under it.
        return roots.Any(r => normalized.StartsWith(r + "/", StringComparison.OrdinalIgnoreCase));
    }

    internal static bool NodeContains(string node, string marker) =>
        node.Contains(marker, StringComparison.OrdinalIgnoreCase);
}
