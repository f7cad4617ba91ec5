namespace TELNELIN.Core.Setup;

public sealed record EnvironmentStatus
{
    public required UnityInstallation? Unity { get; init; }

    public required string? VrcGetPath { get; init; }

    /// <summary>Unity Hub's own terms; null when they cannot be read.</summary>
    public bool? UnityHubTermsAccepted { get; init; }

    /// <summary>vrc-get alone: project listing, configure and save work without an editor.</summary>
    public bool CanCreateProjects => VrcGetPath is not null;

    /// <summary>
    /// Both the editor and vrc-get are required; CanCreateProjects needs only the tool.
    /// </summary>
    public bool Ready => Unity is not null && VrcGetPath is not null;
}

public sealed class EnvironmentService(
    IUnityLocator unityLocator,
    IVrcGetTool vrcGet,
    IUnityHubTerms hubTerms,
    KnownGoodVersions versions) : IEnvironmentService
{
    /// <summary>
    /// Built fresh on every call; nothing is cached, so each check reflects the machine now.
    /// </summary>
    public EnvironmentStatus Check() => new()
    {
        Unity = unityLocator.FindRequired(versions), VrcGetPath = vrcGet.Resolve(), UnityHubTermsAccepted = hubTerms.CheckAccepted()
    };
}
