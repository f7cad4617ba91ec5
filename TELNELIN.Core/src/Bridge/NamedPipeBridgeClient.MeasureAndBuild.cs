/*
 * Turns avatar queries and edits into named-pipe requests to the Unity editor and reads the JSON
 * answers back into typed result records. Each public method checks its arguments and builds a
 * parameter dictionary with Params or UploadParams. It then calls SendAsync, using the fast
 * timeout for queries and the scene-command timeout for scene changes, and passes true as the
 * fourth argument for the first kind and false for the second. Optional values become keys only
 * when they are set, so the editor sees a missing key rather than a null or empty value. Answer
 * parsing falls back to an empty list when an expected array is missing and skips array entries
 * that are not objects. BuildAvatarAsync chains StartBuildAsync and WaitForBuildTerminalAsync.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// IUnityBridgeClient implementation over the named pipe the in-Unity editor script creates.
/// </summary>
public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>generatedCopy.syncPlugOverrides: one row per plug edit carrying only the fields
    /// that are set, sent with the scene-command timeout. Lengths and radii must be finite and
    /// above zero.</summary>
    public async Task<BridgeSyncPlugOverridesResult> SyncPlugOverridesAsync(
        string avatarRootName,
        IReadOnlyList<BridgePlugOverrideSpec> plugOverrides,
        CancellationToken cancellationToken = default)
    {
        // Both checks run before any row is built, so a bad call fails without touching the pipe.
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(plugOverrides);

        // Rows map one-to-one onto the specs, so the list is sized to their count up front.
        var rows = new List<Dictionary<string, object?>>(plugOverrides.Count);
        foreach (var spec in plugOverrides)
        {
            // Each row always carries the path, and every other key is added only when the spec
            // sets it. A spec that sets only Removed = true becomes {"path": ..., "removed":
            // true}, which lets the editor tell a field that was left alone from one set to false
            // or zero.
            var row = new Dictionary<string, object?> { ["path"] = spec.Path };
            if (spec.Removed is { } removed) row["removed"] = removed;
            if (spec.Deformation is { } deformation) row["deformation"] = deformation;
            if (spec.Autorig is { } autorig) row["autorig"] = autorig;
            if (spec.Overrun is { } overrun) row["overrun"] = overrun;
            if (spec.AutoLength is { } autoLength) row["autoLength"] = autoLength;
            // Length goes through PositiveSize, which throws for 0, negative, NaN or infinite
            // values. Because it throws inside the loop, one bad row means nothing at all is sent.
            // The exception names plugOverrides as the faulty argument and puts the row's path in
            // the message.
            if (spec.Length is { } length) row["length"] = PositiveSize(length, nameof(plugOverrides), "length", spec.Path);
            if (spec.AutoRadius is { } autoRadius) row["autoRadius"] = autoRadius;
            if (spec.Radius is { } radius) row["radius"] = PositiveSize(radius, nameof(plugOverrides), "radius", spec.Path);
            if (spec.HipAvoidance is { } hipAvoidance) row["hipAvoidance"] = hipAvoidance;
            rows.Add(row);
        }

        // One request carries the avatar root and every row. The reply is read into counts of
        // applied, restored, removed and re-added rows, plus the container name and the list of
        // stale paths.
        var result = await SendAsync("syncPlugOverrides", _options.SceneCommandTimeout, Params(("avatarRoot", avatarRootName), ("overrides", rows)), false, null, null, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeSyncPlugOverridesResult(
            Int(result, "applied"), Int(result, "restored"), Int(result, "removed"), Int(result, "readded"), Str(result, "container"),
            StrList(result, "stalePaths"));
    }

    /// <summary>
    /// Returns the value unchanged when it passes, so the caller can validate and store in a single
    /// expression.
    /// </summary>
    private static double PositiveSize(double value, string parameterName, string field, string path)
    {
        // Finite AND above zero: a garbage value throws here, before it ever reaches the pipe.
        if (!double.IsFinite(value) || value <= 0)
        {
            // The value is formatted with the invariant culture, so 0.5 reads as "0.5" on every
            // machine locale, and NaN or infinity show under their invariant names.
            throw new ArgumentException($"the plug edit for '{path}' carries a {field} of {value.ToString(CultureInfo.InvariantCulture)}; it must be finite and above zero", parameterName);
        }
        return value;
    }

    /// <summary>The `missingIcons` array off an answer: rows with an id, path and iconPath;
    /// rows that are not objects are skipped.</summary>
    private static List<BridgeMissingIcon> MissingIconRows(JsonElement result)
    {
        // An answer that is not an object, or has no missingIcons array, gives an empty list
        // rather than an error.
        var rows = new List<BridgeMissingIcon>();
        if (result.ValueKind != JsonValueKind.Object
            || !result.TryGetProperty("missingIcons", out var array) || array.ValueKind != JsonValueKind.Array)
            return rows;
        foreach (var row in array.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object) continue;
            // id and path may come back null, while iconPath is read with Str like the other
            // required fields.
            rows.Add(new BridgeMissingIcon(GuidOrNull(row, "id"), StrOrNull(row, "path"), Str(row, "iconPath")));
        }
        return rows;
    }

    /// <summary>generatedCopy.listAvatarParts: passive query with the fast timeout.</summary>
    public async Task<IReadOnlyList<BridgeAvatarPart>> ListAvatarPartsAsync(string avatarRootName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // A read-only query, so it uses the fast timeout and the true flag.
        var result = await SendAsync("listAvatarParts", _options.FastCommandTimeout, Params(("avatarRoot", avatarRootName)), true, null, null, cancellationToken: cancellationToken).ConfigureAwait(false);
        var parts = new List<BridgeAvatarPart>();
        // If the answer has no parts array the method returns an empty list, so callers cannot
        // tell "no parts" from "no array".
        if (result.ValueKind == JsonValueKind.Object && result.TryGetProperty("parts", out var array) && array.ValueKind == JsonValueKind.Array)
        {
            foreach (var row in array.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object) continue;
                // The field order here must match the BridgeAvatarPart constructor. activeSelf is
                // read twice: once as its own field and once as the fallback for authoredActive.
                parts.Add(new BridgeAvatarPart(
                    Str(row, "path"),
                    Str(row, "name"),
                    Bool(row, "activeSelf"),
                    Bool(row, "activeInHierarchy"),
                    Bool(row, "hiddenByTelnelin"),
                    Str(row, "rendererType"),
                    // authoredActive when the answer carries a bool, else the live activeSelf.
                    row.TryGetProperty("authoredActive", out var authored) && authored.ValueKind is JsonValueKind.True or JsonValueKind.False
                        ? authored.GetBoolean()
                        : Bool(row, "activeSelf"),
                    StrOrNull(row, "restState"),
                    Bool(row, "removedAtBuild")));
            }
        }
        return parts;
    }

    /// <summary>generatedCopy.syncBuiltinOverrides.</summary>
    public async Task<BridgeSyncBuiltinsResult> SyncBuiltinOverridesAsync(
        string avatarRootName,
        IReadOnlyList<string> hiddenPaths,
        IReadOnlyList<string>? restHiddenPaths = null,
        IReadOnlyList<string>? restShownPaths = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(hiddenPaths);
        // A null rest list is sent as an empty array, so restHiddenPaths and restShownPaths are
        // always present in the request, unlike the optional keys elsewhere in this file.
        var result = await SendAsync("syncBuiltinOverrides", _options.SceneCommandTimeout,
            Params(
                ("avatarRoot", avatarRootName),
                ("hiddenPaths", hiddenPaths),
                ("restHiddenPaths", restHiddenPaths ?? Array.Empty<string>()),
                ("restShownPaths", restShownPaths ?? Array.Empty<string>())), false, cancellationToken: cancellationToken).ConfigureAwait(false);
        // Both lists are built from object entries by the mappers passed to ObjList: hiddenWith
        // pairs a path with what it is hidden with, and refusedPaths pairs a path with a reason.
        var hiddenWith = ObjList(result, "hiddenWith", e => new BridgeHiddenWith(Str(e, "path"), Str(e, "with")));
        var refusedPaths = ObjList(result, "refusedPaths", e => new BridgeRefusedPath(Str(e, "path"), Str(e, "reason")));
        // Named arguments are used for the trailing values so the three list and count values
        // cannot be swapped by position.
        return new BridgeSyncBuiltinsResult(Int(result, "hidden"), Int(result, "restored"), Str(result, "container"), StrList(result, "stalePaths"), RestApplied: Int(result, "restApplied"), HiddenWith: hiddenWith, RefusedPaths: refusedPaths);
    }

    /// <summary>generatedCopy.measureAvatarHeight: passive query with the fast timeout; a
    /// missing total height or renderer count reads as zero.</summary>
    public async Task<BridgeAvatarHeight> MeasureAvatarHeightAsync(string avatarRootName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        var result = await SendAsync("measureAvatarHeight", _options.FastCommandTimeout, Params(("avatarRoot", avatarRootName)), true, cancellationToken: cancellationToken).ConfigureAwait(false);
        // eyeHeight stays null when the answer lacks it, while totalHeight and rendererCount fall
        // back to 0. A reply of {"totalHeight": 1.4} therefore yields (1.4, null, 0).
        return new BridgeAvatarHeight(DoubleOrNull(result, "totalHeight") ?? 0, DoubleOrNull(result, "eyeHeight"), IntOrNull(result, "rendererCount") ?? 0);
    }

    /// <summary>generatedCopy.measureAvatarPerformance without any rest forcing.</summary>
    public Task<BridgeScenePerformance> MeasureAvatarPerformanceAsync(string avatarRootName, CancellationToken cancellationToken = default)
        => MeasureAvatarPerformanceAsync(avatarRootName, null, cancellationToken);

    /// <summary>generatedCopy.measureAvatarPerformance: passive query with the fast timeout;
    /// <paramref name="offAtRestKeep"/> is sent only when it names at least one entry. An
    /// answer without a snapshot is a BadResponse.</summary>
    public async Task<BridgeScenePerformance> MeasureAvatarPerformanceAsync(
        string avatarRootName, IReadOnlyList<string>? offAtRestKeep, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        var editorParams = Params(("avatarRoot", avatarRootName));
        // Both null and an empty list leave the key out, so the one-argument overload and a call
        // with an empty list send the same request.
        if (offAtRestKeep is { Count: > 0 }) editorParams["offAtRestKeep"] = offAtRestKeep;
        var result = await SendAsync("measureAvatarPerformance", _options.FastCommandTimeout, editorParams, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        // A missing snapshot is the one failure this method turns into a BridgeException with
        // BadResponse. The rank reach and platform fields stay optional.
        var snapshot = ParsePerfSnapshot(result, "snapshot") ?? throw new BridgeException(BridgeErrorCode.BadResponse, "measureAvatarPerformance answered without a snapshot", null, null, "badResult");
        // rankReach may be null. platform is read with Str like the other required strings.
        return new BridgeScenePerformance(snapshot, Str(result, "platform"), ParseRankReach(result));
    }

    /// <summary>rankReach off a measure answer; null when the answer carries no such object.</summary>
    private static BridgeRankReach? ParseRankReach(JsonElement result)
    {
        // A rankReach value that is missing or not an object gives null, so callers must handle
        // the whole rank reach being absent.
        if (!result.TryGetProperty("rankReach", out var rr) || rr.ValueKind != JsonValueKind.Object) return null;
        // A missing pin array becomes an empty list here, so a non-null BridgeRankReach never
        // holds null pin lists.
        return new BridgeRankReach(
            ParseRankPins(rr, "pinnedBy") ?? new List<BridgeRankPin>(),
            ParseRankPins(rr, "pinnedByWithoutOffAtRest") ?? new List<BridgeRankPin>(),
            Bool(rr, "particleLevers"));
    }

    private static List<BridgeRankPin>? ParseRankPins(JsonElement element, string name)
    {
        // Null means the array is absent. That differs from an empty list, which means the array
        // was present but kept no usable rows.
        if (!element.TryGetProperty(name, out var array) || array.ValueKind != JsonValueKind.Array) return null;
        var rows = new List<BridgeRankPin>();
        foreach (var row in array.EnumerateArray())
        {
            if (row.ValueKind != JsonValueKind.Object) continue;
            var metric = StrOrNull(row, "name");
            // Rows whose name is missing or empty are dropped, while value and poorLimit may each
            // be null. For [{"name":"","value":3},{"name":"x"}] the result is one pin: ("x", null,
            // null).
            if (metric is { Length: > 0 })
                rows.Add(new BridgeRankPin(metric, LongOrNull(row, "value"), LongOrNull(row, "poorLimit")));
        }
        return rows;
    }

    /// <summary>generatedCopy.listDecimationRenderers: the renderer inventory plus the
    /// statTriangles count - passive query with the fast timeout.</summary>
    public async Task<BridgeDecimationInventory> ListDecimationRenderersAsync(string avatarRootName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // A read-only query, so it uses the fast timeout like the other measurement calls.
        var result = await SendAsync("listDecimationRenderers", _options.FastCommandTimeout, Params(("avatarRoot", avatarRootName)), true, cancellationToken: cancellationToken).ConfigureAwait(false);
        var renderers = new List<BridgeDecimationRendererInfo>();
        if (result.ValueKind == JsonValueKind.Object && result.TryGetProperty("renderers", out var items) && items.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in items.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object) continue;
                // A renderer without a triangles field counts as 0 triangles, and the flags are
                // read with Bool.
                renderers.Add(new BridgeDecimationRendererInfo(
                    Str(item, "path"),
                    Str(item, "name"),
                    Bool(item, "skinned"),
                    IntOrNull(item, "triangles") ?? 0,
                    Bool(item, "reservedShapes"),
                    Bool(item, "hair"),
                    Bool(item, "tiny")));
            }
        }
        // statTriangles stays nullable, unlike the per-renderer triangle counts, so a missing
        // total is not mistaken for zero.
        return new BridgeDecimationInventory(renderers, IntOrNull(result, "statTriangles"));
    }

    /// <summary>generatedCopy.syncBlendshapeWeights, sent with the scene-command timeout; stale
    /// entries come back as path/name pairs.</summary>
    public async Task<BridgeSyncBlendshapesResult> SyncBlendshapeWeightsAsync(
        string avatarRootName, IReadOnlyList<BridgeBlendshapeRendererSpec> renderers,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(renderers);
        // The renderer specs are handed to Params as they are, with no per-field filtering like
        // SyncPlugOverridesAsync does.
        var result = await SendAsync("syncBlendshapeWeights", _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("renderers", renderers)), false, cancellationToken: cancellationToken).ConfigureAwait(false);
        // Stale entries are path and name pairs. An answer without a stale array gives an empty
        // list.
        var stale = new List<BridgeStaleBlendshape>();
        if (result.ValueKind == JsonValueKind.Object && result.TryGetProperty("stale", out var items) && items.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in items.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object) continue;
                stale.Add(new BridgeStaleBlendshape(Str(item, "path"), Str(item, "name")));
            }
        }
        // applied, restored and container are read the same way as in the other sync calls.
        return new BridgeSyncBlendshapesResult(Int(result, "applied"), Int(result, "restored"), Str(result, "container"), stale);
    }

    /// <summary>openSdkPanel, sent with the scene-command timeout.</summary>
    public Task OpenSdkPanelAsync(CancellationToken cancellationToken = default)
        => SendAsync("openSdkPanel", _options.SceneCommandTimeout, null, false, cancellationToken: cancellationToken);

    /// <summary>loginStatus: passive query with the fast timeout.</summary>
    public async Task<BridgeLoginStatus> GetLoginStatusAsync(CancellationToken cancellationToken = default)
    {
        // The request has no parameters, since login state is not tied to an avatar.
        var result = await SendAsync("loginStatus", _options.FastCommandTimeout, null, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        // displayName may be null, while loggedIn and hasStoredCredentials are read with Bool.
        return new BridgeLoginStatus(Bool(result, "loggedIn"), StrOrNull(result, "displayName"), Bool(result, "hasStoredCredentials"));
    }

    /// <summary>getUploadAgreement: the agreement text, its code, and the version when the
    /// answer carries it as a 32-bit number.</summary>
    public async Task<BridgeUploadAgreement> GetUploadAgreementAsync(CancellationToken cancellationToken = default)
    {
        var result = await SendAsync("getUploadAgreement", _options.FastCommandTimeout, null, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        // The version is kept only when it is a JSON number that fits an Int32. A value of 3.5 or
        // 5000000000 makes TryGetInt32 fail, and a string fails the kind check; each of these
        // gives null.
        int? agreementVersion = result.TryGetProperty("agreementVersion", out var version)
            && version.ValueKind == JsonValueKind.Number
            && version.TryGetInt32(out var parsed)
                ? parsed
                : null;
        return new BridgeUploadAgreement(Str(result, "text"), StrOrNull(result, "agreementCode"), agreementVersion);
    }

    /// <summary>listAutoFixes: passive query with the fast timeout.</summary>
    public async Task<IReadOnlyList<BridgeAutoFix>> ListAutoFixesAsync(CancellationToken cancellationToken = default)
    {
        var result = await SendAsync("listAutoFixes", _options.FastCommandTimeout, null, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        var fixes = new List<BridgeAutoFix>();
        // There is no object-kind check on the answer here, unlike the avatar queries. A missing
        // fixes array gives an empty list.
        if (result.TryGetProperty("fixes", out var items) && items.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in items.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object) continue;
                fixes.Add(new BridgeAutoFix(Str(item, "id"), Bool(item, "available"), StrOrNull(item, "reason")));
            }
        }
        return fixes;
    }

    /// <summary>buildAndUpload: the upload parameters plus every optional build option that is
    /// set, sent with the scene-command timeout.</summary>
    public Task StartBuildAndUploadAsync(BridgeUploadRequest request, CancellationToken cancellationToken = default)
    {
        // The method is not async, so these argument exceptions are thrown straight from the call
        // rather than stored in the returned task.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrEmpty(request.AvatarRoot);
        // UploadParams supplies the base upload keys, and the build options below are layered on
        // top of them.
        var editorParams = UploadParams(request);
        // An empty record name counts as unset and is left out.
        if (request.NewRecordName is { Length: > 0 } newRecordName) editorParams["newRecordName"] = newRecordName;
        // optimize is the only build option always sent, whether true or false.
        editorParams["optimize"] = request.Optimize;
        if (request.RemoveMeshByBlendShape is { Count: > 0 } removeMesh) editorParams["removeMeshByBlendShape"] = removeMesh;
        // Hidden geometry is sent only when it has both candidates and occluders. With 3
        // candidates and 0 occluders the key is left out entirely.
        if (request.HiddenGeometry is { Candidates.Count: > 0, Occluders.Count: > 0 } hiddenGeometry) editorParams["hiddenGeometry"] = hiddenGeometry;
        // A non-saved spec is sent only when HasFlips finds at least one entry in it.
        if (HasFlips(request.NonSaved)) editorParams["nonSaved"] = request.NonSaved;
        if (request.Decimation is { } decimation) editorParams["decimation"] = decimation;
        if (request.PhysBoneMerge is { } physBoneMerge) editorParams["physBoneMerge"] = physBoneMerge;
        if (request.PhysBoneTrim is { } physBoneTrim) editorParams["physBoneTrim"] = physBoneTrim;
        if (request.PhysBoneWeights is { Count: > 0 } physBoneWeights) editorParams["physBoneWeights"] = physBoneWeights;
        if (request.SkinnedMeshMerge is { } skinnedMeshMerge) editorParams["skinnedMeshMerge"] = skinnedMeshMerge;
        if (request.LegacyDpsLights is { } legacyDpsLights) editorParams["legacyDpsLights"] = legacyDpsLights;
        if (request.AudioVariantTrim is { } audioVariantTrim) editorParams["audioVariantTrim"] = audioVariantTrim;
        if (request.SocketBudget is { } socketBudget) editorParams["socketBudget"] = socketBudget;
        if (request.SocketWeights is { Count: > 0 } socketWeights) editorParams["socketWeights"] = socketWeights;
        if (request.OffAtRest is { } offAtRest) editorParams["offAtRest"] = offAtRest;
        // offAtRestKeep, physBoneWeights, targetRank, targetHeight and newRecordName are sent only
        // by the upload path, and StartBuildAsync never adds them.
        if (request.OffAtRestKeep is { Count: > 0 } offAtRestKeep) editorParams["offAtRestKeep"] = offAtRestKeep;
        if (request.DormantPhysBones is { } dormantPhysBones) editorParams["dormantPhysBones"] = dormantPhysBones;
        if (request.TargetRank is { } targetRank) editorParams["targetRank"] = targetRank;
        if (request.TextureQuality is { } textureQuality) editorParams["textureQuality"] = textureQuality;
        if (request.TargetHeight is { } targetHeight) editorParams["targetHeight"] = targetHeight;
        // The SendAsync task is returned directly without being awaited, so its failures surface
        // when the caller awaits the returned task.
        return SendAsync("buildAndUpload", _options.SceneCommandTimeout, editorParams, false, cancellationToken: cancellationToken);
    }

    /// <summary>buildAvatar: the avatar root plus every optional build option that is set,
    /// sent with the scene-command timeout.</summary>
    public Task StartBuildAsync(BridgeBuildRequest request, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrEmpty(request.AvatarRoot);
        // Unlike the upload path, the base parameters hold only the avatar root.
        var editorParams = Params(("avatarRoot", request.AvatarRoot));
        editorParams["optimize"] = request.Optimize;
        if (request.RemoveMeshByBlendShape is { Count: > 0 } removeMesh) editorParams["removeMeshByBlendShape"] = removeMesh;
        if (request.HiddenGeometry is { Candidates.Count: > 0, Occluders.Count: > 0 } hiddenGeometry) editorParams["hiddenGeometry"] = hiddenGeometry;
        if (HasFlips(request.NonSaved)) editorParams["nonSaved"] = request.NonSaved;
        // capture exists only on build requests, and the upload path never adds it.
        if (request.Capture is { } capture) editorParams["capture"] = capture;
        if (request.Decimation is { } decimation) editorParams["decimation"] = decimation;
        if (request.PhysBoneMerge is { } physBoneMerge) editorParams["physBoneMerge"] = physBoneMerge;
        if (request.PhysBoneTrim is { } physBoneTrim) editorParams["physBoneTrim"] = physBoneTrim;
        if (request.SkinnedMeshMerge is { } skinnedMeshMerge) editorParams["skinnedMeshMerge"] = skinnedMeshMerge;
        if (request.LegacyDpsLights is { } legacyDpsLights) editorParams["legacyDpsLights"] = legacyDpsLights;
        if (request.DormantPhysBones is { } dormantPhysBones) editorParams["dormantPhysBones"] = dormantPhysBones;
        if (request.AudioVariantTrim is { } audioVariantTrim) editorParams["audioVariantTrim"] = audioVariantTrim;
        if (request.SocketBudget is { } socketBudget) editorParams["socketBudget"] = socketBudget;
        if (request.SocketWeights is { Count: > 0 } socketWeights) editorParams["socketWeights"] = socketWeights;
        if (request.OffAtRest is { } offAtRest) editorParams["offAtRest"] = offAtRest;
        if (request.TextureQuality is { } textureQuality) editorParams["textureQuality"] = textureQuality;
        // The task is returned without awaiting it, so the build is only started here.
        // BuildAvatarAsync is the method that waits for it to finish.
        return SendAsync("buildAvatar", _options.SceneCommandTimeout, editorParams, false, cancellationToken: cancellationToken);
    }

    /// <summary>True when the spec carries at least one parameter, toggle or unsync entry.</summary>
    private static bool HasFlips([NotNullWhen(true)] BridgeNonSavedSpec? spec)
    {
        // NotNullWhen(true) tells callers that a true result means the spec is non-null, so they
        // can use it without another null check.
        if (spec is null) return false;
        // Parameters is checked for count only, while the other two lists may also be null. An
        // empty Parameters list with one FuryToggles entry returns true.
        return spec.Parameters.Count > 0
            || spec.FuryToggles is { Count: > 0 }
            || spec.UnsyncParameters is { Count: > 0 };
    }

    /// <summary>StartBuildAsync, then waits for the terminal build state.</summary>
    public async Task<BridgeBuildStatus> BuildAvatarAsync(BridgeBuildRequest request, CancellationToken cancellationToken = default)
    {
        // The start request must succeed first. If it throws, the wait below never runs.
        await StartBuildAsync(request, cancellationToken).ConfigureAwait(false);
        // The same token covers both the start and the wait, so cancelling it stops either step.
        return await WaitForBuildTerminalAsync(cancellationToken).ConfigureAwait(false);
    }

} // class NamedPipeBridgeClient
