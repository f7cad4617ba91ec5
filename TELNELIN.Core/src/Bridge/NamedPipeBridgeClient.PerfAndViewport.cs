/*
 * Turns the editor's JSON replies for render decimation, capture beats and performance snapshots
 * into bridge records, and wraps the build, avatar-metadata, viewport, pointer and gizmo verbs of
 * the named-pipe client. Each Parse* helper takes a result element and returns null when its
 * object or array is missing or has the wrong JSON kind. The helpers nest downward:
 * ParsePerfReadout calls ParsePerfSnapshot for before and after, and each snapshot calls the
 * stats, materials and contacts parsers. The public methods build a parameter bag, send one verb
 * through SendAsync with either the scene or the fast command timeout, and map the reply.
 * BuildAndUploadAsync instead starts a build and then polls its status until it reaches a terminal
 * state.
 */
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>The <c>"decimation"</c> object out of a render request's result, or
    /// <c>null</c> when the editor didn't send one.</summary>
    private static BridgeDecimationSummary? ParseDecimationSummary(System.Text.Json.JsonElement result)
    {
        // A missing key and a value that is not a JSON object both give null, so a caller can tell
        // "no summary" apart from a summary full of zeros.
        if (!result.TryGetProperty("decimation", out var d) || d.ValueKind != System.Text.Json.JsonValueKind.Object)
            return null;
        // The leading counts fall back to 0 through ?? 0 when their reader yields null, and so
        // does heldEntries. The later counts stay nullable, so a consumer can tell a field the
        // editor didn't send from a real zero. For example, a reply without finalTriangles gives
        // null there, while a reply without entryCount gives 0.
        return new BridgeDecimationSummary(
            IntOrNull(d, "targetTriangleCount") ?? 0,
            IntOrNull(d, "entryCount") ?? 0,
            LongOrNull(d, "trianglesBefore") ?? 0,
            LongOrNull(d, "allocatedTotal") ?? 0,
            StrOrNull(d, "warning"),
            LongOrNull(d, "ineligibleTriangles") ?? 0,
            IntOrNull(d, "nonReadableEntries") ?? 0,
            IntOrNull(d, "tinyEntries") ?? 0,
            ParseDecimationEntries(d),
            LongOrNull(d, "safetyMarginTriangles") ?? 0,
            IntOrNull(d, "finalTriangles"),
            IntOrNull(d, "overBudgetTriangles"),
            IntOrNull(d, "recoveredEntries"),
            LongOrNull(d, "recoveredTriangles"),
            IntOrNull(d, "flooredEntries"),
            IntOrNull(d, "shellFlooredEntries"),
            IntOrNull(d, "trialEntries"),
            LongOrNull(d, "trialMs"),
            StrOrNull(d, "trialWarning"),
            IntOrNull(d, "trialHeldEntries"),
            IntOrNull(d, "trialDeniedEntries"),
            IntOrNull(d, "trialHeldPartialEntries"),
            IntOrNull(d, "cutEntries"),
            LongOrNull(d, "cutMs"),
            IntOrNull(d, "cutInvalidEntries"),
            IntOrNull(d, "heldEntries") ?? 0,
            StrOrNull(d, "cutWarning"),
            StrOrNull(d, "faultedPath"),
            ParseRankPins(d, "rankPinnedBy"));
    }

    /// <summary>decimation.entries→<see cref="BridgeDecimationEntryInfo"/>; null
    /// when absent.</summary>
    private static List<BridgeDecimationEntryInfo>? ParseDecimationEntries(JsonElement decimation)
    {
        // Only an array is accepted, so an entries value of any other kind is treated like a
        // missing one.
        if (!decimation.TryGetProperty("entries", out var arr) ||
            arr.ValueKind != System.Text.Json.JsonValueKind.Array) return null;
        var list = new List<BridgeDecimationEntryInfo>();
        foreach (var el in arr.EnumerateArray())
        {
            // Non-object elements are skipped, so the list can be shorter than the JSON array.
            // Rows without a path are still kept, with a null path.
            if (el.ValueKind != System.Text.Json.JsonValueKind.Object) continue;
            // weight defaults to 1 rather than 0 when it yields null, while before and allocated
            // default to 0. All other per-entry measurements stay nullable.
            list.Add(new BridgeDecimationEntryInfo(
                StrOrNull(el, "path"),
                IntOrNull(el, "before") ?? 0,
                IntOrNull(el, "allocated") ?? 0,
                DoubleOrNull(el, "weight") ?? 1,
                StrOrNull(el, "flags"),
                IntOrNull(el, "shellsBefore"),
                IntOrNull(el, "shellsAfter"),
                DoubleOrNull(el, "thinness"),
                DoubleOrNull(el, "localThinness"),
                DoubleOrNull(el, "localThinnessP10"),
                IntOrNull(el, "trialTriangles"),
                IntOrNull(el, "trialShells"),
                DoubleOrNull(el, "area"),
                DoubleOrNull(el, "volume"),
                DoubleOrNull(el, "trialArea"),
                DoubleOrNull(el, "trialVolume"),
                IntOrNull(el, "cutTriangles"),
                DoubleOrNull(el, "pieceArea"),
                DoubleOrNull(el, "trialPieceArea")));
        }
        // An array that is present but empty yields an empty list, not null.
        return list;
    }

    /// <summary>The <c>"captures"</c> object out of a capture-beat request's result,
    /// or <c>null</c> when the editor didn't send one.</summary>
    private static BridgeCaptureSummary? ParseCaptureSummary(System.Text.Json.JsonElement result)
    {
        // count and elapsedMs default to 0. dir, manifestPath and aborted use the plain Str and
        // Bool readers, so they have no nullable state in the record.
        if (!result.TryGetProperty("captures", out var c) || c.ValueKind != System.Text.Json.JsonValueKind.Object)
            return null;
        return new BridgeCaptureSummary(
            Str(c, "dir"),
            IntOrNull(c, "count") ?? 0,
            Str(c, "manifestPath"),
            LongOrNull(c, "elapsedMs") ?? 0,
            Bool(c, "aborted"));
    }

    /// <summary>The <c>"perf"</c> object out of a result — the <c>before</c> and
    /// <c>after</c> snapshots side by side — or <c>null</c> when the editor didn't
    /// send one.</summary>
    private static BridgePerfReadout? ParsePerfReadout(System.Text.Json.JsonElement result)
    {
        // Each side is parsed on its own, so a readout can hold a before snapshot with a null
        // after, or the reverse.
        if (!result.TryGetProperty("perf", out var p) || p.ValueKind != System.Text.Json.JsonValueKind.Object)
            return null;
        return new BridgePerfReadout(
            ParsePerfSnapshot(p, "before"),
            ParsePerfSnapshot(p, "after"));
    }

    /// <summary>One named snapshot: the raw counts (rank, triangles, texture
    /// megabytes, material slots, skinned meshes, meshes, bones, PhysBones,
    /// contacts, constraints) plus their verdicts, material and contact
    /// breakdowns; <c>null</c> when absent.</summary>
    private static BridgePerfSnapshot? ParsePerfSnapshot(JsonElement perf, string name)
    {
        // rank is read with Str while every count is nullable, so a snapshot missing one count
        // still parses, with just that count null.
        if (!perf.TryGetProperty(name, out var snap) || snap.ValueKind != System.Text.Json.JsonValueKind.Object)
            return null;
        return new BridgePerfSnapshot(
            Str(snap, "rank"),
            IntOrNull(snap, "triangles"),
            DoubleOrNull(snap, "textureMemoryMB"),
            IntOrNull(snap, "materialSlots"),
            IntOrNull(snap, "skinnedMeshes"),
            IntOrNull(snap, "meshes"),
            IntOrNull(snap, "bones"),
            IntOrNull(snap, "physBoneComponents"),
            IntOrNull(snap, "physBoneTransforms"),
            IntOrNull(snap, "physBoneColliders"),
            IntOrNull(snap, "physBoneCollisionChecks"),
            IntOrNull(snap, "contacts"),
            IntOrNull(snap, "constraints"),
            ParsePerfStats(snap),
            ParsePerfMaterials(snap),
            ParsePerfContacts(snap));
    }

    /// <summary>The per-contact ownership census nested under the
    /// "contactComponents" key of a snapshot; null when absent.</summary>
    private static BridgePerfContacts? ParsePerfContacts(JsonElement snapshot)
    {
        // Only a missing or non-object contactComponents value yields null. A missing owners or
        // entries array below gives an empty list instead.
        if (!snapshot.TryGetProperty("contactComponents", out var c) || c.ValueKind != System.Text.Json.JsonValueKind.Object)
            return null;

        var owners = new List<BridgePerfContactOwner>();
        if (c.TryGetProperty("owners", out var ownersJson) && ownersJson.ValueKind == System.Text.Json.JsonValueKind.Array)
            foreach (var row in ownersJson.EnumerateArray())
            {
                if (row.ValueKind != System.Text.Json.JsonValueKind.Object) continue;
                var path = StrOrNull(row, "path");
                if (path is null) continue;                       // malformed row; skip, don't invent
                // name falls back to an empty string, while kind, present, counted and localOnly
                // use the plain readers.
                owners.Add(new BridgePerfContactOwner(
                    path,
                    Str(row, "kind"),
                    StrOrNull(row, "name") ?? string.Empty,
                    Bool(row, "present"),
                    Int(row, "counted"),
                    Int(row, "localOnly")));
            }

        var entries = new List<BridgePerfContactEntry>();
        // This array is read independently of owners, so one of the two can be empty while the
        // other is filled.
        if (c.TryGetProperty("entries", out var entriesJson) && entriesJson.ValueKind == System.Text.Json.JsonValueKind.Array)
            foreach (var row in entriesJson.EnumerateArray())
            {
                if (row.ValueKind != System.Text.Json.JsonValueKind.Object) continue;
                var path = StrOrNull(row, "path");
                // Same rule as for owners: an entry without a path is dropped rather than given
                // one.
                if (path is null) continue;
                // radius defaults to 0 when it yields null, while shape, owner and ownerKind stay
                // nullable.
                entries.Add(new BridgePerfContactEntry(
                    path,
                    Str(row, "kind"),
                    Bool(row, "localOnly"),
                    DoubleOrNull(row, "radius") ?? 0,
                    StrOrNull(row, "shape"),
                    StrList(row, "tags"),
                    Bool(row, "editorOnly"),
                    Bool(row, "active"),
                    StrOrNull(row, "owner"),
                    StrOrNull(row, "ownerKind")));
            }

        // The totals come from the object's own fields and are not recomputed from the lists. They
        // can therefore differ from owners.Count or entries.Count when rows were skipped.
        return new BridgePerfContacts(
            Int(c, "total"),
            Int(c, "counted"),
            Int(c, "localOnly"),
            Int(c, "editorOnly"),
            Int(c, "senders"),
            Int(c, "receivers"),
            Int(c, "attributed"),
            Int(c, "unattributed"),
            owners,
            entries);
    }

    /// <summary>The per-renderer material-slot breakdown nested under the
    /// "materials" key of a snapshot; null when absent.</summary>
    private static BridgePerfMaterials? ParsePerfMaterials(JsonElement snapshot)
    {
        // null only when the materials object itself is missing or is not an object. A missing
        // renderers array just leaves the list empty.
        if (!snapshot.TryGetProperty("materials", out var m) || m.ValueKind != System.Text.Json.JsonValueKind.Object)
            return null;

        var renderers = new List<BridgePerfRendererSlots>();
        if (m.TryGetProperty("renderers", out var arr) && arr.ValueKind == System.Text.Json.JsonValueKind.Array)
            foreach (var row in arr.EnumerateArray())
            {
                if (row.ValueKind != System.Text.Json.JsonValueKind.Object) continue;
                var path = StrOrNull(row, "path");
                if (path is null) continue;                       // malformed row; skip, don't invent
                // slots, materials and distinct are counts for this one renderer. spsMarker and
                // active are flags read with Bool.
                renderers.Add(new BridgePerfRendererSlots(
                    path,
                    Str(row, "kind"),
                    Int(row, "slots"),
                    Int(row, "materials"),
                    Int(row, "distinct"),
                    Bool(row, "spsMarker"),
                    Bool(row, "active")));
            }

        // The particle and trail counts stay nullable, unlike the slot totals, which are read with
        // Int.
        return new BridgePerfMaterials(
            Int(m, "slots"),
            Int(m, "distinct"),
            Int(m, "spsMarkerSlots"),
            Int(m, "spsMarkerRenderers"),
            renderers,
            IntOrNull(m, "particleSlots"),
            IntOrNull(m, "particleSystems"),
            IntOrNull(m, "trailLineSlots"));
    }

    /// <summary>The verdict list under <c>snapshot.stats</c> → one
    /// <see cref="BridgePerfStat"/> per stat (a stat without a <i>name</i> or
    /// without a <i>rating</i> is dropped rather than inventing a value or a
    /// verdict); absent → <c>null</c>.</summary>
    private static List<BridgePerfStat>? ParsePerfStats(JsonElement snapshot)
    {
        // A missing stats key or a non-array value gives null. An array always gives a list, even
        // when every row in it is dropped.
        if (!snapshot.TryGetProperty("stats", out var stats) || stats.ValueKind != System.Text.Json.JsonValueKind.Array)
            return null;
        var list = new List<BridgePerfStat>();
        foreach (var el in stats.EnumerateArray())
        {
            if (el.ValueKind != System.Text.Json.JsonValueKind.Object) continue;
            // Both name and rating must be non-empty. For example, {name:"bones", rating:""} is
            // skipped, while {name:"bones", rating:"r"} without value or poorLimit is kept, with
            // both of those null.
            var name = StrOrNull(el, "name");
            var rating = StrOrNull(el, "rating");
            if (name is null or "" || rating is null or "") continue;     // nothing honest to report
            list.Add(new BridgePerfStat(name, rating, DoubleOrNull(el, "value"), DoubleOrNull(el, "poorLimit")));
        }
        return list;
    }

    /// <summary>
    /// Sends only the cancelBuild verb, with the scene timeout. A caller waiting in
    /// WaitForBuildTerminalAsync returns once a polled status reports Cancelled.
    /// </summary>
    public Task CancelBuildAsync(CancellationToken cancellationToken = default)
        => SendAsync("cancelBuild", _options.SceneCommandTimeout, cancellationToken: cancellationToken);

    /// <inheritdoc />
    /// <remarks>Starts the build with <see cref="StartBuildAndUploadAsync"/>, then
    /// waits for its terminal state.</remarks>
    public async Task<BridgeBuildStatus> BuildAndUploadAsync(BridgeUploadRequest request, CancellationToken cancellationToken = default)
    {
        // The start request must complete before polling begins. If it throws, no polling happens
        // and the exception reaches the caller.
        await StartBuildAndUploadAsync(request, cancellationToken).ConfigureAwait(false);
        // A build that ends Failed or Cancelled is returned as a status here, not thrown.
        return await WaitForBuildTerminalAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Sends the metadata-only avatar update with the same upload
    /// parameters a build sends.</summary>
    public Task StartUpdateAvatarMetaAsync(BridgeUploadRequest request, CancellationToken cancellationToken = default)
    {
        // A null request or a null or empty AvatarRoot throws before anything is sent to the
        // editor.
        ArgumentNullException.ThrowIfNull(request);
        ArgumentException.ThrowIfNullOrEmpty(request.AvatarRoot);
        // UploadParams is shared with the build start, so both verbs carry the same field set.
        return SendAsync("updateAvatarMeta", _options.SceneCommandTimeout, UploadParams(request), cancellationToken: cancellationToken);
    }

    public async Task<BridgeViewportCapture> CaptureViewportAsync(int? width = null, int? height = null, string? outputPath = null, BridgeViewportPreset? preset = null, CancellationToken cancellationToken = default)
    {
        // Arguments left null are passed to Params as null values. The preset is converted to its
        // wire name only when one was given.
        var result = await SendAsync("viewportCapture", _options.SceneCommandTimeout, Params(
            ("width", width), ("height", height), ("path", outputPath),
            ("preset", preset is { } p ? PresetWireName(p) : null)), cancellationToken: cancellationToken).ConfigureAwait(false);
        // The returned path and size are read from the reply, not copied from the arguments.
        return new BridgeViewportCapture(Str(result, "path"), Int(result, "width"), Int(result, "height"));
    }

    /// <summary>The upload parameter bag — the one source both upload methods send
    /// the same fields from. Foreign blueprint ids are only sent when there are
    /// any.</summary>
    private static Dictionary<string, object?> UploadParams(BridgeUploadRequest request)
    {
        var parameters = Params(
            ("avatarRoot", request.AvatarRoot),
            ("name", request.Name),
            ("description", request.Description),
            ("releaseStatus", request.ReleaseStatus),
            ("thumbnailPath", request.ThumbnailPath),
            ("copyrightAttested", request.CopyrightAttested));
        // A null or empty foreign id list leaves the key out entirely. For example, a list holding
        // 2 ids is sent as it is, while an empty list sends no foreignBlueprintIds field.
        if (request.ForeignBlueprintIds is { Count: > 0 } foreignIds)
            parameters["foreignBlueprintIds"] = foreignIds;
        return parameters;
    }

    /// <summary>Polls the build-status verb until the editor reports a terminal
    /// state, then returns it intact — a build that ran but didn't pass is a
    /// <i>result</i>, not a thrown error. Gives up when the editor stays silent
    /// past <see cref="BridgeClientOptions.BuildSilenceTolerance"/> or the
    /// progress budget runs out.</summary>
    private async Task<BridgeBuildStatus> WaitForBuildTerminalAsync(CancellationToken cancellationToken)
    {
        // The budget gets the progress timeout, the unvouched tolerance and the start time. Every
        // later call on it passes the current time from _time, so a substituted TimeProvider
        // controls all timing in this loop.
        var budget = new BuildProgressBudget(_options.BuildProgressTimeout, _options.UnvouchedBuildTolerance, _time.GetUtcNow());
        // Starting the silence clock now gives a fresh build the full BuildSilenceTolerance before
        // missed polls can end the wait.
        var lastAliveSignal = _time.GetUtcNow();
        // Holds the most recent non-empty detail text, so that the timeout messages can report
        // where the build last was.
        string? lastDetail = null;

        while (true)
        {
            // Cancellation is checked at the top of each iteration, in addition to being passed to
            // the poll and the delay.
            cancellationToken.ThrowIfCancellationRequested();
            BridgeBuildStatus? status = null;

            // Timeout and Reloading errors, and DialogBlocked when dialogs are not surfaced, count
            // as signs of life and reset the silence clock. Codes ordered at or below NotConnected
            // count as silence, and once silence reaches BuildSilenceTolerance the wait throws
            // NotConnected. Exceptions matching none of the filters propagate out of the wait.
            try
            {
                status = await GetBuildStatusAsync(cancellationToken).ConfigureAwait(false);
                // Any successful status reply resets the silence clock, whatever state it reports.
                lastAliveSignal = _time.GetUtcNow();
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.Timeout or BridgeErrorCode.Reloading)
            {
                // A slow or reloading editor is still alive.
                lastAliveSignal = _time.GetUtcNow();
            }
            catch (BridgeException ex) when (ex.Code <= BridgeErrorCode.NotConnected)
            {
                // No answer: keep polling, but only until the silence tolerance runs out.
                if (_time.GetUtcNow() - lastAliveSignal >= _options.BuildSilenceTolerance)
                    throw new BridgeException(BridgeErrorCode.NotConnected,
                        $"the editor stopped answering for {_options.BuildSilenceTolerance.TotalMinutes:0} minutes mid-build — it may have crashed (last: {lastDetail})");
            }
            catch (BridgeException ex) when (ex.Code == BridgeErrorCode.DialogBlocked && !_options.SurfaceBlockingDialogs)
            {
                // A blocking dialog we don't surface still means the editor answered.
                lastAliveSignal = _time.GetUtcNow();
            }

            if (status is not null)
            {
                // Every status goes to the budget before the terminal check, so the budget also
                // sees the final reply.
                budget.Observe(status, _time.GetUtcNow());
                // An empty detail never overwrites a previous non-empty one.
                if (status.Detail != lastDetail && status.Detail.Length > 0) lastDetail = status.Detail;

                // Only these three states end the loop. Any other state falls through to the vouch
                // and budget checks.
                if (status.State is BridgeBuildState.Done or BridgeBuildState.Cancelled
                    or BridgeBuildState.Failed)
                    return status;
            }

            // When the budget asks for a vouch, the hello reply's MsSinceBuildStarted is handed to
            // it. A BridgeException from the hello is reported through VouchUnavailable instead of
            // ending the wait.
            if (budget.VouchDue(_time.GetUtcNow()))
            {
                try
                {
                    var hello = await HelloAsync(cancellationToken).ConfigureAwait(false);
                    budget.ObserveVouch(hello.MsSinceBuildStarted, _time.GetUtcNow());
                }
                catch (BridgeException)
                {
                    budget.VouchUnavailable(_time.GetUtcNow());
                }
            }
            // Exhaustion is checked after each poll and vouch. The message depends on
            // budget.Unvouched: one case is a status stuck at running with no build in flight, the
            // other is plain lack of progress. Minutes print with F0, so a 30-minute budget reads
            // "30".
            if (budget.IsExhausted(_time.GetUtcNow()))
            {
                throw new BridgeException(BridgeErrorCode.Timeout,
                    budget.Unvouched
                        ? $"the editor reports no build in flight while its build status still says running — gave up after {budget.Budget.TotalMinutes:F0} minutes (last: {lastDetail})"
                        : $"the build showed no sign of progress for {budget.Budget.TotalMinutes:F0} minutes (last: {lastDetail})");
            }

            // The delay runs on _time as well, so the poll cadence follows the same clock as the
            // budget and silence checks.
            await Task.Delay(_options.PollInterval, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<string?> DismissDialogAsync(string? buttonLabel = null, CancellationToken cancellationToken = default)
    {
        // A null or empty label sends no parameter bag at all, rather than an empty button value.
        var parameters = string.IsNullOrEmpty(buttonLabel) ? null : Params(("button", buttonLabel));
        var result = await SendAsync("dismissDialog", _options.FastCommandTimeout,
            parameters, cancellationToken: cancellationToken).ConfigureAwait(false);
        // The reply's title field is returned as the method's result.
        return Str(result, "title");
    }

    /// <inheritdoc />
    public async Task<BridgeViewportStatus> StartViewportAsync(string targetObjectName, BridgeViewportSettings? settings = null, BridgeViewportLighting? lighting = null, CancellationToken cancellationToken = default)
    {
        // target is required. It is written after ViewportSettingsParams, so it replaces any
        // target key that bag might already hold.
        ArgumentException.ThrowIfNullOrEmpty(targetObjectName);
        var reply = ViewportSettingsParams(settings);
        reply["target"] = targetObjectName;
        // Lighting is only written when the caller configured it.
        if (lighting is not null) reply["lighting"] = ViewportLightingParams(lighting);
        // Start, status, configure and lighting all map their reply through ParseViewportStatus.
        var result = await SendAsync("viewportStart", _options.SceneCommandTimeout,
            reply, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return ParseViewportStatus(result);
    }

    /// <inheritdoc />
    public Task StopViewportAsync(CancellationToken cancellationToken = default)
        => SendAsync("viewportStop", _options.SceneCommandTimeout, null, true, cancellationToken: cancellationToken);

    /// <inheritdoc />
    public async Task<BridgeViewportStatus> GetViewportStatusAsync(CancellationToken cancellationToken = default)
    {
        var result = await SendAsync("viewportStatus", _options.FastCommandTimeout,
            null, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return ParseViewportStatus(result);
    }

    /// <inheritdoc />
    public async Task<BridgeViewportStatus> ConfigureViewportAsync(BridgeViewportSettings settings, CancellationToken cancellationToken = default)
    {
        // A null settings object throws before the configure verb is sent.
        ArgumentNullException.ThrowIfNull(settings);
        var result = await SendAsync("viewportConfigure", _options.FastCommandTimeout,
            ViewportSettingsParams(settings), true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return ParseViewportStatus(result);
    }

    /// <inheritdoc />
    public async Task<BridgeViewportStatus> SetViewportLightingAsync(BridgeViewportLighting lighting, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(lighting);
        // Lighting uses the scene timeout, while configure and status use the fast one.
        var result = await SendAsync("viewportLighting", _options.SceneCommandTimeout,
            ViewportLightingParams(lighting), true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return ParseViewportStatus(result);
    }

    /// <inheritdoc />
    public Task OrbitViewportAsync(double degrees, CancellationToken cancellationToken = default)
        => SendAsync("viewportOrbit", _options.FastCommandTimeout,
            Params(("degrees", degrees)), cancellationToken: cancellationToken);

    /// <inheritdoc />
    public Task MoveViewportCameraAsync(
        double yawDegrees = 0, double pitchDegrees = 0, double zoomFactor = 1,
        double panX = 0, double panY = 0, CancellationToken cancellationToken = default)
        => SendAsync("viewportCamera", _options.FastCommandTimeout,
            Params(("yaw", yawDegrees), ("pitch", pitchDegrees), ("zoom", zoomFactor), ("panX", panX), ("panY", panY)),
            cancellationToken: cancellationToken);

    /// <inheritdoc />
    public Task SetViewportPresetAsync(BridgeViewportPreset preset, CancellationToken cancellationToken = default)
        => SendAsync("viewportPreset", _options.FastCommandTimeout,
            Params(("preset", PresetWireName(preset))), true,
            cancellationToken: cancellationToken);

    /// <summary>The preset's wire name — the lowerCamelCase spelling the editor
    /// expects.</summary>
    private static string PresetWireName(BridgeViewportPreset preset) => preset switch
    {
        BridgeViewportPreset.FullBody => "fullBody",
        BridgeViewportPreset.Face => "face",
        BridgeViewportPreset.Feet => "feet",
        _ => throw new ArgumentOutOfRangeException(nameof(preset), preset, null),
    };

    /// <inheritdoc />
    public async Task<BridgeViewportPointerResult> SendViewportPointerAsync(
        BridgePointerKind kind, double x, double y,
        int button = 0, BridgePointerModifiers modifiers = BridgePointerModifiers.None,
        CancellationToken cancellationToken = default)
    {
        // button defaults to 0. Modifiers are added only when ModifierWireNames returns at least
        // one name.
        var parameters = Params(("kind", PointerKindWireName(kind)), ("x", x), ("y", y), ("button", button));
        var modifierNames = ModifierWireNames(modifiers);
        if (modifierNames.Count > 0) parameters["modifiers"] = modifierNames;
        // The editor replies `{ hover, consumed, transform? }` for a drag and the
        // bare hover shape for a hover update — every field below reads as absent
        // on the latter.
        var result = await SendAsync("viewportPointer", _options.FastCommandTimeout,
            parameters, false, null, null, false, true, cancellationToken).ConfigureAwait(false);
        // When the reply isn't an object or has no hover key, hover stays default(JsonElement),
        // whose ValueKind is Undefined, and that is what ViewportHover receives.
        var hover = result.ValueKind == System.Text.Json.JsonValueKind.Object && result.TryGetProperty("hover", out var h) ? h : default;
        BridgeDragTransform? transform = null;
        // A transform is built only when it is an object with a non-null path. Position, rotation
        // and scale are each read as nullable vectors.
        if (result.ValueKind == System.Text.Json.JsonValueKind.Object && result.TryGetProperty("transform", out var t)
            && t.ValueKind == System.Text.Json.JsonValueKind.Object && StrOrNull(t, "path") is { } path)
            transform = new BridgeDragTransform(path, Vector3OrNull(t, "position"), Vector3OrNull(t, "rotation"),
                Vector3OrNull(t, "scale"), FollowedRows(t));
        return new BridgeViewportPointerResult(
            ViewportHover(hover), Bool(result, "consumed"),
            transform);
    }

    /// <inheritdoc />
    public async Task<BridgeViewportGizmoState> SetViewportGizmoAsync(
        BridgeGizmoMode mode, BridgeGizmoSpace? space, string? target = null,
        BridgeSurfaceOptions? surface = null, BridgeGizmoPivot? pivot = null,
        CancellationToken cancellationToken = default)
    {
        // mode is always sent. space, target, surface and pivot are added only when the caller
        // supplies them.
        var parameters = Params(("mode", GizmoModeWireName(mode)));
        if (space is { } requestedSpace) parameters["space"] = GizmoSpaceWireName(requestedSpace);
        if (target is not null) parameters["target"] = target;
        if (surface is not null)
        {
            // A NaN or infinite offset throws before any request is sent. For example,
            // double.PositiveInfinity is rejected while 0.05 passes.
            if (!double.IsFinite(surface.Offset))
                throw new ArgumentException("The surface offset must be a finite number of meters.", nameof(surface));
            parameters["surface"] = Params(("offset", surface.Offset), ("up", SurfaceUpWireName(surface.Up)),
                ("keepRotation", surface.KeepRotation));
        }
        // Any pivot other than Center is sent as origin.
        if (pivot is { } requestedPivot)
            parameters["pivot"] = requestedPivot == BridgeGizmoPivot.Center ? "center" : "origin";

        var result = await SendAsync("viewportGizmo", _options.FastCommandTimeout,
            parameters, true, cancellationToken: cancellationToken).ConfigureAwait(false);

        // A missing or unrecognised space string maps to null here instead of throwing, unlike
        // PresetWireName on the sending side.
        BridgeGizmoSpace? replySpace = StrOrNull(result, "space") switch
        {
            "local" => BridgeGizmoSpace.Local,
            "world" => BridgeGizmoSpace.World,
            _ => null,
        };
        // Pivot strings follow the same rule: anything other than center or origin becomes null.
        BridgeGizmoPivot? replyPivot = StrOrNull(result, "pivot") switch
        {
            "center" => BridgeGizmoPivot.Center,
            "origin" => BridgeGizmoPivot.Origin,
            _ => null,
        };
        return new BridgeViewportGizmoState(
            GizmoMode(StrOrNull(result, "mode")),
            replySpace,
            StrOrNull(result, "target"),
            Bool(result, "found"),
            StrOrNull(result, "reason"),
            LocksOrNull(result),
            replyPivot);
    }

    /// <inheritdoc />
    public async Task<BridgeGizmoHandles> ListGizmoHandlesAsync(CancellationToken cancellationToken = default)
    {
        // The reply supplies the mode, the target, an optional pivot point and the handle rows.
        var result = await SendAsync("listGizmoHandles", _options.FastCommandTimeout,
            null, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeGizmoHandles(
            GizmoMode(StrOrNull(result, "mode")),
            StrOrNull(result, "target"),
            FramePointOrNull(result, "pivot"),
            GizmoHandleRows(result, "handles"));
    }

    /// <summary>The gizmo handle rows under <paramref name="name"/>; empty when
    /// absent.</summary>
    private static List<BridgeGizmoHandle> GizmoHandleRows(JsonElement element, string name)
    {
        // Returns an empty list, never null, when the element is not an object or the key does not
        // hold an array.
        var list = new List<BridgeGizmoHandle>();
        if (element.ValueKind != System.Text.Json.JsonValueKind.Object || !element.TryGetProperty(name, out var arr)
            || arr.ValueKind != System.Text.Json.JsonValueKind.Array)
            return list;
        foreach (var row in arr.EnumerateArray())
        {
            // Non-object rows are skipped. Every object row is added, with its fields read by the
            // plain Str and Double readers.
            if (row.ValueKind != System.Text.Json.JsonValueKind.Object) continue;
            list.Add(new BridgeGizmoHandle(
                Str(row, "handle"),
                Double(row, "x"),
                Double(row, "y"),
                Double(row, "lengthPx"),
                Double(row, "nearestOtherPx")));
        }
        return list;
    }
}
