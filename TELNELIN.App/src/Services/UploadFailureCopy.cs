using TELNELIN.Core.AvatarTest;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Upload;

namespace TELNELIN.App.Services;

/// <summary>
/// The user-facing copy for a failed upload attempt.
/// </summary>
internal static class UploadFailureCopy
{
    /// <summary>
    /// Most dismissed dialogs relayed to one report.
    /// </summary>
    private const int DismissedDialogCap = 2;

    /// <summary>
    /// The known-good package versions, loaded once.
    /// </summary>
    private static readonly Lazy<KnownGoodVersions> Versions = new(KnownGoodVersions.Load);

    /// <summary>
    /// What a failed attempt tells the user.
    /// </summary>
    /// <remarks>
    /// <see cref="TryAgainRunsUpload"/> says whether the attempt behind the shown copy is one the Try again
    /// button runs again: <see cref="RetriesInPlace"/> for an upload failure, false for anything else.
    /// </remarks>
    public sealed record Failure(
        string Recovery,
        string? Detail,
        BridgeNdmfReportSummary? NdmfReport,
        IReadOnlyList<BridgeDismissedDialog> DismissedDialogs,
        bool TryAgainRunsUpload = false);

    /// <summary>
    /// Builds the shown failure. Editor-start errors arrive pre-narrated (what refused, then why); everything
    /// else pairs a fixed action line with the engine's own words.
    /// </summary>
    public static Failure Describe(Exception failure, ILocalizedStrings strings)
    {
        ArgumentNullException.ThrowIfNull(failure);
        ArgumentNullException.ThrowIfNull(strings);

        // Only an upload failure reports whether Try again repeats it; an editor-start or
        // unexpected failure keeps the default false, and neither carries an NDMF report or
        // dismissed dialogs.
        return failure switch
        {
            AvatarUploadException e => new Failure(
                RecoveryFor(e, strings), e.Detail, e.NdmfReport, e.DismissedDialogs, TryAgainRunsUpload: RetriesInPlace(e)),
            BridgeException bridge => new Failure(
                strings["Upload_ErrEditorUnavailable"], EditorNarrationStrings.DescribeBridgeError(strings, bridge),
                null, Array.Empty<BridgeDismissedDialog>()),
            _ => new Failure(
                RecoveryText(AvatarUploadError.Unknown, strings),
                strings.Format("Error_UnexpectedFormat", failure.Message), null, Array.Empty<BridgeDismissedDialog>())
        };
    }

    /// <summary>
    /// The action line for a failed attempt: <see cref="RecoveryText"/>, made specific where the failure says
    /// more - the faulted piece, a missing mesh, packages that cannot be fetched, missing files, or the
    /// transfer's cause.
    /// </summary>
    public static string RecoveryFor(AvatarUploadException e, ILocalizedStrings strings)
    {
        // Every kind but BuildFaulted and BuildFailed says the same thing whatever its detail. A fault without the piece's
        // path cannot name it, so it gets the generic line instead.
        if (e.Error == AvatarUploadError.BuildFaulted && e.FaultedPiece is { Length: > 0 } piece)
        {
            // The leaf name alone is shown, so pieces at Body/Outfit/Jacket and Hat/Jacket both
            // read as Jacket.
            return strings.Format("Upload_ErrBuildFaultedPieceFormat", PieceName(piece));
        }

        // A build failure whose details name a missing mesh gets its own line.
        if (e.Error == AvatarUploadError.BuildFailed
            && PlugBuildFailure.IsMissingMesh(TechnicalDetail(e.Detail, e.NdmfReport?.BlockingEntries.ToList() ?? new List<BridgeNdmfReportEntry>(), e.DismissedDialogs)))
        {
            return strings["Upload_ErrPlugNoMesh"];
        }

        // A build refused over packages TELNELIN cannot fetch names them.
        if (e.Error == AvatarUploadError.BuildFailed
            && e.Refusal?.PackagesTelnelinCannotFetch(Versions.Value) is { Count: > 0 } stranded)
        {
            return MissingPackageRecovery(stranded, strings);
        }

        // Missing files get their own recovery line, ahead of the transfer line.
        if (MissingFilesCopy.UploadRecovery(e, strings) is { } onDisk)
        {
            return onDisk;
        }

        // An upload failure is told by the cause the backend recorded for it.
        if (e.Error == AvatarUploadError.UploadFailed)
        {
            return TransferRecovery(e, strings);
        }

        // Every other kind, including BuildFaulted without a piece path and BuildFailed with no
        // more specific cause, falls back to the fixed line for its kind.
        return RecoveryText(e.Error, strings);
    }

    /// <summary>
    /// Whether the Try again button runs this failed upload again in place.
    /// </summary>
    public static bool RetriesInPlace(AvatarUploadException e) => UploadRetry.InPlace(e);

    /// <summary>
    /// The line naming the packages a refused build needs and TELNELIN cannot fetch: one by name, several as a list.
    /// </summary>
    private static string MissingPackageRecovery(IReadOnlyList<string> packages, ILocalizedStrings strings) =>
        packages.Count == 1
            ? strings.Format("Upload_ErrMissingPackageFormat", packages[0])
            : strings.Format("Upload_ErrMissingPackagesFormat", string.Join(", ", packages));

    /// <summary>
    /// <see cref="RecoveryFor"/>'s line for a <see cref="AvatarUploadError.UploadFailed"/>, given the
    /// <see cref="UploadCause"/> the backend left on it.
    /// </summary>
    private static string TransferRecovery(AvatarUploadException e, ILocalizedStrings strings)
    {
        // The checks run in order dropped, unreachable, server, so a cause matching more than one
        // gets the first line.
        if (UploadCause.IsDropped(e.UploadCause))
        {
            return strings["Upload_ErrUploadFailedConnection"];
        }
        if (UploadCause.IsUnreachable(e.UploadCause))
        {
            return strings["Upload_ErrUploadFailedUnreachable"];
        }
        if (UploadCause.IsServer(e.UploadCause))
        {
            return strings["Upload_ErrUploadFailedServer"];
        }
        // A cause of "unknown" gets the partway line only when the retry would run in place;
        // otherwise it falls through to the generic upload line.
        if (e.UploadCause is "unknown" && UploadRetry.InPlace(e))
        {
            return strings["Upload_ErrUploadFailedPartway"];
        }
        return RecoveryText(AvatarUploadError.UploadFailed, strings);
    }

    /// <summary>The recovery action line for an error kind by catalog key, for a caller with nothing more than the error.</summary>
    public static string RecoveryText(AvatarUploadError error, ILocalizedStrings strings) => strings[error switch
    {
        AvatarUploadError.BuildFaulted => "Upload_ErrBuildFaulted",
        AvatarUploadError.EditorUnresponsive => "Upload_ErrEditorUnresponsive",
        AvatarUploadError.ForeignBlueprint => "Upload_ErrForeignBlueprint",
        AvatarUploadError.NotLoggedIn => "Upload_ErrNotLoggedIn",
        AvatarUploadError.PanelClosed => "Upload_ErrPanelClosed",
        AvatarUploadError.NotAttested => "Upload_ErrNotAttested",
        AvatarUploadError.TestResidue => "Upload_ErrTestResidue",
        AvatarUploadError.ThumbnailMissing => "Upload_ErrThumbnailMissing",
        AvatarUploadError.UnsyncedChanges => "Upload_ErrUnsyncedChanges",
        AvatarUploadError.ValidationFailed => "Upload_ErrValidationFailed",
        AvatarUploadError.NotOwner => "Upload_ErrNotOwner",
        AvatarUploadError.TakeOverUpdatePending => "Upload_ErrTakeOverUpdatePending",
        AvatarUploadError.NothingChanged => "Upload_ErrNothingChanged",
        AvatarUploadError.AutoFixFailed => "Upload_ErrAutoFixFailed",
        AvatarUploadError.ApiUnavailable => "Upload_ErrApiUnavailable",
        AvatarUploadError.BuildFailed => "Upload_ErrBuildFailed",
        AvatarUploadError.UploadFailed => "Upload_ErrUploadFailed",
        AvatarUploadError.ConsentFailed => "Upload_ErrConsentFailed",
        AvatarUploadError.EditorUnavailable => "Upload_ErrEditorUnavailable",
        AvatarUploadError.Timeout => "Upload_ErrTimeout",
        AvatarUploadError.PackageInstallFailed => "Upload_ErrPackageInstallFailed",
        AvatarUploadError.AlreadyRunning => "Upload_ErrAlreadyRunning",
        AvatarUploadError.ProjectNotProvisioned => "Upload_ErrProjectNotProvisioned",
        _ => "Upload_ErrUnknown",
    }];

    /// <summary>
    /// The piece's own name, for a line naming the one avatar piece an upload could not package: the leaf of
    /// a renderer path such as <c>Body/Outfit/Jacket</c>, which is the name the user knows it by.
    /// </summary>
    public static string PieceName(string rendererPath)
    {
        // A path ending in a slash, such as "Body/", has no leaf, so the whole path is returned
        // rather than an empty name.
        var slash = rendererPath.LastIndexOf('/');
        return slash >= 0 && slash < rendererPath.Length - 1 ? rendererPath[(slash + 1)..] : rendererPath;
    }

    /// <summary>
    /// The dismissed dialogs to relay with this failure's report: in order, non-empty text only, at most
    /// <see cref="DismissedDialogCap"/>. The cap is applied <em>after</em> the text filter on purpose -
    /// an empty entry counted against it would cost a real one its place.
    /// </summary>
    public static IEnumerable<BridgeDismissedDialog> RelayableDialogs(IReadOnlyList<BridgeDismissedDialog> dialogs) =>
        dialogs.Where(d => d.HasText).Take(DismissedDialogCap);

    /// <summary>
    /// What an expander may show verbatim, or <see langword="null"/> when there is nothing to show: the
    /// <see cref="RelayableDialogs"/>, then the blocking NDMF entries' messages, then
    /// <paramref name="detail"/>, the backend's own account of the failure.
    /// </summary>
    /// <remarks>
    /// Joined with a blank line so a reader can tell one piece of evidence from the next.
    /// </remarks>
    public static string? TechnicalDetail(string? detail, List<BridgeNdmfReportEntry> blocking, IReadOnlyList<BridgeDismissedDialog> dialogs)
    {
        var text = RelayableDialogs(dialogs).Select(d => d.Text);
        // Blocking entries with a null or empty message are dropped, as dialogs without text are,
        // so neither adds an empty paragraph.
        var messages = blocking.Select(e => e.Message).Where(m => m is { Length: > 0 });

        List<string?> lines = [.. text, .. messages];
        if (detail is { Length: > 0 })
        {
            lines.Add(detail);
        }
        // The pieces are separated by two newlines, giving "dialog\n\nmessage\n\ndetail" on
        // Windows; with no piece at all the result is null, not an empty string.
        return lines.Count == 0 ? null : string.Join(Environment.NewLine + Environment.NewLine, lines);
    }
}
