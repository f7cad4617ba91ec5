using TELNELIN.Core.Setup;

namespace TELNELIN.App.Services;

/// <summary>
/// The repair dialog's state machine, free of everything that needed WinUI to run.
///
/// Every way out of the dialog must stay visible: a dialog that outlived its task swallowed the
/// app's next input, so the close is deferred until a running step has settled.
/// </summary>
internal sealed class UnityRepairSession
{
    /// <summary>
    /// Non-null exactly while a run is in flight; every way a run ends clears it.
    /// </summary>
    private Action? _cancelRun;

    /// <summary>What the broken editor is worth offering: the modules still on it, and whether the
    /// folder may go — <see cref="UnityInstaller.RemovableFolder"/>.</summary>
    public sealed record BrokenOffer(bool Removable, IReadOnlyList<UnityEditorModule> Modules);

    /// <summary>
    /// Modules are listed only when the folder may be removed; otherwise the offer is empty.
    /// </summary>
    public static BrokenOffer DescribeBroken(UnityInstallation broken, string pinnedVersion) =>
        UnityInstaller.RemovableFolder(broken, pinnedVersion) is not null
            ? new BrokenOffer(Removable: true, UnityEditorModules.Installed(broken))
            : new BrokenOffer(Removable: false, Array.Empty<UnityEditorModule>());

    /// <summary>
    /// How the dialog leaves. <c>declined</c> means it closed without any run reaching an end.
    /// </summary>
    public string ClosedAs { get; private set; } = "declined";

    /// <summary>
    /// The broken editor to remove before the install, if any.
    /// </summary>
    public UnityInstallation? BrokenEditor { get; set; }

    /// <summary>The stage the page reports, and the one every lock is read from.</summary>
    public SetupStage Stage { get; set; }

    /// <summary>Whether a run is in flight.</summary>
    public bool RunInFlight => _cancelRun is not null;

    /// <summary>Whether the editor runs now.</summary>
    public bool Repaired { get; private set; }

    /// <summary>Whether the window closed on its own while the run was still going.</summary>
    public bool Abandoned { get; private set; }

    /// <summary>
    /// Removes the broken editor, if there is one, before the fresh install. Awaited in full.
    /// </summary>
    public async Task RemoveBrokenFirstAsync(IUnityInstaller installer, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(installer);

        if (BrokenEditor is { } broken)
        {
            // BrokenEditor is cleared only after removal completes, so a failed or cancelled
            // removal is tried again on the next run.
            await installer.RemoveBrokenEditorAsync(broken, cancellationToken).ConfigureAwait(true);
            BrokenEditor = null;
        }
    }

    /// <summary>Stages that cannot be cancelled once started.</summary>
    public static bool IsUninterruptible(SetupStage stage) => stage is SetupStage.Installing or SetupStage.Verifying;

    /// <summary>Whether the cancel button is hidden because the running step cannot stop.</summary>
    public bool CancelHidden => RunInFlight && IsUninterruptible(Stage);

    /// <summary>
    /// The run starts at Downloading, so a previous run's stage is never inherited.
    /// </summary>
    public void RunStarted(Action cancel)
    {
        _cancelRun = cancel;
        // Downloading is interruptible, so the cancel button shows at the start of every run.
        Stage = SetupStage.Downloading;
    }

    /// <summary>The install ended successfully.</summary>
    public void Installed()
    {
        _cancelRun = null;
        Repaired = true;
        // An abandoned window still records the successful repair through Repaired, while ClosedAs
        // stays "abandoned".
        ClosedAs = Abandoned ? "abandoned" : "repaired";
    }

    public void Cancelled()
    {
        _cancelRun = null;
        ClosedAs = Abandoned ? "abandoned" : "cancelled";
    }

    /// <summary>Ends a failed run; returns whether the window was abandoned meanwhile.</summary>
    public bool Failed()
    {
        _cancelRun = null;
        // A failed run leaves ClosedAs as it was.
        return Abandoned;
    }

    /// <summary>
    /// A different editor was picked by the player.
    /// </summary>
    public void Picked()
    {
        // Picking does not touch a run in flight; it only records the outcome.
        Repaired = true;
        ClosedAs = "picked";
    }

    public void Refused() => ClosedAs = "refused";

    /// <summary>
    /// The player closed the window. A running step that can stop is cancelled; one that cannot
    /// is left to finish.
    /// </summary>
    public AbandonStep Abandon()
    {
        Abandoned = true;
        ClosedAs = "abandoned";
        // Copied once so the check and the call use the same delegate even if a run ends
        // meanwhile.
        var cancel = _cancelRun;
        if (cancel is null)
        {
            // No run: closing is the hide.
            return AbandonStep.Hide;
        }

        // Installing and Verifying are never cancelled; the caller waits for them and the settle
        // closes the window.
        if (IsUninterruptible(Stage))
        {
            // Nothing to cancel; `Abandoned` makes the settle close the window.
            return AbandonStep.FinishInstall;
        }

        cancel();
        return AbandonStep.CancelRun;
    }

    /// <summary>What <see cref="Abandon"/> asks of its caller.</summary>
    public enum AbandonStep
    {
        Hide,
        CancelRun,
        FinishInstall
    }

    /// <summary>
    /// Whether the window's own close should be deferred until the run settles. Cancels the run
    /// when its current step can stop.
    /// </summary>
    public bool Closing()
    {
        // Unlike Abandon, this does not mark the session abandoned or change ClosedAs.
        var cancel = _cancelRun;
        if (cancel is null)
        {
            // No run: nothing to lose either way.
            return false;
        }

        if (!IsUninterruptible(Stage))
        {
            cancel();
        }

        // True whenever a run exists, even after cancelling, so the close waits for the cancelled
        // step to settle.
        return true;
    }
}
