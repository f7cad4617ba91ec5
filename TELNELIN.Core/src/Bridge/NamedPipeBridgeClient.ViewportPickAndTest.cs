/*
 * Converts viewport modal-transform, pick, select, turntable and avatar-test calls into named
 * bridge commands. Each public method builds a parameter dictionary, sends it through SendAsync
 * under either the fast or the scene command timeout, and reads the JSON reply into a bridge
 * record. Outgoing enum values become lowercase wire strings through small switch helpers, and
 * these helpers throw on any value they do not list. Incoming strings go through reverse switches
 * that fall back to null or a None member instead of throwing. The file also builds the viewport
 * settings and lighting parameter objects, and provides a guard that calls HelloAsync only while
 * _negotiated is false.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.Core.Bridge;

public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>
    /// Returns null when the element is not an object, when the named property is missing, or when
    /// that property is not itself an object. Otherwise the nested x and y values are read through
    /// Double into a BridgeFramePoint.
    /// </summary>
    private static BridgeFramePoint? FramePointOrNull(JsonElement element, string name)
    {
        if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(name, out var point)
            || point.ValueKind != JsonValueKind.Object)
            return null;
        return new BridgeFramePoint(Double(point, "x"), Double(point, "y"));
    }

    /// <summary>
    /// Decodes the optional "locked" object. Position and rotation are plain booleans. The scale
    /// lock is chosen in priority order: {scale:true, uniformScale:true} gives Locked,
    /// {uniformScale:true} alone gives Uniform, and neither flag gives None.
    /// </summary>
    private static BridgeAttachmentLocks? LocksOrNull(JsonElement element)
    {
        if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty("locked", out var locked)
            || locked.ValueKind != JsonValueKind.Object)
            return null;
        var scale = Bool(locked, "scale") ? BridgeScaleLock.Locked
            : Bool(locked, "uniformScale") ? BridgeScaleLock.Uniform
            : BridgeScaleLock.None;
        return new BridgeAttachmentLocks(Bool(locked, "position"), Bool(locked, "rotation"), scale);
    }

    // ---------------------------------------------------------------
    // Viewport modal transforms
    // ---------------------------------------------------------------

    public async Task<BridgeViewportModalState> StartViewportModalAsync(
        BridgeModalKind kind, double x, double y,
        CancellationToken cancellationToken = default)
    {
        // The three modal commands pass the same positional arguments to SendAsync and the same
        // fast timeout, and each reply is decoded by ModalState. As a result, start, constrain and
        // set-value all return the full modal state, not a delta.
        var json = await SendAsync("viewportModal", _options.FastCommandTimeout, Params(
            ("kind", ModalKindWireName(kind)), ("x", x), ("y", y)),
            false, null, null, false, true, cancellationToken).ConfigureAwait(false);
        return ModalState(json);
    }

    public async Task<BridgeViewportModalState> ConstrainViewportModalAsync(
        BridgeModalAxis? axis, bool plane, BridgeGizmoSpace? space,
        CancellationToken cancellationToken = default)
    {
        // The "plane" key is always sent. The "axis" and "space" keys are added only when a value
        // is given, so passing null leaves the key out instead of sending a null.
        var parameters = Params(("plane", plane));
        if (axis is { } ax) parameters["axis"] = ModalAxisWireName(ax);
        if (space is { } sp) parameters["space"] = GizmoSpaceWireName(sp);
        var json = await SendAsync("viewportModalConstrain", _options.FastCommandTimeout, parameters,
            false, null, null, false, true, cancellationToken).ConfigureAwait(false);
        return ModalState(json);
    }

    public async Task<BridgeViewportModalState> SetViewportModalValueAsync(
        double? amount, CancellationToken cancellationToken = default)
    {
        // NaN and both infinities are rejected before anything is sent. A null amount passes the
        // check and reaches Params unchanged, which differs from the constrain call, where null
        // values are left out entirely.
        if (amount is { } value && !double.IsFinite(value))
            throw new ArgumentException("The typed amount must be a finite number or null.", nameof(amount));
        var json = await SendAsync("viewportModalValue", _options.FastCommandTimeout,
            Params(("amount", amount)), false, null, null, false, true, cancellationToken).ConfigureAwait(false);
        return ModalState(json);
    }

    /// <summary>
    /// Unrecognised or missing "kind", "axis" and "space" strings decode to null rather than
    /// throwing, so a partial reply still yields a state record. The "amount" and "reason" fields
    /// stay nullable, while "live", "plane" and "consumed" go through Bool.
    /// </summary>
    private static BridgeViewportModalState ModalState(JsonElement result)
    {
        var live = Bool(result, "live");
        var kind = StrOrNull(result, "kind") switch
        {
            "move" => BridgeModalKind.Move, "rotate" => BridgeModalKind.Rotate,
            "scale" => BridgeModalKind.Scale, _ => (BridgeModalKind?)null,
        };
        var path = StrOrNull(result, "path");
        var axis = StrOrNull(result, "axis") switch
        {
            "x" => BridgeModalAxis.X, "y" => BridgeModalAxis.Y,
            "z" => BridgeModalAxis.Z, _ => (BridgeModalAxis?)null,
        };
        var plane = Bool(result, "plane");
        var space = StrOrNull(result, "space") switch
        {
            "local" => BridgeGizmoSpace.Local, "world" => BridgeGizmoSpace.World,
            _ => (BridgeGizmoSpace?)null,
        };
        return new BridgeViewportModalState(
            live, kind, path, axis, plane, space, DoubleOrNull(result, "amount"),
            Bool(result, "consumed"), StrOrNull(result, "reason"));
    }

    /// <summary>
    /// Encoding helpers like this one throw ArgumentOutOfRangeException for any enum value they do
    /// not list, for example an integer cast to the enum. The bad value is reported before any
    /// command is sent.
    /// </summary>
    private static string ModalKindWireName(BridgeModalKind kind) => kind switch
    {
        BridgeModalKind.Move => "move", BridgeModalKind.Rotate => "rotate",
        BridgeModalKind.Scale => "scale",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
    };
    private static string ModalAxisWireName(BridgeModalAxis axis) => axis switch
    {
        BridgeModalAxis.X => "x", BridgeModalAxis.Y => "y",
        BridgeModalAxis.Z => "z",
        _ => throw new ArgumentOutOfRangeException(nameof(axis), axis, null),
    };
    private static string GizmoModeWireName(BridgeGizmoMode mode) => mode switch
    {
        BridgeGizmoMode.None => "none", BridgeGizmoMode.Move => "move",
        BridgeGizmoMode.Rotate => "rotate", BridgeGizmoMode.Scale => "scale",
        BridgeGizmoMode.All => "all", BridgeGizmoMode.Surface => "surface",
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null),
    };
    /// <summary>
    /// Only three up directions have a wire form: "+y", "+z" and "-y". Any other value throws.
    /// </summary>
    private static string SurfaceUpWireName(BridgeSurfaceUp up) => up switch
    {
        BridgeSurfaceUp.PlusY => "+y", BridgeSurfaceUp.PlusZ => "+z",
        BridgeSurfaceUp.MinusY => "-y",
        _ => throw new ArgumentOutOfRangeException(nameof(up), up, null),
    };
    private static string GizmoSpaceWireName(BridgeGizmoSpace space) => space switch
    {
        BridgeGizmoSpace.Local => "local", BridgeGizmoSpace.World => "world",
        _ => throw new ArgumentOutOfRangeException(nameof(space), space, null),
    };
    /// <summary>
    /// This is the reverse of GizmoModeWireName, but it is lenient. The string "none", null, and
    /// any unknown string all map to None, and nothing throws.
    /// </summary>
    private static BridgeGizmoMode GizmoMode(string? wire) => wire switch
    {
        "move" => BridgeGizmoMode.Move, "rotate" => BridgeGizmoMode.Rotate,
        "scale" => BridgeGizmoMode.Scale, "all" => BridgeGizmoMode.All,
        "surface" => BridgeGizmoMode.Surface, _ => BridgeGizmoMode.None,
    };

    // ---------------------------------------------------------------
    // Viewport selection
    // ---------------------------------------------------------------

    public async Task<BridgeViewportPick> PickViewportAsync(double x, double y, string? exclude = null, int? depth = null, CancellationToken cancellationToken = default)
    {
        // The "exclude" key is left out when the string is null or empty, and "depth" is left out
        // when null. The bridge then uses its own defaults for those options.
        var parameters = Params(("x", x), ("y", y));
        if (!string.IsNullOrEmpty(exclude)) parameters["exclude"] = exclude;
        if (depth is { } viewportDepth) parameters["depth"] = viewportDepth;
        var json = await SendAsync("viewportPick", _options.FastCommandTimeout,
            parameters, isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        // A miss returns a fixed placeholder. It has triangle -1, an empty bone-weight list and
        // zero depth counts, the same values the hit path uses when those fields are absent from
        // the reply.
        if (!Bool(json, "hit"))
            return new BridgeViewportPick(
                false, null, null, null, -1, null, Array.Empty<BridgeBoneWeight>(),
                null, null, null, null, null, 0, 0);

        // Bone-weight entries are skipped when they are not objects or lack a "path" string.
        // Because of this, the list can be shorter than the array sent by the bridge.
        var weights = new List<BridgeBoneWeight>();
        if (json.TryGetProperty("boneWeights", out var ws) && ws.ValueKind == JsonValueKind.Array)
            foreach (var w in ws.EnumerateArray())
                if (w.ValueKind == JsonValueKind.Object
                    && StrOrNull(w, "path") is { } wp)
                    weights.Add(new BridgeBoneWeight(wp, Double(w, "weight")));
        // Slots stay null, not empty, when the "slots" array is absent, while weights is always a
        // list. Non-number entries are dropped, and a number that is not a valid Int32 makes
        // GetInt32 throw.
        List<int>? slots = null;
        if (json.TryGetProperty("slots", out var ss) && ss.ValueKind == JsonValueKind.Array)
            slots = [.. ss.EnumerateArray().Where(e => e.ValueKind == JsonValueKind.Number).Select(e => e.GetInt32())];

        // When a hit omits "triangle", it is reported as -1. When it omits "depth" or
        // "depthCount", those are reported as 0.
        return new BridgeViewportPick(
            true,
            StrOrNull(json, "path"),
            Vector3OrNull(json, "point"),
            Vector3OrNull(json, "normal"),
            IntOrNull(json, "triangle") ?? -1,
            StrOrNull(json, "bone"),
            weights,
            IntOrNull(json, "slot"),
            slots,
            StrOrNull(json, "materialPath"),
            StrOrNull(json, "item"),
            DoubleOrNull(json, "distance"),
            IntOrNull(json, "depth") ?? 0,
            IntOrNull(json, "depthCount") ?? 0);
    }

    public async Task<bool> SelectInViewportAsync(string path, BridgeViewportMarkerSet? markers, int? slot = null, CancellationToken cancellationToken = default)
    {
        // The "markers" and "slot" keys are added only when given. The method returns the reply's
        // "found" flag, so a path the bridge could not resolve gives false rather than an
        // exception from this code.
        var parameters = Params(("path", path));
        if (markers is { } set) parameters["markers"] = MarkersWireName(set);
        if (slot is { } faceRegion) parameters["slot"] = faceRegion;
        var json = await SendAsync("viewportSelect", _options.FastCommandTimeout,
            parameters, isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return Bool(json, "found");
    }

    private static string PointerKindWireName(BridgePointerKind kind) => kind switch
    {
        BridgePointerKind.Down => "down", BridgePointerKind.Move => "move",
        BridgePointerKind.Up => "up", BridgePointerKind.Hover => "hover",
        BridgePointerKind.Cancel => "cancel",
        _ => throw new ArgumentOutOfRangeException(nameof(kind), kind, null),
    };

    /// <summary>
    /// Modifier names are always added in the fixed order shift, ctrl, alt, whatever order the
    /// flags were combined in. No flags gives an empty list.
    /// </summary>
    private static List<string> ModifierWireNames(BridgePointerModifiers modifiers)
    {
        var names = new List<string>(3);
        if (modifiers.HasFlag(BridgePointerModifiers.Shift)) names.Add("shift");
        if (modifiers.HasFlag(BridgePointerModifiers.Ctrl)) names.Add("ctrl");
        if (modifiers.HasFlag(BridgePointerModifiers.Alt)) names.Add("alt");
        return names;
    }

    /// <summary>
    /// The rig level gives the base name, and ",itemBones" is appended when item bones are
    /// requested. For example, Rig = Primary with ItemBones = true encodes as "primary,itemBones".
    /// A Rig value that is not listed throws.
    /// </summary>
    private static string MarkersWireName(BridgeViewportMarkerSet markers)
    {
        var rig = markers.Rig switch
        {
            BridgeViewportMarkers.None => "none",
            BridgeViewportMarkers.Primary => "primary",
            BridgeViewportMarkers.All => "all",
            _ => throw new ArgumentOutOfRangeException(nameof(markers), markers.Rig, null),
        };
        return markers.ItemBones ? rig + ",itemBones" : rig;
    }

    /// <summary>
    /// The wire string "object" maps to Mesh, not to a member named after "object". Null and any
    /// unrecognised string map to None.
    /// </summary>
    private static BridgeViewportHitKind HitKind(string? wire) => wire switch
    {
        "bone" => BridgeViewportHitKind.Bone,
        "anchor" => BridgeViewportHitKind.Anchor,
        "object" => BridgeViewportHitKind.Mesh,
        "handle" => BridgeViewportHitKind.Handle,
        "physbone" => BridgeViewportHitKind.PhysBone,
        "socket" => BridgeViewportHitKind.Socket,
        "plug" => BridgeViewportHitKind.Plug,
        "itemBone" => BridgeViewportHitKind.ItemBone,
        "footprint" => BridgeViewportHitKind.Footprint,
        "part" => BridgeViewportHitKind.Part,
        "boundary" => BridgeViewportHitKind.Boundary,
        _ => BridgeViewportHitKind.None,
    };

    /// <summary>
    /// The owner string is kept only when "ownerKind" is recognised, and the owner kind is reported
    /// only when an owner string is present. As a result, the two are either both set or both null.
    /// For example, ownerKind "plug" with no "owner" gives null for both.
    /// </summary>
    private static BridgeViewportHover ViewportHover(JsonElement hover)
    {
        var ownerKind = StrOrNull(hover, "ownerKind") switch
        {
            "bone" => BridgeViewportOwnerKind.Bone,
            "object" => BridgeViewportOwnerKind.SceneObject,
            "plug" => BridgeViewportOwnerKind.Plug,
            _ => (BridgeViewportOwnerKind?)null,
        };
        var owner = ownerKind is null ? null : StrOrNull(hover, "owner");
        return new BridgeViewportHover(HitKind(StrOrNull(hover, "kind")),
            StrOrNull(hover, "path"), StrOrNull(hover, "bone"), StrOrNull(hover, "handle"),
            owner, owner is null ? null : ownerKind, IntOrNull(hover, "slot"), StrOrNull(hover, "item"));
    }

    /// <summary>
    /// The task from SendAsync is returned without being awaited, so the reply body is discarded.
    /// Callers only see completion, failure or cancellation.
    /// </summary>
    public Task SetViewportTurntableAsync(double degreesPerSecond,
        CancellationToken cancellationToken = default)
    {
        return SendAsync("viewportTurntable", _options.FastCommandTimeout,
            Params(("degreesPerSecond", degreesPerSecond)), isIdempotent: true, cancellationToken: cancellationToken);
    }

    // ---------------------------------------------------------------
    // Avatar testing — test.*
    // ---------------------------------------------------------------

    /// <inheritdoc />
    public async Task<BridgeTestStart> StartAvatarTestAsync(BridgeTestStartRequest request,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        // Starting and stopping a test use the scene timeout and are not marked idempotent, unlike
        // the status and menu queries. What the request leaves null is left to the bridge.
        var parameters = Params();
        // An empty avatar root is left out just like a null one. The other request fields are left
        // out only when null, so an empty list is still sent.
        if (request.AvatarRoot is { Length: > 0 } avatar) parameters["avatar"] = avatar;
        if (request.UsedAssetKeys is { } keys) parameters["usedAssetKeys"] = keys;
        if (request.IgnoredAssetPaths is { } ignored) parameters["ignoredAssetPaths"] = ignored;
        if (request.GestureDebounceMode is { } debounce) parameters["gestureDebounce"] = debounce;
        if (request.StageId is { } stageId) parameters["stageId"] = stageId;
        if (request.StageLabel is { } stageLabel) parameters["stageLabel"] = stageLabel;
        // No idempotent flag is passed here, and the command uses the scene timeout instead of the
        // fast timeout.
        var r = await SendAsync("testStart", _options.SceneCommandTimeout,
            parameters, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeTestStart(Bool(r, "entering"), Str(r, "note"));
    }

    /// <inheritdoc />
    public async Task<bool> StopAvatarTestAsync(CancellationToken cancellationToken = default)
    {
        var r = await SendAsync("testStop", _options.SceneCommandTimeout,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        return Bool(r, "stopping");
    }

    /// <inheritdoc />
    public async Task<BridgeTestStatus> GetAvatarTestStatusAsync(
        CancellationToken cancellationToken = default)
    {
        var r = await SendAsync("testStatus", _options.FastCommandTimeout,
            isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        var deriveMessage = (string?)null;
        var deriveReason = (string?)null;
        var deriveCause = (string?)null;
        // The derivation error fields are filled only when the reply has an "error" object. Inside
        // it, "message" is read with Str, while "reason" and "cause" stay nullable. With no such
        // object, all three stay null.
        if (r.ValueKind == JsonValueKind.Object && r.TryGetProperty("error", out var e)
            && e.ValueKind == JsonValueKind.Object)
        {
            deriveMessage = Str(e, "message");
            deriveReason = StrOrNull(e, "reason");
            deriveCause = StrOrNull(e, "cause");
        }
        var state = ParseTestState(Str(r, "state"));
        var avatar = StrOrNull(r, "avatar");
        var playMode = Bool(r, "playMode");
        var furyComponents = Int(r, "furyComponents");
        var derivationError = deriveMessage;
        var residue = StrList(r, "residue");
        var debugFlags = StrOrNull(r, "debug");
        var bootDefaults = ParseBootDefaultsSummary(r);
        var deriveErrorReason = deriveReason;
        var deriveErrorCause = deriveCause;
        var dismissedDialogs = ParseDismissedDialogs(r);
        var ndmfReport = ParseNdmfReportSummary(r);
        // Negative timing values are treated as absent. For example, -1 becomes null, 0 stays 0,
        // and a missing key also gives null.
        var playEnteredMs = IntOrNull(r, "playEnteredMs") is { } pem && pem >= 0 ? pem : (int?)null;
        var playBuildStartedMs = IntOrNull(r, "playBuildStartedMs") is { } pbm && pbm >= 0 ? pbm : (int?)null;
        return new BridgeTestStatus(
            state, avatar, playMode, furyComponents, derivationError, residue,
            debugFlags, bootDefaults, deriveErrorReason, deriveErrorCause,
            dismissedDialogs, ndmfReport, playEnteredMs, playBuildStartedMs);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BridgeTestMenuItem>> GetAvatarTestMenuAsync(
        CancellationToken cancellationToken = default)
    {
        var r = await SendAsync("testMenu", _options.FastCommandTimeout,
            isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return ParseTestMenuItems(r);
    }

    /// <inheritdoc />
    public async Task<BridgeTestControlResult> FireAvatarTestControlAsync(string address,
        double? value = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(address);
        // When value is null, the "value" key is left out rather than sent as null. The bridge
        // then decides what firing the control without a value means.
        var parameters = value is { } v
            ? Params(("address", address), ("value", v))
            : Params(("address", address));
        // Firing a control is not marked idempotent, while closing a radial on the same command is.
        var r = await SendAsync("testControl", _options.FastCommandTimeout, parameters,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeTestControlResult(Str(r, "parameter"), Double(r, "value"));
    }

    /// <inheritdoc />
    public async Task<BridgeTestControlResult> CloseAvatarTestRadialAsync(string address,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(address);
        // This sends the same "testControl" command as FireAvatarTestControlAsync, but with
        // "close": true and no value. Unlike firing, this call is marked idempotent.
        var r = await SendAsync("testControl", _options.FastCommandTimeout,
            Params(("address", address), ("close", true)),
            isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeTestControlResult(Str(r, "parameter"), Double(r, "value"));
    }

    /// <inheritdoc />
    public async Task<BridgeTestControlResult> SetAvatarTestParameterAsync(string parameterName,
        double value, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(parameterName);
        // Both the parameter setter and the gesture setter return the reply's "parameter" and
        // "value" fields, so the caller sees which parameter the bridge changed and its resulting
        // value.
        var r = await SendAsync("testSetParam", _options.FastCommandTimeout,
            Params(("name", parameterName), ("value", value)),
            isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeTestControlResult(Str(r, "parameter"), Double(r, "value"));
    }

    /// <inheritdoc />
    public async Task<BridgeTestControlResult> SetAvatarTestGestureAsync(BridgeGestureHand hand,
        int gesture, CancellationToken cancellationToken = default)
    {
        // Only Left and Right have wire names, and any other hand value throws before sending. The
        // gesture number itself is passed through without a range check.
        var handWire = hand switch
        {
            BridgeGestureHand.Left => "left",
            BridgeGestureHand.Right => "right",
            _ => throw new ArgumentOutOfRangeException(nameof(hand), hand, null),
        };
        var r = await SendAsync("testGesture", _options.FastCommandTimeout,
            Params(("hand", handWire), ("gesture", gesture)),
            isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeTestControlResult(Str(r, "parameter"), Double(r, "value"));
    }


    // ---------------------------------------------------------------
    // params-building helpers for the viewport ops
    // ---------------------------------------------------------------

    private static Dictionary<string, object?> ViewportSettingsParams(BridgeViewportSettings? settings)
    {
        // A null settings object gives an empty dictionary. Width, height, max FPS and background
        // are each added only when that setting has a value.
        var parameters = new Dictionary<string, object?>(5);
        if (settings?.Width is { } w) parameters["width"] = w;
        if (settings?.Height is { } h) parameters["height"] = h;
        if (settings?.MaxFps is { } fps) parameters["maxFps"] = fps;
        if (settings?.Background is { } bg) parameters["background"] = bg;
        return parameters;
    }

    /// <summary>
    /// Map a <see cref="BridgeViewportLighting"/> preset to the <c>lighting</c>
    /// parameter object: the mode plus the optional world, baked, key light,
    /// ambient, world-lights and post-fx blocks.
    /// </summary>
    private static Dictionary<string, object?> ViewportLightingParams(BridgeViewportLighting lighting)
    {
        // The "mode" key is always present. Each optional block is added only when the preset sets
        // it, so an unset block is left out rather than sent as null.
        var parameters = new Dictionary<string, object?>(7) { ["mode"] = lighting.Mode };
        if (lighting.World is { } world) parameters["world"] = world;
        if (lighting.Baked is { } baked) parameters["baked"] = baked;
        // The key light's boolean Shadows is sent as the string "soft" when true and "none" when
        // false.
        if (lighting.KeyLight is { } key)
            parameters["keyLight"] = new Dictionary<string, object?>
            {
                ["yaw"] = key.Yaw, ["pitch"] = key.Pitch, ["color"] = key.Color,
                ["intensity"] = key.Intensity,
                ["shadows"] = key.Shadows ? "soft" : "none",
            };
        if (lighting.Ambient is { } amb)
            parameters["ambient"] = new Dictionary<string, object?>
            {
                ["sky"] = amb.Sky, ["equator"] = amb.Equator, ["ground"] = amb.Ground,
                ["intensity"] = amb.Intensity,
            };
        // The world-lights scale is wrapped in its own object under an "intensity" key, not sent
        // as a bare number.
        if (lighting.WorldLightsIntensity is { } scale)
            parameters["worldLights"] = new Dictionary<string, object?> { ["intensity"] = scale };
        if (lighting.PostFx is { } fx)
            parameters["postFx"] = new Dictionary<string, object?>
            {
                ["enabled"] = fx.Enabled, ["bloomIntensity"] = fx.BloomIntensity,
                ["bloomThreshold"] = fx.BloomThreshold, ["tonemapper"] = fx.Tonemapper,
                ["saturation"] = fx.Saturation,
            };
        return parameters;
    }

    /// <summary>
    /// Returns at once when _negotiated is already true, and otherwise awaits HelloAsync. Any
    /// exception from HelloAsync passes straight to the caller.
    /// </summary>
    private async Task EnsureNegotiatedAsync(CancellationToken cancellationToken)
    {
        if (_negotiated)
            return;
        await HelloAsync(cancellationToken).ConfigureAwait(false);
    }
}
