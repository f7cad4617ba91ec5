using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// The counts of one boot-defaults run, plus the rows they were drawn from.
/// </summary>
public sealed record BridgeBootDefaultsSummary(
    int Derived, int Matched, int Skipped,
    IReadOnlyList<BridgeBootDefaultsEntry> Entries);
