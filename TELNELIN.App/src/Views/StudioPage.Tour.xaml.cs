using TELNELIN.App;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Settings;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using RadioButton = Microsoft.UI.Xaml.Controls.RadioButton;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : ITitleBarHost
{
    // ---- First-run onboarding tour ----

    /// <summary>Point a tour step's spotlight at the right control and reveal its callout. Any other
    /// callout is retired first, so a later step replaces an earlier one and never stacks.</summary>
    public void ShowTourTip(OnboardingTourStep step)
    {
        // Closing every tip also clears _tourStep and the hold, so the fields below are set after
        // that reset, not before it.
        HideTourTips();
        if (TipFor(step) is null)
        {
            return;
        }

        _tourStep = step;
        // Clearing the remembered stage makes the next retarget treat the target as changed and
        // rewrite the title, subtitle and placement.
        _tourStudioStage = null; // force the next retarget to seat the step on its own
        // Remember the gesture selection only for the step that asks the user to change it.
        _tourGestureBaseline = step is OnboardingTourStep.TryGesture
            ? (Vm.LeftGestureIndex, Vm.RightGestureIndex) : null;
        // The celebration fires when the finale opens; any other step re-arms it.
        if (step != OnboardingTourStep.Finish)
        {
            _tourFinaleCelebrated = false;
        }
        // Seat the callout right away; the layout hook below only catches later moves.
        RetargetTourTip();
        HookTourLayout(true);
    }

    private TeachingTip[] AllTourTips =>
    [
        TourBaseTip, TourOutfitTip, TourStyleTip, TourAutoSaveTip, TourTryItTip,
        TourGestureTip, TourToggleTip, TourCameraTip, TourExitTestTip, TourGoLiveTip, TourFinishTip,
        TourSocketRowTip, TourSocketModeTip,
    ];

    /// <summary>Make sure no tour callout is open — called when this screen stops being the owner,
    /// so an open tip can't outlive a hidden or locked page.</summary>
    public void HideTourTips()
    {
        // A null step makes any pending retry, layout pass or close callback return early from
        // RetargetTourTip.
        _tourStep = null;
        _tourHeldTip = null;
        _tourRetryTimer?.Stop();
        HookTourLayout(false);
        HookTourViewport(null);
        foreach (var tip in AllTourTips)
        {
            tip.IsOpen = false;
        }
    }

    /// <summary>The callout that lives on a given step of the tour.</summary>
    private TeachingTip? TipFor(OnboardingTourStep step) => step switch
    {
        OnboardingTourStep.ApplyBase => TourBaseTip,
        OnboardingTourStep.WearOutfit => TourOutfitTip,
        OnboardingTourStep.StyleTweak => TourStyleTip,
        OnboardingTourStep.AutoSave => TourAutoSaveTip,
        OnboardingTourStep.TryIt => TourTryItTip,
        OnboardingTourStep.TryGesture => TourGestureTip,
        OnboardingTourStep.TryToggle => TourToggleTip,
        OnboardingTourStep.CameraTour => TourCameraTip,
        OnboardingTourStep.ExitTest => TourExitTestTip,
        OnboardingTourStep.GoLive => TourGoLiveTip,
        OnboardingTourStep.Finish => TourFinishTip,
        _ => null,
    };

    /// <summary>Keep the tip chasing its control while the tour runs: any layout change can move the
    /// target, so recheck on every pass (<see cref="RetargetTourTip"/> only acts on a real change).</summary>
    private void HookTourLayout(bool on)
    {
        // The flag keeps the handler from being added twice, which would run RetargetTourTip twice
        // per pass, or removed when it was never added.
        if (on == _tourLayoutHooked)
        {
            return;
        }
        _tourLayoutHooked = on;
        if (on)
        {
            LayoutUpdated += OnTourLayoutUpdated;
        }
        else
        {
            LayoutUpdated -= OnTourLayoutUpdated;
        }
    }

    private void OnTourLayoutUpdated(object? sender, object e) => RetargetTourTip();

    /// <summary>Watch the tour target's effective viewport, so a scroll that moves it schedules a
    /// re-evaluation once the scroll has settled.</summary>
    private void HookTourViewport(FrameworkElement? target)
    {
        // Calling again with the same target keeps a single subscription; a new target drops the
        // old handler before it adds one.
        if (ReferenceEquals(_tourViewportTarget, target))
        {
            return;
        }
        if (_tourViewportTarget is not null)
        {
            _tourViewportTarget.EffectiveViewportChanged -= OnTourViewportChanged;
        }
        _tourViewportTarget = target;
        if (target is not null)
        {
            target.EffectiveViewportChanged += OnTourViewportChanged;
        }
    }

    /// <summary>How long a freshly opened tip is left alone before it may be closed and reopened elsewhere.</summary>
    private static readonly TimeSpan TourTipSettle = TimeSpan.FromMilliseconds(400);

    /// <summary>How long a scroll or a size change is waited out before the tip is re-checked.</summary>
    private static readonly TimeSpan TourScrollSettle = TimeSpan.FromMilliseconds(150);

    private void OnTourViewportChanged(FrameworkElement sender, EffectiveViewportChangedEventArgs args) =>
        ScheduleTourRetry(TourScrollSettle);

    /// <summary>Where <paramref name="target"/> currently sits, relative to the window.</summary>
    private static Point TourTargetOrigin(FrameworkElement target) =>
        target.TransformToVisual(null).TransformPoint(new Point(0, 0));

    /// <summary>Whether the target has moved since its callout was opened.</summary>
    private bool TourTargetMoved(FrameworkElement target)
    {
        var origin = TourTargetOrigin(target);
        // Drift of at most half a pixel on either axis is ignored, so subpixel layout rounding
        // never closes and reopens the callout.
        return Math.Abs(origin.X - _tourOpenOrigin.X) > 0.5 || Math.Abs(origin.Y - _tourOpenOrigin.Y) > 0.5;
    }

    /// <summary>The category whose rail button currently holds the highlight — it names the visible
    /// workspace.</summary>
    private string? ActiveCategoryKey => _activeRailButton?.Tag as string;

    /// <summary>Seat the callout's spotlight on the control the current step points at, once that
    /// control is on screen.</summary>
    private void RetargetTourTip()
    {
        if (_tourStep is not { } step || TipFor(step) is not { } tip)
        {
            return;
        }

        // A callout closed in order to move it is waited on before the next evaluation.
        if (_tourHeldTip is { } held)
        {
            // The tip is still closing; its Closed handler resumes the tour once it finishes, so
            // nothing is done here.
            if (!held.IsOpen)
            {
                return;
            }
            _tourHeldTip = null;
            // Reopened after a move: restart the settle clock so the freshly opened callout is not
            // closed again before its open animation ends.
            _tourOpenedAtTicks = Environment.TickCount64;
            // Check again after the settle delay in case the target kept moving while the callout
            // was closed.
            ScheduleTourRetry(TourTipSettle);
            return;
        }

        var stage = step switch
        {
            OnboardingTourStep.ApplyBase => ResolveApplyBaseStage(),
            OnboardingTourStep.WearOutfit => ResolveWearOutfitStage(),
            OnboardingTourStep.StyleTweak => ResolveStyleStage(),
            OnboardingTourStep.AutoSave => ResolveAutoSaveStage(),
            OnboardingTourStep.TryIt => ResolveTryItStage(),
            OnboardingTourStep.TryGesture => ResolveTestPanelStage(LeftGestureBox, nameof(TourGestureTip)),
            OnboardingTourStep.TryToggle => ResolveTestPanelStage(TestMenuList, nameof(TourToggleTip)),
            OnboardingTourStep.CameraTour => new TourStage(CameraDock, "TourCameraTip/Title", "TourCameraTip/Subtitle"),
            OnboardingTourStep.ExitTest => ResolveExitTestStage(),
            OnboardingTourStep.GoLive => ResolveGoLiveStage(),
            OnboardingTourStep.Finish => new TourStage(RailTryIt, "TourFinishTip/Title", "TourFinishTip/Subtitle"),
            _ => default,
        };

        var target = stage.Target;
        if (target is null)
        {
            return;
        }

        HookTourViewport(target);
        // The title key is compared too, because two stages of one step can share a target but
        // show different text, such as the style group container's expand text.
        var changed = !ReferenceEquals(tip.Target, target)
            || !string.Equals(_tourStudioStage, stage.TitleKey, StringComparison.Ordinal);
        // Only an open callout on an unchanged target is checked for drift; a changed target
        // already forces a reopen.
        var targetMoved = !changed && tip.IsOpen && TourTargetMoved(target);
        if ((changed || targetMoved) && tip.IsOpen)
        {
            // A callout that just opened is left alone until it has had time to finish its open
            // animation; otherwise it is closed and reopened over the new position.
            var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount64 - _tourOpenedAtTicks);
            // A callout opened 100 ms ago with a 300 ms settle time is checked again in 200 ms
            // rather than being closed mid-animation.
            if (elapsed < TourTipSettle)
            {
                ScheduleTourRetry(TourTipSettle - elapsed);
                return;
            }
            // Hold the tip so no evaluation repoints or reopens it until OnTourTipClosed confirms
            // the close finished.
            _tourHeldTip = tip;
            tip.IsOpen = false;
            return;
        }
        if (changed)
        {
            _tourStudioStage = stage.TitleKey;
            // Repoint and freshen the text before the tip opens, so it measures against the right
            // control in a single layout pass.
            tip.Target = target;
            tip.Title = _strings[stage.TitleKey];
            tip.Subtitle = _strings[stage.SubtitleKey];
            // Only a new target is scrolled into view, so the page is not pulled back on every
            // layout pass.
            target.StartBringIntoView();
        }
        if (!tip.IsOpen)
        {
            // Set the placement only when it actually changed, so unrelated layout passes don't
            // re-measure the callout.
            var placement = VisualTree.HorizontalPlacementFor(target);
            if (tip.PreferredPlacement != placement)
            {
                tip.PreferredPlacement = placement;
            }
            // Open only once the target is actually on screen.
            if (VisualTree.IsOnScreen(target))
            {
                _tourOpenedAtTicks = Environment.TickCount64;
                _tourOpenOrigin = TourTargetOrigin(target);
                tip.IsOpen = true;
                // This runs only on the open that just happened, so reopening after a move does
                // not fire a second burst.
                CelebrateFinale(step);
            }
        }
    }

    /// <summary>The finale's confetti burst, once per opening of the finale step.</summary>
    private void CelebrateFinale(OnboardingTourStep step)
    {
        // The flag is reset only when ShowTourTip shows a step other than the finale.
        if (step != OnboardingTourStep.Finish || _tourFinaleCelebrated)
        {
            return;
        }
        _tourFinaleCelebrated = true;
        TourConfetti.Burst();
    }

    /// <summary>Release the hold once a callout closed for moving has finished closing, then
    /// re-evaluate its target.</summary>
    private void OnTourTipClosed(TeachingTip sender, TeachingTipClosedEventArgs args)
    {
        // Only a tip closed on purpose to move it resumes the tour; closes from the user or from
        // HideTourTips are ignored.
        if (!ReferenceEquals(sender, _tourHeldTip))
        {
            return;
        }
        _tourHeldTip = null;
        // Queued rather than called directly, so the reopen happens outside the Closed event.
        DispatcherQueue.TryEnqueue(RetargetTourTip);
    }

    /// <summary>Re-evaluate the tour target after <paramref name="delay"/>; re-arming the one timer
    /// replaces any re-check already pending.</summary>
    private void ScheduleTourRetry(TimeSpan delay)
    {
        if (_tourRetryTimer is null)
        {
            _tourRetryTimer = DispatcherQueue.CreateTimer();
            _tourRetryTimer.IsRepeating = false;
            _tourRetryTimer.Tick += (_, _) => RetargetTourTip();
        }
        // A zero or negative delay becomes 1 ms, because the timer needs a positive interval.
        _tourRetryTimer.Interval = delay > TimeSpan.Zero ? delay : TimeSpan.FromMilliseconds(1);
        _tourRetryTimer.Start();
    }

    /// <summary>Whether the studio is still behind its loading screen.</summary>
    private bool IsStudioLoading => (!Vm.IsStreaming || !Vm.CanModify) && !Vm.TestModeActive;

    /// <summary>The stage shown while the studio is loading: the header the loading screen sits
    /// over, with text that says so.</summary>
    private TourStage LoadingStage() => new(StageHeader, "Tour_StudioLoadingTitle", "Tour_StudioLoadingSubtitle");

    private TourStage ResolveApplyBaseStage()
    {
        // The base step points at the loading header only while the library is busy as well,
        // whereas the other steps only check IsStudioLoading.
        if (Library.IsBusy && IsStudioLoading)
        {
            return LoadingStage();
        }
        var default_ = new TourStage(RailBase, "TourBaseTip/Title", "TourBaseTip/Subtitle");
        if (ActiveCategoryKey != "base")
        {
            return default_;
        }
        // The base the tour applied if it is listed, else the first base that offers an Apply
        // button.
        var card = FilteredBases
            .FirstOrDefault(r => _tourBaseAssetId is { } baseId && r.Asset.Id == baseId)
            ?? FilteredBases.FirstOrDefault(r => r.ApplyBaseVisibility == Visibility.Visible && !r.IsLegacySdk2Base);
        // A card not yet realized has no container, so the rail button stays the target until the
        // list creates it.
        if (card?.ApplyBaseVisibility == Visibility.Visible
            && BaseList.ContainerFromItem(card) is { } container
            && VisualTree.FindNamedDescendant(container, "ApplyBaseButton") is FrameworkElement applyButton)
        {
            return default_ with { Target = applyButton }; // aim right at the button, not the card
        }
        return default_;
    }

    private TourStage ResolveWearOutfitStage()
    {
        if (IsStudioLoading)
        {
            return LoadingStage();
        }

        var default_ = new TourStage(RailWardrobe, "TourOutfitTip/Title", "TourOutfitTip/Subtitle");
        if (ActiveCategoryKey != "wardrobe")
        {
            return default_;
        }
        // The target outfit is found by its asset id among the current cards.
        if (WardrobeGroups.SelectMany(g => g.Items).FirstOrDefault(r => _tourOutfitAssetId is { } outfitId && r.Asset.Id == outfitId)
            is { } card
            && WardrobeGrid.ContainerFromItem(card) is FrameworkElement container)
        {
            return default_ with { Target = container };
        }
        return default_;
    }

    private TourStage ResolveStyleStage()
    {
        if (IsStudioLoading)
        {
            return LoadingStage();
        }

        var default_ = new TourStage(RailStyle, "TourStyleTip/Title", "TourStyleTip/Subtitle");
        if (ActiveCategoryKey != "style")
        {
            return default_;
        }

        // With the material studio showing, point at its hue slider, else at its presets button.
        if (Vm.Customize.StudioVisibility == Visibility.Visible)
        {
            return new TourStage(
                ResolveStudioHueSlider() ?? StudioPresetsButton,
                "Tour_StyleColorTitle", "Tour_StyleColorSubtitle");
        }

        var groups = Vm.Customize.MaterialGroups.Where(g => g.GroupVisibility == Visibility.Visible).ToList();
        // Group headers containing "clothes" come first, then the first visible group.
        if ((groups.FirstOrDefault(g => g.Header.Contains("clothes", StringComparison.OrdinalIgnoreCase))
            ?? groups.FirstOrDefault()) is not { } preferred
            || MaterialGroupList.ContainerFromItem(preferred) is not FrameworkElement groupContainer)
        {
            return default_;
        }
        if (!preferred.IsExpanded)
        {
            return new TourStage(groupContainer, "Tour_StyleExpandTitle", "Tour_StyleExpandSubtitle");
        }

        // Prefer an emissive slot's edit button, else the group's first edit button.
        FrameworkElement? slotButton = null;
        if (preferred.Slots.FirstOrDefault(s =>
                s.MaterialName.Contains("emissive", StringComparison.OrdinalIgnoreCase)) is { } emissive
            && VisualTree.FindNamedDescendant(groupContainer, "MaterialSlotList") is ItemsControl slotList
            && slotList.ContainerFromItem(emissive) is { } slotContainer)
        {
            slotButton = VisualTree.FindNamedDescendant(slotContainer, "SlotEditButton");
        }
        // With no emissive slot, or one whose container is not yet realized, fall back to the
        // first edit button anywhere in the group.
        slotButton ??= VisualTree.FindNamedDescendant(groupContainer, "SlotEditButton");
        return slotButton is not null
            ? new TourStage(slotButton, "Tour_StyleEditTitle", "Tour_StyleEditSubtitle")
            : new TourStage(groupContainer, "Tour_StyleExpandTitle", "Tour_StyleExpandSubtitle");
    }

    private TourStage ResolveTryItStage()
    {
        // Point at the Try-It rail button until that page shows, then at the enter-test button.
        var default_ = new TourStage(RailTryIt, "TourTryItTip/Title", "TourTryItTip/Subtitle");
        if (ActiveCategoryKey != "tryit")
        {
            return default_;
        }
        return default_ with { Target = EnterTestButton };
    }

    /// <summary>Aim a Try-It coach mark at one live-test control once the Try-It page is showing;
    /// until then, at the Try-It rail button.</summary>
    private TourStage ResolveTestPanelStage(FrameworkElement control, string tipName) =>
        ActiveCategoryKey != "tryit"
            ? new TourStage(RailTryIt, $"{tipName}/Title", $"{tipName}/Subtitle")
            : new TourStage(RailTryIt, $"{tipName}/Title", $"{tipName}/Subtitle") { Target = control };

    private TourStage ResolveExitTestStage()
    {
        var reading = new TourStage(RailTryIt, "TourExitTestTip/Title", "TourExitTestTip/Subtitle");
        // Exit Test is aimed at only while its button is visible; before that the rail button
        // carries the same text.
        return ActiveCategoryKey == "tryit" && ExitTestButton.Visibility == Visibility.Visible
            ? reading with { Target = ExitTestButton }
            : reading;
    }

    private void OnTourTipSkip(TeachingTip sender, object args)
    {
        // Hiding first also unhooks the layout and viewport handlers before listeners change the
        // page.
        HideTourTips(); // retire the callout before leaving, so a page change can't strand it on screen
        TourSkipRequested?.Invoke(this, EventArgs.Empty);
    }

    private TourStage ResolveGoLiveStage()
    {
        var default_ = new TourStage(RailGoLive, "TourGoLiveTip/Title", "TourGoLiveTip/Subtitle");
        if (ActiveCategoryKey != "golive")
        {
            return default_;
        }
        return default_ with { Target = UploadButton };
    }

    /// <summary>The material studio's hue slider when its hue control is visible, else null.</summary>
    private FrameworkElement? ResolveStudioHueSlider()
    {
        if (Vm.Customize.Studio?.Material.HueVisibility != Visibility.Visible)
        {
            return null;
        }
        // The slider lives inside a template, so it is found by name in the visual tree.
        return VisualTree.FindNamedDescendant(StudioModuleList, "StudioHueSlider");
    }

    /// <summary>Where the Auto-Save step's coach mark aims: the studio's hue slider or module list
    /// while the material studio shows, else the Style panel on the style page or the Style rail
    /// button elsewhere.</summary>
    private TourStage ResolveAutoSaveStage()
    {
        if (IsStudioLoading)
        {
            return LoadingStage();
        }
        FrameworkElement default_ = Vm.Customize.StudioVisibility == Visibility.Visible
            ? ResolveStudioHueSlider() ?? StudioModuleList
            : ActiveCategoryKey switch
            {
                "style" => StylePanel,
                _ => RailStyle,
            };
        return new TourStage(default_, "TourAutoSaveTip/Title", "TourAutoSaveTip/Subtitle");
    }

    private void OnTourAutoSaveNext(TeachingTip sender, object args) =>
        TourAutoSaveNextRequested?.Invoke(this, EventArgs.Empty);

    private void OnTourCameraNext(TeachingTip sender, object args) =>
        TourCameraNextRequested?.Invoke(this, EventArgs.Empty);

    private void OnTourGoLiveNext(TeachingTip sender, object args) =>
        TourGoLiveNextRequested?.Invoke(this, EventArgs.Empty);

    private void OnTourFinish(TeachingTip sender, object args) =>
        TourFinishRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>The bone-socket hints show only on the transform page and never while the
    /// onboarding tour runs.</summary>
    private bool SocketTipsAllowed => ActiveCategoryKey == "transform" && OnboardingTourController.Current?.IsRunning != true;

    private bool SocketRowTipWanted => SocketTipsAllowed && !_settings.Current.SocketRowTipSeen && Transform.SocketEditVisibility == Visibility.Visible;

    private bool SocketModeTipWanted => SocketTipsAllowed && !_settings.Current.SocketModeTipSeen && Transform.SocketSettingsVisibility == Visibility.Visible && Transform.SocketModeVisibility == Visibility.Visible;

    private void EvaluateSocketTips()
    {
        var wantRow = SocketRowTipWanted;
        var wantMode = SocketModeTipWanted;
        if (!wantRow && TourSocketRowTip.IsOpen)
        {
            TourSocketRowTip.IsOpen = false;
        }
        if (!wantMode && TourSocketModeTip.IsOpen)
        {
            TourSocketModeTip.IsOpen = false;
        }
        // Neither tip is wanted, or one is already up — stop polling.
        if ((!wantRow && !wantMode) || TourSocketRowTip.IsOpen || TourSocketModeTip.IsOpen)
        {
            HookSocketTipLayout(false);
            return;
        }

        var tip = wantRow ? TourSocketRowTip : TourSocketModeTip;
        // A missing or off-screen target keeps layout polling on until it appears or is no longer
        // wanted.
        if ((wantRow ? SocketRowTarget() : TransformSocketModeCombo) is not { } target || !VisualTree.IsOnScreen(target))
        {
            HookSocketTipLayout(true);
            return;
        }

        HookSocketTipLayout(false);
        tip.Target = target;
        tip.PreferredPlacement = VisualTree.HorizontalPlacementFor(target);
        tip.IsOpen = true;
    }

    /// <summary>The tree row to aim the row tip at — the selected bone's own container — or the socket
    /// section until that container has materialized; null once the bone is no longer a socket.</summary>
    private FrameworkElement? SocketRowTarget()
    {
        if (Transform.SelectedBone is not { IsSocket: true } bone || !_boneNodes.TryGetValue(bone, out var node))
        {
            return null;
        }
        // Until the tree builds a container for the bone's node, the whole socket section is the
        // target.
        return TransformBoneTree.ContainerFromNode(node) as FrameworkElement ?? TransformSocketSection;
    }

    /// <summary>The row tip's target is a tree row, so the bone list scrolling moves it — re-check then.</summary>
    private void HookSocketTipLayout(bool on)
    {
        if (on == _socketTipLayoutHooked)
        {
            return;
        }
        _socketTipLayoutHooked = on;
        if (on)
        {
            LayoutUpdated += OnSocketTipLayoutUpdated;
        }
        else
        {
            LayoutUpdated -= OnSocketTipLayoutUpdated;
        }
    }

    private void OnSocketTipLayoutUpdated(object? sender, object e) => EvaluateSocketTips();

    /// <summary>Re-check once a scroll settles; a tip still open when a scroll settles is closed
    /// instead of re-aimed.</summary>
    private void OnSocketTipViewChanged(object? sender, ScrollViewerViewChangedEventArgs e)
    {
        if (e.IsIntermediate)
        {
            return;
        }
        // A scroll leaves an open tip pointing at a stale spot, so it is closed; its Closed
        // handler runs the check again.
        if (TourSocketRowTip.IsOpen)
        {
            TourSocketRowTip.IsOpen = false;
            return;
        }
        if (TourSocketModeTip.IsOpen)
        {
            TourSocketModeTip.IsOpen = false;
            return;
        }
        EvaluateSocketTips();
    }

    private void OnSocketTipClosed(TeachingTip sender, TeachingTipClosedEventArgs args)
    {
        // Only the close button marks a hint as seen, so each hint shows again until it is
        // dismissed on purpose.
        if (args.Reason == TeachingTipCloseReason.CloseButton)
        {
            if (ReferenceEquals(sender, TourSocketRowTip))
            {
                _settings.Update(s => s with { SocketRowTipSeen = true });
            }
            else
            {
                _settings.Update(s => s with { SocketModeTipSeen = true });
            }
            return;
        }
        // Closed any other way: the tip stays unseen, so re-check.
        DispatcherQueue.TryEnqueue(EvaluateSocketTips);
    }

    private static bool IsCustomizeCategory(string key) =>
        key is "style" or "morph" or "physics" or "equipped";
}
