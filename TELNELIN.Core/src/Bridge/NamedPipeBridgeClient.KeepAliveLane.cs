/*
 * Manages the lifecycle of the keep-alive lane's single pipe connection and adds three bridge
 * queries that decode editor replies into typed records. OpenAsync reuses the current pipe while
 * it stays connected and within the idle limit; otherwise it closes it, connects again through the
 * owning client, and rebuilds the writer and line reader around the new stream. Close and Dispose
 * share the _pipe, _writer and _reader fields with OpenAsync. Each public query checks its
 * arguments, sends one named command through SendAsync with a timeout taken from the options, then
 * walks the JSON reply, skipping non-object entries and returning empty lists when an expected
 * array is absent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace TELNELIN.Core.Bridge;

public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>One dedicated keep-alive connection: opened on first use, reopened when
    /// the link drops or idles past <see cref="BridgeOptions.KeepAliveIdleLimit"/>,
    /// closed on dispose.</summary>
    private sealed partial class KeepAliveLane : IDisposable
    {
        /// <summary>
        /// Builds the ConnectionLost error for an I/O failure in mid-request, naming the request's
        /// method and keeping the IOException as the inner exception.
        /// </summary>
        private static BridgeException Lost(BridgeRequest request, IOException e) =>
            new(BridgeErrorCode.ConnectionLost, $"connection dropped during '{request.Method}' (domain reload or editor crash?)", e);

        /// <summary>True when the live connection was reused; false when it (re)connected.</summary>
        private async Task<bool> OpenAsync(CancellationToken cancellationToken, CancellationToken callerToken)
        {
            // Reads the field once so the connection check and the reuse decision look at the same
            // pipe instance.
            var pipe = _pipe;
            // Reuse needs both a connected pipe and idle time under KeepAliveIdleLimit; for
            // example, with a 30-second limit and a last use 40 seconds ago, the lane reconnects
            // even though the pipe still reports IsConnected.
            if (pipe is { IsConnected: true } && _client._time.GetElapsedTime(_lastUsed) < _client._options.KeepAliveIdleLimit)
            {
                return true;
            }

            // Disposes the old reader and pipe before connecting, so if ConnectAsync throws, the
            // fields are left null rather than holding a dead stream.
            Close();
            var p = await _client.ConnectAsync(cancellationToken, callerToken).ConfigureAwait(false);
            _pipe = p;
            // The writer emits no UTF-8 byte order mark and uses the default buffer size (-1).
            // AutoFlush pushes each write straight to the pipe, and leaveOpen keeps the pipe owned
            // by Close rather than by the writer.
            _writer = new StreamWriter(p, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false), bufferSize: -1, leaveOpen: true) { AutoFlush = true };
            _reader = new BridgeLineReader(p);
            // The idle clock starts only when a new connection is made here; the reuse path above
            // returns without touching _lastUsed.
            _lastUsed = _client._time.GetTimestamp();
            return false;
        }

        private void Close()
        {
            // Disposes the reader first and then the pipe. The writer is only dropped, because
            // with leaveOpen set its disposal would not release the pipe.
            _reader?.Dispose();
            _pipe?.Dispose();
            _pipe = null;
            _writer = null;
            _reader = null;
        }

        public void Dispose()
        {
            Close();
            // Closes the connection before disposing the gate, after which the lane cannot be used
            // again.
            _gate.Dispose();
        }
    }

    /// <summary>
    /// Returns one entry per renderer object in the reply, each holding its blendshapes.
    /// </summary>
    public async Task<IReadOnlyList<BridgeRendererBlendshapeState>> ListBlendshapeStateAsync(string avatarRootName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // Sends listBlendshapeState under FastCommandTimeout, with the avatar root as the only
        // parameter.
        var response = await SendAsync("listBlendshapeState", _options.FastCommandTimeout, Params(("avatarRoot", avatarRootName)), true, null, null, false, false, cancellationToken).ConfigureAwait(false);
        var result = new List<BridgeRendererBlendshapeState>();
        // If the reply is not an object or has no renderers array, the method returns an empty
        // list instead of throwing.
        if (response.ValueKind == JsonValueKind.Object && response.TryGetProperty("renderers", out var renderers) && renderers.ValueKind == JsonValueKind.Array)
        {
            foreach (var entry in renderers.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                var shapes = new List<BridgeBlendshapeState>();
                if (entry.TryGetProperty("shapes", out var arr) && arr.ValueKind == JsonValueKind.Array)
                {
                    foreach (var shape in arr.EnumerateArray())
                    {
                        if (shape.ValueKind != JsonValueKind.Object)
                        {
                            continue;
                        }
                        // Each weight is read as a double and narrowed to float, so very precise
                        // values lose digits.
                        shapes.Add(new BridgeBlendshapeState(
                            Name: Str(shape, "name"),
                            Weight: (float)Double(shape, "weight"),
                            Reserved: Bool(shape, "reserved")));
                    }
                }
                // A renderer is still added when it has no shapes array, and its Shapes list is
                // then empty.
                result.Add(new BridgeRendererBlendshapeState(
                    Path: Str(entry, "path"),
                    Name: Str(entry, "name"),
                    Active: Bool(entry, "active"),
                    Shapes: shapes));
            }
        }
        return result;
    }

    public async Task<IReadOnlyList<BridgeRendererMaterials>> ListMaterialsAsync(string avatarRootName, BridgeMaterialPropertyQuery query, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(query);
        // Forwards the query's property lists and AllColors flag unchanged as command parameters.
        var response = await SendAsync("listMaterials", _options.FastCommandTimeout, Params(
            ("avatarRoot", avatarRootName),
            ("colorProps", query.ColorProps),
            ("floatProps", query.FloatProps),
            ("textureProps", query.TextureProps),
            ("allColors", query.AllColors)), true, null, null, true, false, cancellationToken).ConfigureAwait(false);
        var result = new List<BridgeRendererMaterials>();
        if (response.ValueKind == JsonValueKind.Object && response.TryGetProperty("renderers", out var renderers) && renderers.ValueKind == JsonValueKind.Array)
        {
            foreach (var entry in renderers.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                var slots = new List<BridgeMaterialSlot>();
                if (entry.TryGetProperty("slots", out var arr) && arr.ValueKind == JsonValueKind.Array)
                {
                    foreach (var slot in arr.EnumerateArray())
                    {
                        if (slot.ValueKind != JsonValueKind.Object)
                        {
                            continue;
                        }

                        // Colors and Textures both use NamedValueMap but read different inner
                        // keys, "value" for colors and "path" for textures. Floats go through
                        // NamedNumberMap.
                        slots.Add(new BridgeMaterialSlot(
                            Slot: Int(slot, "slot"),
                            MaterialName: StrOrNull(slot, "materialName"),
                            MaterialPath: Str(slot, "materialPath"),
                            ShaderName: Str(slot, "shaderName"),
                            TelnelinCopy: Bool(slot, "telnelinCopy"),
                            OriginalPath: StrOrNull(slot, "originalPath"),
                            Locked: Bool(slot, "locked"),
                            Colors: NamedValueMap(slot, "colors", "value"),
                            Floats: NamedNumberMap(slot, "floats", "value"),
                            Textures: NamedValueMap(slot, "textures", "path"),
                            AutoLockPending: Bool(slot, "autoLockPending")));
                    }
                }

                // Slots are collected before the renderer record is built, so malformed slot
                // entries are left out while the renderer is kept.
                result.Add(new BridgeRendererMaterials(
                    Path: Str(entry, "path"),
                    Name: Str(entry, "name"),
                    Slots: slots,
                    Active: Bool(entry, "active")));
            }
        }
        return result;
    }

    /// <summary>
    /// Sends the full anchor list for one avatar root and reports the counts and per-anchor
    /// outcomes the editor returns.
    /// </summary>
    public async Task<BridgeSyncAnchorsResult> SyncAnchorsAsync(string avatarRootName, IReadOnlyList<BridgeAnchorSpec> anchors, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(anchors);
        // Each anchor is turned into a plain dictionary row so it serializes as a JSON object, and
        // the list is presized to the anchor count.
        var rows = new List<Dictionary<string, object?>>(anchors.Count);
        foreach (var anchor in anchors)
        {
            // The id uses the "D" format: 32 hex digits in hyphen-separated groups, with no
            // braces.
            rows.Add(new Dictionary<string, object?>
            {
                ["id"] = anchor.Id.ToString("D"),
                ["name"] = anchor.Name,
                ["bonePath"] = anchor.BonePath,
                ["position"] = Components(anchor.Position),
                ["rotation"] = Components(anchor.Rotation),
                ["scale"] = Components(anchor.Scale),
            });
        }

        // Uses SceneCommandTimeout instead of the fast timeout used by the list queries.
        var response = await SendAsync("syncAnchors", _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("anchors", rows)), false, null, null, false, false, cancellationToken).ConfigureAwait(false);

        var touched = new List<BridgeAnchorPath>();
        if (response.ValueKind == JsonValueKind.Object && response.TryGetProperty("anchors", out var arr)
            && arr.ValueKind == JsonValueKind.Array)
        {
            foreach (var entry in arr.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                // Entries whose id is missing or does not parse as a Guid are dropped rather than
                // reported.
                if (GuidOrNull(entry, "id") is { } id)
                {
                    touched.Add(new BridgeAnchorPath(id, Str(entry, "path")));
                }
            }
        }

        var stale = new List<BridgeStaleAnchor>();
        if (response.ValueKind == JsonValueKind.Object && response.TryGetProperty("stale", out var st) && st.ValueKind == JsonValueKind.Array)
        {
            foreach (var entry in st.EnumerateArray())
            {
                if (entry.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                // Stale entries follow the same rule, and their bone path is read from "bonePath"
                // rather than "path".
                if (GuidOrNull(entry, "id") is { } id)
                {
                    stale.Add(new BridgeStaleAnchor(id, Str(entry, "bonePath")));
                }
            }
        }

        // The counts come from top-level fields through Int, while blocked and followed rows are
        // decoded by their own helpers from the same reply.
        return new BridgeSyncAnchorsResult(
            Applied: Int(response, "applied"),
            Created: Int(response, "created"),
            Renamed: Int(response, "renamed"),
            Moved: Int(response, "moved"),
            Removed: Int(response, "removed"),
            Anchors: touched,
            Blocked: AnchorRows(response, "blocked"),
            Stale: stale,
            Followed: FollowedRows(response));
    }
}
