/*
 * Wraps bridge commands for avatar expression parameters, expression menus, blendshapes,
 * materials, asset previews and shader presets. Each public async method checks its arguments
 * where it has any, sends one named command with a parameter set and a timeout through SendAsync,
 * then maps the returned JsonElement into bridge records. Parsing is lenient: array entries that
 * are not JSON objects are skipped, and a missing array gives an empty list or null, depending on
 * the method. The private Parse helpers for transitions, parameter defaults, toggles and rest
 * states use HasUnknownMarker to turn flagged or malformed entries into an unknown flag rather
 * than fail. ListMenuItemsAsync reads back menu overlays as the same BridgeMenuOverrideSpec
 * records that SyncMenuOverridesAsync sends.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>アバターのエクスプレッション・パラメータ構成を取得する。parameters 配列が無ければ Parameters は null。</summary>
    public async Task<BridgeAvatarParameters> GetAvatarParametersAsync(string avatarRootName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // Read-only queries in this file use FastCommandTimeout and pass isIdempotent: true. The
        // commands that change project or scene state pass false.
        var r = await SendAsync(
            "avatarParams",
            _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Parameters stays null only when the response has no parameters array. If the array is
        // present but every entry is skipped, the caller gets an empty list, so the two cases stay
        // apart.
        List<BridgeAvatarParameter>? parameters = null;
        // The ValueKind check must come first, because JsonElement.TryGetProperty throws
        // InvalidOperationException when the element is not an object.
        if (r.ValueKind == JsonValueKind.Object
            && r.TryGetProperty("parameters", out var params2)
            && params2.ValueKind == JsonValueKind.Array)
        {
            parameters = new List<BridgeAvatarParameter>();
            foreach (var item in params2.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object) continue;
                var name = Str(item, "name");
                // An entry whose name comes back with length zero is dropped, so every listed
                // parameter has a non-empty name.
                if (name.Length == 0) continue;
                parameters.Add(new BridgeAvatarParameter(
                    Name: name,
                    Bits: Int(item, "bits"),
                    Synced: Bool(item, "synced"),
                    Saved: Bool(item, "saved"),
                    OtherDriven: Bool(item, "otherDriven")));
            }
        }

        return new BridgeAvatarParameters(
            UsedBits: Int(r, "usedBits"),
            MaxBits: Int(r, "maxBits"),
            HasExpressionParameters: Bool(r, "hasExpressionParameters"),
            Parameters: parameters);
    }

    /// <summary>エクスプレッションメニューのエントリを取得する。items 配列が無ければ空。</summary>
    public async Task<BridgeMenuInventory> ListMenuItemsAsync(string avatarRootName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        var r = await SendAsync(
            "listMenuItems",
            _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Unlike the parameter list above, items is never null: a missing or non-array items
        // property gives an empty inventory.
        var items = new List<BridgeMenuItem>();
        if (r.ValueKind == JsonValueKind.Object
            && r.TryGetProperty("items", out var entries)
            && entries.ValueKind == JsonValueKind.Array)
        {
            foreach (var e in entries.EnumerateArray())
            {
                if (e.ValueKind != JsonValueKind.Object) continue;
                items.Add(new BridgeMenuItem(
                    Path: Str(e, "path"),
                    Name: Str(e, "name"),
                    Type: Str(e, "type"),
                    Source: Str(e, "source"),
                    ComponentPath: StrOrNull(e, "componentPath"),
                    HasIcon: Bool(e, "hasIcon"),
                    Parameter: StrOrNull(e, "parameter"),
                    ParamBits: IntOrNull(e, "paramBits"),
                    IconPath: StrOrNull(e, "iconPath"),
                    ParamRenamedAtBuild: Bool(e, "paramRenamedAtBuild"),
                    MenuName: StrOrNull(e, "menuName"),
                    RemovedAtBuild: Bool(e, "removedAtBuild"),
                    RemovedBy: RemovedBy(e)));
            }
        }

        // メニューオーバーレイも同じ応答から読む。
        return new BridgeMenuInventory(items, ParseMenuOverrides(r));
    }

    /// <summary>
    /// Returns null when removedBy is absent or not an array, and a list (possibly empty) when it
    /// is an array. This keeps "not reported" apart from "removed by nothing". StrList then reads
    /// the same property again.
    /// </summary>
    private static List<string>? RemovedBy(JsonElement entry)
        => entry.TryGetProperty("removedBy", out var arr) && arr.ValueKind == JsonValueKind.Array
            ? StrList(entry, "removedBy")
            : null;

    /// <summary>遷移配列を解析する。プロパティが無い・配列でないときは null を返し、
    /// 形が不正な遷移・条件は各遷移の unknown に畳む。</summary>
    private static List<BridgeFxTransition>? ParseTransitions(JsonElement state, string property)
    {
        // Returns null, not an empty list, so callers can tell an absent transition property from
        // a state that has zero transitions.
        if (!state.TryGetProperty(property, out var arr) || arr.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        var list = new List<BridgeFxTransition>();
        foreach (var t in arr.EnumerateArray())
        {
            // A non-object entry is kept as a placeholder with an empty source, no conditions and
            // the flag set. This keeps the list's count and order the same as the response array.
            if (t.ValueKind != JsonValueKind.Object)
            {
                list.Add(new BridgeFxTransition(string.Empty, Array.Empty<BridgeFxCondition>(), Unreadable: true));
                continue;
            }

            var conditions = new List<BridgeFxCondition>();
            // A transition is unknown if it carries any true unknown-style marker, has a missing
            // or empty from, has a bad condition, or lacks a conditions array. Each check below
            // can only set the flag, never clear it.
            bool tUnknown = HasUnknownMarker(t);
            // from が空・欠損の遷移は unknown 扱い。
            if (!tUnknown && StrOrNull(t, "from") is not { Length: > 0 })
            {
                tUnknown = true;
            }

            if (t.TryGetProperty("conditions", out var conds) && conds.ValueKind == JsonValueKind.Array)
            {
                // Good conditions are still kept when a sibling is bad. For example,
                // [{"parameter":"A","mode":"If"},{"parameter":""}] gives one condition, A, and the
                // transition is marked unknown.
                foreach (var cond in conds.EnumerateArray())
                {
                    if (cond.ValueKind == JsonValueKind.Object
                        && !HasUnknownMarker(cond)
                        && StrOrNull(cond, "parameter") is { Length: > 0 } parameter)
                    {
                        conditions.Add(new BridgeFxCondition(
                            Parameter: parameter,
                            Mode: Str(cond, "mode"),
                            Threshold: DoubleOrNull(cond, "threshold")));
                    }
                    else
                    {
                        tUnknown = true;
                    }
                }
            }
            else
            {
                // A transition with no conditions array is flagged, while a present but empty
                // array gives zero conditions and leaves the flag as it was.
                tUnknown = true;
            }

            // from is read with Str here even when the check above found it empty or missing. The
            // value then goes in together with the unknown flag.
            list.Add(new BridgeFxTransition(Str(t, "from"), conditions, tUnknown));
        }

        return list;
    }

    /// <summary>パラメータの既定値・同期設定を読む。プロパティが無ければ null。
    /// name の無い項目は捨て、unknown 印のある項目の既定値は null にする。</summary>
    private static List<BridgeFxParameterDefault>? ParseParameterDefaults(JsonElement entry)
    {
        // As with transitions, an absent or non-array property gives null rather than an empty
        // list.
        if (!entry.TryGetProperty("parameterDefaults", out var arr) || arr.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        var list = new List<BridgeFxParameterDefault>();
        foreach (var p in arr.EnumerateArray())
        {
            // The name is first checked through StrOrNull for a non-empty value, so the Str read
            // below only runs for entries that passed that check.
            if (p.ValueKind != JsonValueKind.Object || StrOrNull(p, "name") is not { Length: > 0 })
            {
                continue;
            }

            // An unknown marker anywhere on the entry forces DefaultValue to null even if a
            // numeric defaultValue is present. Name, Type and Synced are still read.
            list.Add(new BridgeFxParameterDefault(
                Name: Str(p, "name"),
                Type: Str(p, "type"),
                DefaultValue: HasUnknownMarker(p) ? null : DoubleOrNull(p, "defaultValue"),
                Synced: Bool(p, "synced")));
        }

        return list;
    }

    /// <summary>手動切替（furyToggle プロパティ）を読む。プロパティが無い・object でないときは null。
    /// 形が不正な objectAction は捨てず unknown へ畳む。</summary>
    private static BridgeFuryToggle? ParseFuryToggle(JsonElement entry)
    {
        if (!entry.TryGetProperty("furyToggle", out var fury) || fury.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        var actions = new List<BridgeFuryObjectAction>();
        // Unlike transitions, a missing or non-array objectActions does not mark the toggle
        // unknown. It simply gives an empty action list.
        bool unknown = HasUnknownMarker(fury);
        if (fury.TryGetProperty("objectActions", out var acts) && acts.ValueKind == JsonValueKind.Array)
        {
            foreach (var a in acts.EnumerateArray())
            {
                // An action is kept only if it is an object with no unknown marker and a non-empty
                // path. Any other entry is dropped from the list but sets unknown for the whole
                // toggle.
                if (a.ValueKind == JsonValueKind.Object
                    && !HasUnknownMarker(a)
                    && StrOrNull(a, "path") is { Length: > 0 } objectPath)
                {
                    actions.Add(new BridgeFuryObjectAction(objectPath, Str(a, "mode")));
                }
                else
                {
                    unknown = true;
                }
            }
        }

        return new BridgeFuryToggle(
            DefaultOn: Bool(fury, "defaultOn"),
            Slider: Bool(fury, "slider"),
            ObjectActions: actions,
            InvertRestLogic: Bool(fury, "invertRestLogic"),
            IncludeInRest: Bool(fury, "includeInRest"),
            Unknown: unknown);
    }

    /// <summary>オブジェクトの静止状態を読む。プロパティが無ければ null。
    /// path の無い項目は捨て、active が真偽値でない項目や unknown 印のある項目は unknown にする。</summary>
    private static List<BridgeFxObjectRest>? ParseObjectsAtRest(JsonElement entry)
    {
        // A missing or non-array objectsAtRest gives null. Entries that are not objects or lack a
        // non-empty path are filtered out entirely rather than flagged.
        if (!entry.TryGetProperty("objectsAtRest", out var arr) || arr.ValueKind != JsonValueKind.Array)
        {
            return null;
        }

        return arr.EnumerateArray()
            .Where(o => o.ValueKind == JsonValueKind.Object && StrOrNull(o, "path") is { Length: > 0 })
            .Select(o =>
            {
                var path = Str(o, "path");
                // defaultActive is always filled from Bool even when active is missing or not a
                // boolean. In that case the unknown flag set below is what tells callers not to
                // trust it.
                var defaultActive = Bool(o, "active");
                // forcedRest is three-valued: true or false only when the property is a JSON
                // boolean, and null when it is absent or any other kind, such as a string or
                // number.
                var forcedRest = o.TryGetProperty("forcedRest", out var fr)
                    && fr.ValueKind is JsonValueKind.True or JsonValueKind.False
                    ? fr.GetBoolean()
                    : (bool?)null;
                var forcedBy = StrOrNull(o, "forcedBy");
                // Short-circuiting matters here: act is only looked at when TryGetProperty found
                // it. An entry with "active":"yes" or no active at all is marked unknown.
                var unknown = HasUnknownMarker(o) || !o.TryGetProperty("active", out var act)
                    || act.ValueKind is not (JsonValueKind.True or JsonValueKind.False);
                return new BridgeFxObjectRest(path, defaultActive, forcedRest, forcedBy, unknown);
            })
            .ToList();
    }

    /// <summary>要素に true の "unknown" または "…Unknown" プロパティが立っているか。
    /// <paramref name="except"/> に渡した名前のプロパティは見ない。</summary>
    private static bool HasUnknownMarker(JsonElement element, string? except = null)
    {
        // Non-object elements, such as arrays, strings or null, never count as marked, so callers
        // still run their own ValueKind checks.
        if (element.ValueKind != JsonValueKind.Object)
        {
            return false;
        }

        foreach (var p in element.EnumerateObject())
        {
            // Only a literal JSON true counts, and the name match is ordinal and case-sensitive.
            // {"modeUnknown":true} and {"unknown":true} match, while {"unknown":false} and
            // {"isunknown":true} do not.
            if (p.Value.ValueKind == JsonValueKind.True
                && p.Name != except
                && (p.Name == "unknown" || p.Name.EndsWith("Unknown", StringComparison.Ordinal)))
            {
                // Returns on the first match, so one marked property is enough. No caller in this
                // file passes except, so with its null default every property name is checked.
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Writes menu overlays for the avatar. It uses the longer SceneCommandTimeout and
    /// isIdempotent: false, and sends the spec list unchanged under "overrides".
    /// </summary>
    public async Task<BridgeSyncMenuOverridesResult> SyncMenuOverridesAsync(
        string avatarRootName,
        IReadOnlyList<BridgeMenuOverrideSpec> overrideSpecs,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // Null specs throw, but an empty list is sent as it is.
        ArgumentNullException.ThrowIfNull(overrideSpecs);
        var r = await SendAsync(
            "syncMenuOverrides",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("overrides", overrideSpecs)),
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // Applied and Container are whatever the bridge reports back; they are not counted from
        // the specs that were sent.
        return new BridgeSyncMenuOverridesResult(Applied: Int(r, "applied"), Container: Str(r, "container"));
    }

    /// <summary>応答の overrides 配列からメニューオーバーレイを読む。無ければ空。</summary>
    private static List<BridgeMenuOverrideSpec> ParseMenuOverrides(JsonElement result)
    {
        // Never returns null: a missing or non-array overrides property gives an empty list, which
        // ListMenuItemsAsync passes straight into the inventory.
        var overrides = new List<BridgeMenuOverrideSpec>();
        if (result.ValueKind == JsonValueKind.Object
            && result.TryGetProperty("overrides", out var entries)
            && entries.ValueKind == JsonValueKind.Array)
        {
            foreach (var e in entries.EnumerateArray())
            {
                // Non-object entries are skipped. Object entries are kept even when path is empty,
                // unlike the project-material list further down.
                if (e.ValueKind != JsonValueKind.Object) continue;
                overrides.Add(new BridgeMenuOverrideSpec(
                    Path: Str(e, "path"),
                    Hide: Bool(e, "hide"),
                    MoveTo: StrOrNull(e, "moveTo"),
                    IconPath: StrOrNull(e, "iconPath")));
            }
        }

        return overrides;
    }

    /// <summary>指定した GameObject 配下の Renderer ごとのブレンドシェイプ名を返す。</summary>
    public async Task<IReadOnlyList<BridgeRendererBlendshapes>> ListBlendshapesAsync(
        string targetObjectName,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(targetObjectName);
        var r = await SendAsync(
            "listBlendshapes",
            _options.FastCommandTimeout,
            Params(("target", targetObjectName)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // One record per renderer entry. Non-object entries are skipped, and the blendshape names
        // are left in the order StrList returns them.
        var renderers = new List<BridgeRendererBlendshapes>();
        if (r.ValueKind == JsonValueKind.Object
            && r.TryGetProperty("renderers", out var entries)
            && entries.ValueKind == JsonValueKind.Array)
        {
            foreach (var e in entries.EnumerateArray())
            {
                if (e.ValueKind != JsonValueKind.Object) continue;
                renderers.Add(new BridgeRendererBlendshapes(
                    Renderer: Str(e, "renderer"),
                    Blendshapes: StrList(e, "blendshapes")));
            }
        }

        return renderers;
    }

    /// <summary>Renderer の指定スロットのマテリアルについて、シェーダープロパティ・キーワード等を返す。</summary>
    public async Task<BridgeMaterialDescription> DescribeMaterialAsync(
        string avatarRootName,
        string rendererPath,
        int slot,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // rendererPath is only checked for null, so an empty path is sent as it is, unlike
        // PreviewMaterialPropsAsync, which rejects it. A negative slot throws before anything is
        // sent, while slot 0 is accepted.
        ArgumentNullException.ThrowIfNull(rendererPath);
        ArgumentOutOfRangeException.ThrowIfNegative(slot);
        var r = await SendAsync(
            "describeMaterial",
            _options.FastCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("rendererPath", rendererPath), ("slot", slot)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        var properties = new List<BridgeShaderProperty>();
        if (r.ValueKind == JsonValueKind.Object
            && r.TryGetProperty("properties", out var entries)
            && entries.ValueKind == JsonValueKind.Array)
        {
            foreach (var e in entries.EnumerateArray())
            {
                if (e.ValueKind != JsonValueKind.Object) continue;
                // The arguments are positional, so their order must match the BridgeShaderProperty
                // constructor. Numeric, vector, color and texture fields are read as nullable, so
                // each property fills only the ones its type has.
                properties.Add(new BridgeShaderProperty(
                    Str(e, "name"),
                    Str(e, "type"),
                    StrList(e, "flags"),
                    StrList(e, "attributes"),
                    DoubleOrNull(e, "rangeMin"),
                    DoubleOrNull(e, "rangeMax"),
                    DoubleOrNull(e, "value"),
                    NumListOrNull(e, "valueVector"),
                    StrOrNull(e, "colorHex"),
                    StrOrNull(e, "texturePath"),
                    NumListOrNull(e, "tilingOffset")));
            }
        }

        // Also positional. The shader properties list goes last, after the material-level fields
        // read from the top of the response.
        return new BridgeMaterialDescription(
            Str(r, "materialName"),
            Str(r, "materialPath"),
            Str(r, "shaderName"),
            Bool(r, "locked"),
            Int(r, "renderQueue"),
            StrList(r, "enabledKeywords"),
            properties);
    }

    /// <summary>アセットのプレビュー画像（PNG）を取得する。</summary>
    public async Task<BridgeAssetPreview> GetAssetPreviewAsync(
        string assetPath,
        int maxSize = 128,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(assetPath);
        // maxSize is not checked here and is sent as it is, with 128 as the default.
        var r = await SendAsync(
            "getAssetPreview",
            _options.FastCommandTimeout,
            Params(("path", assetPath), ("maxSize", maxSize)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // png starts as an empty array, so the result never carries a null byte array. A missing,
        // empty or undecodable pngBase64 all end up as zero bytes.
        var png = Array.Empty<byte>();
        var pngBase64 = StrOrNull(r, "pngBase64");
        if (pngBase64 is { Length: > 0 })
        {
            try
            {
                png = Convert.FromBase64String(pngBase64);
            }
            catch (FormatException)
            {
                // 不正な Base64 は空バイトのまま「プレビューなし」として扱う。
            }
        }

        // Width, Height and Source are read from the response whether or not decoding succeeded,
        // so a caller should judge "no preview" by the Png length.
        return new BridgeAssetPreview(
            Png: png,
            Width: Int(r, "width"),
            Height: Int(r, "height"),
            Source: StrOrNull(r, "source"));
    }

    /// <summary>プロジェクト内のマテリアルを列挙する。path の無い項目は捨てる。</summary>
    public async Task<IReadOnlyList<BridgeProjectMaterial>> ListProjectMaterialsAsync(CancellationToken cancellationToken = default)
    {
        // Params() is called with no pairs because this command lists the whole project and takes
        // no arguments.
        var r = await SendAsync(
            "listProjectMaterials",
            _options.FastCommandTimeout,
            Params(),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        var materials = new List<BridgeProjectMaterial>();
        if (r.ValueKind == JsonValueKind.Object
            && r.TryGetProperty("materials", out var arr) && arr.ValueKind == JsonValueKind.Array)
        {
            foreach (var item in arr.EnumerateArray())
            {
                if (item.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }

                var assetPath = Str(item, "path");
                // Entries with no path are dropped so that every listed material has an asset
                // path. Name and shader name may still be empty.
                if (string.IsNullOrEmpty(assetPath))
                {
                    continue;
                }

                // An empty mainTexturePath is turned into null, so callers only need to test for
                // null.
                materials.Add(new BridgeProjectMaterial(
                    Path: assetPath,
                    Name: Str(item, "name"),
                    ShaderName: Str(item, "shaderName"),
                    Locked: Bool(item, "locked"),
                    ShaderMissing: Bool(item, "shaderMissing"),
                    MainTexturePath: StrOrNull(item, "mainTexturePath") is { Length: > 0 } texturePath ? texturePath : null));
            }
        }

        return materials;
    }

    /// <summary>指定ファミリーのシェーダープリセットを列挙する。</summary>
    public async Task<IReadOnlyList<BridgeShaderPreset>> ListShaderPresetsAsync(string family, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(family);
        var r = await SendAsync(
            "listShaderPresets",
            _options.FastCommandTimeout,
            Params(("family", family)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Every object entry becomes a preset, even with an empty assetPath. The Japanese name and
        // category stay null when they are absent.
        var list = new List<BridgeShaderPreset>();
        if (r.ValueKind == JsonValueKind.Object
            && r.TryGetProperty("presets", out var entries)
            && entries.ValueKind == JsonValueKind.Array)
        {
            foreach (var e in entries.EnumerateArray())
            {
                if (e.ValueKind != JsonValueKind.Object) continue;
                list.Add(new BridgeShaderPreset(
                    AssetPath: Str(e, "assetPath"),
                    Name: Str(e, "name"),
                    NameJa: StrOrNull(e, "nameJa"),
                    Category: StrOrNull(e, "category")));
            }
        }

        return list;
    }

    /// <summary>シェーダープリセットの内容を読む。renderQueue が数値でなければ null。</summary>
    public async Task<BridgeShaderPresetDiff> ReadShaderPresetAsync(string assetPath, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(assetPath);
        var r = await SendAsync(
            "readShaderPreset",
            _options.FastCommandTimeout,
            Params(("assetPath", assetPath)),
            isIdempotent: true,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Unlike the Str and StrOrNull helpers, renderQueue is read directly, so the object check
        // comes first to keep TryGetProperty from throwing. A numeric value that is fractional or
        // outside Int32 range makes GetInt32 throw.
        return new BridgeShaderPresetDiff(
            Shader: StrOrNull(r, "shader"),
            RenderQueue: r.ValueKind == JsonValueKind.Object && r.TryGetProperty("renderQueue", out var rq) && rq.ValueKind == JsonValueKind.Number
                ? rq.GetInt32()
                : null,
            Colors: KeyedStrMap(r, "colors"),
            Floats: KeyedNumMap(r, "floats"),
            Vectors: KeyedNumListMap(r, "vectors"),
            Textures: KeyedStrMap(r, "textures"),
            TexturesST: KeyedNumListMap(r, "texturesST"));
    }

    /// <summary>マテリアルのロック状態を切り替える。</summary>
    public async Task<BridgeMaterialLockState> SetMaterialLockedAsync(string materialPath, bool locked, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(materialPath);
        // Changes asset state, so it uses SceneCommandTimeout and isIdempotent: false.
        var r = await SendAsync(
            "setMaterialLocked",
            _options.SceneCommandTimeout,
            Params(("materialPath", materialPath), ("locked", locked)),
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);
        // The returned state is the locked flag and shader name the bridge reports after the
        // change, not the requested locked value echoed back.
        return new BridgeMaterialLockState(Bool(r, "locked"), Str(r, "shaderName"));
    }

    /// <summary>マテリアルの上書き設定をアバターへ適用する。</summary>
    public async Task<BridgeSyncMaterialsResult> SyncMaterialOverridesAsync(
        string avatarRootName,
        IReadOnlyList<BridgeMaterialOverrideSpec> overrideSpecs,
        bool tolerant = false,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentNullException.ThrowIfNull(overrideSpecs);
        // tolerant is always sent, false included, unlike the optional dictionaries in
        // PreviewMaterialPropsAsync.
        var r = await SendAsync(
            "syncMaterialOverrides",
            _options.SceneCommandTimeout,
            Params(("avatarRoot", avatarRootName), ("overrides", overrideSpecs), ("tolerant", tolerant)),
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // Counts and lists come straight from the response. The two string lists report per-item
        // restore failures and skipped properties rather than throwing.
        return new BridgeSyncMaterialsResult(
            Applied: Int(r, "applied"),
            Restored: Int(r, "restored"),
            DeletedCopies: Int(r, "deletedCopies"),
            CopiesFolder: Str(r, "copiesFolder"),
            RestoreFailures: StrList(r, "restoreFailures"),
            SkippedProps: StrList(r, "skippedProps"));
    }

    /// <summary>
    /// Sends temporary material property values for one renderer slot and returns how many were
    /// applied and which were skipped. It uses the fast timeout but passes isIdempotent: false.
    /// slot is not range-checked here, unlike in DescribeMaterialAsync.
    /// </summary>
    public async Task<BridgeMaterialPreviewResult> PreviewMaterialPropsAsync(
        string avatarRootName,
        string rendererPath,
        int slot,
        IReadOnlyDictionary<string, string>? colors = null,
        IReadOnlyDictionary<string, double>? floats = null,
        IReadOnlyDictionary<string, IReadOnlyList<double>>? vectors = null,
        IReadOnlyDictionary<string, IReadOnlyList<double>>? textureST = null,
        CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        ArgumentException.ThrowIfNullOrEmpty(rendererPath);

        // null や空の辞書は送らない。
        var extra = Params(
            ("avatarRoot", avatarRootName),
            ("rendererPath", rendererPath),
            ("slot", slot));
        // The dictionaries are stored under their own keys next to the three base pairs. If none
        // is set, only avatarRoot, rendererPath and slot are sent.
        if (colors is { Count: > 0 }) extra["colors"] = colors;
        if (floats is { Count: > 0 }) extra["floats"] = floats;
        if (vectors is { Count: > 0 }) extra["vectors"] = vectors;
        if (textureST is { Count: > 0 }) extra["textureST"] = textureST;

        var r = await SendAsync(
            "previewMaterialProps",
            _options.FastCommandTimeout,
            extra,
            isIdempotent: false,
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // SkippedProps lists names the bridge did not apply, so a partial preview is reported
        // rather than raised as an error.
        return new BridgeMaterialPreviewResult(
            Applied: Int(r, "applied"),
            SkippedProps: StrList(r, "skippedProps"));
    }
}
