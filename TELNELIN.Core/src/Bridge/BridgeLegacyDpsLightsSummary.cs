/*
 * Immutable record reporting light counts before and after against a limit, with three origin
 * tallies defaulting to zero and optional final-count details defaulting to null.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeLegacyDpsLightsSummary(
    bool Engaged,
    bool NotNeeded,
    int LightsBefore,
    int LightsAfter,
    int Limit,
    int Removed,
    int FromSockets = 0,
    int FromPlugTips = 0,
    int FromOther = 0,
    int? FinalLights = null,
    int? PredictionErrorLights = null,
    string? Warning = null,
    IReadOnlyList<string>? AtPoorLimit = null);
