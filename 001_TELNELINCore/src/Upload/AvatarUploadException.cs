using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Carries the failure cause alongside the message; optional context defaults to null for callers
/// without it.
/// </summary>
public sealed class AvatarUploadException(
    AvatarUploadError error,
    string message,
    Exception? inner = null,
    string? detail = null,
    BridgeNdmfReportSummary? ndmfReport = null,
    IReadOnlyList<BridgeDismissedDialog>? dismissedDialogs = null,
    string? faultedPass = null,
    string? faultedPiece = null
) : Exception(message, inner)
{
    public AvatarUploadError Error { get; } = error;
    public string? FaultedPass { get; } = faultedPass;
    public string? FaultedPiece { get; } = faultedPiece;
    /// <summary>
    /// Stage and phase have internal setters so they can be filled in after construction, once the
    /// failing point is known.
    /// </summary>
    public string? BuildStage { get; internal set; }
    public string? BuildPhase { get; internal set; }
    public string? UploadCause { get; init; }
    public int? UploadStatus { get; init; }
    public UploadTransferFacts? Transfer { get; init; }
    public BuildRefusal? Refusal { get; init; }
    public string? Detail { get; } = detail;
    public BridgeNdmfReportSummary? NdmfReport { get; } = ndmfReport;
    /// <summary>
    /// A null dialog list becomes empty, so callers can enumerate without a null check.
    /// </summary>
    public IReadOnlyList<BridgeDismissedDialog> DismissedDialogs { get; } = dismissedDialogs ?? [];
}
