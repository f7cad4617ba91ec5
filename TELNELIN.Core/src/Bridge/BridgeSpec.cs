namespace TELNELIN.Core.Bridge;

/// <summary>
/// One toggle's settings, held as an immutable record. Every list is optional, and null means the
/// toggle does not use that feature. The Inverted adopt lists sit apart from AdoptParameters and
/// AdoptMenuPaths, so each adopted item keeps its own direction.
/// </summary>
public sealed record BridgeToggleSpec(
    string Name,
    IReadOnlyList<string>? Targets = null,
    IReadOnlyList<string>? TargetPaths = null,
    IReadOnlyList<BridgeBlendshapeSpec>? Blendshapes = null,
    bool Slider = false,
    bool DefaultOn = false,
    bool Saved = false,
    string? ExclusiveTag = null,
    string? IconPath = null,
    BridgeHueSpec? Hue = null,
    IReadOnlyList<string>? AdoptParameters = null,
    IReadOnlyList<string>? AdoptMenuPaths = null,
    bool ExclusiveOffState = false,
    IReadOnlyList<string>? InvertedAdoptParameters = null,
    IReadOnlyList<string>? InvertedAdoptMenuPaths = null);

/// <summary>
/// Value defaults to 100, the weight the shape takes when the toggle drives it. Give a lower value
/// to get a partial weight, such as 50.
/// </summary>
public sealed record BridgeBlendshapeSpec(string Name, float Value = 100f);

/// <summary>
/// A color macro a toggle drives, as a list of Hue property writes.
/// </summary>
public sealed record BridgeHueSpec(IReadOnlyList<BridgeHueBinding> Bindings);

/// <summary>
/// One Hue property write. Type is one of Color, Slider, Enum, Texture. For an Enum,
/// Value is the variant-KEYWORD option index (1..N) and ValueVector, when present,
/// lists the option keywords indexed 0..N-1 (index 0 = the "None"/off option, so
/// ValueVector[Value] is the keyword this binding drives; empty = OFF). For Color,
/// ValueVector is the RGBA. Gates scope the binding to a Hue master toggle (AND):
/// it applies only while every gating property reads its required value.
/// </summary>
public sealed record BridgeHueBinding(
    string RendererPath,
    string Property,
    string Type,
    double Value = 0.0,
    IReadOnlyList<double>? ValueVector = null,
    bool MarkAnimated = false,
    IReadOnlyList<BridgeHueGate>? Gates = null);

/// <summary>
/// A Hue master-toggle condition a binding is scoped behind. Keyword, when set, is a
/// variant keyword the binding is conditioned behind (materialize_as_keyword sub-node);
/// otherwise the gate is a plain float/property check (Property == Value).
/// </summary>
public sealed record BridgeHueGate(
    string Property,
    double Value = 1.0,
    string? Keyword = null);
