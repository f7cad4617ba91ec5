namespace TELNELIN.App.ViewModels;

/// <summary>Why the Upload wizard's pane footer Next/Start button is off (the one reason, in order).</summary>
public static class UploadWizardWhyNot
{
    // The banner reason keys.
    public const string OptimizeOffKey       = "DisabledReason_UploadOptimizeOff";
    /// <summary>
    /// Each key names a localized string; renaming one breaks the lookup unless the resource is
    /// renamed too.
    /// </summary>
    public const string TrimOffKey           = "DisabledReason_UploadTrimOff";
    public const string DecimationOffKey     = "DisabledReason_UploadDecimationOff";
    public const string CompressOffKey       = "DisabledReason_UploadCompressOff";
    public const string SocketBudgetOffKey   = "DisabledReason_UploadSocketBudgetOff";
    /// <summary>
    /// Independent of the optimization switch: DecimationPiece does not consult it.
    /// </summary>
    public const string PieceTinyKey         = "DisabledReason_UploadPieceTiny";
    public const string CapturingKey         = "DisabledReason_UploadCapturing";
    /// <summary>
    /// Null, empty and whitespace-only names all count as missing.
    /// </summary>
    public const string NameNeededKey        = "DisabledReason_UploadNameNeeded";
    public const string AttestNeededKey      = "DisabledReason_UploadAttestNeeded";
    public const string AgreementLoadingKey  = "DisabledReason_UploadAgreementLoading";
    public const string AgreementFailedKey   = "DisabledReason_UploadAgreementFailed";
    public const string StartingKey          = "DisabledReason_UploadStarting";
    /// <summary>
    /// The only key used with an argument: LiteRank passes the reached rank text into this format.
    /// </summary>
    public const string LiteRankReachedFormatKey = "DisabledReason_UploadLiteRankReachedFormat";
    /// <summary>
    /// Checked first in Agree, so this banner outranks every other Start reason while the question
    /// is open.
    /// </summary>
    public const string LowDiskAskingKey     = "DisabledReason_UploadLowDiskAsking";
    /// <summary>
    /// Shown only once low disk, starting, failure and attestation are all clear.
    /// </summary>
    public const string AgreementStartingUnityKey = "DisabledReason_UploadAgreementStartingUnity";

    /// <summary>Optimization switched off holds every setting that depends on it.</summary>
    public static ReasonKey? Optimization(bool optimizeOn)
        => optimizeOn ? null : new ReasonKey(OptimizeOffKey);

    /// <summary>Optimization first, then the trim switch.</summary>
    public static ReasonKey? PhysBoneTrimSteer(bool optimizeOn, bool trimOn) => Optimization(optimizeOn) ?? (trimOn ? null : new ReasonKey(TrimOffKey));

    /// <summary>Optimization first, then the decimation budget.</summary>
    public static ReasonKey? DecimationSliders(bool optimizeOn, bool budgetSet) => Optimization(optimizeOn) ?? (budgetSet ? null : new ReasonKey(DecimationOffKey));

    /// <summary>Optimization first, then the compression switch.</summary>
    public static ReasonKey? TextureSliders(bool optimizeOn, bool compressOn) => Optimization(optimizeOn) ?? (compressOn ? null : new ReasonKey(CompressOffKey));

    /// <summary>Optimization first, then the socket budget switch.</summary>
    public static ReasonKey? SocketSliders(bool optimizeOn, bool socketBudgetOn) => Optimization(optimizeOn) ?? (socketBudgetOn ? null : new ReasonKey(SocketBudgetOffKey));

    /// <summary>The item's piece is too small to simplify.</summary>
    public static ReasonKey? DecimationPiece(bool tiny) => tiny ? new ReasonKey(PieceTinyKey) : null;

    /// <summary>A capture is still running.</summary>
    public static ReasonKey? Capture(bool capturing) => capturing ? new ReasonKey(CapturingKey) : null;

    /// <summary>A name must be typed before going on.</summary>
    public static ReasonKey? Continue(string name)
        => string.IsNullOrWhiteSpace(name) ? new ReasonKey(NameNeededKey) : null;

    /// <summary>The state of the upload agreement.</summary>
    public enum Agreement { Loading, StartingUnity, Loaded, Failed }

    /// <summary>The last page's Start: low-disk question, starting, failed agreement, missing attestation, then the agreement still loading.</summary>
    public static ReasonKey? Agree(bool advancing, Agreement agreement, bool attested, bool askingLowDisk = false)
        => askingLowDisk ? new ReasonKey(LowDiskAskingKey)
            : advancing ? new ReasonKey(StartingKey)
            : agreement == Agreement.Failed ? new ReasonKey(AgreementFailedKey)
            : !attested ? new ReasonKey(AttestNeededKey)
            : agreement switch
            {
                Agreement.Loading      => new ReasonKey(AgreementLoadingKey),
                Agreement.StartingUnity => new ReasonKey(AgreementStartingUnityKey),
                _                      => null,
            };

    /// <summary>The Lite rank isn't offered; the reason names the rank reached.</summary>
    public static ReasonKey? LiteRank(bool offered, string reachedRankText)
        => offered ? null : new ReasonKey(LiteRankReachedFormatKey, reachedRankText);
}
