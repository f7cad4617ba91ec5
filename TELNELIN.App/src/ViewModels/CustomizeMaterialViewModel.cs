using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>One renderer material's effective values — its current values overlaid
/// with the panel's edits. Bound slot rows are hosted in a template; the panel
/// drives them all back into the one open material.
/// </summary>
public sealed partial class CustomizeMaterialViewModel : BoundObject
{
    private readonly CustomizePanelViewModel _owner;

    internal Dictionary<string, string> ColorOverrides { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, double> FloatOverrides { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, double[]> VectorOverrides { get; } = new(StringComparer.Ordinal);
    internal HashSet<string> KeywordsOnOverrides { get; } = new(StringComparer.Ordinal);
    internal HashSet<string> KeywordsOffOverrides { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, string> TexturePropOverrides { get; } = new(StringComparer.Ordinal);
    internal Dictionary<string, double[]> TextureTilingOverrides { get; } = new(StringComparer.Ordinal);

    // Keyword per gate property, taken from the shader catalog sections — used to
    // flip the keyword lists the moment a gate value changes.
    private Dictionary<string, string>? _gateKeywords;

    public BoundCollection<TextureCandidate> Variants { get; } = new();

    internal CustomizeMaterialViewModel(CustomizePanelViewModel owner,
        MaterialSlotView view, IReadOnlyList<TextureCandidate> variants)
    {
        _owner = owner;
        View = view;
        CustomizationId = view.CustomizationId;
        IsLinked = view.Linked;

        foreach (var slot in view.Colors)
        {
            if (slot.OverrideHex is { } hex)
            {
                ColorOverrides[slot.Property] = hex;
            }
        }
        HueOverride = view.Hue?.Override;
        HuePercent = view.Hue is { } hue
            ? CustomizePanelViewModel.HueToPercent(hue, HueOverride ?? hue.Current)
            : 0;
        TextureOverride = view.MainTexture?.OverridePath;
        foreach (var variant in variants)
        {
            Variants.Add(variant);
        }

        // Rehydrate overrides from the material's last curation entry, so what
        // the panel shows is what the material currently carries — not its
        // un-customized values. Hue-band and main-texture properties are seeded
        // by their own fields above.
        var handled = new HashSet<string>(StringComparer.Ordinal);
        if (view.Hue is { } rehydrateHue)
        {
            handled.Add(rehydrateHue.Property);
            foreach (var gate in rehydrateHue.Gates)
            {
                handled.Add(gate.Property);
            }
        }
        // Hue gates stay out of FloatOverrides — the hue band is their one source of truth.
        foreach (var (property, value) in view.OverrideFloats ?? new Dictionary<string, double>())
        {
            // Hue and gate properties are skipped, so a reopened material never holds the band
            // value both in HueOverride and in FloatOverrides.
            if (!handled.Contains(property))
            {
                FloatOverrides[property] = value;
            }
        }
        foreach (var (property, hex) in view.OverrideColors ?? new Dictionary<string, string>())
        {
            // TryAdd keeps the per-slot OverrideHex seeded above when both sources name the same
            // property.
            ColorOverrides.TryAdd(property, hex);
        }
        if (view.OverrideEntry is { } entry)
        {
            ShaderNameOverride = entry.ShaderName;
            RenderQueueOverride = entry.RenderQueue;
            // An empty swap path is treated as no swap, so the swap badge and ResetVisibility stay
            // hidden for it.
            SwapOverride = entry.SwapMaterialPath is { Length: > 0 } swapPath
                ? swapPath : null;
            foreach (var vec in entry.Vectors)
            {
                VectorOverrides[vec.Name] = [vec.X, vec.Y, vec.Z, vec.W];
            }
            foreach (var keyword in entry.KeywordsOn)
            {
                KeywordsOnOverrides.Add(keyword);
            }
            foreach (var keyword in entry.KeywordsOff)
            {
                KeywordsOffOverrides.Add(keyword);
            }
            foreach (var tex in entry.Textures)
            {
                // Tiling is keyed by the entry's own texture name, the main
                // texture included.
                if (tex.HasTiling)
                {
                    // HasTiling is taken to guarantee all four scale and offset values; the
                    // null-forgiving reads throw if any one of them is missing.
                    TextureTilingOverrides[tex.Name] = [
                        tex.ScaleX!.Value, tex.ScaleY!.Value,
                        tex.OffsetX!.Value, tex.OffsetY!.Value,
                    ];
                }
                // The main texture's path comes from MainTexture.OverridePath above, so it is kept
                // out of TexturePropOverrides.
                if (string.Equals(tex.Name, view.MainTexture?.Property, StringComparison.Ordinal))
                {
                    continue;
                }
                if (tex.Clear)
                {
                    // A cleared texture is stored as an empty path, which stays distinct from
                    // having no override for that property.
                    TexturePropOverrides[tex.Name] = string.Empty;
                }
                else if (tex.AssetPath is { Length: > 0 })
                {
                    TexturePropOverrides[tex.Name] = tex.AssetPath;
                }
            }
        }
    }

    internal MaterialSlotView View { get; }

    internal Guid? CustomizationId { get; set; }

    [ObservableProperty]
    public partial bool IsLinked { get; set; }

    public Visibility UnlinkedBadgeVisibility => IsLinked ? Visibility.Collapsed : Visibility.Visible;

    internal bool IsRelinking { get; set; }

    public void Unlink()
    {
        if (!IsLinked)
        {
            return;
        }

        // The customization id is dropped before the push, so the pushed entry is no longer tied
        // to its previous link.
        IsLinked = false;
        CustomizationId = null;
        _owner.PushEntry(this, commit: true);
    }

    public Task RelinkAsync() => _owner.RelinkMaterialAsync(this);

    private Dictionary<string, string> GateKeywords
    {
        get
        {
            // Built lazily on first use and cached for the view's lifetime; the catalog is not
            // read again after a shader swap.
            if (_gateKeywords is null)
            {
                _gateKeywords = new(StringComparer.Ordinal);
                foreach (var section in ShaderPropertyCatalog.For(View.Family)?.Sections
                    ?? Array.Empty<ShaderCatalogSection>())
                {
                    if (section?.EnableProperty is { } gate && section.EnableKeyword is { } keyword)
                    {
                        // TryAdd keeps the first section's keyword when a gate repeats, instead of
                        // throwing.
                        _gateKeywords.TryAdd(gate, keyword);   // a gate may repeat across sections
                    }
                }
            }
            return _gateKeywords;
        }
    }

    /// <summary>Shader baseline — null = follow the live shader.</summary>
    internal string? ShaderNameOverride { get; set; }

    /// <summary>The project-relative path of the curation entry's
    /// <c>swapMaterialPath</c>, null when this material isn't swapped.
    /// User actions go through <see cref="SetMaterialSwap"/>/<see cref="ClearMaterialSwap"/>,
    /// which push the curation edit.</summary>
    internal string? SwapOverride { get; private set; }

    /// <summary>Render-queue override — null = follow the asset baseline.</summary>
    internal int? RenderQueueOverride { get; set; }

    internal double? HueOverride { get; private set; }

    internal string? TextureOverride { get; private set; }

    public string DisplayName => View.RendererName;
    public string MaterialName => View.MaterialName;
    public string PickerLabel => View.RendererName + " · " + View.MaterialName;

    [ObservableProperty]
    public partial double HuePercent { get; set; }

    public Visibility HueVisibility =>
        View.Hue is not null && !View.Locked ? Visibility.Visible : Visibility.Collapsed;

    public Visibility LockedVisibility =>
        View.Locked ? Visibility.Visible : Visibility.Collapsed;

    public string ShaderFamilyLabel => FamilyLabel(View.Family);

    internal static string FamilyLabel(ShaderFamily family) => family switch
    {
        ShaderFamily.LilToon => "lilToon",
        ShaderFamily.Poiyomi => "Poiyomi",
        ShaderFamily.Uts => "UTS",
        ShaderFamily.Sunao => "Sunao",
        _ => string.Empty,
    };

    public Visibility ShaderFamilyVisibility =>
        ShaderFamilyLabel.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

    public Visibility ResetVisibility =>
        ColorOverrides.Count > 0 || FloatOverrides.Count > 0 || VectorOverrides.Count > 0
        || KeywordsOnOverrides.Count > 0 || KeywordsOffOverrides.Count > 0
        || TexturePropOverrides.Count > 0 || TextureTilingOverrides.Count > 0
        || HueOverride is not null || TextureOverride is not null
        || ShaderNameOverride is not null || RenderQueueOverride is not null
        || SwapOverride is not null
            ? Visibility.Visible
            : Visibility.Collapsed;

    /// <summary>The Unity lock is the one thing the user cannot undo — offer the
    /// switch inside their own window rather than routing them to Designer.</summary>
    public Visibility UnlockVisibility =>
        View.Locked ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>Byline text — "swap: &lt;file name&gt;", empty when unswapped.</summary>
    public string SwapBadgeText => SwapOverride is { } path
        ? string.Format(System.Globalization.CultureInfo.CurrentCulture,
            _owner.Strings["Customize_SwapBadgeFormat"],
            System.IO.Path.GetFileNameWithoutExtension(path))
        : string.Empty;

    public Visibility SwapBadgeVisibility =>
        SwapOverride is not null ? Visibility.Visible : Visibility.Collapsed;

    private void NotifySwapBadgeChanged()
    {
        OnPropertyChanged(nameof(SwapBadgeText));
        OnPropertyChanged(nameof(SwapBadgeVisibility));
    }

    internal void SetModuleFloat(string property, double value, bool commit)
    {
        FloatOverrides[property] = value;
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit);
    }

    /// <summary>Turn a module on unless it already is — a no-op when the property has
    /// no effective value or its effective value already equals enableValue.</summary>
    internal void EnsureModuleEnabled(string property, double enableValue)
    {
        // A property with no effective value is left alone, so this never adds an override for a
        // property the material lacks.
        if (ModuleFloat(property) is { } current && current != enableValue)
        {
            SetModuleFloat(property, enableValue, commit: true);
        }
    }

    /// <summary>The effective shader: this window's curation edit over the live
    /// shader, so mode swaps chain from the right anchor.</summary>
    internal string EffectiveShaderName => ShaderNameOverride ?? View.ShaderName;

    /// <summary>Swap the render mode (<see cref="LilToonRenderingModes.Swap"/>). The
    /// shader and its plumbing floats form one curation edit. One push per selection;
    /// no-op on no swap.</summary>
    internal void SetLilRenderingMode(LilRenderingMode mode)
    {
        if (!ApplyLilRenderingMode(mode))
        {
            return;
        }
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit: true);
    }

    /// <summary>The render-mode mutation without the entry push — shared by
    /// <see cref="SetLilRenderingMode"/> (commit) and preset merge (ride on the
    /// plan's single push). False on no swap.</summary>
    private bool ApplyLilRenderingMode(LilRenderingMode mode)
    {
        // Returns false when no effective shader exists, the shader has no swap for this mode, or
        // the swap lands on the same shader, so re-selecting the current mode pushes nothing.
        if (EffectiveShaderName is not { } current
            || LilToonRenderingModes.Swap(current, mode) is not { } swap
            || string.Equals(swap.Shader, current, StringComparison.Ordinal))
        {
            return false;
        }
        // The shader and its swap floats are set together, so a single push carries the whole mode
        // change.
        ShaderNameOverride = swap.Shader;
        foreach (var (property, value) in swap.Floats)
        {
            FloatOverrides[property] = value;
        }
        return true;
    }

    /// <summary>Any module color (tokenized, not hex; opacity ignored). An HDR-pair
    /// color writes its hex and intensity floats through <see cref="ApplyHdr"/>.</summary>
    internal void SetModuleColor(string property, Windows.UI.Color color, bool commit)
    {
        var hex = CustomizePanelViewModel.ToHex(color);
        var binding = UnifiedModules.HdrIntensityFor(View.Family, property);
        // A pair color whose state can't be decided falls back to a plain hex override, so the
        // edit still lands even without its intensity channels.
        if (binding is null || !ApplyHdr(binding, hex, null))
        {
            ColorOverrides[property] = hex;
        }
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit);
    }

    /// <summary>The intensity of the pair that owns <paramref name="binding"/>.
    /// Writes its channels as ONE push.</summary>
    internal void SetModuleHdrIntensity(FamilyBinding binding, double value, bool commit)
    {
        if (!ApplyHdr(binding, null, value))
        {
            return;
        }
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit);
    }

    /// <summary>The material's current HDR-pair value (its own overrides over the
    /// live snapshot); null when it can't be decided.</summary>
    internal HdrColorState? ModuleHdrState(FamilyBinding binding)
        => HdrColorIntensity.Read(binding, new HdrColorSurfaces(
            FloatOverrides, ColorOverrides, View.LiveFloats, View.LiveColors));

    /// <summary>The material's current hex for a color — the HDR-pair hex when the
    /// pair's state can be decided, else the plain color hex.</summary>
    internal string? ModuleSwatchHex(string property)
        => UnifiedModules.HdrIntensityFor(View.Family, property) is { } b
            && ModuleHdrState(b) is { } state
            ? state.Hex
            : ModuleColorHex(property);

    /// <summary>Write a pair's hex/intensity into this material's overrides. False
    /// only when the channel can't be decided.</summary>
    private bool ApplyHdr(FamilyBinding binding, string? hex, double? intensity)
    {
        if (ModuleHdrState(binding) is not { } state)
        {
            return false;
        }
        // Write gets the current pair state, so a null hex or a null intensity keeps that
        // channel's current value.
        var write = HdrColorIntensity.Write(binding, state, hex, intensity);
        ColorOverrides[binding.Property] = write.Hex;
        foreach (var (key, value) in write.Floats)
        {
            FloatOverrides[key] = value;
        }
        return true;
    }

    /// <summary>A plain color override must not leave stale intensity components
    /// behind — pure color paths call this.</summary>
    private void DropColorComponents(string property)
    {
        foreach (var key in HdrColorIntensity.ComponentKeys(property))
        {
            FloatOverrides.Remove(key);
        }
    }

    /// <summary>A Vector slot — four floats.</summary>
    internal void SetVectorOverride(string property, double[] value, bool commit)
    {
        VectorOverrides[property] = value;
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit);
    }

    /// <summary>
    /// Sets a gate property along with its on/off keyword in one entry, and
    /// keeps the keyword lists coherent. keyword is null for gates without one.
    /// </summary>
    internal void SetSectionEnable(string property, bool on, double enableValue, string? keyword)
    {
        // Off always writes 0, whatever enableValue is; the keyword lists are then moved to match,
        // so one keyword is never in both sets.
        FloatOverrides[property] = on ? enableValue : 0;
        if (keyword is not null)
        {
            if (on)
            {
                KeywordsOnOverrides.Add(keyword);
                KeywordsOffOverrides.Remove(keyword);
            }
            else
            {
                KeywordsOnOverrides.Remove(keyword);
                KeywordsOffOverrides.Add(keyword);
            }
        }
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit: true);
    }

    /// <summary>
    /// Scale &amp; offset of a texture property.
    /// </summary>
    internal void SetTextureTiling(string property, double[] scaleOffset, bool commit)
    {
        TextureTilingOverrides[property] = scaleOffset;
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit);
    }

    /// <summary>Thumbnail for a candidate asset (delegated to the panel).</summary>
    internal Task<string?> GetThumbnailAsync(string assetPath)
        => _owner.GetProjectThumbnailAsync(assetPath);

    /// <summary>
    /// Sets a per-shader texture property. The main picture goes through
    /// <see cref="SetImportedTexture"/>; anything else is a plain texture override.
    /// </summary>
    internal void SetTextureProp(string property, string assetPath)
    {
        // The main texture goes through TextureOverride, so it is never written into
        // TexturePropOverrides.
        if (string.Equals(property, View.MainTexture?.Property, StringComparison.Ordinal))
        {
            SetImportedTexture(assetPath);
            return;
        }
        TexturePropOverrides[property] = assetPath;
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit: true);
    }

    /// <summary>Merge a source shader's preset diff: colors, floats and vectors by
    /// property name, textures by property — the main slot stores through its own
    /// lane. One entry push at the end. Returns the count of applied values.</summary>
    internal int MergePresetDiff(BridgeShaderPresetDiff diff)
    {
        var total = 0;
        foreach (var (property, hex) in diff.Colors)
        {
            ColorOverrides[property] = hex;
            // A plain preset hex replaces any intensity components, so an old HDR intensity is not
            // reapplied over the new color.
            DropColorComponents(property);
            total++;
        }
        foreach (var (property, value) in diff.Floats)
        {
            FloatOverrides[property] = value;
            total++;
        }
        foreach (var (property, values) in diff.Vectors)
        {
            // Vectors of any length other than four are skipped without counting.
            if (values.Count == 4)
            {
                VectorOverrides[property] = [values[0], values[1], values[2], values[3]];
                total++;
            }
        }
        foreach (var (property, assetPath) in diff.Textures)
        {
            // An empty path is skipped here, so a preset can't clear a texture; a clear comes only
            // from a curation entry.
            if (assetPath.Length == 0)
            {
                continue;
            }
            if (string.Equals(property, View.MainTexture?.Property, StringComparison.Ordinal))
            {
                TextureOverride = assetPath;
            }
            else
            {
                TexturePropOverrides[property] = assetPath;
            }
            total++;
        }
        // Tiling entries don't add to the returned count, unlike every other lane.
        foreach (var (property, st) in diff.TexturesST)
        {
            if (st.Count == 4)
            {
                TextureTilingOverrides[property] = [st[0], st[1], st[2], st[3]];
            }
        }
        if (diff.Shader is { Length: > 0 } shader)
        {
            ShaderNameOverride = shader;
            total++;
        }
        if (diff.RenderQueue is { } queue)
        {
            RenderQueueOverride = queue;
            total++;
        }
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit: true);
        return total;
    }

    /// <summary>Merge a .telnelin file's surface: floats, colors and the off-keyword list.
    /// No textures — the format ships color+keyword state, not asset paths. One
    /// entry push at the end.</summary>
    internal int MergeTelnelinPreset(TelnelinPresetSurface surface)
    {
        var total = 0;
        foreach (var (property, value) in surface.Floats ?? new Dictionary<string, double>())
        {
            FloatOverrides[property] = value;
            total++;
        }
        foreach (var (property, hex) in surface.Colors ?? new Dictionary<string, string>())
        {
            ColorOverrides[property] = hex;
            DropColorComponents(property);
            total++;
        }
        // An off keyword from the file cancels the same keyword in the on list
        // instead of coexisting with it.
        foreach (var keyword in surface.KeywordsOff ?? [])
        {
            KeywordsOffOverrides.Add(keyword);
            KeywordsOnOverrides.Remove(keyword);
        }
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit: true);
        return total;
    }

    /// <summary>Bridge-neutral capture source for preset capture: the override values
    /// plus the live snapshot and the material description.</summary>
    internal MaterialPresetSource PresetSource(BridgeMaterialDescription description)
    {
        // The override maps and arrays are copied, so later edits in the panel don't change a
        // captured preset.
        var floats = new Dictionary<string, double>(FloatOverrides, StringComparer.Ordinal);
        // The hue band rides its own slot, not FloatOverrides — add it when set.
        if (View.Hue is { } captureHue && HueOverride is { } hueOverride)
        {
            floats[captureHue.Property] = hueOverride;
        }
        return new MaterialPresetSource(
            Family: View.Family,
            // The effective shader, so a mode swap is captured with its variant.
            EffectiveShaderName: EffectiveShaderName,
            FloatOverrides: floats,
            ColorOverrides: new Dictionary<string, string>(ColorOverrides, StringComparer.Ordinal),
            VectorOverrides: VectorOverrides.ToDictionary(pair => pair.Key, pair => (double[])pair.Value.Clone(), StringComparer.Ordinal),
            TilingOverrides: TextureTilingOverrides.ToDictionary(pair => pair.Key, pair => (double[])pair.Value.Clone(), StringComparer.Ordinal),
            LiveFloats: View.LiveFloats,
            LiveColors: View.LiveColors,
            Description: description);
    }

    /// <summary>Merge a planned serialized preset: the plan bundles colors/floats,
    /// intensities, vectors, tilings and the render-mode swap into ONE merge → ONE
    /// push. Returns the count of applied values (0 = no push happened).</summary>
    internal int MergeMaterialPresetPlan(MaterialPresetPlan plan)
    {
        ArgumentNullException.ThrowIfNull(plan);
        var total = 0;
        // The render-mode swap is applied first, so its plumbing floats can be overwritten by the
        // plan's own floats that follow.
        if (plan.LilRenderingMode is { } mode && ApplyLilRenderingMode(mode))
        {
            total++;
        }
        // The hue band and its gates are set through the band's own fields.
        var hueProperty = new HashSet<string>(StringComparer.Ordinal);
        if (View.Hue is { } hue)
        {
            hueProperty.Add(hue.Property);
            foreach (var gate in hue.Gates)
            {
                hueProperty.Add(gate.Property);
            }
            // The hue band takes the plan's raw float as its start value, so the value is stored
            // in the band's units and the percent is derived from it.
            if (plan.Floats.TryGetValue(hue.Property, out var hueStart))
            {
                HueOverride = hueStart;
                HuePercent = CustomizePanelViewModel.HueToPercent(hue, hueStart);
                OnPropertyChanged(nameof(HueResetVisibility));
                total++;
            }
        }
        // Queried-and-absent properties are skipped, as the bridge apply skips them.
        foreach (var (property, value) in plan.Floats)
        {
            // A queried-and-absent property is skipped before it reaches FloatOverrides, so it
            // also never flips a gate keyword or counts toward the total.
            if (hueProperty.Contains(property) || Lacks(View.LiveFloats, UnifiedModules.QueryFloats, property))
            {
                continue;
            }
            FloatOverrides[property] = value;
            // Keep the gate keyword in step (same contract as SetSectionEnable).
            if (GateKeywords.TryGetValue(property, out var keyword))
            {
                if (value != 0)
                {
                    KeywordsOnOverrides.Add(keyword);
                    KeywordsOffOverrides.Remove(keyword);
                }
                else
                {
                    KeywordsOnOverrides.Remove(keyword);
                    KeywordsOffOverrides.Add(keyword);
                }
            }
            total++;
        }
        var handledColors = new HashSet<string>(StringComparer.Ordinal);
        foreach (var (property, hex) in plan.Colors)
        {
            if (Lacks(View.LiveColors, UnifiedModules.QueryColors, property))
            {
                continue;
            }
            // Pair colors own two channels: merge hex + intensity as ONE apply;
            // colors without a pair take a plain color override.
            if (UnifiedModules.HdrIntensityFor(View.Family, property) is { } binding)
            {
                // The intensity is passed only when the plan carries one; null keeps the pair's
                // current intensity and counts the apply as one value instead of two.
                var isHdr = plan.HdrIntensities.TryGetValue(property, out var intensity);
                if (ApplyHdr(binding, hex, isHdr ? intensity : null))
                {
                    // Recording the property here keeps the intensity loop below from applying the
                    // same intensity a second time.
                    handledColors.Add(property);
                    total += isHdr ? 2 : 1; // hex + intensity
                }
                continue;
            }
            ColorOverrides[property] = hex;
            DropColorComponents(property);
            total++;
        }
        // Intensities whose color was absent from the plan, or whose color apply failed, are
        // applied alone, with the hex left as it is.
        foreach (var (property, intensity) in plan.HdrIntensities)
        {
            if (!handledColors.Contains(property)
                && UnifiedModules.HdrIntensityFor(View.Family, property) is { } binding
                && ApplyHdr(binding, null, intensity))
            {
                total++;
            }
        }
        foreach (var (property, vector) in plan.Vectors)
        {
            VectorOverrides[property] = (double[])vector.Clone();
            total++;
        }
        foreach (var (property, scaleOffset) in plan.TextureTilings)
        {
            TextureTilingOverrides[property] = (double[])scaleOffset.Clone();
            total++;
        }
        // A plan that changed nothing pushes nothing, so a return of 0 means the session received
        // no entry.
        if (total > 0)
        {
            OnPropertyChanged(nameof(ResetVisibility));
            _owner.PushEntry(this, commit: true);
        }
        return total;
    }

    /// <summary>The queried-but-absent skip: the property was queried and the live
    /// snapshot has nothing for it — distinct from a property never queried.</summary>
    private static bool Lacks<T>(
        IReadOnlyDictionary<string, T>? live, IReadOnlyList<string> queried, string property)
        => live is not null && !live.ContainsKey(property) && queried.Contains(property);

    /// <summary>Whether a property currently carries an override — reset picker rows
    /// check this to show what clearing would remove.</summary>
    internal bool HasOverrideFor(string property) =>
        string.Equals(property, "__lilRenderingMode", StringComparison.Ordinal)
            && ShaderNameOverride is not null
        || ColorOverrides.ContainsKey(property)
        || FloatOverrides.ContainsKey(property)
        || HdrColorIntensity.ComponentKeys(property).Any(FloatOverrides.ContainsKey)
        || VectorOverrides.ContainsKey(property)
        || TexturePropOverrides.ContainsKey(property)
        || TextureTilingOverrides.ContainsKey(property)
        || string.Equals(property, View.MainTexture?.Property, StringComparison.Ordinal)
            && TextureOverride is not null
        || (GateKeywords.TryGetValue(property, out var keyword)
            && (KeywordsOnOverrides.Contains(keyword) || KeywordsOffOverrides.Contains(keyword)));

    /// <summary>Drop one property's override — clears whichever lane set it (the
    /// reset picker's per-row action; one entry push).</summary>
    internal void ClearOverride(string property) => ClearOverrides([property]);

    /// <summary>The plural unit of <see cref="ClearOverride"/>: clears every property
    /// (pair colors include their intensity components) with ONE entry push.</summary>
    internal void ClearOverrides(IEnumerable<string> properties)
    {
        var changed = false;
        foreach (var property in properties)
        {
            // Clearing the render mode drops the shader override and every swap float, even ones
            // set by other paths.
            if (string.Equals(property, "__lilRenderingMode", StringComparison.Ordinal))
            {
                if (ShaderNameOverride is not null)
                {
                    ShaderNameOverride = null;
                    changed = true;
                }
                foreach (var swapProperty in LilToonRenderingModes.SwapProperties)
                {
                    changed |= FloatOverrides.Remove(swapProperty);
                }
                continue;
            }
            changed |= ColorOverrides.Remove(property);
            changed |= FloatOverrides.Remove(property);
            foreach (var component in HdrColorIntensity.ComponentKeys(property))
            {
                changed |= FloatOverrides.Remove(component);
            }
            changed |= VectorOverrides.Remove(property);
            changed |= TexturePropOverrides.Remove(property);
            changed |= TextureTilingOverrides.Remove(property);
            if (string.Equals(property, View.MainTexture?.Property, StringComparison.Ordinal)
                && TextureOverride is not null)
            {
                TextureOverride = null;
                changed = true;
            }
            // Clearing a gate also drops its keyword from both lists, so no keyword is left over
            // after its gate float is removed.
            if (GateKeywords.TryGetValue(property, out var keyword))
            {
                changed |= KeywordsOnOverrides.Remove(keyword);
                changed |= KeywordsOffOverrides.Remove(keyword);
            }
        }
        // Nothing is pushed when none of the properties held an override.
        if (changed)
        {
            OnPropertyChanged(nameof(ResetVisibility));
            _owner.PushEntry(this, commit: true);
        }
    }

    /// <summary>A float currently on offer: this edit's value, else the material's own.</summary>
    internal double? ModuleFloat(string property)
        => FloatOverrides.TryGetValue(property, out var value)
            ? value
            : View.LiveFloats?.TryGetValue(property, out var live) == true ? live : null;

    /// <summary>A color's hex currently on offer (module color or main tint).</summary>
    internal string? ModuleColorHex(string property)
        => ColorOverrides.TryGetValue(property, out var value)
            ? value
            : View.LiveColors?.TryGetValue(property, out var live) == true ? live : null;

    /// <summary>Hue slider: apply a new hue, committed on release.</summary>
    public void SetHue(double percent, bool commit)
    {
        if (View.Hue is not { } hue)
        {
            return;
        }
        var current = CustomizePanelViewModel.HueToPercent(hue, HueOverride ?? hue.Current);
        // Moves under half a percent are ignored, so slider jitter around the current position
        // pushes nothing; a move from 40 to 40.3 is dropped.
        if (Math.Abs(percent - current) < 0.5)
        {
            return;
        }
        // The percent is clamped to 0..100 and mapped linearly onto From..To; with From 0, To 1
        // and 25 percent, the override is 0.25.
        HueOverride = hue.From + (hue.To - hue.From) * Math.Clamp(percent, 0, 100) / 100;
        OnPropertyChanged(nameof(ResetVisibility));
        OnPropertyChanged(nameof(HueResetVisibility));
        _owner.PushEntry(this, commit);
    }

    /// <summary>The hue band's reset point. Visible only while a hue override exists.</summary>
    public Visibility HueResetVisibility => HueOverride is null ? Visibility.Collapsed : Visibility.Visible;

    /// <summary>Clear the hue override back to the material's own baseline
    /// (live start) — one push, like any other per-property reset.</summary>
    public void ResetHue()
    {
        if (HueOverride is null)
        {
            return;
        }
        HueOverride = null;
        if (View.Hue is { } hue)
        {
            HuePercent = CustomizePanelViewModel.HueToPercent(hue, hue.Current);
        }
        OnPropertyChanged(nameof(ResetVisibility));
        OnPropertyChanged(nameof(HueResetVisibility));
        _owner.PushEntry(this, commit: true);
    }

    /// <summary>Set an image as the main texture override.</summary>
    internal void SetImportedTexture(string assetPath)
    {
        TextureOverride = assetPath;
        OnPropertyChanged(nameof(ResetVisibility));
        _owner.PushEntry(this, commit: true);
    }

    /// <summary>Writes this material's <see cref="SwapOverride"/> and pushes the entry
    /// carrying it as swapMaterialPath.</summary>
    internal void SetMaterialSwap(string assetPath)
    {
        SwapOverride = assetPath;
        OnPropertyChanged(nameof(ResetVisibility));
        NotifySwapBadgeChanged();
        _owner.PushEntry(this, commit: true);
    }

    /// <summary>Clears the swap → null in the entry. False when nothing was set
    /// (the dialog's remove path branches on it).</summary>
    internal bool ClearMaterialSwap()
    {
        if (SwapOverride is null)
        {
            return false;
        }
        SwapOverride = null;
        OnPropertyChanged(nameof(ResetVisibility));
        NotifySwapBadgeChanged();
        _owner.PushEntry(this, commit: true);
        return true;
    }

    /// <summary>Adopt a curation entry as this material's full override state — the
    /// history-row inspection preview: a normal window re-seed wearing a row's entry.</summary>
    internal void AdoptOverrideSet(MaterialOverrideSet? entry)
    {
        ColorOverrides.Clear();
        FloatOverrides.Clear();
        VectorOverrides.Clear();
        KeywordsOnOverrides.Clear();
        KeywordsOffOverrides.Clear();
        TexturePropOverrides.Clear();
        TextureTilingOverrides.Clear();
        ShaderNameOverride = null;
        RenderQueueOverride = null;
        HueOverride = null;
        TextureOverride = null;
        SwapOverride = null;
        if (entry is not null)
        {
            // SwapOverride, like every other lane, was reset above, so an entry without a swap
            // adopts as unswapped.
            SwapOverride = entry.SwapMaterialPath is { Length: > 0 } historyPath ? historyPath : null;
            var handled = new HashSet<string>(StringComparer.Ordinal);
            if (View.Hue is { } hue)
            {
                handled.Add(hue.Property);
                foreach (var gate in hue.Gates)
                {
                    handled.Add(gate.Property);
                }
                // The band value comes from the entry's floats; the gates are not restored
                // anywhere, following the rule that the band is their one source of truth.
                HueOverride = entry.Floats.FirstOrDefault(f => string.Equals(f.Name, hue.Property, StringComparison.Ordinal))?.Value;
            }
            foreach (var color in entry.Colors)
            {
                ColorOverrides[color.Name] = color.Hex;
            }
            foreach (var value in entry.Floats)
            {
                if (!handled.Contains(value.Name))
                {
                    FloatOverrides[value.Name] = value.Value;
                }
            }
            foreach (var vector in entry.Vectors)
            {
                VectorOverrides[vector.Name] = [vector.X, vector.Y, vector.Z, vector.W];
            }
            foreach (var keyword in entry.KeywordsOn)
            {
                KeywordsOnOverrides.Add(keyword);
            }
            foreach (var keyword in entry.KeywordsOff)
            {
                KeywordsOffOverrides.Add(keyword);
            }
            foreach (var tex in entry.Textures)
            {
                // A cleared texture is stored as an empty path; an absent one as null.
                var path = tex.Clear ? "" : tex.AssetPath is { Length: > 0 } a ? a : null;
                if (string.Equals(tex.Name, View.MainTexture?.Property, StringComparison.Ordinal))
                {
                    TextureOverride = path;
                }
                else if (path is not null)
                {
                    TexturePropOverrides[tex.Name] = path;
                }
                if (tex.HasTiling)
                {
                    TextureTilingOverrides[tex.Name] = [
                        tex.ScaleX!.Value, tex.ScaleY!.Value,
                        tex.OffsetX!.Value, tex.OffsetY!.Value,
                    ];
                }
            }
            ShaderNameOverride = entry.ShaderName;
            RenderQueueOverride = entry.RenderQueue;
        }
        if (View.Hue is { } band)
        {
            HuePercent = CustomizePanelViewModel.HueToPercent(band, HueOverride ?? band.Current);
        }
        // Adoption only previews the entry and does not push, unlike Reset.
        OnPropertyChanged(nameof(ResetVisibility));
        OnPropertyChanged(nameof(HueResetVisibility));
        NotifySwapBadgeChanged();
    }

    /// <summary>Reset this material's edit back to its loaded values.</summary>
    public void Reset()
    {
        // An unlinked material doesn't clear its overrides; relinking replaces them instead, and
        // the call is not awaited.
        if (!IsLinked)
        {
            // An unlinked material resets by relinking.
            _ = _owner.RelinkMaterialAsync(this);
            return;
        }
        ColorOverrides.Clear();
        FloatOverrides.Clear();
        VectorOverrides.Clear();
        KeywordsOnOverrides.Clear();
        KeywordsOffOverrides.Clear();
        TexturePropOverrides.Clear();
        TextureTilingOverrides.Clear();
        ShaderNameOverride = null;
        RenderQueueOverride = null;
        HueOverride = null;
        TextureOverride = null;
        SwapOverride = null;
        if (View.Hue is { } band)
        {
            // HuePercent is moved back to the live start so the slider agrees with the cleared
            // HueOverride.
            HuePercent = CustomizePanelViewModel.HueToPercent(band, band.Current);
        }
        OnPropertyChanged(nameof(ResetVisibility));
        OnPropertyChanged(nameof(HueResetVisibility));
        NotifySwapBadgeChanged();
        _owner.PushEntry(this, commit: true);
    }

    partial void OnIsLinkedChanged(bool value)
    {
        OnPropertyChanged(nameof(UnlinkedBadgeVisibility));
    }
}
