/*
 * Turns avatar socket specs into wire rows, sends them as a syncSockets command and reads the
 * reply into change counts, reported socket paths, stale sockets and missing icons; a second
 * method sends traceFxAbilities and rebuilds each reported FX ability with its blendshapes, states
 * and transitions. Both read the reply defensively: if the data is not an object, or a list is not
 * a JSON array, the result is empty rather than an error. Rows that are not objects, or socket
 * rows without a readable id, are skipped.
 */
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <inheritdoc />
    public async Task<BridgeSyncSocketsResult> SyncSocketsAsync(
        string avatarRootName,
        IReadOnlyList<BridgeSocketSpec> sockets,
        CancellationToken cancellationToken)
    {
        // Both arguments are checked before any row is built, so an empty root name or a null list
        // fails before anything is sent.
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(sockets);

        // There is one row per spec, in input order, and the dictionary keys are the wire field
        // names; the id is written in the hyphenated "D" form.
        var rows = new List<Dictionary<string, object?>>(sockets.Count);
        foreach (BridgeSocketSpec socket in sockets)
        {
            var row = new Dictionary<string, object?>
            {
                ["id"] = socket.Id.ToString("D"),
                ["name"] = socket.Name,
                ["bonePath"] = socket.BonePath,
                ["position"] = Components(socket.Position),
                ["rotation"] = Components(socket.Rotation),
                ["deformation"] = socket.Deformation,
                ["mode"] = SocketModeWire(socket.Mode),
                ["legacyCompatible"] = socket.LegacyCompatible,
                ["menuToggle"] = socket.MenuToggle,
                ["menuName"] = socket.MenuName,
                ["includeInAuto"] = socket.IncludeInAuto
            };
            // iconPath is added only when set, so a socket without an icon sends no iconPath key
            // at all rather than a null value.
            if (socket.IconPath is not null)
                row["iconPath"] = socket.IconPath;
            rows.Add(row);
        }

        // Socket sync is sent with the scene command timeout from the options, while the FX trace
        // below uses the fast one.
        JsonElement data = await SendAsync("syncSockets", _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("sockets", rows)), false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Sockets stays an empty list, never null, when the reply has no sockets array.
        var paths = new List<BridgeSocketPath>();
        if (data.ValueKind == JsonValueKind.Object && data.TryGetProperty("sockets", out JsonElement reported)
            && reported.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement row in reported.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object)
                    continue;
                // A reported row without a usable id is dropped, so every returned path is tied to
                // a socket id.
                Guid? id = GuidOrNull(row, "id");
                if (id is null)
                    continue;

                paths.Add(new BridgeSocketPath(id.Value, Str(row, "path")));
            }
        }

        // Stale rows pass the same guards as reported sockets, but they keep the bone path instead
        // of the path.
        var stale = new List<BridgeStaleSocket>();
        if (data.ValueKind == JsonValueKind.Object && data.TryGetProperty("stale", out JsonElement staleRows)
            && staleRows.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement row in staleRows.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object)
                    continue;
                Guid? id = GuidOrNull(row, "id");
                if (id is null)
                    continue;

                stale.Add(new BridgeStaleSocket(id.Value, Str(row, "bonePath")));
            }
        }

        // The five counts are read straight from the reply object, and MissingIcons is built from
        // the same data.
        return new BridgeSyncSocketsResult(
            Applied: Int(data, "applied"),
            Created: Int(data, "created"),
            Renamed: Int(data, "renamed"),
            Moved: Int(data, "moved"),
            Removed: Int(data, "removed"),
            Sockets: paths,
            Stale: stale,
            MissingIcons: MissingIconRows(data));
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<BridgeFxAbility>> TraceFxAbilitiesAsync(
        string avatarRootName, CancellationToken cancellationToken)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);

        JsonElement data = await SendAsync("traceFxAbilities", _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName)), true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        var abilities = new List<BridgeFxAbility>();

        // This is tri-state: it is null when the reply is not an object, the key is absent, or the
        // value is not a JSON boolean, so a string "true" gives null. The same value is copied
        // into every ability.
        bool? fxLayerControlSeen =
            data.ValueKind == JsonValueKind.Object
            && data.TryGetProperty("fxLayerControlSeen", out JsonElement seen)
            && seen.ValueKind is JsonValueKind.True or JsonValueKind.False
                ? seen.GetBoolean()
                : null;

        if (data.ValueKind == JsonValueKind.Object && data.TryGetProperty("abilities", out JsonElement rows)
            && rows.ValueKind == JsonValueKind.Array)
        {
            foreach (JsonElement row in rows.EnumerateArray())
            {
                if (row.ValueKind != JsonValueKind.Object)
                    continue;

                // A shape with a missing or empty name is skipped, while its path may still be
                // null.
                var blendshapes = new List<BridgeFxBlendshape>();
                if (row.TryGetProperty("blendshapes", out JsonElement shapes)
                    && shapes.ValueKind == JsonValueKind.Array)
                {
                    foreach (JsonElement shape in shapes.EnumerateArray())
                    {
                        if (shape.ValueKind != JsonValueKind.Object)
                            continue;
                        string? shapeName = StrOrNull(shape, "name");
                        if (shapeName is { Length: > 0 })
                            blendshapes.Add(new BridgeFxBlendshape(StrOrNull(shape, "path"), shapeName));
                    }
                }

                // weightOnly holds only when the row is incomplete, marked incompleteWeightOnly
                // and carries no unknown marker. For example, incomplete=true and
                // incompleteWeightOnly=true with no marker give true, which then stops each
                // state's own incomplete flag from counting.
                bool weightOnly = Bool(row, "incomplete")
                    && Bool(row, "incompleteWeightOnly")
                    && !HasUnknownMarker(row, null);

                // states stays null when the row has no states array, so "not reported" stays
                // distinct from an empty list.
                List<BridgeFxAbilityState>? states = null;
                if (row.TryGetProperty("states", out JsonElement stateRows)
                    && stateRows.ValueKind == JsonValueKind.Array)
                {
                    states = new List<BridgeFxAbilityState>();
                    foreach (JsonElement state in stateRows.EnumerateArray())
                    {
                        if (state.ValueKind != JsonValueKind.Object)
                            continue;

                        IReadOnlyList<string> objectsOn = StrList(state, "objectsOn");
                        IReadOnlyList<string> objectsOff = StrList(state, "objectsOff");
                        // stateNames is null only when the key is absent; a present key goes
                        // through StrList whatever its kind.
                        IReadOnlyList<string>? stateNames = state.TryGetProperty("stateNames", out _)
                            ? StrList(state, "stateNames")
                            : null;
                        bool isDefault = Bool(state, "isDefault");
                        IReadOnlyList<BridgeFxTransition> transitionsIn = ParseTransitions(state, "transitionsIn");
                        // writeDefaults is null when the state carries an unknown marker, or when
                        // the value is missing or not a boolean.
                        bool? writeDefaults =
                            !HasUnknownMarker(state, null)
                            && state.TryGetProperty("writeDefaults", out JsonElement writeDefaultsValue)
                            && writeDefaultsValue.ValueKind is JsonValueKind.True or JsonValueKind.False
                                ? writeDefaultsValue.GetBoolean()
                                : null;

                        // A state is incomplete when its own flag is set and the ability is not
                        // weight-only, or when it carries a writeDefaultsUnknown marker, whatever
                        // weightOnly says.
                        states.Add(new BridgeFxAbilityState(
                            objectsOn,
                            objectsOff,
                            stateNames,
                            isDefault,
                            transitionsIn,
                            writeDefaults,
                            (Bool(state, "incomplete") && !weightOnly)
                                || HasUnknownMarker(state, "writeDefaultsUnknown"),
                            ParseTransitions(state, "exitTransitions"),
                            Bool(state, "atRest")));
                    }
                }

                // The ability's incomplete flag is the row flag or an unknown marker, and it stays
                // set even when weightOnly is true. mirroredObjects is null unless the key holds
                // an array.
                abilities.Add(new BridgeFxAbility(
                    Str(row, "source"),
                    StrOrNull(row, "layerName"),
                    StrOrNull(row, "componentPath"),
                    StrOrNull(row, "menuPath"),
                    StrList(row, "parameters"),
                    StrList(row, "toggledObjects"),
                    blendshapes,
                    Bool(row, "saved"),
                    states,
                    StrList(row, "pairedObjects"),
                    ParseObjectsAtRest(row),
                    ParseParameterDefaults(row),
                    ParseFuryToggle(row),
                    DoubleOrNull(row, "layerWeight"),
                    Bool(row, "incomplete") || HasUnknownMarker(row, null),
                    Bool(row, "removedAtBuild"),
                    RemovedBy(row),
                    weightOnly,
                    row.TryGetProperty("mirroredObjects", out JsonElement mirrored)
                        && mirrored.ValueKind == JsonValueKind.Array
                            ? StrList(row, "mirroredObjects")
                            : null,
                    fxLayerControlSeen));
            }
        }

        // The list is empty when the reply has no abilities array, and it keeps the reply's order.
        return abilities;
    }
}
