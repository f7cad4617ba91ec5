using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Settings;

/// <summary>
/// The user's editable preferences, persisted as settings.json.
/// </summary>
public sealed record AppSettings
{
    /// <summary>UI language. <c>null</c> = not set.</summary>
    public string? Language { get; init; }

    /// <summary>Where downloaded packages are saved. <c>null</c> = the default Downloads folder.</summary>
    public string? DownloadsFolder { get; init; }

    /// <summary>Where the download cache keeps its files. <c>null</c> = the default cache folder.</summary>
    public string? DownloadCacheFolder { get; init; }

    /// <summary>Store "home" URL override. <c>null</c> = the built-in default.</summary>
    public string? StoreHomeUrl { get; init; }

    /// <summary>The user-feedback portal URL. <c>null</c> = not set.</summary>
    public string? FeedbackPortalUrl { get; init; }

    /// <summary>Explicit path to the Unity Editor. <c>null</c> = auto-detect.</summary>
    public string? UnityEditorPath { get; init; }

    /// <summary>Explicit path to the Unity Hub executable. <c>null</c> = auto-detect.</summary>
    public string? UnityHubPath { get; init; }

    /// <summary>Explicit path to the <c>vrc-get</c> console CLI. <c>null</c> = auto-detect.</summary>
    public string? VrcGetPath { get; init; }

    /// <summary>The user-chosen Unity project folder. <c>null</c> = the default location.</summary>
    public string? ProjectsFolder { get; init; }

    /// <summary>The optional library folder. <c>null</c> = unset.</summary>
    public string? LibraryFolder { get; init; }

    /// <summary>Whether self-update automation is enabled.</summary>
    public bool AutoUpdateEnabled { get; init; } = true;

    /// <summary>Whether the goodbye survey is enabled.</summary>
    public bool GoodbyeSurveyEnabled { get; init; } = true;

    /// <summary>Override of the update channel. <c>null</c> = the build's channel.</summary>
    public string? UpdateChannelOverride { get; init; }

    /// <summary>Whether crash reports are composed at all.</summary>
    public bool CrashReportingEnabled { get; init; } = true;

    /// <summary>
    /// Whether a composed crash report is also submitted automatically. Independent of
    /// <see cref="CrashReportingEnabled"/>.
    /// </summary>
    public bool CrashUploadEnabled { get; init; } = true;

    /// <summary>Whether this machine participates in detection reports.</summary>
    public bool DetectionTelemetryEnabled { get; init; } = true;

    /// <summary>Whether a composed report may carry a session replay. Default off.</summary>
    public bool SessionReplayEnabled { get; init; }

    /// <summary>Whether anonymous usage counts are recorded.</summary>
    public bool UsageCountsEnabled { get; init; } = true;

    /// <summary>How problem reports are handled.</summary>
    public ProblemReportMode ProblemReportMode { get; init; } = ProblemReportMode.Ask;

    /// <summary>Whether the reporter-contact offer may be shown.</summary>
    public bool ProblemContactOfferEnabled { get; init; } = true;

    /// <summary>Whether the first-run privacy prompt has been shown.</summary>
    // bool flags load-default false — no initializer.
    public bool PrivacyPromptSeen { get; init; }

    /// <summary>Whether the one-time onboarding wizard has been answered.</summary>
    // bool flags load-default false — no initializer.
    public bool OnboardingWizardSeen { get; init; }

    /// <summary>Whether the one-time Hub terms notice has been acknowledged.</summary>
    public bool HubTermsNoticeSeen { get; init; }

    /// <summary>Whether the intake review tip has been dismissed.</summary>
    public bool IntakeReviewTipSeen { get; init; }

    /// <summary>Whether the intake product-link tip has been shown.</summary>
    public bool IntakeProductLinkTipSeen { get; init; }

    /// <summary>Whether the project-window socket-row tip has been dismissed.</summary>
    public bool SocketRowTipSeen { get; init; }

    /// <summary>Whether the project-window socket-mode tip has been dismissed.</summary>
    public bool SocketModeTipSeen { get; init; }

    /// <summary>Whether the first start's one-time steps have run.</summary>
    public bool FirstLaunchHandled { get; init; }

    /// <summary>When the first start began filling the library. <c>null</c> = not yet.</summary>
    public DateTimeOffset? LibraryPrimingStartedAt { get; init; }

    /// <summary>The newest news date the user has seen. <c>null</c> = never read.</summary>
    public string? NewsReadThrough { get; init; }

    /// <summary>The last version whose news was auto-opened. <c>null</c> = never auto-opened.</summary>
    public string? NewsLastAutoOpenedVersion { get; init; }

    /// <summary>
    /// Turns blank strings into <c>null</c> so "not set" has exactly one representation
    /// (case-preserving; non-blank values are kept as they are).
    /// </summary>
    public AppSettings Normalized() => this with
    {
        Language = BlankAsNull(Language),
        DownloadsFolder = BlankAsNull(DownloadsFolder),
        DownloadCacheFolder = BlankAsNull(DownloadCacheFolder),
        StoreHomeUrl = BlankAsNull(StoreHomeUrl),
        FeedbackPortalUrl = BlankAsNull(FeedbackPortalUrl),
        UnityEditorPath = BlankAsNull(UnityEditorPath),
        UnityHubPath = BlankAsNull(UnityHubPath),
        VrcGetPath = BlankAsNull(VrcGetPath),
        ProjectsFolder = BlankAsNull(ProjectsFolder),
        LibraryFolder = BlankAsNull(LibraryFolder),
        UpdateChannelOverride = BlankAsNull(UpdateChannelOverride),
        NewsReadThrough = BlankAsNull(NewsReadThrough),
        NewsLastAutoOpenedVersion = BlankAsNull(NewsLastAutoOpenedVersion),
    };

    /// <summary>Case-preserving blank test — paths and URLs must round-trip exactly.</summary>
    private static string? BlankAsNull(string? value) =>
        string.IsNullOrWhiteSpace(value) ? null : value;
}
