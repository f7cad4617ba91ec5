/*
 * These methods turn typed calls about Lollipop, standard sockets, GoGo Loco, transforms and
 * socket overrides into named bridge commands. Each one checks its arguments, builds a parameter
 * dictionary with Params, and sends it through SendAsync with a timeout from _options. It then
 * maps the returned JsonElement field by field into a result record. Write-style commands put a
 * key on the wire only when the caller set that value. The row and block readers skip malformed
 * shapes: a missing field or one of the wrong kind gives null, an empty list or a default. They
 * never throw on such shapes.
 */
namespace TELNELIN.Core.Bridge;

using System.Text.Json;

/// <summary>
/// The production bridge client: frames requests over a named pipe to the
/// Unity bridge process.
/// </summary>
public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>Reads Lollipop install state; TELNELIN writes and deletes nothing.</summary>
    public async Task<BridgeLollipopState> GetLollipopStateAsync(
        string avatarRootName,
        string path,
        CancellationToken cancellationToken = default)
    {
        // Both names are checked before anything is built or sent, so a null or empty value throws
        // ArgumentException here and never reaches the pipe.
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentException.ThrowIfNullOrEmpty(path);

        // The read uses the scene-command timeout. Unlike the GoGo Loco state read, it is not
        // marked idempotent.
        var element = await SendAsync(
            "wholesomeState",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("path", path)),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The record is positional, so the argument order must match BridgeLollipopState's
        // parameters. The body and colours blocks go through the OrNull readers, so an answer
        // without them gives null for those two members.
        return new BridgeLollipopState(
            Str(element, "path"),
            Bool(element, "available"),
            StrOrNull(element, "version"),
            Bool(element, "configurator"),
            StrOrNull(element, "variant"),
            Bool(element, "specific"),
            Bool(element, "applied"),
            Bool(element, "previewing"),
            Bool(element, "poiyomiBody"),
            StrOrNull(element, "bodyReason"),
            LollipopBodyOrNull(element),
            StrOrNull(element, "texturePath"),
            StrOrNull(element, "materialPath"),
            StrOrNull(element, "meshPath"),
            LollipopColorsOrNull(element),
            StrOrNull(element, "bodyFallback"));
    }

    /// <summary>
    /// Applies or previews the Lollipop setup. <c>Mode</c> must already be the
    /// wire word, easy or generic; any other mode is refused before the pipe.
    /// </summary>
    public async Task<BridgeLollipopSetupResult> SetupLollipopAsync(
        string avatarRootName,
        string path,
        BridgeLollipopSetupRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentException.ThrowIfNullOrEmpty(path);
        ArgumentNullException.ThrowIfNull(request);

        // The check is exact and case-sensitive: "Easy", an empty string or a null Mode all fail
        // the pattern and throw, so only the two wire words are ever sent.
        if (request.Mode is not ("easy" or "generic"))
        {
            throw new ArgumentException(
                $"the Lollipop setup mode must be easy or generic, " +
                $"not '{request.Mode}'", nameof(request));
        }

        // Params builds the required keys; the optional keys below are added by indexer only when
        // the request carries them.
        var parameters = Params(
            ("avatarRoot", avatarRootName), ("path", path), ("mode", request.Mode));
        // Colours go as four named strings, and only when the request has a colours value;
        // otherwise the key is absent.
        if (request.Colors is { } colors)
        {
            parameters["colors"] = new Dictionary<string, string>
            {
                ["base"] = colors.Base,
                ["highlight"] = colors.Highlight,
                ["shadow"] = colors.Shadow,
                ["tip"] = colors.Tip
            };
        }

        // The body block carries only its path and material index, and is left out when the
        // request has no body.
        if (request.Body is { } body)
        {
            parameters["body"] = new Dictionary<string, object>
            {
                ["path"] = body.Path,
                ["materialIndex"] = body.MaterialIndex
            };
        }

        // Preview is sent only when true, so a false preview means the key is absent rather than
        // sent as false.
        if (request.Preview)
        {
            parameters["preview"] = true;
        }

        // Setup uses the long-command timeout rather than the scene-command timeout used by the
        // reads here.
        var element = await SendAsync(
            "wholesomeSetup",
            _options.LongCommandTimeout,
            parameters,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // When the answer has no colours object, this result gets four empty strings instead of
        // null. So setup results always carry colours, while the state read may report null.
        return new BridgeLollipopSetupResult(
            Bool(element, "applied"),
            Str(element, "mode"),
            Bool(element, "preview"),
            StrOrNull(element, "variant"),
            LollipopBodyOrNull(element),
            LollipopColorsOrNull(element) ??
                new BridgeLollipopColors(string.Empty, string.Empty, string.Empty, string.Empty),
            StrOrNull(element, "texturePath"),
            StrOrNull(element, "materialPath"),
            StrOrNull(element, "meshPath"),
            Int(element, "poiyomiVersion"),
            Bool(element, "versionFromName"),
            Bool(element, "presetFallback"),
            Bool(element, "moved"),
            Bool(element, "scaled"),
            StrOrNull(element, "bodyFallback"));
    }

    /// <summary>null for any shape that is not a body block, never a throw.</summary>
    private static BridgeLollipopBody? LollipopBodyOrNull(JsonElement element)
    {
        // The ValueKind check must come first, because JsonElement.TryGetProperty throws on a
        // non-object. For example, "body": null or "body": "x" both give null here.
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty("body", out var body) ||
            body.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // Only the outer shape is guarded here; the inner fields are read with the plain Str and
        // Int helpers, plus the two OrNull helpers for name and shader.
        return new BridgeLollipopBody(
            Str(body, "path"),
            Int(body, "materialIndex"),
            StrOrNull(body, "materialName"),
            StrOrNull(body, "shader"));
    }

    /// <summary>null for any shape that is not a colours block, never a throw.</summary>
    private static BridgeLollipopColors? LollipopColorsOrNull(JsonElement element)
    {
        // These are the same three guards as for the body block: the element must be an object,
        // with a colors property that is itself an object.
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty("colors", out var colors) ||
            colors.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // The four colour strings are read in base, highlight, shadow, tip order, the same names
        // the setup request writes.
        return new BridgeLollipopColors(
            Str(colors, "base"),
            Str(colors, "highlight"),
            Str(colors, "shadow"),
            Str(colors, "tip"));
    }

    /// <summary>
    /// Removes the standard shipped sockets from the avatar's prefab
    /// contents, and the SFX toggle with them when none survive. names is
    /// the picked standard-socket names — empty to let the bridge find the
    /// references; keepEdited spares files already carrying TELNELIN's
    /// hand-written changes.
    /// </summary>
    public async Task<BridgeRemoveStandardSocketsResult> RemoveStandardSocketsAsync(
        string avatarRootName,
        IReadOnlyList<string> names,
        bool keepEdited = false,
        CancellationToken cancellationToken = default)
    {
        // Only the avatar name must be non-empty. The names list must be non-null but may be
        // empty.
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(names);
        var parameters = Params(("avatarRoot", avatarRootName));
        // An empty list leaves the names key off entirely, which is how the bridge is told to find
        // the references itself.
        if (names.Count > 0)
        {
            parameters["names"] = names;
        }

        // keepEdited goes on the wire only when true.
        if (keepEdited)
        {
            parameters["keepEdited"] = true;
        }

        var element = await SendAsync(
            "removeStandardSockets",
            _options.SceneCommandTimeout,
            parameters,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // ObjectRows drops non-object entries, so a missing or non-array removed field gives an
        // empty list rather than an error.
        var removed = new List<BridgeStandardSocketRemoved>();
        foreach (var row in ObjectRows(element, "removed"))
        {
            removed.Add(new BridgeStandardSocketRemoved(Str(row, "name"), Str(row, "path")));
        }

        // Kept rows pair each socket name with the bridge's reason for sparing it.
        var kept = new List<BridgeStandardSocketKept>();
        foreach (var row in ObjectRows(element, "kept"))
        {
            kept.Add(new BridgeStandardSocketKept(Str(row, "name"), Str(row, "reason")));
        }

        // The two flags report whether the SFX toggle and the holder were taken out along with the
        // sockets.
        return new BridgeRemoveStandardSocketsResult(
            removed,
            kept,
            Bool(element, "sfxToggleRemoved"),
            Bool(element, "holderRemoved"));
    }

    /// <summary>
    /// Reads the GoGo Loco customisation state: the placed instance layer and
    /// the two facts the Move row's suggestion and warnings are computed from.
    /// </summary>
    public async Task<BridgeGoGoLocoState> GetGoGoLocoStateAsync(
        string avatarRootName,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);

        // This read is marked idempotent, unlike the writes, so it may be sent again after a
        // dropped connection.
        var element = await SendAsync(
            "goGoLocoState",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The variant word may be absent and is passed to FromWire as null. disabledByTelnelin is
        // read as a count, not a flag.
        return new BridgeGoGoLocoState(
            Core.Domain.GoGoLocoPackage.FromWire(StrOrNull(element, "variant")),
            GoGoLocoInstances(element, "instances"),
            Bool(element, "inDescriptor"),
            StrList(element, "descriptorLayers"),
            Bool(element, "packageInstalled"),
            Int(element, "disabledByTelnelin"));
    }

    /// <summary>
    /// Switches the placed GoGo Loco package. An undefined variant is refused
    /// here; errors the bridge reports surface as exceptions from the pipe.
    /// </summary>
    public async Task<BridgeGoGoLocoSetResult> SetGoGoLocoAsync(
        string avatarRootName,
        Core.Domain.GoGoLocoVariant variant,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // Enum.IsDefined catches casts outside the declared members, for example
        // (GoGoLocoVariant)99, and throws before any wire value is built.
        if (!Enum.IsDefined(variant))
        {
            throw new ArgumentOutOfRangeException(
                nameof(variant), variant, "not a GoGo Loco variant");
        }

        // The enum goes through GoGoLocoPackage.ToWire, the same mapping whose FromWire reads the
        // answers.
        var element = await SendAsync(
            "setGoGoLoco",
            _options.SceneCommandTimeout,
            Params(
                ("avatarRoot", avatarRootName),
                ("variant", Core.Domain.GoGoLocoPackage.ToWire(variant))),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Set and restore share one parser, since both send the setGoGoLoco command and get the
        // same answer shape.
        return ParseGoGoLocoSetResult(element);
    }

    /// <summary>
    /// Puts the shipped package back: the bridge undoes whatever its own
    /// setGoGoLoco edit did, instead of pointing reference and provenance at
    /// the standard copy from outside.
    /// </summary>
    public async Task<BridgeGoGoLocoSetResult> RestoreShippedGoGoLocoAsync(
        string avatarRootName,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);

        // This is the same command as SetGoGoLocoAsync, but with the literal word "shipped" in
        // place of a ToWire value, so restore does not go through the variant enum.
        var element = await SendAsync(
            "setGoGoLoco",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("variant", "shipped")),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        return ParseGoGoLocoSetResult(element);
    }

    /// <summary>
    /// The removed, disabled and restored lists share the instance row shape; stale is a plain
    /// string list.
    /// </summary>
    private static BridgeGoGoLocoSetResult ParseGoGoLocoSetResult(JsonElement result)
    {
        return new BridgeGoGoLocoSetResult(
            Core.Domain.GoGoLocoPackage.FromWire(StrOrNull(result, "variant")),
            Bool(result, "unchanged"),
            StrOrNull(result, "landedPath"),
            GoGoLocoInstances(result, "removed"),
            GoGoLocoInstances(result, "disabled"),
            GoGoLocoInstances(result, "restored"),
            StrList(result, "stale"));
    }

    /// <summary>The shared shape of instance/removed/disabled/restored rows.</summary>
    private static List<BridgeGoGoLocoInstance> GoGoLocoInstances(JsonElement element, string name)
    {
        // ToList runs the ObjectRows iterator once, right away, so the returned list does not
        // re-read the JSON.
        return ObjectRows(element, name)
            .Select(row => new BridgeGoGoLocoInstance(
                Str(row, "path"),
                Str(row, "name"),
                Core.Domain.GoGoLocoPackage.FromWire(StrOrNull(row, "variant")),
                Str(row, "flavor"),
                Bool(row, "fromPrefabContents"),
                Bool(row, "telnelinLanded")))
            .ToList();
    }

    /// <summary>
    /// Object rows of an array field, skipping anything that is not one: a
    /// malformed array reads as empty rather than throw.
    /// </summary>
    private static IEnumerable<JsonElement> ObjectRows(JsonElement element, string name)
    {
        // This is an iterator, so these guards run only when the caller starts enumerating. The
        // object check comes first because TryGetProperty throws on a non-object.
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(name, out var array))
        {
            yield break;
        }

        // A field of another kind, such as "removed": {}, reads as no rows.
        if (array.ValueKind != JsonValueKind.Array)
        {
            yield break;
        }

        foreach (var row in array.EnumerateArray())
        {
            // For an array such as [ {...}, 3, null ], only the first entry is yielded.
            if (row.ValueKind == JsonValueKind.Object)
            {
                yield return row;
            }
        }
    }

    /// <summary>
    /// The followed stations' conformed local transforms, from the result's
    /// followed array. Rows without a path or without a whole transform are
    /// skipped, so the caller sees only realised conformations.
    /// </summary>
    private static List<BridgeFollowedTransform> FollowedRows(JsonElement result)
    {
        // An empty list, never null, is returned when the followed array is missing or is not an
        // array.
        var rows = new List<BridgeFollowedTransform>();
        if (result.ValueKind != JsonValueKind.Object ||
            !result.TryGetProperty("followed", out var array) ||
            array.ValueKind != JsonValueKind.Array)
        {
            return rows;
        }

        foreach (var row in array.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            // A path that is absent, null or "" drops the row, so every returned transform has a
            // usable path.
            var path = StrOrNull(row, "path");
            if (path is not { Length: > 0 })
            {
                continue;
            }

            // All three vectors must be present; if only scale is missing, the whole row is
            // dropped rather than returned with a gap.
            var position = Vector3OrNull(row, "position");
            var rotation = Vector3OrNull(row, "rotation");
            var scale = Vector3OrNull(row, "scale");
            if (position is null || rotation is null || scale is null)
            {
                continue;
            }

            rows.Add(new BridgeFollowedTransform(path, position, rotation, scale));
        }

        return rows;
    }

    /// <summary>
    /// Builds the attachment answer from one bridge result element; the wire
    /// strings translate to the canonical
    /// <see cref="BridgeAttachmentReasons"/> words here, once.
    /// </summary>
    private static BridgeAttachmentInfo ParseAttachment(JsonElement result)
    {
        // Reasons are translated one by one in wire order, so the list keeps the bridge's
        // ordering.
        var reasons = new List<BridgeAttachmentReason>();
        foreach (var wire in StrList(result, "reasons"))
        {
            reasons.Add(BridgeAttachmentReasons.ReasonFromWire(wire));
        }

        // The path is read once and reused as the fallback when editablePath is absent.
        var path = Str(result, "path");
        // Locks fall back to BridgeAttachmentLocks.None rather than null. The ledgered flag is
        // true only for a JSON true, so the string "true" or the number 1 reads as false.
        return new BridgeAttachmentInfo(
            path,
            BridgeAttachmentReasons.MechanismFromWire(StrOrNull(result, "mechanism")),
            StrOrNull(result, "mechanismPath"),
            StrOrNull(result, "editablePath") ?? path,
            LocksOrNull(result) ?? BridgeAttachmentLocks.None,
            reasons,
            StrOrNull(result, "target"),
            StrOrNull(result, "targetName"),
            StrOrNull(result, "targetHumanBone"),
            GuidOrNull(result, "targetAnchorId"),
            result.TryGetProperty("ledgered", out var ledgered) &&
                ledgered.ValueKind == JsonValueKind.True);
    }

    /// <summary>
    /// Sends one block per transform spec and returns the bridge's counts, container and stale
    /// paths, plus the followed stations' conformed transforms read by FollowedRows.
    /// </summary>
    public async Task<BridgeSyncTransformsResult> SyncTransformsAsync(
        string avatarRootName,
        IReadOnlyList<BridgeTransformSpec> transforms,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(transforms);

        // Only the channels a spec says go are on the wire: an absent field is
        // carried.
        var wire = new List<Dictionary<string, object>>(transforms.Count);
        // Each spec becomes one block keyed by its path. Blocks are built in input order and all
        // of them are built before anything is sent.
        foreach (var spec in transforms)
        {
            var block = new Dictionary<string, object>
            {
                ["path"] = spec.Path
            };
            // For example, a spec with only Rotation set is sent as {path, rotation}; position and
            // scale stay off the block.
            if (spec.Position is { } position)
            {
                block["position"] = Components(position);
            }

            if (spec.Rotation is { } rotation)
            {
                block["rotation"] = Components(rotation);
            }

            if (spec.Scale is { } scale)
            {
                block["scale"] = Components(scale);
            }

            wire.Add(block);
        }

        // The transforms list goes under one key, next to the avatar root, in a single scene
        // command.
        var element = await SendAsync(
            "syncTransforms",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("transforms", wire)),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // applied and restored are counts; FollowedRows keeps only the rows with a full transform.
        return new BridgeSyncTransformsResult(
            Int(element, "applied"),
            Int(element, "restored"),
            Str(element, "container"),
            StrList(element, "stalePaths"),
            FollowedRows(element));
    }

    /// <summary>
    /// Socket rows of an array field; a row that is not an object stays out
    /// of the list.
    /// </summary>
    private static List<BridgeSocketInfo> SocketRows(JsonElement element, string name)
    {
        // The list is returned empty, not null, when the field is missing or is not an array.
        var rows = new List<BridgeSocketInfo>();
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(name, out var array) ||
            array.ValueKind != JsonValueKind.Array)
        {
            return rows;
        }

        foreach (var row in array.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            // When the passthrough block is missing or is not an object, all four counts default
            // to zero.
            var passthrough = new BridgeSocketPassthrough(0, 0, 0, 0);
            if (row.TryGetProperty("passthrough", out var block) &&
                block.ValueKind == JsonValueKind.Object)
            {
                passthrough = new BridgeSocketPassthrough(
                    Int(block, "depthActions"),
                    Int(block, "activeActions"),
                    Int(block, "tags"),
                    Int(block, "guidedPathStops"));
            }

            // The local and world vectors use Vector3, while the two offsets use Vector3OrNull and
            // may be null. mode and resolvedMode can come back null or Unknown through
            // SocketModeOrNull.
            rows.Add(new BridgeSocketInfo(
                Str(row, "path"),
                Str(row, "name"),
                StrOrNull(row, "bonePath"),
                Bool(row, "owned"),
                GuidOrNull(row, "id"),
                Vector3(row, "position"),
                Vector3(row, "rotation"),
                Vector3(row, "scale"),
                Vector3(row, "worldPosition"),
                Vector3(row, "worldRotation"),
                Vector3(row, "worldScale"),
                Bool(row, "deformation"),
                SocketModeOrNull(StrOrNull(row, "mode")),
                SocketModeOrNull(StrOrNull(row, "resolvedMode")),
                Bool(row, "legacyCompatible"),
                Bool(row, "menuToggle"),
                Bool(row, "includeInAuto"),
                StrOrNull(row, "iconPath"),
                Bool(row, "radiusOffset"),
                passthrough,
                Vector3OrNull(row, "offsetPosition"),
                Vector3OrNull(row, "offsetRotation"),
                AuthoredOrNull(row),
                ShippedOrNull(row)));
        }

        return rows;
    }

    /// <summary>
    /// The avatar's shipped socket, the revert target — the same shape as the
    /// custom one, without the ownership flag or the offset.
    /// </summary>
    private static BridgeSocketShipped? ShippedOrNull(JsonElement row)
    {
        // There is no object check on row itself, because SocketRows passes only object rows, on
        // which TryGetProperty is safe to call.
        if (!row.TryGetProperty("shipped", out var shipped) ||
            shipped.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // The shipped shape has no ownership flag or offset, but it does carry menuName, read with
        // Str.
        return new BridgeSocketShipped(
            Bool(shipped, "deformation"),
            SocketModeOrNull(StrOrNull(shipped, "mode")),
            Bool(shipped, "legacyCompatible"),
            Bool(shipped, "menuToggle"),
            Str(shipped, "menuName"),
            Bool(shipped, "includeInAuto"),
            StrOrNull(shipped, "iconPath"));
    }

    /// <summary>null for a missing mode; Unknown for a mode word this build does not know.</summary>
    private static BridgeSocketMode? SocketModeOrNull(string? wire) => wire switch
    {
        null => null,
        "auto" => BridgeSocketMode.Auto,
        "hole" => BridgeSocketMode.Hole,
        "ring" => BridgeSocketMode.Ring,
        "ringOneWay" => BridgeSocketMode.RingOneWay,
        _ => BridgeSocketMode.Unknown
    };

    /// <summary>Unknown is not a state a socket is ever created in, so it throws.</summary>
    private static string SocketModeWire(BridgeSocketMode mode) => mode switch
    {
        BridgeSocketMode.Auto => "auto",
        BridgeSocketMode.Hole => "hole",
        BridgeSocketMode.Ring => "ring",
        BridgeSocketMode.RingOneWay => "ringOneWay",
        _ => throw new ArgumentException(
            "a socket spec cannot carry an unknown mode", nameof(mode))
    };

    /// <summary>
    /// Sends one override entry per socket spec and returns the bridge's counts, container, stale
    /// paths and the missing-icon rows.
    /// </summary>
    public async Task<BridgeSyncSocketOverridesResult> SyncSocketOverridesAsync(
        string avatarRootName,
        IReadOnlyList<BridgeSocketOverrideSpec> socketOverrides,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(socketOverrides);

        // Every channel a spec does not say goes is left out of the entry, so
        // the bridge carries it: only the channels a row owns are written.
        var wire = new List<Dictionary<string, object>>(socketOverrides.Count);
        // The whole list is built before SendAsync, so a spec that throws while being converted
        // stops the call before anything is sent.
        foreach (var spec in socketOverrides)
        {
            var entry = new Dictionary<string, object>
            {
                ["path"] = spec.Path
            };
            // Every optional channel follows the same rule: only a null value leaves its key out,
            // while a set false or an empty value is still written.
            if (spec.Removed is { } removed)
            {
                entry["removed"] = removed;
            }

            if (spec.Deformation is { } deformation)
            {
                entry["deformation"] = deformation;
            }

            // SocketModeWire throws ArgumentException for Unknown or any undeclared value, so a
            // spec can never put an unknown mode on the wire.
            if (spec.Mode is { } mode)
            {
                entry["mode"] = SocketModeWire(mode);
            }

            if (spec.LegacyCompatible is { } legacy)
            {
                entry["legacyCompatible"] = legacy;
            }

            if (spec.MenuToggle is { } menu)
            {
                entry["menuToggle"] = menu;
            }

            // The menu name is copied as given; no check on its content is made here.
            if (spec.MenuName is { } name)
            {
                entry["menuName"] = name;
            }

            if (spec.IncludeInAuto is { } auto)
            {
                entry["includeInAuto"] = auto;
            }

            if (spec.IconPath is { } icon)
            {
                entry["iconPath"] = icon;
            }

            wire.Add(entry);
        }

        // The overrides are sent in one scene command, under the overrides key.
        var element = await SendAsync(
            "syncSocketOverrides",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("overrides", wire)),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // The result carries four counts: applied, restored, removed and readded.
        return new BridgeSyncSocketOverridesResult(
            Int(element, "applied"),
            Int(element, "restored"),
            Int(element, "removed"),
            Int(element, "readded"),
            Str(element, "container"),
            StrList(element, "stalePaths"),
            MissingIconRows(element));
    }

    /// <summary>
    /// Plug rows of an array field; a row that is not an object is skipped.
    /// </summary>
    private static List<BridgePlugInfo> PlugRows(JsonElement element, string name)
    {
        // The list is returned empty, not null, when the field is missing or is not an array.
        var rows = new List<BridgePlugInfo>();
        if (element.ValueKind != JsonValueKind.Object ||
            !element.TryGetProperty(name, out var array) ||
            array.ValueKind != JsonValueKind.Array)
        {
            return rows;
        }

        foreach (var row in array.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            // Length and radius are read as doubles, alongside their auto flags. The resolved
            // geometry always has a value, while the authored and shipped blocks may be null.
            rows.Add(new BridgePlugInfo(
                Str(row, "path"),
                Str(row, "name"),
                StrOrNull(row, "bonePath"),
                StrOrNull(row, "itemRoot"),
                Vector3(row, "position"),
                Vector3(row, "rotation"),
                Vector3(row, "scale"),
                Vector3(row, "worldPosition"),
                Vector3(row, "worldRotation"),
                Vector3(row, "worldScale"),
                Bool(row, "deformation"),
                Bool(row, "autorig"),
                Bool(row, "overrun"),
                Bool(row, "autoLength"),
                Double(row, "length"),
                Bool(row, "autoRadius"),
                Double(row, "radius"),
                Bool(row, "unitsInMeters"),
                Bool(row, "hipAvoidance"),
                Bool(row, "closestBoneIsHips"),
                Bool(row, "autoRenderer"),
                Int(row, "version"),
                PlugResolved(row),
                AuthoredOrNull(row),
                PlugShippedOrNull(row),
                StrOrNull(row, "configuratorPath"),
                StrOrNull(row, "owner")));
        }

        return rows;
    }

    /// <summary>
    /// Without a resolved block the answer is a not-ok neutral tube with no
    /// error; the geometry is taken only from a resolved block.
    /// </summary>
    private static BridgePlugResolved PlugResolved(JsonElement row)
    {
        // With no resolved block, the defaults are: not ok, zero length and radius, base at the
        // origin, forward (0, 0, 1), no renderer paths and a null error.
        if (!row.TryGetProperty("resolved", out var block) ||
            block.ValueKind != JsonValueKind.Object)
        {
            return new BridgePlugResolved(
                false, 0, 0, new BridgeVector3(0, 0, 0), new BridgeVector3(0, 0, 1),
                Array.Empty<string>(), null);
        }

        // Geometry and the renderer paths are taken only from a resolved block that is a JSON
        // object.
        return new BridgePlugResolved(
            Bool(block, "ok"),
            Double(block, "lengthMeters"),
            Double(block, "radiusMeters"),
            Vector3(block, "basePosition"),
            Vector3(block, "forward"),
            StrList(block, "rendererPaths"),
            StrOrNull(block, "error"));
    }

    /// <summary>The avatar's shipped configuration, the revert target.</summary>
    private static BridgePlugShipped? PlugShippedOrNull(JsonElement row)
    {
        // As with ShippedOrNull, PlugRows passes only object rows, so row is not kind-checked
        // here.
        if (!row.TryGetProperty("shipped", out var shipped) ||
            shipped.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        // The shipped revert target keeps only the eight tunable settings: no paths, world
        // vectors, version or owner.
        return new BridgePlugShipped(
            Bool(shipped, "deformation"),
            Bool(shipped, "autorig"),
            Bool(shipped, "overrun"),
            Bool(shipped, "autoLength"),
            Double(shipped, "length"),
            Bool(shipped, "autoRadius"),
            Double(shipped, "radius"),
            Bool(shipped, "hipAvoidance"));
    }
}
