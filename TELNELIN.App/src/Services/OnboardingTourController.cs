using TELNELIN.App.Views;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Samples;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.App.Services;

/// <summary>
/// Drives the first run onboarding tour: it runs once over the real pages with a sample avatar and a sample
/// item, and ends on the Library page's invitation to import followed by a nudge to Home. The controller
/// shows one bubble at a time: it owns the step, the completion, the skip, and which page each tip lives on,
/// and it reacts to what the user actually does.
/// </summary>
/// <remarks>
/// <para>
/// Pages never ask whether the tour is on. They forward what happened (a project opened, a base applied, a
/// test mode toggled), and the controller advances only on the step it expects. A user who acts slower or
/// out of order simply sees the same bubble until they do what it asks.
/// </para>
/// </remarks>
public sealed class OnboardingTourController
{
    private readonly HomePage home;
    private readonly Action showHome;
    private readonly Action showLibrary;
    private readonly Func<LibraryPage?> library;
    private readonly ISampleAvatarService samples;
    private readonly ISessionJournal journal;

    /// <summary>
    /// Null means no tour is running, whether it was never started, skipped or finished. Every
    /// advance is checked against this value.
    /// </summary>
    private OnboardingTourStep? step;
    private StudioPage? studio;
    private bool homeHooked;
    private bool libraryHooked;

    private Guid? sampleBaseId;
    private Guid? sampleOutfitId;

    public OnboardingTourController(HomePage home, Action showHome, Action showLibrary,
        Func<LibraryPage?> library, ISampleAvatarService samples, ISessionJournal journal)
    {
        this.home = home;
        this.showHome = showHome;
        this.showLibrary = showLibrary;
        this.library = library;
        this.samples = samples;
        this.journal = journal;
    }

    public static OnboardingTourController? Current { get; set; }

    /// <summary>Whether the tour is on a step: started and not yet completed or skipped.</summary>
    public bool IsRunning => step is not null;

    public async Task StartAsync(string entryPoint)
    {
        journal.Record(JournalEventKind.Lifecycle, "WizardStarted", new Dictionary<string, string> { ["entry"] = entryPoint });
        Asset? baseAsset = null;
        Asset? outfitAsset = null;
        try
        {
            baseAsset = await samples.EnsureBaseImportedAsync();
            outfitAsset = await samples.EnsureOutfitImportedAsync();
        }
        // Without the sample avatar the tour has nothing to show, so it ends quietly.
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            journal.Record(JournalEventKind.Lifecycle, "WizardSampleImportFailed", new Dictionary<string, string> { ["error"] = exception.GetType().Name });
        }
        if (baseAsset is null)
        {
            journal.Record(JournalEventKind.Lifecycle, "WizardSampleUnavailable");
            step = null;
            return;
        }
        sampleBaseId = baseAsset.Id;
        sampleOutfitId = outfitAsset?.Id;
        // A studio that opened before the samples were ready still gets their ids here. A later
        // studio gets them in NotifyStudioOpened.
        studio?.SetTourSampleAssets(sampleBaseId, sampleOutfitId);
        // The home page lives for the whole session, so a restarted tour must not add a second
        // skip handler.
        if (!homeHooked)
        {
            homeHooked = true;
            home.TourSkipRequested += (_, _) => Skip();
        }
        HideAllTips();
        // Tips from an earlier run are hidden before step one, so two bubbles never show at once.
        step = OnboardingTourStep.CreateProject;
        showHome();
        home.ShowTourCreateTip();
    }

    public void NotifyStudioOpened(StudioPage studio)
    {
        HookStudio(studio);
        studio.SetTourSampleAssets(sampleBaseId, sampleOutfitId);
        // Opening the studio is itself the completion of the create-project step.
        if (step is OnboardingTourStep.CreateProject)
        {
            home.HideTourTips();
            Advance(OnboardingTourStep.CreateProject, OnboardingTourStep.ApplyBase);
            return;
        }
        // A studio reopened mid-tour shows the bubble for the step already reached.
        if (step is { } current) studio.ShowTourTip(current);
    }

    private void HookStudio(StudioPage opened)
    {
        // Reopening the same page keeps its handlers. Hooking it again would fire each advance
        // twice.
        if (ReferenceEquals(studio, opened)) return;
        studio = opened;
        // Every handler names the step it completes, so an event that comes out of order is
        // ignored by Advance.
        opened.Library.BaseApplied += (_, _) => Advance(OnboardingTourStep.ApplyBase, OnboardingTourStep.WearOutfit);
        opened.Library.OutfitApplied += (_, _) => Advance(OnboardingTourStep.WearOutfit, OnboardingTourStep.StyleTweak);
        opened.TourStyleNextRequested += (_, _) => Advance(OnboardingTourStep.StyleTweak, OnboardingTourStep.AutoSave);
        opened.TourAutoSaveNextRequested += (_, _) => Advance(OnboardingTourStep.AutoSave, OnboardingTourStep.TryIt);
        opened.TourGestureTried += (_, _) => Advance(OnboardingTourStep.TryGesture, OnboardingTourStep.TryToggle);
        opened.TourToggleTried += (_, _) => Advance(OnboardingTourStep.TryToggle, OnboardingTourStep.CameraTour);
        opened.TourCameraNextRequested += (_, _) => Advance(OnboardingTourStep.CameraTour, OnboardingTourStep.ExitTest);
        opened.TourGoLiveNextRequested += (_, _) => Advance(OnboardingTourStep.GoLive, OnboardingTourStep.Finish);
        opened.TourFinishRequested += (_, _) => ShowFinale();
        opened.TourSkipRequested += (_, _) => Skip();
        // Test mode turning on completes TryIt, and turning off completes ExitTest. The same
        // property drives two different steps.
        opened.Vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName != "TestModeActive") return;
            if (opened.Vm.TestModeActive) Advance(OnboardingTourStep.TryIt, OnboardingTourStep.TryGesture);
            else Advance(OnboardingTourStep.ExitTest, OnboardingTourStep.GoLive);
        };
    }

    private void Advance(OnboardingTourStep expected, OnboardingTourStep next)
    {
        // This guard is what keeps the tour on the expected step when the user acts slowly or out
        // of order.
        if (step != expected) return;
        journal.Record(JournalEventKind.UserAction, "WizardStepCompleted", new Dictionary<string, string> { ["step"] = expected.ToString() });
        step = next;
        studio?.ShowTourTip(next);
    }

    private void ShowFinale()
    {
        if (step != OnboardingTourStep.Finish) return;
        journal.Record(JournalEventKind.UserAction, "WizardStepCompleted", new Dictionary<string, string> { ["step"] = OnboardingTourStep.Finish.ToString() });
        step = OnboardingTourStep.LibraryNext;
        studio?.HideTourTips();
        showLibrary();
        var libraryPage = library();
        // With no Library page to show, the tour counts as completed rather than stalling on
        // LibraryNext.
        if (libraryPage is null)
        {
            step = null;
            journal.Record(JournalEventKind.UserAction, "WizardCompleted");
            return;
        }
        // Like the home hooks, the library handlers are added only once per controller.
        if (!libraryHooked)
        {
            libraryHooked = true;
            libraryPage.TourImportTipClosed += (_, _) => ShowHomeHint();
            libraryPage.TourHomeTipClosed += (_, _) => Complete();
        }
        libraryPage.ShowTourImportTip();
    }

    private void ShowHomeHint()
    {
        if (step != OnboardingTourStep.LibraryNext) return;
        journal.Record(JournalEventKind.UserAction, "WizardStepCompleted", new Dictionary<string, string> { ["step"] = OnboardingTourStep.LibraryNext.ToString() });
        step = OnboardingTourStep.GoHome;
        library()?.ShowTourHomeTip();
    }

    private void Complete()
    {
        if (step != OnboardingTourStep.GoHome) return;
        step = null;
        journal.Record(JournalEventKind.UserAction, "WizardCompleted");
    }

    private void Skip()
    {
        // Skipping when no tour is running does nothing and records no event.
        if (step is not { } skipped) return;
        step = null;
        HideAllTips();
        journal.Record(JournalEventKind.Lifecycle, "WizardSkipped", new Dictionary<string, string> { ["step"] = skipped.ToString() });
    }

    private void HideAllTips()
    {
        home.HideTourTips();
        studio?.HideTourTips();
        library()?.HideTourTips();
    }
}
