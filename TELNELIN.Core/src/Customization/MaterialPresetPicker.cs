using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// The preset picker's tree. The portable part lists the <see cref="UnifiedModules"/>
/// controls the source material has values for; the shader-only part lists the
/// rendering mode and the advanced section rows not already covered by a module
/// control. Each leaf carries the key and property that capture reads.
/// </summary>
public static partial class MaterialPresetPicker
{
    /// <summary>Label key for a section's enable checkbox leaf.</summary>
    private const string SectionEnabledLabelKey = "MaterialPreset_SectionEnabled";

    /// <summary>Builds the tree for one source material. Subtrees hold only the
    /// leaves the material has values for; empty subtrees are omitted.</summary>
    public static MaterialPresetPickerTree Build(MaterialPresetSource source, ShaderCatalog catalog)
    {
        ArgumentNullException.ThrowIfNull(source);
        var current = new CurrentValues(source);
        var portable = new List<MaterialPresetPickerNode>();
        var portableProperties = new HashSet<string>(StringComparer.Ordinal);
        foreach (var module in UnifiedModules.All)
        {
            var leaves = new List<MaterialPresetPickerLeaf>();
            foreach (var control in module.Controls)
            {
                if (!MaterialPresetPortability.IsPortable(control)) continue;
                var binding = control.For(source.Family);
                if (binding == null) continue;
                // Control kinds that have no picker kind, such as rendering mode, stay out of the
                // portable list.
                if (PortableKind(binding.Kind) is not { } kind) continue;
                var leaf = new MaterialPresetPickerLeaf(
                    ControlKey(module.Id, control.Id), kind, binding.Property,
                    "Customize_Module_" + module.Id + "_" + control.Id, null, null);
                // A leaf is listed only when the source has a value for it, so capturing it cannot
                // come up empty.
                if (!current.Has(leaf)) continue;
                leaves.Add(leaf);
                // Recording the bound property, and its blend property when there is one, lets
                // MapSection skip advanced rows that would capture the same material property a
                // second time.
                portableProperties.Add(binding.Property);
                if (binding.Blend is { } blend) portableProperties.Add(blend);
            }
            // Modules with no offered leaves produce no node.
            if (leaves.Count > 0)
                portable.Add(new MaterialPresetPickerNode(module.Id, "Customize_Module_" + module.Id, null, null, leaves, []));
        }

        var shaderOnly = new List<MaterialPresetPickerNode>();
        // The mode row is added first, before the advanced sections.
        if (ModeNode(current) is { } modeNode) shaderOnly.Add(modeNode);
        // Without a shader description there are no advanced sections; only the mode row can
        // appear.
        if (source.Description is { } description)
        {
            // One claimed set is shared by all sections and their children. A property that
            // appears in several advanced sections is therefore offered only in the first section
            // that reaches it.
            var claimed = new HashSet<string>(StringComparer.Ordinal);
            foreach (var section in AdvancedMaterialTree.Build(catalog, description))
            {
                if (MapSection(section, current, portableProperties, claimed) is { } node)
                    shaderOnly.Add(node);
            }
        }
        return new MaterialPresetPickerTree(portable, shaderOnly);
    }

    /// <summary>
    /// Values the ticked leaves capture: each leaf's kind says which list gets its
    /// value, its Property names the entry. When <paramref name="keepFrom"/> is a
    /// preset of the source's family, its values win over the live material's.
    /// </summary>
    public static MaterialPresetValues Capture(
        MaterialPresetSource source, IEnumerable<MaterialPresetPickerLeaf> ticked,
        MaterialPreset? keepFrom = null)
    {
        ArgumentNullException.ThrowIfNull(source);
        ArgumentNullException.ThrowIfNull(ticked);
        var current = new CurrentValues(source);
        // A preset from another shader family is ignored entirely, because its property names need
        // not mean the same thing on this material.
        var saved = keepFrom is not null && keepFrom.SourceFamily == source.Family
            ? new SavedValues(keepFrom) : null;
        var floats = new Dictionary<string, double>(StringComparer.Ordinal);
        var colors = new Dictionary<string, string>(StringComparer.Ordinal);
        var vectors = new Dictionary<string, double[]>(StringComparer.Ordinal);
        var tilings = new Dictionary<string, double[]>(StringComparer.Ordinal);
        var intensities = new Dictionary<string, double>(StringComparer.Ordinal);
        LilRenderingMode? mode = null;
        foreach (var leaf in ticked)
        {
            // Null entries in the ticked sequence are skipped rather than thrown on.
            if (leaf is null) continue;
            var property = leaf.Property;
            switch (leaf.Kind)
            {
                case MaterialPresetPickerKind.Scalar:
                    // Saved values win per property, not per preset. When the preset has no usable
                    // value for this property, the live material's value is used.
                    double? f = saved?.Float(property) ?? current.Float(property);
                    if (f is not { } fv) continue;
                    // The indexer overwrites, so when two ticked leaves share a property and kind,
                    // the later one's value is kept.
                    floats[property] = fv;
                    break;
                case MaterialPresetPickerKind.Color:
                    string? c = saved?.Color(property) ?? current.Color(property);
                    if (c is null) continue;
                    colors[property] = c;
                    break;
                case MaterialPresetPickerKind.Vector:
                    double[]? v = saved?.Vector(property) ?? current.Vector(property);
                    if (v is null) continue;
                    vectors[property] = v;
                    break;
                case MaterialPresetPickerKind.Tiling:
                    double[]? t = saved?.Tiling(property) ?? current.Tiling(property);
                    if (t is null) continue;
                    tilings[property] = t;
                    break;
                case MaterialPresetPickerKind.LilRenderingMode:
                    LilRenderingMode? m = saved?.Mode() ?? current.Mode();
                    if (m is not { } mv) continue;
                    // Only one mode exists; if several mode leaves are ticked, the last readable
                    // one wins.
                    mode = mv;
                    break;
                case MaterialPresetPickerKind.HdrIntensity:
                    double? i = saved?.Intensity(property) ?? current.Intensity(property);
                    if (i is not { } iv) continue;
                    intensities[property] = iv;
                    break;
            }
        }
        return new MaterialPresetValues(floats, colors, vectors, tilings, mode, intensities);
    }

    /// <summary>Leaf keys this preset's content covers: portable leaves match by
    /// control key; shader-only leaves match when the preset is of the same family
    /// and holds a value for them.</summary>
    public static IReadOnlySet<string> KeysIn(
        MaterialPresetPickerTree tree, MaterialPreset preset, ShaderFamily family)
    {
        ArgumentNullException.ThrowIfNull(tree);
        ArgumentNullException.ThrowIfNull(preset);
        var keys = new HashSet<string>(StringComparer.Ordinal);
        var controlKeys = new HashSet<string>(
            preset.Controls.Where(c => c is not null).Select(c => ControlKey(c.ModuleId, c.ControlId)),
            StringComparer.Ordinal);
        // AllLeaves presumably includes nested leaves, so portable keys are matched at any depth.
        foreach (var leaf in tree.Portable.SelectMany(n => n.AllLeaves()))
            if (controlKeys.Contains(leaf.Key)) keys.Add(leaf.Key);
        // Shader-only leaves count only for a preset of the same family, matching Capture's rule
        // for using saved values.
        if (preset.SourceFamily == family)
        {
            var saved = new SavedValues(preset);
            foreach (var leaf in tree.ShaderOnly.SelectMany(n => n.AllLeaves()))
                if (saved.Has(leaf)) keys.Add(leaf.Key);
        }
        return keys;
    }

    /// <summary>True when the preset's content can be edited against a material of
    /// <paramref name="family"/>, i.e. the preset was made from the same family.</summary>
    public static bool CanEditContent(MaterialPreset preset, ShaderFamily family) =>
        preset.SourceFamily == family;

    /// <summary>
    /// Example: module "a" with control "b" gives "u:a.b". Build and KeysIn must agree on this
    /// format.
    /// </summary>
    private static string ControlKey(string moduleId, string controlId) => "u:" + moduleId + "." + controlId;

    /// <summary>The rendering-mode row: the first lilToon control bound as a
    /// rendering mode, present only when the material has a value for it.</summary>
    private static MaterialPresetPickerNode? ModeNode(CurrentValues current)
    {
        foreach (var module in UnifiedModules.All)
        {
            foreach (var control in module.Controls)
            {
                if (control.For(ShaderFamily.LilToon) is not { } binding) continue;
                if (binding.Kind != UnifiedControlKind.RenderingMode) continue;
                var leaf = new MaterialPresetPickerLeaf(
                    ControlKey(module.Id, control.Id), MaterialPresetPickerKind.LilRenderingMode,
                    binding.Property, "Customize_Module_" + module.Id + "_" + control.Id, null, null);
                // Only the first lilToon rendering-mode control is considered. If the material has
                // no value for it, no mode row is built, even when other such controls exist.
                return current.Has(leaf)
                    ? new MaterialPresetPickerNode(module.Id, "Customize_Module_" + module.Id, null, null, [leaf], [])
                    : null;
            }
        }
        return null;
    }

    /// <summary>Stable key for a shader-only leaf: a kind tag plus the property,
    /// so the same property read as a color and as a float keys separately.</summary>
    private static string RawKey(MaterialPresetPickerKind kind, string property)
    {
        var tag = kind switch
        {
            MaterialPresetPickerKind.Color => "color",
            MaterialPresetPickerKind.Vector => "vector",
            MaterialPresetPickerKind.Tiling => "tiling",
            MaterialPresetPickerKind.LilRenderingMode => "lilrenderingmode",
            _ => "float",
        };
        // The "r:" prefix keeps these keys apart from portable "u:" keys, even when the property
        // text matches.
        return "r:" + tag + ":" + property;
    }

    private static MaterialPresetPickerKind? PortableKind(UnifiedControlKind kind) => kind switch
    {
        UnifiedControlKind.Color => MaterialPresetPickerKind.Color,
        UnifiedControlKind.Toggle or UnifiedControlKind.Range => MaterialPresetPickerKind.Scalar,
        UnifiedControlKind.HdrIntensity => MaterialPresetPickerKind.HdrIntensity,
        _ => null,
    };

    /// <summary>A curated section row's leaf kind by its Control string (the
    /// AdvancedMaterialTree grammar); null keeps the row out of the picker.</summary>
    private static MaterialPresetPickerKind? RowKind(string control) => control switch
    {
        "color" => MaterialPresetPickerKind.Color,
        "vector" => MaterialPresetPickerKind.Vector,
        "texture" => MaterialPresetPickerKind.Tiling,
        "range" or "float" or "toggle" or "enum" => MaterialPresetPickerKind.Scalar,
        _ => null,
    };

    /// <summary>Maps an advanced section to a node. A leaf is offered only once,
    /// only when the material has a value for it, and never for a property a
    /// portable module row already owns or for the rendering-mode property, which
    /// has its own row.</summary>
    private static MaterialPresetPickerNode? MapSection(
        AdvancedTreeSection section, CurrentValues current,
        HashSet<string> portableProperties, HashSet<string> keys)
    {
        var leaves = new List<MaterialPresetPickerLeaf>();
        void Offer(MaterialPresetPickerLeaf leaf)
        {
            // keys.Add runs last so that a leaf rejected for another reason never claims its key.
            // If it ran first, a property without a value in one section would stop a later
            // section from offering the same key.
            if (portableProperties.Contains(leaf.Property)
                || string.Equals(leaf.Property, "__lilRenderingMode", StringComparison.Ordinal)
                || !current.Has(leaf) || !keys.Add(leaf.Key)) return;
            leaves.Add(leaf);
        }
        // The enable checkbox is offered only when the section defines both an enable property and
        // an enable value.
        if (section.EnableProperty is { } enableProperty
            && section.EnableValue.HasValue)
            Offer(new MaterialPresetPickerLeaf(
                RawKey(MaterialPresetPickerKind.Scalar, enableProperty),
                MaterialPresetPickerKind.Scalar, enableProperty,
                SectionEnabledLabelKey, null, null));
        foreach (var row in section.Rows)
        {
            if (RowKind(row.Control) is not { } kind) continue;
            var property = row.Property.Name;
            Offer(new MaterialPresetPickerLeaf(
                RawKey(kind, property), kind, property, null, row.LabelEn, row.LabelJa));
        }
        var children = new List<MaterialPresetPickerNode>();
        foreach (var child in section.Children)
            if (MapSection(child, current, portableProperties, keys) is { } node) children.Add(node);
        // Sections with neither leaves nor non-empty children are dropped, so empty branches never
        // reach the picker.
        return leaves.Count > 0 || children.Count > 0
            ? new MaterialPresetPickerNode(section.Id, null, section.LabelEn, section.LabelJa, leaves, children)
            : null;
    }

    /// <summary>Uniform float/color/vector/tiling/mode/intensity reads over the
    /// live material and a saved preset, so one Capture loop serves both.</summary>
    private abstract partial class ValueReader
    {
        public abstract double? Float(string property);
        public abstract string? Color(string property);
        public abstract double[]? Vector(string property);
        public abstract double[]? Tiling(string property);
        public abstract LilRenderingMode? Mode();
        public abstract double? Intensity(string property);
    }

    /// <summary>Reads the live material: staged overrides first, then the live
    /// values, then the shader description's values as fallback.</summary>
    private sealed class CurrentValues : ValueReader
    {
        private readonly MaterialPresetSource _source;
        private readonly Dictionary<string, BridgeShaderProperty> _described = new(StringComparer.Ordinal);
        public CurrentValues(MaterialPresetSource source)
        {
            _source = source;
            // TryAdd keeps the first description of a duplicated property name instead of
            // throwing.
            foreach (var description in source.Description?.Properties ?? [])
                _described.TryAdd(description.Name, description);
        }

        public override double? Float(string property)
            => _source.FloatOverrides.TryGetValue(property, out var staged) ? staged
            : _source.LiveFloats is { } live && live.TryGetValue(property, out var value) ? value
            : _described.GetValueOrDefault(property)?.Value;

        public override string? Color(string property)
        {
            // A color bound to an HDR intensity control is read through the HDR state first, so
            // its hex comes from the same source as its intensity.
            if (Hdr(property)?.Hex is { } hdrHex) return hdrHex;
            // Empty strings count as missing at every level, so an empty staged or live color
            // falls through to the next source.
            return _source.ColorOverrides.TryGetValue(property, out var staged) && staged.Length > 0 ? staged
                : _source.LiveColors is { } live && live.TryGetValue(property, out var value) && value.Length > 0 ? value
                : _described.GetValueOrDefault(property)?.ColorHex is { Length: > 0 } described ? described
                : null;
        }

        public override double? Intensity(string property) => Hdr(property)?.Intensity;

        private HdrColorState? Hdr(string property)
        {
            var binding = UnifiedModules.HdrIntensityFor(_source.Family, property);
            if (binding is null) return null;
            return HdrColorIntensity.Read(
                binding,
                new HdrColorSurfaces(
                    _source.FloatOverrides,
                    _source.ColorOverrides,
                    _source.LiveFloats,
                    _source.LiveColors));
        }

        public override double[]? Vector(string property)
            => _source.VectorOverrides.TryGetValue(property, out var staged) && staged is { Length: 4 } ? staged
            : FourOf(_described.GetValueOrDefault(property)?.ValueVector);

        public override double[]? Tiling(string property)
            => _source.TilingOverrides.TryGetValue(property, out var staged) && staged is { Length: 4 } ? staged
            : FourOf(_described.GetValueOrDefault(property)?.TilingOffset);

        /// <summary>
        /// The mode comes from the effective shader name, and only for lilToon materials.
        /// </summary>
        public override LilRenderingMode? Mode() => _source.Family == ShaderFamily.LilToon
            ? LilToonRenderingModes.ModeOf(_source.EffectiveShaderName) : null;

        /// <summary>
        /// Copies into a new array so the captured values do not share storage with the
        /// description's list.
        /// </summary>
        private static double[]? FourOf(IReadOnlyList<double>? components) =>
            components is { Count: 4 } ? [components[0], components[1], components[2], components[3]] : null;
    }

    /// <summary>Reads a saved preset: a module control bound to the property with a
    /// matching kind first, else the same-named entry in the preset's lists.</summary>
    private sealed class SavedValues : ValueReader
    {
        private MaterialPreset _preset;
        public SavedValues(MaterialPreset preset) => _preset = preset;

        public override double? Float(string property) =>
            (ControlFor(property, kind => kind is UnifiedControlKind.Toggle or UnifiedControlKind.Range or UnifiedControlKind.HdrIntensity)?.Value is { } bound
                && double.IsFinite(bound) ? bound : (double?)null)
            ?? _preset.Floats.FirstOrDefault(e => e is not null && string.Equals(e.Name, property, StringComparison.Ordinal) && double.IsFinite(e.Value))?.Value;

        public override string? Color(string property)
            => ControlFor(property, kind => kind == UnifiedControlKind.Color)?.Hex is { Length: > 0 } bound ? bound
            : _preset.Colors.FirstOrDefault(e => e is not null && string.Equals(e.Name, property, StringComparison.Ordinal) && e.Hex.Length > 0)?.Hex;

        public override double[]? Vector(string property) => VectorOf(_preset.Vectors, property);
        public override double[]? Tiling(string property) => VectorOf(_preset.TextureTilings, property);

        public override double? Intensity(string property) =>
            ControlFor(property, kind => kind == UnifiedControlKind.HdrIntensity)?.Value is { } bound
                && double.IsFinite(bound) ? bound : null;

        public override LilRenderingMode? Mode()
        {
            if (_preset.SourceFamily != ShaderFamily.LilToon) return null;
            // The stored value is a double, so it must be finite, whole and within int range
            // before the cast. A NaN or out-of-range double has no defined int conversion.
            // Enum.IsDefined then rejects integers that name no mode, so a corrupt preset yields
            // null instead of an unnamed enum value.
            if (ControlFor("__lilRenderingMode", kind => kind == UnifiedControlKind.RenderingMode)?.Value is { } bound
                && double.IsFinite(bound) && bound == Math.Floor(bound)
                && bound is >= int.MinValue and <= int.MaxValue
                && Enum.IsDefined((LilRenderingMode)(int)bound))
                return (LilRenderingMode)(int)bound;
            return null;
        }

        private MaterialPresetControlValue? ControlFor(string property, Func<UnifiedControlKind, bool> kinds)
        {
            foreach (var entry in _preset.Controls)
            {
                if (entry is null) continue;
                // Entries whose module or control id is no longer known are skipped, not an error.
                var module = UnifiedModules.All.FirstOrDefault(m => string.Equals(m.Id, entry.ModuleId, StringComparison.Ordinal));
                var control = module?.Controls.FirstOrDefault(c => string.Equals(c.Id, entry.ControlId, StringComparison.Ordinal));
                // The binding is resolved for the preset's own family, not the material's.
                if (control?.For(_preset.SourceFamily) is { } binding && kinds(binding.Kind)
                    && string.Equals(binding.Property, property, StringComparison.Ordinal))
                    return entry;
            }
            return null;
        }

        private static double[]? VectorOf(IList<MaterialVectorEntry> entries, string property)
        {
            var entry = entries.FirstOrDefault(e => e is not null && string.Equals(e.Name, property, StringComparison.Ordinal));
            // A vector with any non-finite component is dropped whole, never partly returned.
            return entry is null || !double.IsFinite(entry.X) || !double.IsFinite(entry.Y)
                || !double.IsFinite(entry.Z) || !double.IsFinite(entry.W) ? null
                : [entry.X, entry.Y, entry.Z, entry.W];
        }
    }
}
