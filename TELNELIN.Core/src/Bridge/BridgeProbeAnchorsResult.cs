/*
 * Immutable records carry an anchor-probe outcome: totals and a list of missing names, plus one
 * entry per renderer.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeProbeAnchorsResult(
    string AnchorPath,
    string AnchorSource,
    string BodyMeshPath,
    int Matched,
    int Filled,
    int Lifted,
    bool Unchanged,
    IReadOnlyList<string> Missing,
    IReadOnlyList<BridgeProbeAnchorRenderer> Renderers);

/// <summary>
/// One element of Renderers; every field is a plain string with no validation in the record.
/// </summary>
public sealed record BridgeProbeAnchorRenderer(
    string Path,
    string Role,
    string Item,
    string AnchorPath,
    string State);
