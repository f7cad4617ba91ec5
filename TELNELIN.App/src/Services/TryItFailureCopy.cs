using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Customization;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Toggles;

namespace TELNELIN.App.Services;

/// <summary>
/// The words the editor page says when an avatar test or its recipe sync fails.
/// </summary>
internal static class TryItFailureCopy
{
    /// <summary>
    /// Loaded once, on the first build failure that carries a refusal, and shared after that.
    /// </summary>
    private static readonly Lazy<KnownGoodVersions> Versions = new(() => KnownGoodVersions.Load());

    public static string StartStatus(Exception exception, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(strings);

        return strings.Format("Preview_StatusTestStartFailedFormat", Describe(exception, strings));
    }

    public static string StopStatus(Exception exception, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(strings);

        return strings.Format("Preview_StatusTestStopFailedFormat", Describe(exception, strings));
    }

    public static string ControlStatus(Exception exception, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(strings);

        return strings.Format("Preview_StatusTestControlFailedFormat", Describe(exception, strings));
    }

    /// <summary>
    /// Public so other pages can describe a failed sync the same way "Preview on my avatar" does.
    /// </summary>
    public static string Describe(Exception exception, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(exception);
        ArgumentNullException.ThrowIfNull(strings);

        // Arms are tried top to bottom, so a specific arm must stay above any broader arm for the
        // same error.
        return exception switch
        {
            AvatarTestException
            {
                Error: AvatarTestError.ResidueDetected
            } => strings["Preview_ErrorTestResidue"],

            // Started on a project Telnelin never set up.
            AvatarTestException
            {
                Error: AvatarTestError.ProjectNotProvisioned
            } => strings["Abilities_ErrorProjectNotProvisioned"],

            AvatarTestException
            {
                Error: AvatarTestError.BaseNotApplied
            } => strings["Abilities_ErrorBaseNotApplied"],

            // Before the start and build arms: a plug without a mesh is the specific cause.
            AvatarTestException { Error: AvatarTestError.StartFailed or AvatarTestError.BuildFailed } plug
                when PlugBuildFailure.IsMissingMesh(plug) =>
                strings["Preview_ErrorTestPlugNoMesh"],

            // Before the generic build-failed arm below: the cause is specific and actionable.
            AvatarTestException { Error: AvatarTestError.BuildFailed, Refusal: { } refusal }
                when refusal.PackagesTelnelinCannotFetch(Versions.Value) is { Count: > 0 } missing =>
                    missing.Count == 1
                        ? strings.Format("Preview_ErrorTestMissingPackageFormat", missing[0])
                        : strings.Format(
                            "Preview_ErrorTestMissingPackagesFormat",
                            string.Join(", ", missing)),

            // A project with missing files, told exactly what is wrong with it -- not a generic
            // build failure.
            AvatarTestException { Error: AvatarTestError.BuildFailed } build
                when MissingFilesCopy.For(build.Refusal, "Preview_ErrorTestMissing", strings) is { } message =>
                    message,

            AvatarTestException { Error: AvatarTestError.BuildFailed } build => strings.Format(
                "Preview_ErrorTestBuildFailedFormat", build.Message),

            AvatarTestException { Error: AvatarTestError.Timeout } =>
                strings["Preview_ErrorTestTimeout"],

            AvatarTestException { Error: AvatarTestError.EditorExited } =>
                strings["Preview_ErrorTestEditorExited"],

            AvatarTestException { Error: AvatarTestError.PackagesUnavailable } =>
                strings["Preview_ErrorTestPackagesUnavailable"],

            AvatarTestException { Error: AvatarTestError.PlayModeExitFailed } =>
                strings["Preview_ErrorTestPlayModeExitFailed"],

            // A play mode left running in the editor is Unity's to settle.
            AvatarTestException { Error: AvatarTestError.RecipeSyncFailed } ex
                when ForeignPlayMode.IsRefusal(ex) =>
                strings["Bridge_ErrorPlayMode"],

            AvatarTestException { Error: AvatarTestError.RecipeSyncFailed } sync
                when sync.InnerException is CustomizationException customization => strings.Format(
                    "Preview_ErrorTestRecipeSyncFailedFormat",
                    strings["Customize_Error" + customization.Error]),

            AvatarTestException { Error: AvatarTestError.StartFailed } start => StartFailed(start, strings),

            ToggleException toggle => EditorNarrationStrings.DescribeToggleError(strings, toggle),

            BridgeException plug
                when PlugBuildFailure.IsMissingMesh(plug) =>
                strings["Preview_ErrorTestPlugNoMesh"],

            BridgeException bridge => EditorNarrationStrings.DescribeBridgeError(strings, bridge),

            _ => strings.Format("Error_UnexpectedFormat", exception.Message)
        };
    }

    /// <remarks>Split out of <see cref="Describe"/> so a failed start says where it stopped rather
    /// than giving one flat failure for every cause.</remarks>
    private static string StartFailed(AvatarTestException start, ILocalizedStrings strings)
    {
        // Phase matters only for timeouts; any other reason is described by the reason alone, and
        // an unknown reason falls to the generic start text.
        return (start.StartReason, start.StartPhase) switch
        {
            ("timeout", "playEntry") =>
                strings["Preview_ErrorTestStartPlayEntry"],
            ("timeout", "playBuild") =>
                strings["Preview_ErrorTestStartPlayBuild"],
            ("timeout", "furyPending") =>
                strings["Preview_ErrorTestStartFuryPending"],
            ("timeout", "inactive") =>
                strings["Preview_ErrorTestStartInactive"],
            ("timeout", "targetMissing") =>
                strings["Preview_ErrorTestStartTargetMissing"],
            ("timeout", "settling")
            or ("timeout", "attachPending") =>
                strings["Preview_ErrorTestStartAttach"],
            ("timeout", _) =>
                strings["Preview_ErrorTestTimeout"],
            ("neverStarted", _) => strings["Preview_ErrorTestStartNeverStarted"],
            ("rejected", _) => strings["Preview_ErrorTestStartRejected"],
            ("ended", _) => strings["Preview_ErrorTestStartEnded"],
            _ => strings["Preview_ErrorTestStartFailed"]
        };
    }
}
