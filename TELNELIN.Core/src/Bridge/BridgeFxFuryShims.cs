/*
 * Immutable records describing parameter defaults, transitions with their conditions, per-object
 * rest states and toggles with object actions; only the object rest record derives a value.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeFxParameterDefault(string Name, string Type, double? DefaultValue, bool Synced = false);

public sealed record BridgeFxTransition(
    string From,
    IReadOnlyList<BridgeFxCondition> Conditions,
    bool Unreadable = false);

public sealed record BridgeFxCondition(string Parameter, string Mode, double? Threshold);

public sealed record BridgeFxObjectRest(
    string Path,
    bool Active,
    bool? ForcedRest = null,
    string ForcedBy = null,
    bool RestUnknown = false)
{
    /// <summary>
    /// Yields null whenever RestUnknown is set, otherwise ForcedRest if present, else Active; for
    /// example Active true with ForcedRest false gives false.
    /// </summary>
    public bool? Rest => RestUnknown ? null : ForcedRest ?? Active;
}

public sealed record BridgeFuryToggle(
    bool DefaultOn,
    bool Slider,
    IReadOnlyList<BridgeFuryObjectAction> ObjectActions,
    bool InvertRestLogic = false,
    bool IncludeInRest = false,
    bool Unknown = false);

public sealed record BridgeFuryObjectAction(string Path, string Mode);
