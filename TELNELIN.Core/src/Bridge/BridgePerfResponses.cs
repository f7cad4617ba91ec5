using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>Response for bridge.perf.materials — shared material topology inventory.</summary>
public sealed record BridgePerfMaterials(
    int Slots, int Distinct, int SpsMarkerSlots, int SpsMarkerRenderers,
    IReadOnlyList<BridgePerfRendererSlots> Renderers,
    int? ParticleSlots = null, int? ParticleSystems = null, int? TrailLineSlots = null);

/// <summary>Per-renderer material slot inventory.</summary>
public sealed record BridgePerfRendererSlots(
    string Path, string Kind,
    int Slots, int Materials, int Distinct,
    bool SpsMarker, bool Active);

/// <summary>Response for bridge.perf.contacts — read-only contact ownership inventory.</summary>
public sealed record BridgePerfContacts(
    int Total, int Counted, int LocalOnly, int EditorOnly,
    int Senders, int Receivers,
    int Attributed, int Unattributed,
    IReadOnlyList<BridgePerfContactOwner> Owners,
    IReadOnlyList<BridgePerfContactEntry> Entries);

/// <summary>One owning GameObject with contact components.</summary>
public sealed record BridgePerfContactOwner(
    string Path, string Kind, string Name,
    bool Present, int Counted, int LocalOnly);
