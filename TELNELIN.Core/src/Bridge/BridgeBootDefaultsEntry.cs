using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// One derived item as a row of the boot-defaults output. Paths
/// is the owning item tree.
/// </summary>
public sealed record BridgeBootDefaultsEntry(
    string Parameter, string Verdict, string Reason,
    double? Current, double? Desired,
    IReadOnlyList<string> Paths);
