/*
 * Carries a failed avatar upload's error kind and message, plus optional context from the bridge:
 * an NDMF report summary, auto-dismissed dialogs, and the build pass and piece at fault.
 */
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

public sealed class AvatarUploadException(
    AvatarUploadError error,
    string message,
    Exception? inner = null,
    string? bridgeDetail = null,
    BridgeNdmfReportSummary? ndmfReport = null,
    IReadOnlyList<BridgeDismissedDialog>? autoDismissedDialogs = null,
    string? buildPass = null,
    string? buildPiece = null
) : Exception(message, inner)
{
    public AvatarUploadError Error { get; } = error;
    public string? FaultedPass { get; } = buildPass;
    public string? FaultedPiece { get; } = buildPiece;
    /// <summary>
    /// These are settable only inside this assembly, so stage and phase can be attached after
    /// construction.
    /// </summary>
    public string? BuildStage { get; internal set; }
    public string? BuildPhase { get; internal set; }
    public string? UploadCause { get; init; }
    public int? UploadStatus { get; init; }
    public UploadTransferFacts? Transfer { get; init; }
    public BuildRefusal? Refusal { get; init; }
    public string? Detail { get; } = bridgeDetail;
    public BridgeNdmfReportSummary? NdmfReport { get; } = ndmfReport;
    /// <summary>
    /// A null list becomes an empty one, so callers can enumerate without checking for null.
    /// </summary>
    public IReadOnlyList<BridgeDismissedDialog> DismissedDialogs { get; } = autoDismissedDialogs ?? [];
}
