/*
 * Immutable records carrying bridge results: freed parameters with a bit total, summarized NDMF
 * reports whose error or fatal entries block, dismissed dialogs, and build progress snapshots.
 */
using System.Collections.Generic;
using System.Linq;

namespace TELNELIN.Core.Bridge;

public sealed record BridgeFreedParameters(
    IReadOnlyList<BridgeFreedParameter> Freed,
    IReadOnlyList<string> Unresolved,
    int FreedBits);

public sealed record BridgeFreedParameter(string Name, int Bits);

public sealed record BridgeNdmfReportSummary(
    string Avatar,
    int Count,
    int Blocking,
    IReadOnlyList<BridgeNdmfReportEntry> Entries)
{
    /// <summary>
    /// Filters again on each enumeration and is not checked against the separately supplied
    /// Blocking count.
    /// </summary>
    public IEnumerable<BridgeNdmfReportEntry> BlockingEntries =>
        Entries.Where(e => e.IsBlocking);
}

public sealed record BridgeNdmfReportEntry(
    BridgeNdmfSeverity Severity,
    string SeverityToken,
    string Plugin,
    string Pass,
    string Key,
    string Message,
    IReadOnlyList<string> Objects)
{
    /// <summary>
    /// Only Error and Fatal severities block; any other value does not.
    /// </summary>
    public bool IsBlocking => Severity is BridgeNdmfSeverity.Error or BridgeNdmfSeverity.Fatal;
}

public sealed record BridgeDismissedDialog(
    string Title,
    string Text,
    string Method,
    bool TextTruncated,
    string? Avatar = null,
    bool AvatarSent = false)
{
    /// <summary>
    /// False for both null and empty text.
    /// </summary>
    public bool HasText => !string.IsNullOrEmpty(Text);
}

public sealed record BridgeBuildProgress(
    BridgeBuildPhase Phase,
    string Subject,
    double? Percent,
    string Diagnostic);
