/*
 * Wraps the bridge commands that query and edit avatar bones, PhysBone chains, transforms,
 * attachments, anchors, standard sockets and legacy materials. Each public method checks its
 * arguments, builds a field map with Params, and sends one named command through SendAsync with a
 * timeout from _options and an idempotency flag. It then maps the returned JsonElement into the
 * Bridge record types. List readers return empty lists when the expected array is missing or is
 * not an array, and they skip entries that are not objects. AuthoredOrNull, GuidOrNull and
 * ParseAttachment are row parsers shared across several commands.
 */
using System.IO.Pipes;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>
    /// Returns one BridgeBoneChain per object entry in the reply's "chains" array, in reply order.
    /// A reply with no such array gives an empty list rather than an error.
    /// </summary>
    public async Task<IReadOnlyList<BridgeBoneChain>> ListBoneChainsAsync(
        string avatarRootName,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // Read-only queries in this file use the fast timeout with isIdempotent true. Commands that
        // change the scene use the scene or long timeout with isIdempotent false.
        var result = await SendAsync(
            "listBoneChains",
            _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        var chains = new List<BridgeBoneChain>();
        // The ValueKind check must come first, because JsonElement.TryGetProperty throws
        // InvalidOperationException on anything that is not an object, such as a null reply.
        if (result.ValueKind == JsonValueKind.Object &&
            result.TryGetProperty("chains", out var chainsElement) &&
            chainsElement.ValueKind == JsonValueKind.Array)
        {
            foreach (var row in chainsElement.EnumerateArray())
            {
                // Entries that are not objects are dropped without notice. An array of five
                // entries with one stray number therefore yields four chains.
                if (row.ValueKind != JsonValueKind.Object) continue;
                chains.Add(new BridgeBoneChain(
                    Str(row, "path"),
                    Str(row, "name"),
                    Int(row, "joints"),
                    Int(row, "depth"),
                    Int(row, "chains"),
                    Bool(row, "hasAssetPhysBone"),
                    Bool(row, "assetDisabledByTelnelin"),
                    Bool(row, "hasTelnelinPreset")));
            }
        }

        return chains;
    }

    /// <summary>
    /// Sends the whole preset list under "presets" for serialization and returns the reply's
    /// summary counts: applied presets, asset bones disabled and re-enabled, and the container
    /// name.
    /// </summary>
    public async Task<BridgeSyncPhysBonesResult> SyncPhysBonePresetsAsync(
        string avatarRootName,
        IReadOnlyList<BridgePhysBonePresetSpec> presets,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // A null list is rejected, but an empty list passes and is sent as an empty array.
        ArgumentNullException.ThrowIfNull(presets);

        var result = await SendAsync(
            "syncPhysBonePresets",
            _options.SceneCommandTimeout,
            Params(
                ("avatarRoot", avatarRootName),
                ("presets", presets)),
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        return new BridgeSyncPhysBonesResult(
            Int(result, "applied"),
            Str(result, "container"),
            Int(result, "disabledAssetBones"),
            Int(result, "reenabledAssetBones"));
    }

    /// <summary>
    /// Lists the avatar's bones together with the anchors, sockets, plugs and, on request, item
    /// bones that the same reply carries.
    /// </summary>
    public async Task<BridgeBoneList> ListBonesAsync(
        string avatarRootName,
        bool itemBones = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        var fields = Params(("avatarRoot", avatarRootName));
        // "itemBones" is added only when true, so a default call sends avatarRoot alone. The item
        // rows are then read from the reply by ItemBoneRows.
        if (itemBones)
        {
            fields["itemBones"] = true;
        }

        var result = await SendAsync(
            "listBones",
            _options.FastCommandTimeout,
            fields,
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        var bones = new List<BridgeBone>();
        if (result.ValueKind == JsonValueKind.Object &&
            result.TryGetProperty("bones", out var bonesElement) &&
            bonesElement.ValueKind == JsonValueKind.Array)
        {
            foreach (var row in bonesElement.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object) continue;
                // humanBone is nullable and the world vectors use the OrNull readers here, so rows
                // without world data still parse. Anchors and GetTransformAsync read world vectors
                // with the plain Vector3 reader.
                bones.Add(new BridgeBone(
                    Str(row, "path"),
                    Str(row, "name"),
                    Str(row, "parentPath"),
                    Int(row, "depth"),
                    StrOrNull(row, "humanBone"),
                    Bool(row, "primary"),
                    Vector3(row, "position"),
                    Vector3(row, "rotation"),
                    Vector3(row, "scale"),
                    AuthoredOrNull(row),
                    Vector3OrNull(row, "worldPosition"),
                    Vector3OrNull(row, "worldRotation"),
                    Vector3OrNull(row, "worldScale")));
            }
        }

        // Every collection is read from the same result object, and the "humanoid" flag sits
        // beside them at the top level.
        return new BridgeBoneList(
            Bool(result, "humanoid"),
            bones,
            AnchorRows(result, "anchors"),
            SocketRows(result, "sockets"),
            PlugRows(result, "plugs"),
            ItemBoneRows(result));
    }

    /// <summary>
    /// Items riding an armature, flat along the item branches. When the reply
    /// carries no item bones the list is empty.
    /// </summary>
    private static List<BridgeItemBone> ItemBoneRows(JsonElement result)
    {
        var rows = new List<BridgeItemBone>();
        if (result.ValueKind != JsonValueKind.Object ||
            !result.TryGetProperty("itemBones", out var element) ||
            element.ValueKind != JsonValueKind.Array)
        {
            return rows;
        }

        foreach (var row in element.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            // ParseAttachment reads from the same row object as the bone fields, so each item-bone
            // row carries its attachment description inline.
            rows.Add(new BridgeItemBone(
                Str(row, "path"),
                Str(row, "name"),
                Str(row, "parentPath"),
                Int(row, "depth"),
                Str(row, "itemPath"),
                Str(row, "itemName"),
                ParseAttachment(row),
                Vector3(row, "position"),
                Vector3(row, "rotation"),
                Vector3(row, "scale"),
                AuthoredOrNull(row),
                Vector3OrNull(row, "worldPosition"),
                Vector3OrNull(row, "worldRotation"),
                Vector3OrNull(row, "worldScale")));
        }

        return rows;
    }

    /// <summary>
    /// The name parameter picks the reply key, so the caller decides which array is read as
    /// anchors. The same ValueKind guard as elsewhere returns an empty list on a missing or
    /// non-array value.
    /// </summary>
    private static List<BridgeAnchorInfo> AnchorRows(JsonElement element, string name)
    {
        var rows = new List<BridgeAnchorInfo>();
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(name, out var anchors) ||
            anchors.ValueKind != JsonValueKind.Array)
        {
            return rows;
        }

        foreach (var row in anchors.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object) continue;
            // Each anchor gets a fresh dependents list, which stays empty when the row has no
            // "dependents" array. Non-object entries inside it are skipped.
            var dependents = new List<BridgeAnchorDependent>();
            if (row.TryGetProperty("dependents", out var deps) &&
                deps.ValueKind == JsonValueKind.Array)
            {
                foreach (var dep in deps.EnumerateArray())
                {
                    if (dep.ValueKind != JsonValueKind.Object) continue;
                    dependents.Add(new BridgeAnchorDependent(
                        Str(dep, "path"),
                        Str(dep, "name"),
                        DependentMechanism(StrOrNull(dep, "mechanism"))));
                }
            }

            // The id goes through GuidOrNull, so a malformed id gives a null id and keeps the
            // anchor. All six vectors are read as required values.
            rows.Add(new BridgeAnchorInfo(
                GuidOrNull(row, "id"),
                Str(row, "name"),
                Str(row, "path"),
                Str(row, "bonePath"),
                Vector3(row, "position"),
                Vector3(row, "rotation"),
                Vector3(row, "scale"),
                Vector3(row, "worldPosition"),
                Vector3(row, "worldRotation"),
                Vector3(row, "worldScale"),
                dependents));
        }

        return rows;
    }

    /// <summary>
    /// Matching is exact and case-sensitive. "child" maps to Child, but "Child", an unknown word or
    /// null fall through the discard arm to Unknown.
    /// </summary>
    private static BridgeAnchorDependentMechanism DependentMechanism(string? wire) => wire switch
    {
        "child" => BridgeAnchorDependentMechanism.Child,
        "armatureLink" => BridgeAnchorDependentMechanism.ArmatureLink,
        "boneProxy" => BridgeAnchorDependentMechanism.BoneProxy,
        "moveTo" => BridgeAnchorDependentMechanism.MoveTo,
        "parentConstraint" => BridgeAnchorDependentMechanism.ParentConstraint,
        _ => BridgeAnchorDependentMechanism.Unknown,
    };

    /// <summary>
    /// Guid.TryParse returns false for null or unparsable text, so an absent key or a value such as
    /// "abc" both give null.
    /// </summary>
    private static Guid? GuidOrNull(JsonElement element, string name) =>
        Guid.TryParse(StrOrNull(element, name), out var value) ? value : null;

    /// <summary>
    /// The row's authored local offset, or null when the row carries no
    /// authored block or the block holds none of the three vectors.
    /// </summary>
    private static BridgeAuthoredTransform? AuthoredOrNull(JsonElement row)
    {
        if (row.ValueKind != JsonValueKind.Object ||
            !row.TryGetProperty("authored", out var element) ||
            element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // All three parts are optional, so a block that holds only "rotation" still yields a
        // transform with null position and scale.
        var authored = new BridgeAuthoredTransform(
            Vector3OrNull(element, "position"),
            Vector3OrNull(element, "rotation"),
            Vector3OrNull(element, "scale"));
        return authored.HasAny ? authored : null;
    }

    /// <summary>
    /// Reads one transform by path. path is checked only for null, so an empty string passes and is
    /// sent as it stands.
    /// </summary>
    public async Task<BridgeTransformInfo> GetTransformAsync(
        string avatarRootName,
        string path,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(path);

        var result = await SendAsync(
            "getTransform",
            _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("path", path)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // parentPath and humanBone may be null here, but local and world vectors are read as
        // required values.
        return new BridgeTransformInfo(
            Str(result, "path"),
            Str(result, "name"),
            StrOrNull(result, "parentPath"),
            StrOrNull(result, "humanBone"),
            Vector3(result, "position"),
            Vector3(result, "rotation"),
            Vector3(result, "scale"),
            Vector3(result, "worldPosition"),
            Vector3(result, "worldRotation"),
            Vector3(result, "worldScale"),
            AuthoredOrNull(result));
    }

    /// <summary>
    /// Asks the bridge to convert a position, a rotation or both out of the given gizmo space.
    /// Whatever comes back is returned with the space the reply names.
    /// </summary>
    public async Task<BridgeConvertedTransform> ConvertTransformAsync(
        string avatarRootName,
        string path,
        BridgeGizmoSpace from,
        BridgeVector3? position = null,
        BridgeVector3? rotation = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(path);
        // Both vectors null is rejected before any command is sent, because the request would have
        // nothing to convert.
        if (position is null && rotation is null)
        {
            throw new ArgumentException(
                "At least one of position or rotation must be given.",
                nameof(position));
        }

        // The from space is sent as its wire name through GizmoSpaceWireName, not as the enum
        // value.
        var fields = Params(
            ("avatarRoot", avatarRootName),
            ("path", path),
            ("from", GizmoSpaceWireName(from)));
        // Only the vectors supplied go into the request, each flattened by Components. The reply's
        // position and rotation are read as nullable to match.
        if (position is not null)
        {
            fields["position"] = Components(position);
        }
        if (rotation is not null)
        {
            fields["rotation"] = Components(rotation);
        }

        var result = await SendAsync(
            "convertTransform",
            _options.FastCommandTimeout,
            fields,
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The target space compares case-sensitively with "world". "World", any other text or an
        // absent "to" all map to Local.
        return new BridgeConvertedTransform(
            Str(result, "path"),
            StrOrNull(result, "to") == "world"
                ? BridgeGizmoSpace.World
                : BridgeGizmoSpace.Local,
            Vector3OrNull(result, "position"),
            Vector3OrNull(result, "rotation"));
    }

    /// <summary>
    /// The whole reply is the attachment object, so it goes straight to ParseAttachment with no
    /// unwrapping.
    /// </summary>
    public async Task<BridgeAttachmentInfo> DescribeAttachmentAsync(
        string avatarRootName,
        string path,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(path);

        var result = await SendAsync(
            "describeAttachment",
            _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("path", path)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        return ParseAttachment(result);
    }

    /// <summary>
    /// Returns the carriers listed for path as attachment descriptions. A reply without a
    /// "carriers" array gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<BridgeAttachmentInfo>> ListAttachablesAsync(
        string avatarRootName,
        string path,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(path);

        var result = await SendAsync(
            "listAttachables",
            _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("path", path)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        var carriers = new List<BridgeAttachmentInfo>();
        if (result.ValueKind == JsonValueKind.Object &&
            result.TryGetProperty("carriers", out var carriersElement) &&
            carriersElement.ValueKind == JsonValueKind.Array)
        {
            foreach (var row in carriersElement.EnumerateArray())
            {
                if (row.ValueKind == JsonValueKind.Object)
                {
                    carriers.Add(ParseAttachment(row));
                }
            }
        }

        return carriers;
    }

    /// <summary>
    /// Attaches path either to an anchor by id or to a bone by path. Neither being given passes
    /// validation, and anchorId is then sent as null.
    /// </summary>
    public async Task<BridgeAttachResult> AttachToAnchorAsync(
        string avatarRootName,
        string path,
        Guid? anchorId,
        string? bonePath = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentException.ThrowIfNullOrEmpty(path);
        // An empty bonePath counts as absent in this check. With anchorId set and bonePath "", the
        // call passes, and the line below still sends "bonePath": "" because it only checks for
        // null.
        if (anchorId is not null && !string.IsNullOrEmpty(bonePath))
        {
            throw new ArgumentException(
                "An attachment points at an anchor or at a bone, never both.",
                nameof(bonePath));
        }

        var fields = Params(
            ("avatarRoot", avatarRootName),
            ("path", path),
            ("anchorId", anchorId?.ToString()));
        if (bonePath is not null)
        {
            fields["bonePath"] = bonePath;
        }

        var result = await SendAsync(
            "attachToAnchor",
            _options.SceneCommandTimeout,
            fields,
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        var resultPath = Str(result, "path");
        // Flags count as set only on a JSON true literal. An absent "restored" or the string
        // "true" reads as false.
        return new BridgeAttachResult(
            resultPath,
            BridgeAttachmentReasons.MechanismFromWire(StrOrNull(result, "mechanism")),
            GuidOrNull(result, "anchorId"),
            StrOrNull(result, "anchorPath"),
            result.TryGetProperty("restored", out var restored) && restored.ValueKind == JsonValueKind.True,
            result.TryGetProperty("attachment", out var attachment) && attachment.ValueKind == JsonValueKind.Object
                ? ParseAttachment(attachment)
                : new BridgeAttachmentInfo(
                    resultPath,
                    BridgeAttachmentMechanism.None,
                    null,
                    resultPath,
                    BridgeAttachmentLocks.None,
                    Array.Empty<BridgeAttachmentReason>(),
                    null,
                    null,
                    null,
                    null,
                    false),
            FollowedRows(result),
            StrOrNull(result, "bonePath"));
    }

    /// <summary>
    /// Links path to bonePath. Both booleans go on the wire every time, so the bridge sees the
    /// caller's defaults explicitly.
    /// </summary>
    public async Task<BridgeLinkToBoneResult> LinkToBoneAsync(
        string avatarRootName,
        string path,
        string bonePath,
        bool keepOffsets = true,
        bool seedAtBone = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentException.ThrowIfNullOrEmpty(bonePath);

        var fields = Params(
            ("avatarRoot", avatarRootName),
            ("path", path),
            ("bonePath", bonePath));
        fields["keepOffsets"] = keepOffsets;
        fields["seedAtBone"] = seedAtBone;

        var result = await SendAsync(
            "linkToBone",
            _options.SceneCommandTimeout,
            fields,
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        var resultPath = Str(result, "path");
        // "created" and "seeded" count as set only on a JSON true literal, while "keepOffsets"
        // uses the opposite default below.
        return new BridgeLinkToBoneResult(
            resultPath,
            Str(result, "bonePath"),
            StrOrNull(result, "targetHumanBone"),
            result.TryGetProperty("created", out var created) &&
                created.ValueKind == JsonValueKind.True,
            // An absent keepOffsets reads as keep.
            !result.TryGetProperty("keepOffsets", out var kept) ||
                kept.ValueKind != JsonValueKind.False,
            result.TryGetProperty("attachment", out var attachment) &&
                attachment.ValueKind == JsonValueKind.Object
                ? ParseAttachment(attachment)
                : new BridgeAttachmentInfo(
                    resultPath,
                    BridgeAttachmentMechanism.ArmatureLink,
                    resultPath,
                    resultPath,
                    BridgeAttachmentLocks.None,
                    Array.Empty<BridgeAttachmentReason>(),
                    null,
                    null,
                    null,
                    null,
                    true),
            FollowedRows(result),
            result.TryGetProperty("seeded", out var seeded) &&
                seeded.ValueKind == JsonValueKind.True);
    }

    /// <summary>
    /// Requests the standard-socket plan for the avatar: socket names, existing sockets, missing
    /// bones, candidate meshes and suggested mesh and blendshape names.
    /// </summary>
    public async Task<BridgeStandardSocketPlan> PlanStandardSocketsAsync(
        string avatarRootName,
        IReadOnlyList<string>? excludePaths = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);

        var fields = Params(("avatarRoot", avatarRootName));
        // A null or empty exclude list is left out of the request rather than sent as an empty
        // array.
        if (excludePaths is { Count: > 0 })
        {
            fields["excludePaths"] = excludePaths;
        }

        var result = await SendAsync(
            "planStandardSockets",
            _options.SceneCommandTimeout,
            fields,
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // ObjectRows yields the rows of each named array. Each list is built independently, so one
        // missing array leaves only that list empty.
        var existing = new List<BridgeStandardSocketExisting>();
        foreach (var row in ObjectRows(result, "existing"))
        {
            existing.Add(new BridgeStandardSocketExisting(
                Str(row, "name"),
                Str(row, "path"),
                Bool(row, "owned")));
        }

        var missingBones = new List<BridgeStandardSocketMissingBone>();
        foreach (var row in ObjectRows(result, "missingBones"))
        {
            missingBones.Add(new BridgeStandardSocketMissingBone(
                Str(row, "name"),
                Str(row, "bone")));
        }

        var meshes = new List<BridgeStandardSocketMesh>();
        foreach (var row in ObjectRows(result, "meshes"))
        {
            meshes.Add(new BridgeStandardSocketMesh(
                Str(row, "path"),
                Str(row, "name"),
                Int(row, "vertices"),
                Int(row, "rigVertices"),
                StrList(row, "blendshapes")));
        }

        // The suggested mesh paths and blendshape names are nullable, so a plan with "available"
        // false can come back without them.
        return new BridgeStandardSocketPlan(
            Bool(result, "available"),
            StrOrNull(result, "version"),
            StrList(result, "names"),
            existing,
            missingBones,
            meshes,
            StrOrNull(result, "bodyMeshPath"),
            StrOrNull(result, "headMeshPath"),
            StrOrNull(result, "blowjobBlendshape"),
            StrOrNull(result, "pussyBlendshape"),
            StrOrNull(result, "analBlendshape"));
    }

    /// <summary>
    /// Upgrades legacy materials under path. It uses LongCommandTimeout where the other scene edits
    /// here use SceneCommandTimeout, and returns found, upgraded, failed and unlocked counts.
    /// </summary>
    public async Task<BridgeLegacyMaterialUpgrade> UpgradeLegacyMaterialsAsync(
        string avatarRootName,
        string path,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(path);

        var result = await SendAsync(
            "upgradeLegacyMaterials",
            _options.LongCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("path", path)),
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeLegacyMaterialUpgrade(
            Int(result, "found"),
            Int(result, "upgraded"),
            Int(result, "failed"),
            Int(result, "unlocked"));
    }

    /// <summary>
    /// Sends the item paths and reads back the anchor chosen, its source, per-renderer states and
    /// summary counts.
    /// </summary>
    public async Task<BridgeProbeAnchorsResult> MatchProbeAnchorsAsync(
        string avatarRootName,
        IReadOnlyList<string> items,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // A null items list is rejected, while an empty list is sent as an empty array.
        ArgumentNullException.ThrowIfNull(items);

        var result = await SendAsync(
            "matchProbeAnchors",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("items", items)),
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Each renderer row has a required path, role and state, and an optional item and anchor
        // path.
        var renderers = new List<BridgeProbeAnchorRenderer>();
        foreach (var row in ObjectRows(result, "renderers"))
        {
            renderers.Add(new BridgeProbeAnchorRenderer(
                Str(row, "path"),
                Str(row, "role"),
                StrOrNull(row, "item"),
                StrOrNull(row, "anchorPath"),
                Str(row, "state")));
        }

        return new BridgeProbeAnchorsResult(
            StrOrNull(result, "anchorPath"),
            // An absent anchorSource reads as "none".
            StrOrNull(result, "anchorSource") ?? "none",
            StrOrNull(result, "bodyMeshPath"),
            Int(result, "matched"),
            Int(result, "filled"),
            Int(result, "lifted"),
            Bool(result, "unchanged"),
            StrList(result, "missing"),
            renderers);
    }

    /// <summary>
    /// Creates the requested standard sockets. Set must hold at least one entry, and the check runs
    /// before any field is built.
    /// </summary>
    public async Task<BridgeAddStandardSocketsResult> AddStandardSocketsAsync(
        string avatarRootName,
        BridgeStandardSocketRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(request);
        if (request.Set.Count == 0)
        {
            throw new ArgumentException("the standard socket set to add is empty", nameof(request));
        }

        // "set" and "sfx" are sent on every call, while the mesh paths, blendshapes and exclusions
        // below are added only when given.
        var fields = Params(
            ("avatarRoot", avatarRootName),
            ("set", request.Set),
            ("sfx", request.SoundEffects));
        // Each optional string is sent only when non-null and non-empty, so "" behaves like null.
        // A BodyMeshPath of "" sends no "bodyMeshPath" field at all.
        if (request.BodyMeshPath is { Length: > 0 } bodyMeshPath)
        {
            fields["bodyMeshPath"] = bodyMeshPath;
        }
        if (request.HeadMeshPath is { Length: > 0 } headMeshPath)
        {
            fields["headMeshPath"] = headMeshPath;
        }
        if (request.BlowjobBlendshape is { Length: > 0 } blowjobBlendshape)
        {
            fields["blowjobBlendshape"] = blowjobBlendshape;
        }
        if (request.PussyBlendshape is { Length: > 0 } pussyBlendshape)
        {
            fields["pussyBlendshape"] = pussyBlendshape;
        }
        if (request.AnalBlendshape is { Length: > 0 } analBlendshape)
        {
            fields["analBlendshape"] = analBlendshape;
        }
        // Exclusions follow the same rule as in PlanStandardSocketsAsync: a null or empty list is
        // omitted.
        if (request.ExcludePaths is { Count: > 0 } excludePaths)
        {
            fields["excludePaths"] = excludePaths;
        }

        var result = await SendAsync(
            "addStandardSockets",
            _options.SceneCommandTimeout,
            fields,
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Created and skipped sockets are read from separate arrays. A skipped row carries a
        // reason and, where the reply gives one, the bone involved.
        var created = new List<BridgeStandardSocketCreated>();
        foreach (var row in ObjectRows(result, "created"))
        {
            created.Add(new BridgeStandardSocketCreated(Str(row, "name"), Str(row, "path")));
        }

        var skipped = new List<BridgeStandardSocketSkipped>();
        foreach (var row in ObjectRows(result, "skipped"))
        {
            skipped.Add(new BridgeStandardSocketSkipped(
                Str(row, "name"),
                Str(row, "reason"),
                StrOrNull(row, "bone")));
        }

        // The reply's "sfx" and "bodyMeshPath" are read back rather than copied from the request,
        // so they show what the bridge actually used.
        return new BridgeAddStandardSocketsResult(
            StrOrNull(result, "version"),
            StrOrNull(result, "bodyMeshPath"),
            Bool(result, "sfx"),
            created,
            skipped,
            StrList(result, "fallbacks"));
    }
}
