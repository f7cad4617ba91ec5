namespace TELNELIN.Core.Bridge
{
    /// <summary>
    /// Play Mode test outcome.
    /// </summary>
    public sealed record BridgeTestStatus(
        BridgeTestState State,
        string Avatar,
        bool PlayMode,
        int FuryComponents,
        string? Error,
        System.Collections.Generic.IReadOnlyList<string> Residue,
        string? Debug = null,
        BridgeBootDefaultsSummary? BootDefaults = null,
        string? ErrorReason = null,
        string? ErrorCause = null,
        System.Collections.Generic.IReadOnlyList<BridgeDismissedDialog>? AutoDismissedDialogs = null,
        BridgeNdmfReportSummary? NdmfReport = null,
        int? PlayEnteredMs = null,
        int? PlayBuildStartedMs = null
    );
}
