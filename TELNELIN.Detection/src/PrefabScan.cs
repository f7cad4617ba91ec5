/*
 * Reads a prefab or scene in Unity's serialized format and summarizes it as a PrefabInfo: object
 * names, GUIDs of referenced scripts, source prefabs, meshes and materials, package ids, component
 * counts, and which top-level objects carry an avatar descriptor. Stream input is read into one
 * buffer. Content that does not start with %YAML and that the serialized-file reader accepts takes
 * a binary path, which reports only script GUIDs and the descriptor flags; all other content is
 * decoded as UTF-8 text. The text pass splits the file into documents at each '--- !u!' header and
 * records game objects, transforms, prefab instances and scene-root lists, keyed by fileID string.
 * It then places each descriptor owner under a named top-level segment, or marks the roots as
 * incomplete. An optional second pass over the same headers builds a PrefabGraph and yields null
 * when any ID fails to parse.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using TELNELIN.Core.Domain;

namespace TELNELIN.Detection;

/// <summary>
/// Cheap structural hints read from Unity's prefab format, so an avatar is
/// recognisable without loading the prefab into Unity at all.
///
/// This is deliberately a regex pass, not a YAML parser: Unity's text format
/// writes one header per serialized object and a flat block of fields under
/// it, and a full YAML parser would reject the hand-trimmed prefabs that omit
/// YAML's <c>%YAML</c> directive.
/// </summary>
public static partial class PrefabScan
{
    // Reading stops here; enough for any avatar prefab people actually export.
    private const int MaxBytes = 64 * 1024 * 1024;
    /// <summary>
    /// GUID and fileID pairs that the descriptor regexes below repeat literally; ScanBinary parses
    /// the fileID strings to long so they can be compared with binary script references.
    /// </summary>
    internal const string AvatarSdkAssemblyGuid = "67cc4cb7839cd3741b63733d5adf0442";
    internal const string AvatarDescriptorFileId = "542108242";
    internal const string Sdk2AssemblyGuid = "f78c4655b33cb5741983dc02e08899cf";
    internal const string Sdk2AvatarDescriptorFileId = "-1122756102";
    internal const string HapticPlugScriptGuid = "2d4cd252f8c146639507ecd55bc2b48a";
    internal const string UdonBehaviourScriptGuid = "45115577ef41a5b4ca741ed302693907";
    internal const string VrcFuryComponentScriptGuid = "d9e94e501a2d4c95bff3d5601013d923";
    internal const string ScriptAssetFileId = "11500000";
    /// <summary>
    /// A rename aimed at this source object wins in RootInstance.RootName, and a resolved root with
    /// this source ID gets a null SourceObjectId.
    /// </summary>
    internal const long ModelRootObjectId = 919132149155446097;
    private const int NameKeyLength = 10; // "  m_Name: ".Length
    /// <summary>
    /// Class IDs are compared as strings against the number captured from each document header.
    /// </summary>
    private const string GameObjectClass = "1";
    private const string TransformClass = "4";
    private const string RectTransformClass = "224";
    private const string MonoBehaviourClass = "114";
    private const string SkinnedMeshRendererClass = "137";
    private const string PrefabInstanceClass = "1001";
    private const string SceneRootsClass = "1660057539";
    private const string MeshRendererClass = "23";
    private const string TrailRendererClass = "96";
    private const string LineRendererClass = "120";
    private const string ParticleSystemRendererClass = "199";
    private const string SpriteRendererClass = "212";

    /// <summary>
    /// The two-space indent limits matches to top-level fields of a document body, so m_Name values
    /// nested deeper are ignored.
    /// </summary>
    [GeneratedRegex(@"^  m_Name: (.+)$", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex NamePattern();

    // fileID can be negative (built-in assets) or zero (null reference).
    [GeneratedRegex(@"m_Script: \{fileID: -?\d+, guid: ([0-9a-fA-F]{32})", RegexOptions.CultureInvariant)]
    private static partial Regex ScriptPattern();

    /// <summary>
    /// IgnoreCase lets the hex GUID match in either case; this pattern and the next are run over
    /// the whole text to set the SDK flags.
    /// </summary>
    [GeneratedRegex(@"m_Script: \{fileID: 542108242, guid: 67cc4cb7839cd3741b63733d5adf0442", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex Sdk3DescriptorScriptPattern();

    [GeneratedRegex(@"m_Script: \{fileID: -1122756102, guid: f78c4655b33cb5741983dc02e08899cf", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex Sdk2DescriptorScriptPattern();

    /// <summary>
    /// The union of the two descriptor patterns, used to test one MonoBehaviour body at a time.
    /// </summary>
    [GeneratedRegex(@"m_Script: \{fileID: (?:542108242, guid: 67cc4cb7839cd3741b63733d5adf0442|-1122756102, guid: f78c4655b33cb5741983dc02e08899cf)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex DescriptorScriptPattern();

    [GeneratedRegex(@"m_Script: \{fileID: 11500000, guid: 2d4cd252f8c146639507ecd55bc2b48a", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex HapticPlugScriptPattern();

    [GeneratedRegex(@"m_Script: \{fileID: 11500000, guid: 45115577ef41a5b4ca741ed302693907", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex UdonBehaviourScriptPattern();

    /// <summary>
    /// Also used on single PrefabInstance bodies to read the instance's source GUID.
    /// </summary>
    [GeneratedRegex(@"m_SourcePrefab: \{fileID: \d+, guid: ([0-9a-fA-F]{32})", RegexOptions.CultureInvariant)]
    private static partial Regex SourcePattern();

    /// <summary>
    /// Counts SkinnedMeshRendererClass headers and bounds the per-document mesh lookup in
    /// CollectDocumentMeshes.
    /// </summary>
    [GeneratedRegex(@"^--- !u!137 ", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex SkinnedMeshPattern();

    [GeneratedRegex(@"^--- !u!23 ", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex MeshRendererPattern();

    /// <summary>
    /// Headers of SkinnedMeshRendererClass documents plus the other class listed here; these feed
    /// RendererMeshGuids.
    /// </summary>
    [GeneratedRegex(@"^--- !u!(?:137|33) ", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex ModelMeshHolderPattern();

    // The trailing \r tolerates CRLF files; the optional group catches the
    // stripped variant Unity writes for prefab-instance components.
    [GeneratedRegex(@"^--- !u!(\d+) &(-?\d+)( stripped)?\r?$", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex DocumentHeaderPattern();

    [GeneratedRegex(@"^  m_GameObject: \{fileID: (-?\d+)\}", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex OwnerPattern();

    [GeneratedRegex(@"^  m_Father: \{fileID: (-?\d+)\}", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex FatherPattern();

    /// <summary>
    /// Only the first digit is captured; callers treat any value other than "0", including a
    /// missing field, as active.
    /// </summary>
    [GeneratedRegex(@"^  m_IsActive: (\d)", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex ActivePattern();

    [GeneratedRegex(@"^  m_PrefabInstance: \{fileID: (-?\d+)\}", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex PrefabInstancePattern();

    /// <summary>
    /// Four-space indent: this field sits one level down, inside a PrefabInstance's modification
    /// block.
    /// </summary>
    [GeneratedRegex(@"^    m_TransformParent: \{fileID: (-?\d+)\}", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex TransformParentPattern();

    /// <summary>
    /// Fallback for a name override whose target line does not fit ModificationPattern; the lazy
    /// group stops before an optional trailing \r.
    /// </summary>
    [GeneratedRegex(@"propertyPath: m_Name\r?\n\s+value: (.+?)\r?$", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex NameOverridePattern();

    /// <summary>
    /// Top-level list items; read from SceneRoots documents and from transform child lists.
    /// </summary>
    [GeneratedRegex(@"^  - \{fileID: (-?\d+)\}", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex ListEntryPattern();

    [GeneratedRegex(@"^  m_RootOrder: (-?\d+)", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex RootOrderPattern();

    /// <summary>
    /// The root order a prefab instance carries as a property override rather than as a direct
    /// field.
    /// </summary>
    [GeneratedRegex(@"propertyPath: m_RootOrder\r?\n\s+value: (-?\d+)", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex RootOrderOverridePattern();

    /// <summary>
    /// Matches references with this fileID and type 2 or 3 anywhere in the text, not only inside
    /// renderer documents.
    /// </summary>
    [GeneratedRegex(@"\{fileID: 2100000, guid: ([0-9a-fA-F]{32}), type: [23]\}", RegexOptions.CultureInvariant)]
    private static partial Regex MaterialPattern();

    [GeneratedRegex(@"m_Mesh: \{fileID: -?\d+, guid: ([0-9a-fA-F]{32}), type: [23]\}", RegexOptions.CultureInvariant)]
    private static partial Regex MeshPattern();

    /// <summary>
    /// The lookbehind rejects "Packages/" preceded by a word character or slash, so
    /// "Assets/Packages/" is skipped; the id must start and end alphanumeric, e.g.
    /// "Packages/my.tool/Runtime" yields "my.tool".
    /// </summary>
    [GeneratedRegex(@"(?<![\w/\\])Packages/([a-z0-9][a-z0-9._\-]*[a-z0-9])/", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex PackageIdPattern();

    /// <summary>
    /// Throws <see cref="ArgumentNullException"/> on a null stream.
    /// </summary>
    public static PrefabInfo Scan(Stream content)
    {
        return Scan(content, withGraph: false);
    }

    internal static PrefabInfo Scan(Stream content, bool withGraph)
    {
        ArgumentNullException.ThrowIfNull(content);

        byte[] ini = new byte[MaxBytes];

        // ReadAtLeast keeps reading until the buffer is full or the stream ends, so `all` is the
        // byte count read, capped at MaxBytes.
        int all = content.ReadAtLeast(buffer: ini, ini.Length, throwOnEndOfStream: false);
        Span<byte> buffer = ini.AsSpan(0, all);
        // Only content that lacks the YAML directive and that the serialized-file reader turns
        // into a non-null reference list takes the binary path; everything else is parsed as text.
        if (!buffer.StartsWith("%YAML"u8)
            && SerializedFileScan.ScriptReferences(buffer) is { } references)
            return ScanBinary(references);

        const int graphByteLimit = 32 * 1024 * 1024;

        // Text past 32 MiB is not decoded, and the truncated flag marks the roots as incomplete
        // rather than absent.
        return Scan(Encoding.UTF8.GetString(buffer[..Math.Min(buffer.Length, graphByteLimit)]),
                withGraph, buffer.Length > graphByteLimit);
    }

    private static PrefabInfo ScanBinary(IReadOnlyList<(string Guid, long FileId)> scripts)
    {
        // Tuple equality compares the GUID string ordinally (case-sensitive) and the fileID as a
        // long.
        bool has = scripts
                   .Contains((AvatarSdkAssemblyGuid,
                       long.Parse(AvatarDescriptorFileId, CultureInfo.InvariantCulture)));

        bool sdk2 = scripts
                    .Contains((Sdk2AssemblyGuid, long.Parse(Sdk2AvatarDescriptorFileId, CultureInfo.InvariantCulture)));

        // The binary path has no names, sources, meshes, materials or packages, so those sets stay
        // empty, and no roots or graph are produced.
        return new PrefabInfo
        {
                GameObjectNames = new HashSet<string>(StringComparer.Ordinal),
                ScriptGuids = new HashSet<string>(scripts.Select(s => s.Guid), StringComparer.OrdinalIgnoreCase),
                HasAvatarDescriptor = has || sdk2,
                IsLegacySdk2Avatar = sdk2 && !has,
                Binary = true,
                SourceGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                MeshGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                MaterialGuids = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
                PackageIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase),
        };
    }

    public static PrefabInfo Scan(string yaml)
    {
        return Scan(yaml, withGraph: false);
    }

    /// <summary>
    /// <paramref name="truncated"/> records that the caller stopped reading at
    /// its byte cap; a descriptor past that point is invisible and must not
    /// count as "we looked, there isn't one".
    /// </summary>
    internal static PrefabInfo Scan(string yaml, bool withGraph, bool truncated = false)
    {
        ArgumentNullException.ThrowIfNull(yaml);

        HashSet<string> names = new(StringComparer.Ordinal);
        string rootName = null;

        // Names are taken in file order; the first non-empty one becomes RootName, and empty or
        // blank values are skipped.
        foreach (Match name in NamePattern().Matches(yaml))
        {
            // The capture is only a start offset; RawScalar extends it over quoted or continued
            // lines before decoding.
            string value = YamlScalar(RawScalar(yaml.AsSpan(), name.Groups[1].Index));
            if (value.Length == 0)
                continue;

            rootName ??= value;
            names.Add(value);
        }

        var (roots, rootsComplete, unnamedSources, sceneRootObject) =
                FindAvatarDescriptorRoots(yaml);

        // Both flags are searched across the whole text, so a descriptor anywhere sets
        // HasAvatarDescriptor even when its owner can't be placed.
        bool sdk3 = Sdk3DescriptorScriptPattern().IsMatch(yaml);
        bool sdk2 = Sdk2DescriptorScriptPattern().IsMatch(yaml);
        return new PrefabInfo
        {
                RootName = rootName,
                GameObjectNames = names,
                ScriptGuids = Collect(ScriptPattern(), yaml),
                HasAvatarDescriptor = sdk3 || sdk2,
                IsLegacySdk2Avatar = sdk2 && !sdk3,
                AvatarDescriptorRoots = roots,
                AvatarRootsComplete = rootsComplete && !truncated,
                Truncated = truncated,
                UnnamedAvatarInstanceSources = unnamedSources,
                RootObjectId = sceneRootObject,
                SourceGuids = Collect(SourcePattern(), yaml),
                MeshGuids = Collect(MeshPattern(), yaml),
                SkinnedMeshGuids = CollectDocumentMeshes(SkinnedMeshPattern(), yaml),
                RendererMeshGuids = CollectDocumentMeshes(ModelMeshHolderPattern(), yaml),
                MaterialGuids = Collect(MaterialPattern(), yaml),
                PackageIds = Collect(PackageIdPattern(), yaml),
                SkinnedMeshRendererCount = SkinnedMeshPattern().Count(yaml),
                SpsPlugCount = HapticPlugScriptPattern().Count(yaml),
                UdonBehaviourCount = UdonBehaviourScriptPattern().Count(yaml),
                MeshRendererCount = MeshRendererPattern().Count(yaml),
                Graph = withGraph ? ScanGraph(yaml) : null,
        };
    }

    /// <summary>
    /// Returns the resolved descriptor roots, whether every descriptor owner was accounted for, the
    /// source GUIDs of descriptors inside instances that couldn't be named, and the single
    /// top-level object's ID when there is exactly one and no root-level instances.
    /// </summary>
    private static (List<AvatarRootInfo> Roots, bool Complete, List<string> UnnamedSources, long? SceneRoot)
        FindAvatarDescriptorRoots(string yaml)
    {
        MatchCollection headers = DocumentHeaderPattern().Matches(yaml);
        // No headers means nothing to resolve, which counts as complete.
        if (headers.Count == 0)
            return (new(), true, new(), null);

        Dictionary<string, (string Name, bool Active, string Source, long? ObjectId)> gameObjects =
                new(StringComparer.Ordinal);
        HashSet<string> parentless = new(StringComparer.Ordinal);
        Dictionary<string, RootInstance> rootInstances = new(StringComparer.Ordinal);
        Dictionary<string, (int? Order, int Document)> rootOrders = new(StringComparer.Ordinal);
        Dictionary<string, string> rootInstanceAlias = new(StringComparer.Ordinal);
        List<string> sceneRoots = new();
        List<string> descriptorOwners = new();
        Dictionary<string, string> descriptorInstance = new(StringComparer.Ordinal);
        Dictionary<string, (string Owner, string Parent)> transforms = new(StringComparer.Ordinal);
        Dictionary<string, string> transformOf = new(StringComparer.Ordinal);
        List<string> skinnedRenderers = new();

        for (int i = 0; i < headers.Count; i++)
        {
            Match header = headers[i];
            // A body runs from the end of its header to the start of the next header (headers
            // match at line starts), or to the end of the text.
            int bodyStart = header.Index + header.Length;
            int bodyEnd = i + 1 < headers.Count ? headers[i + 1].Index : yaml.Length;
            ReadOnlySpan<char> body = yaml.AsSpan(bodyStart, bodyEnd - bodyStart);
            string fileId = header.Groups[2].Value;

            switch (header.Groups[1].Value)
            {
                case GameObjectClass:
                    string nameForObject = NameIn(body);
                    // Empty names are stored as null; the game object counts as active unless
                    // m_IsActive reads 0.
                    gameObjects[fileId] = (string.IsNullOrEmpty(nameForObject) ? null : nameForObject,
                            Group(ActivePattern(), body) != "0",
                            Group(PrefabInstancePattern(), body) is { } objectSource && objectSource != "0"
                                    ? objectSource
                                    : null,
                            header.Groups[3].Success
                                    ? Id(Group(CorrespondingSourcePattern(), body))
                                    : null);
                    break;

                case TransformClass or RectTransformClass:
                    // A stripped transform stands in for an instance's root, so SceneRoots entries
                    // pointing at it can be mapped to that instance.
                    if (header.Groups[3].Success)
                    {
                        if (Group(PrefabInstancePattern(), body) is { } transformInstance
                            && transformInstance != "0")
                            rootInstanceAlias[fileId] = transformInstance;
                    }
                    else if (Group(OwnerPattern(), body) is { } owner
                             && Group(FatherPattern(), body) is { } father)
                    {
                        transforms[fileId] = (owner, father);
                        transformOf[owner] = fileId;
                        // Father 0 marks a top-level object, which keeps its root order and
                        // document index for ordering segments later.
                        if (father == "0")
                        {
                            parentless.Add(owner);
                            rootOrders[owner] = (
                                    ParseOrder(Group(RootOrderPattern(), body)),
                                    i
                            );
                        }
                    }

                    break;

                case SkinnedMeshRendererClass:
                    if (Group(OwnerPattern(), body) is { } renderer)
                        skinnedRenderers.Add(renderer);

                    break;

                case MonoBehaviourClass:
                    if (DescriptorScriptPattern().IsMatch(body))
                        descriptorOwners.Add(Group(OwnerPattern(), body) ?? "0");

                    break;

                case PrefabInstanceClass:
                {
                    // Recorded for every instance, with a lowercased source GUID or null when
                    // missing.
                    descriptorInstance[fileId] = Group(SourcePattern(), body)?.ToLowerInvariant();

                    // True only when the transform parent is fileID 0; an instance with no such
                    // line yields null here and is not treated as a root instance.
                    bool nested = Group(TransformParentPattern(), body) == "0";
                    if (nested)
                        rootInstances[fileId] = ReadRootInstance(body.ToString(), i);

                    break;
                }

                case SceneRootsClass:
                    // EnumerateMatches gives no groups, so each match is re-read through Group to
                    // extract its fileID.
                    foreach (ValueMatch entry in ListEntryPattern().EnumerateMatches(body))
                        if (Group(ListEntryPattern(), body.Slice(entry.Index, entry.Length)) is { } sceneRoot)
                            sceneRoots.Add(sceneRoot);

                    break;
            }
        }

        // Maps each prefab instance to the source-object IDs of its stripped descriptor owners,
        // which RootName uses to pick which rename names the instance.
        ILookup<string, long> descriptorSources = descriptorOwners
                .Where(gameObjects.ContainsKey)
                .Select(gameObject => gameObjects[gameObject])
                .Where(go => go.Source != null && go.ObjectId.HasValue)
                .ToLookup(go => go.Source, go => go.ObjectId.Value, StringComparer.Ordinal);

        Dictionary<string, (string Name, string Source, int? RootOrder, int Document)> rootInstanceNames =
                rootInstances.ToDictionary(
                        kv => kv.Key,
                        kv => (kv.Value.RootName(descriptorSources[kv.Key]),
                                kv.Value.SourceGuid, kv.Value.RootOrder,
                                kv.Value.Document),
                        StringComparer.Ordinal);

        // Keys use the go:/pi: prefixes, so a game object and a prefab instance with the same
        // fileID don't collide.
        Dictionary<string, string> sceneSegments = TopLevelSegments(
                gameObjects,
                parentless,
                transformOf,
                rootOrders,
                rootInstanceNames,
                rootInstanceAlias,
                sceneRoots);

        Dictionary<string, int> skinnedRootCount = new(StringComparer.Ordinal);
        // Renderers whose ancestry breaks or loops are not counted toward any root.
        foreach (string renderer in skinnedRenderers)
            if (ObjectRoot(renderer) is { } root)
                skinnedRootCount[root] = skinnedRootCount.GetValueOrDefault(root) + 1;

        HashSet<string> descriptorSet = descriptorOwners.ToHashSet(StringComparer.Ordinal);
        List<AvatarRootInfo> resolved = new();
        bool complete = true;
        List<string> unnamedSources = [];
        HashSet<string> examined = new(StringComparer.Ordinal);

        foreach (string owner in descriptorOwners)
        {
            // Duplicate owners are handled once.
            if (!examined.Add(owner))
                continue;

            // An owner that is not a game object document (including the "0" fallback) can't be
            // placed.
            if (!gameObjects.TryGetValue(owner, out var descriptor))
            {
                complete = false;
                continue;
            }

            if (descriptor.Source != null)
            {
                // An instance descriptor resolves only if its instance is root-level, renames the
                // descriptor's source object, has a segment, and that rename is also the name
                // chosen for the instance; then the rename and the instance's segment name the
                // root.
                if (rootInstances.TryGetValue(descriptor.Source, out RootInstance instance)
                    && descriptor.ObjectId is { } objectId
                    && instance.Renames.TryGetValue(objectId, out string renamed)
                    && sceneSegments.TryGetValue(InstanceKey(descriptor.Source), out string staticSegment)
                    && string.Equals(rootInstanceNames[descriptor.Source].Name, renamed,
                            StringComparison.Ordinal))
                {
                    // Skinned renderer count is 0 for instance roots because their renderers live
                    // in the source prefab, not in this file.
                    resolved.Add(new(renamed, staticSegment, instance.SourceGuid, descriptor.Active, 0)
                    {
                            SourceObjectId = objectId != ModelRootObjectId ? objectId : null,
                    });
                    continue;
                }

                // An unnamed instance still contributes its source GUID; only an instance with no
                // known source makes the roots incomplete.
                if (descriptorInstance.GetValueOrDefault(descriptor.Source) is { } sourceGuid)
                    unnamedSources.Add(sourceGuid);
                else
                    complete = false;
                continue;
            }

            // A named top-level owner always has a segment, since TopLevelSegments includes every
            // named parentless object.
            if (parentless.Contains(owner) && descriptor.Name is { Length: > 0 })
            {
                resolved.Add(new(descriptor.Name, sceneSegments[ObjectKey(owner)],
                        null, descriptor.Active,
                        skinnedRootCount.GetValueOrDefault(owner)));
                continue;
            }

            // A nested owner is acceptable only when an ancestor is itself a descriptor owner;
            // otherwise the descriptor is lost and the roots are incomplete.
            if (!ReachesDescriptor(owner))
                complete = false;
        }

        // Only a single top-level object with no root-level instances identifies the file's root
        // object.
        long? sceneRootObject = parentless.Count is 1 && rootInstances.Count is 0
                ? Id(parentless.First())
                : null;

        return (resolved, complete, unnamedSources, sceneRootObject);

        // Walks father links up to the top-level game object; returns null if a link is missing or
        // more than 512 steps are taken, which also ends cycles.
        string ObjectRoot(string gameObject)
        {
            int depth = 0;
            while (transformOf.TryGetValue(gameObject, out string transform)
                   && transforms.TryGetValue(transform, out var node))
            {
                if (node.Parent == "0")
                    return gameObject;

                if (!transforms.TryGetValue(node.Parent, out var parent) || ++depth > 512)
                    return null;

                gameObject = parent.Owner;
            }

            return null;
        }

        // Takes at least one step upward before checking, so an owner never counts as reaching
        // itself; fails at the top, on a broken link, or past 512 steps.
        bool ReachesDescriptor(string gameObject)
        {
            int depth = 0;
            do
            {
                if (!transformOf.TryGetValue(gameObject, out string transform)
                    || !transforms.TryGetValue(transform, out var node)
                    || node.Parent == "0"
                    || !transforms.TryGetValue(node.Parent, out var parent)
                    || ++depth > 512)
                    return false;

                gameObject = parent.Owner;
            } while (!descriptorSet.Contains(gameObject));

            return true;
        }
    }

    /// <summary>
    /// Collects, for one root-level instance, the m_Name overrides per target source object and the
    /// first override seen, along with its source GUID and root order.
    /// </summary>
    private static RootInstance ReadRootInstance(string body, int document)
    {
        Dictionary<long, string> rename = new();
        string first = null;

        foreach (Match modification in ModificationPattern().Matches(body))
        {
            // ModificationPattern also captures m_IsActive overrides, which play no part in
            // naming.
            if (modification.Groups[3].Value is not "m_Name")
                continue;

            if (Id(modification.Groups[1].Value) is not { } target)
                continue;

            string value = YamlScalar(RawScalar(body.AsSpan(), modification.Groups[4].Index));
            if (value.Length == 0)
                continue;

            // TryAdd keeps the first override per target; for example, two m_Name overrides of
            // target 5 keep the earlier value.
            rename.TryAdd(target, value);
            first ??= value;
        }

        // The looser pattern is consulted only when no full m_Name modification was found.
        if (first is null && NameOverridePattern().Match(body) is { Success: true } directName)
        {
            string value = YamlScalar(RawScalar(body.AsSpan(), directName.Groups[1].Index));
            first = value is { Length: > 0 } ? value : null;
        }

        return new(
                Group(SourcePattern(), body.AsSpan())?.ToLowerInvariant(),
                ParseOrder(Group(RootOrderOverridePattern(), body.AsSpan())),
                document,
                rename,
                first
        );
    }

    private static string NameIn(ReadOnlySpan<char> body)
    {
        foreach (ValueMatch name in NamePattern().EnumerateMatches(body))
            return YamlScalar(RawScalar(body, name.Index + NameKeyLength));

        return null;
    }

    private static string ObjectKey(string gameObject) => "go:" + gameObject;

    private static string InstanceKey(string prefabInstance) => "pi:" + prefabInstance;

    /// <summary>
    /// Null for a missing or non-numeric value; callers then rank the entry last.
    /// </summary>
    private static int? ParseOrder(string value)
        => int.TryParse(value, NumberStyles.AllowLeadingSign,
                CultureInfo.InvariantCulture, out int order)
            ? order
            : null;

    private sealed record RootInstance(
            string SourceGuid,
            int? RootOrder,
            int Document,
            IReadOnlyDictionary<long, string> Renames,
            string FirstRename)
    {
        /// <summary>
        /// Picks the instance's name: an override of ModelRootObjectId wins; otherwise, if exactly
        /// one distinct descriptor source has an override, that one is used, e.g. sources {5, 5, 7}
        /// with overrides for 5 and 9 give the override of 5.
        /// </summary>
        public string RootName(IEnumerable<long> descriptorSources)
        {
            if (Renames.TryGetValue(ModelRootObjectId, out string authored))
                return authored;

            // Only a rename owned by exactly one descriptor source identifies
            // the root; otherwise fall back to the first rename.
            List<long> distinct = descriptorSources.Distinct()
                    .Where(Renames.ContainsKey)
                    .ToList();

            return distinct.Count == 1 ? Renames[distinct[0]] : FirstRename;
        }
    }

    /// <summary>
    /// Gives every named top-level object and named root-level instance a path segment, ordered by
    /// SceneRoots position when that list has entries, else by root order, with ties broken by
    /// document position.
    /// </summary>
    private static Dictionary<string, string> TopLevelSegments(
            Dictionary<string, (string Name, bool Active, string Source, long? ObjectId)> gameObjects,
            IReadOnlySet<string> parentless,
            IReadOnlyDictionary<string, string> transformOf,
            IReadOnlyDictionary<string, (int? Order, int Document)> rootOrders,
            IReadOnlyDictionary<string, (string Name, string Source, int? RootOrder, int Document)> rootInstances,
            IReadOnlyDictionary<string, string> strippedInstanceOf,
            IReadOnlyList<string> sceneRoots)
    {
        // Every parentless object had its transform recorded, so this lookup is always present; it
        // maps a root transform ID back to its game object.
        Dictionary<string, string> ownerOf = new(StringComparer.Ordinal);
        foreach (string gameObject in parentless)
            ownerOf[transformOf[gameObject]] = gameObject;

        Dictionary<string, int> sceneRank = new(StringComparer.Ordinal);
        for (int i = 0; i < sceneRoots.Count; i++)
        {
            // A scene-root entry is either a top-level transform or a stripped transform standing
            // in for an instance; entries that are neither are dropped.
            string key = ownerOf.TryGetValue(sceneRoots[i], out string gameObject)
                    ? ObjectKey(gameObject)
                    : strippedInstanceOf.TryGetValue(sceneRoots[i], out string instance)
                            ? InstanceKey(instance)
                            : null;

            // TryAdd keeps the first position when an entry is listed twice.
            if (key is not null)
                sceneRank.TryAdd(key, i);
        }

        List<(string Key, string Name, int Rank, int Document)> tops = [];
        foreach (string gameObject in parentless)
        {
            if (!gameObjects.TryGetValue(gameObject, out var root)
                || root.Name is not { Length: > 0 })
                continue;

            string key = ObjectKey(gameObject);
            var (order, document) = rootOrders[gameObject];
            // Once a SceneRoots list exists, objects missing from it rank last (int.MaxValue)
            // instead of falling back to their root order.
            tops.Add((key, root.Name,
                    sceneRoots.Count > 0
                            ? sceneRank.GetValueOrDefault(key, int.MaxValue)
                            : order ?? int.MaxValue,
                    document));
        }

        foreach ((string instance, (string name, _, int? order, int document)) in rootInstances)
            if (name is { Length: > 0 })
            {
                string key = InstanceKey(instance);
                tops.Add((key, name,
                        sceneRoots.Count > 0 ? sceneRank.GetValueOrDefault(key, int.MaxValue)
                                : order ?? int.MaxValue, document));
            }

        Dictionary<string, string> segments = new(StringComparer.Ordinal);
        Dictionary<string, int> used = new(StringComparer.Ordinal);
        // OrderBy is stable and ThenBy sorts by document index; the second argument numbers
        // repeated names, e.g. two roots named "Body" get occurrence 1 and 2 in rank order.
        foreach ((string key, string name, _, _) in tops.OrderBy(t => t.Rank).ThenBy(t => t.Document))
            segments[key] = SceneRootPaths.Segment(name, used[name] = used.GetValueOrDefault(name) + 1);

        return segments;
    }

    /// <summary>
    /// Returns group 1 of the first match in the span, or null when there is no match.
    /// </summary>
    private static string Group(Regex pattern, ReadOnlySpan<char> body)
    {
        foreach (ValueMatch match in pattern.EnumerateMatches(body))
        {
            string candidate = body.Slice(match.Index, match.Length).ToString();
            // ValueMatch has no groups, so the matched slice is matched again as a string;
            // anchored patterns still match because the slice begins where the first match did.
            Match result = pattern.Match(candidate);
            return result.Success && result.Groups.Count > 1 ? result.Groups[1].Value : null;
        }

        return null;
    }

    /// <summary>
    /// Collects the first mesh reference inside each document whose header
    /// matches <paramref name="header"/>, rather than every mesh referenced
    /// anywhere in the file.
    /// </summary>
    private static HashSet<string> CollectDocumentMeshes(Regex header, string yaml)
    {
        HashSet<string> guids = new(StringComparer.OrdinalIgnoreCase);
        foreach (Match match in header.Matches(yaml))
        {
            int bodyStart = match.Index + match.Length;
            // The body ends at the next line starting with "--- ", or at the end of the text; only
            // its first m_Mesh reference is taken.
            int bodyEnd = yaml.IndexOf("\n--- ", bodyStart, StringComparison.Ordinal);
            Match mesh = MeshPattern().Match(yaml[bodyStart..(bodyEnd < 0 ? yaml.Length : bodyEnd)]);
            if (mesh != null && mesh.Success)
                guids.Add(mesh.Groups[1].Value.ToLowerInvariant());
        }

        return guids;
    }

    /// <summary>
    /// GUIDs are lowercased and collected into a case-insensitive set, so repeats collapse.
    /// </summary>
    private static HashSet<string> Collect(Regex pattern, string yaml)
    {
        HashSet<string> guids = new(StringComparer.OrdinalIgnoreCase);
        foreach (Match match in pattern.Matches(yaml))
            guids.Add(match.Groups[1].Value.ToLowerInvariant());

        return guids;
    }

    /// <summary>
    /// Used only on stripped documents; group 1 is the source object's fileID inside the source
    /// prefab.
    /// </summary>
    [GeneratedRegex(@"^  m_CorrespondingSourceObject: \{fileID: (-?\d+), guid: ([0-9a-fA-F]{32})",
            RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex CorrespondingSourcePattern();

    /// <summary>
    /// Groups: 1 target fileID, 2 target GUID, 3 property (m_IsActive or m_Name only), 4 start of
    /// the value, which may be empty.
    /// </summary>
    [GeneratedRegex(
            @"- target: \{fileID: (-?\d+), guid: ([0-9a-fA-F]{32}),\s+type: \d+\}\s+propertyPath: (m_IsActive|m_Name)\r?\n\s+value: ?([^\r\n]*)",
            RegexOptions.CultureInvariant)]
    private static partial Regex ModificationPattern();

    /// <summary>
    /// Group 1 spans the whole list that follows m_RemovedGameObjects, including an empty list.
    /// </summary>
    [GeneratedRegex(
            @"m_RemovedGameObjects:\r?\n((?:\s*- \{fileID: -?\d+, guid: [0-9a-fA-F]{32},\s+type: \d+\}\r?\n?)*)",
            RegexOptions.CultureInvariant)]
    private static partial Regex RemovedObjectsPattern();

    [GeneratedRegex(@"\{fileID: (-?\d+), guid: [0-9a-fA-F]{32}", RegexOptions.CultureInvariant)]
    private static partial Regex ReferenceIdPattern();

    /// <summary>
    /// Only tells whether at least one component removal is present; the entries are not read.
    /// </summary>
    [GeneratedRegex(@"m_RemovedComponents:\r?\n\s*- \{", RegexOptions.CultureInvariant)]
    private static partial Regex RemovedComponentsPattern();

    /// <summary>
    /// A graph is only emitted when every document it reads parses
    /// completely; otherwise the result is null.
    /// </summary>
    internal static PrefabGraph ScanGraph(string yaml)
    {
        // All maps are keyed by the document's fileID parsed as long.
        Dictionary<long, (string Name, bool Active)> objects = new();
        Dictionary<long, (long Owner, long Father, IReadOnlyList<long> Children)> transforms = new();
        Dictionary<long, (long Owner, long Source)> stripped = new();
        Dictionary<long, PrefabGraphInstance> instances = new();
        List<long> rendererOwners = [];
        List<long> effectOwners = [];
        MatchCollection headers = DocumentHeaderPattern().Matches(yaml);
        for (int i = 0; i < headers.Count; i++)
        {
            Match header = headers[i];
            int bodyStart = header.Index + header.Length;
            int bodyEnd = i + 1 < headers.Count ? headers[i + 1].Index : yaml.Length;
            ReadOnlySpan<char> body = yaml.AsSpan(bodyStart, bodyEnd - bodyStart);
            // Any ID that doesn't fit a long, such as one with too many digits, abandons the whole
            // graph.
            if (Id(header.Groups[2].Value) is not { } fileId)
                return null;

            string type = header.Groups[1].Value;
            // Stripped documents contribute only a stripped entry, and only for game objects and
            // transforms that name both a source object and an instance; other stripped documents
            // are skipped.
            if (header.Groups[3].Success)
            {
                if (type is GameObjectClass or TransformClass or RectTransformClass
                    && CorrespondingSourcePattern().Match(body.ToString()) is { Success: true } corresponding
                    && Id(Group(PrefabInstancePattern(), body)) is { } instance)
                {
                    if (Id(corresponding.Groups[1].Value) is not { } sourceObject)
                        return null;

                    // Stores the corresponding source object's fileID first and the prefab
                    // instance's fileID second.
                    stripped[fileId] = (sourceObject, instance);
                }

                continue;
            }

            switch (type)
            {
                case GameObjectClass:
                    // An unnamed game object keeps an empty name rather than null.
                    objects[fileId] = (NameIn(body) ?? string.Empty,
                            Group(ActivePattern(), body) != "0");
                    break;

                case TransformClass or RectTransformClass:
                    if (Id(Group(OwnerPattern(), body)) is not { } owner
                        || Id(Group(FatherPattern(), body)) is not { } father)
                        return null;

                    // Child transform IDs are read in list order; a child entry that doesn't parse
                    // discards the graph.
                    List<long> children = [];
                    foreach (ValueMatch child in ListEntryPattern().EnumerateMatches(body))
                        if (Id(Group(ListEntryPattern(), body.Slice(child.Index, child.Length))) is
                            { } childId)
                            children.Add(childId);
                        else
                            return null;

                    transforms[fileId] = (owner, father, children);
                    break;

                // Mesh-bearing renderers and effect-style renderers are kept in separate owner
                // lists.
                case SkinnedMeshRendererClass or MeshRendererClass:
                    if (Id(Group(OwnerPattern(), body)) is not { } rendererOwner)
                        return null;

                    rendererOwners.Add(rendererOwner);
                    break;

                case LineRendererClass or ParticleSystemRendererClass
                        or SpriteRendererClass or TrailRendererClass:
                    if (Id(Group(OwnerPattern(), body)) is not { } effectOwner)
                        return null;

                    effectOwners.Add(effectOwner);
                    break;

                case PrefabInstanceClass:
                    // An instance with no source GUID, or with any unreadable modification or
                    // removal, discards the graph.
                    if (Group(SourcePattern(), body) is not { } sourceGuid
                        || ReadInstance(body.ToString(), sourceGuid) is not { } definition)
                        return null;
                    instances[fileId] = definition;
                    break;
            }
        }

        return new()
        {
                Objects = objects,
                Transforms = transforms,
                Stripped = stripped,
                Instances = instances,
                RendererOwners = rendererOwners,
                EffectOwners = effectOwners,
        };
    }

    /// <summary>
    /// Builds the graph's view of a prefab instance: its name and active overrides, removed source
    /// objects, parent transform, and whether any component was removed.
    /// </summary>
    private static PrefabGraphInstance ReadInstance(string body, string sourceGuid)
    {
        List<PrefabGraphModification> modifications = [];
        foreach (Match modification in ModificationPattern().Matches(body))
        {
            if (Id(modification.Groups[1].Value) is not { } target)
                return null;

            // Values are decoded through RawScalar and YamlScalar like the text pass; the GUID is
            // lowercased for comparison with collected GUIDs.
            modifications.Add(new(target, modification.Groups[2].Value.ToLowerInvariant(),
                    modification.Groups[3].Value,
                    YamlScalar(RawScalar(body.AsSpan(), modification.Groups[4].Index))));
        }

        List<long> removedObjects = [];
        Match removedBlock = RemovedObjectsPattern().Match(body);
        if (removedBlock is { Success: true })
            foreach (Match removed in ReferenceIdPattern().Matches(removedBlock.Groups[1].Value))
                if (Id(removed.Groups[1].Value) is { } removedObject)
                    removedObjects.Add(removedObject);
                else
                    return null;

        // A missing transform parent is treated as 0, i.e. top level.
        long parent = Id(Group(TransformParentPattern(), body.AsSpan())) ?? 0;

        return new(parent, sourceGuid.ToLowerInvariant(), modifications, removedObjects,
                RemovedComponentsPattern().IsMatch(body));
    }

    /// <summary>
    /// Null for a null or unparseable value, including numbers outside the long range.
    /// </summary>
    private static long? Id(string value)
        => long.TryParse(value, NumberStyles.AllowLeadingSign,
                CultureInfo.InvariantCulture, out long id)
            ? id
            : null;

    /// <summary>
    /// A Unity text scalar can continue on more-indented source lines and can
    /// carry a YAML escape. A subsequent document header is the boundary that
    /// prevents this from consuming unrelated prefab content.
    /// </summary>
    internal static string RawScalar(ReadOnlySpan<char> text, int start)
    {
        ReadOnlySpan<char> first = Line(text, start);
        ReadOnlySpan<char> trimmedFirst = first.Trim();
        // A value is treated as quoted when its first non-blank character is a single or double
        // quote.
        bool quoted = trimmedFirst.Length > 0 && (trimmedFirst[0] is '\'' or '"');
        bool plainEmpty = trimmedFirst.Length == 0;
        // An empty value, or a quoted value closed on its own line, is returned as the untrimmed
        // first line.
        if (plainEmpty || (quoted && Closes(trimmedFirst)))
            return first.ToString();

        // Continuation lines must be indented deeper than the line that owns
        // the key.
        int ownerStart = start;
        // Walks back to the start of the line holding the key; its indent bounds the continuation
        // lines.
        while (ownerStart > 0 && text[ownerStart - 1] is not ('\n' or '\r'))
            ownerStart--;
        int childIndent = IndentWidth(text[ownerStart..]);

        StringBuilder raw = new StringBuilder().Append(first);
        int at = start + first.Length;
        while (at < text.Length)
        {
            // Steps over the line break, treating \r\n as one break.
            at += text[at] == '\r' && at + 1 < text.Length && text[at + 1] == '\n' ? 2 : 1;
            ReadOnlySpan<char> line = Line(text, at);
            // A blank line or one indented no deeper than the key line ends the value; a document
            // header, at indent 0, always does.
            if (line.Trim().Length == 0 || IndentWidth(line) <= childIndent)
                break;

            raw.Append('\n').Append(line);
            at += line.Length;
            // A quoted value stops on the first line where its closing quote falls at the very
            // end.
            if (quoted && Closes(raw.ToString().Trim()))
                return raw.ToString();
        }

        // A quoted value that never closes falls back to its first line alone; a plain value keeps
        // all its continuation lines.
        return quoted ? first.ToString() : raw.ToString();
    }

    /// <summary>
    /// Expects the opening quote at index 0 and reports whether the first unescaped matching quote
    /// is the last character.
    /// </summary>
    private static bool Closes(ReadOnlySpan<char> value)
    {
        char quote = value[0];
        for (int i = 1; i < value.Length; i++)
        {
            // In double quotes a backslash escapes the next character; in single quotes a doubled
            // quote is a literal quote, e.g. 'it''s' closes only at its final character.
            if (quote is '"' && value[i] == '\\')
                i++;
            else if (value[i] == quote)
            {
                if (quote is '\'' && i + 1 < value.Length && value[i + 1] == '\'')
                    i++;
                else
                    return i == value.Length - 1;
            }
        }

        return false;
    }

    /// <summary>
    /// Decodes one self-contained Unity/YAML scalar. Callers pass the full
    /// source value, including its quotes when present and continuation lines;
    /// checking an isolated trimmed token would misclassify a space-containing
    /// plain value as if it were quoted.
    /// </summary>
    internal static string YamlScalar(string raw)
        => UnityYamlScalar.Decode(raw);

    /// <summary>
    /// Returns the text from `at` up to the next \r or \n; a start past the end yields an empty
    /// span.
    /// </summary>
    internal static ReadOnlySpan<char> Line(ReadOnlySpan<char> text, int at)
    {
        ReadOnlySpan<char> rest = text[Math.Min(at, text.Length)..];
        int end = rest.IndexOfAny('\r', '\n');
        return end < 0 ? rest : rest[..end];
    }

    /// <summary>
    /// Counts leading spaces only; tabs end the count.
    /// </summary>
    internal static int IndentWidth(ReadOnlySpan<char> line)
    {
        int indent = 0;
        while (indent < line.Length && line[indent] == ' ')
            indent++;

        return indent;
    }
}
