namespace TELNELIN.Core.Telemetry;

/// <summary>A known problem that <see cref="ProblemCatalog"/> recognises in the journal.</summary>
public enum ProblemKind
{
    SetupFailed,
    PreviewFailed,
    TryItFailed,
    UploadFailed,
    WardrobeFailed,
    UpdateFailed,
    LicenseActivationFailed,
    AbilitiesSyncFailed,
    TransformSyncFailed,
    IntakeExtractionFailed,
    AvatarImportFailed,
    SessionEndedUnclean,
}

/// <summary>What happens to a raised problem report.</summary>
public enum ProblemDecision
{
    Ask,
    Send,
    Drop,
}

/// <summary>The user's standing answer to sending problem reports.</summary>
public enum ProblemReportMode
{
    Ask,
    Always,
    Never,
}
