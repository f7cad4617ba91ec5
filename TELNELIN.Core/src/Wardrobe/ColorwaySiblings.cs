using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>
/// Colorway siblings: an AUTHORED avatar package and a retexture of it (Yuki Vai and Yuki SNOW both ship
/// Yuki_Prefab + Yuki_Scene). They are two packages for ONE person, and everything that keeps that person TIDY rests on
/// spotting the pair - Take-off of a sibling cannot strip the clothing an Apply worked into that body (that is how Yuki's
/// shoes survived a SNOW Take-off), and a second avatar identified as "your existing one" through a colorway is missed
/// too. Their shape is IDENTICAL - same parts, same colliders, same struck-ness; only materials and
/// textures differ - which tells a retexture apart from a Clone outfit, whose shape is the clothes. The
/// scene-tree step of the proof is not here (it needs a Unity project); --hide-proof asked who owns which colliders.
/// </summary>
public static class ColorwaySiblings
{
    /// <summary>
    /// The slice of a wardrobe asset that tells two AUTHORED packages apart: WHICH AVATAR the package is and WHAT IT IS
    /// SHAPED LIKE. Its own type, not the detection: detection identifies a package in the library, while candidate
    /// REVIEW works on packages that have never been extracted there.
    /// </summary>
    public sealed record Shape(string PrefabPath, IReadOnlyCollection<string>? RendererPaths = null);

    /// <summary>At least this fraction of the SMALLER side's paths must be shared - Yuki SNOW against Yuki Vai is 171 of 176 (97%).</summary>
    public const double MinimumOverlap = 0.8;

    /// <summary>
    /// An "# hide-proof:" entry holds a renderer the asset ships struck yet can no longer be laid among the bone paths - the
    /// renderer OFF the avatar. Under the "#" namespace it can never equal a real Bridge path, so an entry that
    /// is no longer shared for a species too damaged to lay cannot make a package's shape look like another's.
    /// </summary>
    private const string UnplacedHidePrefix = "#hide:";

    /// <summary>
    /// A siblings EDGE: the two people are the same-named avatar, because two avatars sat under spines - one a prefab,
    /// one a scene - and that was all the evidence the old prefab-only rule used. Then two packages for one avatar but
    /// WITHOUT those folders, exactly what reviewing and installing a candidate produces, are the same person at a
    /// stretch, and its siblings went blind. What still rules out one avatar shipping twice is that the first
    /// rule cannot connect two full avatars.
    ///
    /// The shape rule connects them. An AUTHORED avatar body and a retexture of it (Yuki SNOW against Yuki
    /// Vai) ship the same parts, the same colliders and the same struck-ness - 171 of 176 shared, 97% - while STRIP's
    /// --hide-proof structures for a character and its bundled clothes, though they share 76 paths, have each one to
    /// themselves. Two avatars of ONE prefab ship the same sockets but named armature chains
    /// before their hash suffixes and bind meshes to different bones, so they take the NAMED route instead.
    /// </summary>
    /// <remarks>
    /// SHAPE, the retarget report BESIDE it, and not instead of it. The report is empty until STRIP has run over that
    /// avatar and says nothing about siblings at all, so a rule that waited for it was blind to every colorway exactly
    /// when it mattered - the first Skip proof from STRIP for COLOR_VAI covers 11 paths, Yuki Vai's own shape. Shape is
    /// what sees that pair the moment both packages are read.
    /// </remarks>
    public static bool AreSiblings(Shape takenOff, Shape worn, DetectionResult? detection)
    {
        // Both shapes must be non-null; a null detection is allowed and only disables the fallback
        // to stored listings.
        ArgumentNullException.ThrowIfNull(takenOff);
        ArgumentNullException.ThrowIfNull(worn);

        // The SAME PACKAGE twice is not a sibling, it is the same package - nothing to detach - and reading it as one
        // would empty CandidatePrefabPackages and abort the install. That includes a shape that names ITSELF: the
        // shape rule's first stop is that both packages ship the same parts, and the shape rule would otherwise make a
        // package its own colorway.
        if (string.Equals(takenOff.PrefabPath, worn.PrefabPath, StringComparison.Ordinal)) return false;

        // Both AUTHORED and twins or not. The pair COLOR_PREVIEW ships is Yuki Vai and STRIP of it - 76 of 82
        // paths shared, both shaped with hide-proof. Judging by twins wore STRIP through the proof for a character whose
        // prefab the old set never counted.
        if (takenOff.RendererPaths is { } takenOffPaths && worn.RendererPaths is { } wornPaths)
        {
            // When both shapes carry their own renderer paths, those decide alone and the
            // detection's stored listings are never consulted, even if they would disagree.
            return SameStructure(takenOffPaths, wornPaths);
        }

        // Otherwise from the listings the library already holds.
        var a = detection?.StructureFor(takenOff.PrefabPath);
        // Both sides must have a stored structure; if either prefab has none in the detection, the
        // pair is not treated as siblings.
        if (a is not null && detection!.StructureFor(worn.PrefabPath) is { } b)
        {
            return SameStructure(a, b);
        }

        // No renderer paths on both shapes and no stored structure for both prefabs means there is
        // no evidence, so the answer is "not siblings" rather than a guess.
        return false;
    }

    /// <summary>
    /// The parent-relative shape, and whether two packages have it - one from the listing, one from reading them.
    /// </summary>
    public static bool SameStructure(IReadOnlyCollection<string> a, IReadOnlyCollection<string> b)
    {
        ArgumentNullException.ThrowIfNull(a);
        ArgumentNullException.ThrowIfNull(b);
        // Ordinary paths and "#hide:" entries are split into separate sets so a hide entry can
        // never count as a shared real path. Duplicates collapse here, so repeated entries do not
        // inflate either side.
        var pathsA = a.Where(p => !IsUnplacedHide(p)).ToHashSet(StringComparer.Ordinal);
        var pathsB = b.Where(p => !IsUnplacedHide(p)).ToHashSet(StringComparer.Ordinal);
        var hideA = a.Where(IsUnplacedHide).ToHashSet(StringComparer.Ordinal);
        var hideB = b.Where(IsUnplacedHide).ToHashSet(StringComparer.Ordinal);

        // The number of hide entries both sides carry.
        var hide = hideA.Count(hideB.Contains);
        // The number of hide entries only one side carries.
        var hideDisjoint = (hideA.Count + hideB.Count - 2 * hide);
        // Union of the real paths, plus the shared hide count. Worked example with no hide
        // entries: 176 paths against 171 that all appear among them gives a union of 176.
        var union = pathsA.Count + pathsB.Count(p => !pathsA.Contains(p)) + hide;
        // Shared real paths, plus the shared hide count, less the one-sided hide count. In the same example this is 171, and 171 >=
        // 0.8 * 176 = 140.8, so the pair matches.
        var shared = pathsA.Count(pathsB.Contains) + hide - hideDisjoint;
        // A union of zero or less, for example two empty listings, never matches, so two shapeless
        // packages are not called siblings.
        return union > 0 && shared >= MinimumOverlap * union;
    }

    /// <summary>
    /// The parent-relative structure of the distinct renderers among one prefab's colliders. Stored, not derived, so two
    /// people's views can differ exactly where they should - and equal where they must: both list the generic
    /// face and marker constraints as "# unplaced bone path", which is how AUTHORED colorway siblings are told apart from
    /// STRIP's clothes bundled in the same character.
    /// </summary>
    public static IReadOnlyCollection<string> StructureOf(IReadOnlyList<BridgeAvatarPart> parts)
    {
        // A null list is rejected; an empty list yields an empty structure, which SameStructure
        // never matches.
        ArgumentNullException.ThrowIfNull(parts);
        // Ordered, not a set: the report FED THE HOT PATH. Fingerprint now renders the structure in the
        // listing's pinned order, so with the set straddling the fast page's cut the permanent print flipped between
        // listings of the SAME library - 68 wardrobe pins and every bust verdict dropped, four renders a tab.
        IReadOnlyCollection<string> paths = [.. parts.GroupBy(p => ScenePathSegments.BaseName(ScenePathSegments.First(p.Path)), StringComparer.Ordinal)
            .SelectMany(g => ActiveAsAuthored(g.Select(p => (p.Path, p.AuthoredActive))))];
        // Renderers are grouped by the base name of their first path segment, and each group is
        // filtered by ActiveAsAuthored on its own, so one group's all-off state does not drop
        // another group's paths. The list keeps the input order within and across groups.
        return paths;
    }

    /// <summary>
    /// What a renderer SAYS about itself. An armature ships THE SAME mesh names both authored and struck, so the name no
    /// longer says whether the author left it in - and reading it did, for every person, at every timing (every
    /// detection was tested). Read NOW the activity tells StructureOf what the renderer is; root activity does not tell me
    /// what the renderer says, and a bundled clothes bone hung on an authored chain travels UNDER the authored root while
    /// strip's --hide-proof for that character names it: 170 captured pairs, one split. One tab's colour-on edit then
    /// unclaimed an authored hide for every OTHER TAB of its person: the "taken off" half of an authored struck pair.
    /// What the renderer SAYS about itself: the paths whose authored activity is ON, or all of them when the prefab
    /// ships none on - the contract BOTH struck-structure scanners (shape and Remove's names) keep satisfying.
    /// </summary>
    public static IEnumerable<string> ActiveAsAuthored(IEnumerable<(string Path, bool AuthoredActive)> renderers)
    {
        // The input is enumerated once into a list so both the Any check and the selection read
        // the same items.
        ArgumentNullException.ThrowIfNull(renderers);
        // The fallback lets AUTHORED snapshots signal off, in either common way: an AUTHORING snapshot has no
        // m_IsActive column at all (Hatsune Miku), and a capture that did not carry the flags used to drop the
        // renderer from the listing and with it the whole structure.
        var all = renderers.ToList();
        // If at least one renderer is authored active, only the active ones are returned. If none
        // are, every path is returned, so a snapshot without activity flags still yields its full
        // structure. An empty input yields an empty sequence.
        return all.Any(r => r.AuthoredActive)
            ? all.Where(r => r.AuthoredActive).Select(r => r.Path)
            : all.Select(r => r.Path);
    }

    /// <summary>
    /// The MARK that "no Bridge path exists": the bone name led with "#", which no authored bone path ever does. Kept as ONE
    /// literal, in sync with BRIDGE_PACKAGE_SCHEMA's #hide-proof contract - shape and the remove plan both read these entries.
    /// </summary>
    public static string UnplacedHide(string id)
    {
        // The id is prefixed without validation; an empty id still produces a valid hide entry
        // made of the prefix alone.
        ArgumentNullException.ThrowIfNull(id);
        return UnplacedHidePrefix + id;
    }

    /// <summary>
    /// The match is ordinal and case-sensitive, so only entries built by UnplacedHide, or carrying
    /// the exact same prefix, are treated as hide entries.
    /// </summary>
    internal static bool IsUnplacedHide(string entry) => entry.StartsWith(UnplacedHidePrefix, StringComparison.Ordinal);

    /// <summary>
    /// Does any wardrobe candidate's avatar prefab ship colliders the worn package's hide-proof protects? Hiding
    /// uses this WHERE STRIP IS USELESS, reboot aside: an authored siblings pair is one whose merge left the skinned
    /// sibling-twin behind, and that twin's cloth skirt swaps the x.avatar and breaks the pair. An outfit shipped alone
    /// hides cleanly without STRIP - decided from libraries that mix colorway siblings in with real Clone outfits.
    /// CandidatePrefabPaths, never CandidatePrefabPackages: a candidate's carrier names none of that colliders.
    /// </summary>
    public static bool HasSibling(DetectionResult detection, IReadOnlyCollection<string> prefabPaths)
    {
        // Both arguments are required; an empty prefabPaths makes the answer false.
        ArgumentNullException.ThrowIfNull(detection);
        ArgumentNullException.ThrowIfNull(prefabPaths);
        // Full-avatar prefabs among the candidates are skipped, so only non-avatar candidates can
        // count as a sibling. Each check builds shapes without renderer paths, so it always falls
        // through to the detection's stored structures.
        return detection.CandidatePrefabPaths.Any(candidate =>
            !detection.IsFullAvatarPrefab(candidate)
            && prefabPaths.Any(worn => AreSiblings(new Shape(worn), new Shape(candidate), detection)));
    }
}
