using Microsoft.UI.Dispatching;
using TELNELIN.App.DesignSystem;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.UI.Xaml.Media.Animation;

namespace TELNELIN.App.Controls;

/// <summary>
/// The link the pointer is resting on, named until it moves on — a chip overlaid on a
/// <c>WebView2</c>, carrying the status that Chromium's own status bar would otherwise show.
///
/// <para>
/// Fed by <see cref="CoreWebView2.StatusBarText"/> — Chromium owns what explains the cursor
/// and this only displays it. The subscription belongs to <see cref="Attach"/> rather than to
/// the WebView: a core may be rebuilt, and a chip surviving that is handed the new one. The
/// handler drops any report the caller says is no longer current — a status bar text event
/// can be in flight across a swap.
/// </para>
/// </summary>
public sealed partial class HoverUrlChip : UserControl
{
    /// <summary>
    /// How long a status must keep changing before the chip follows.
    ///
    /// <para>
    /// Long enough that a pointer sweeping across links does not flash a chip for each, short
    /// enough that a link rested on is named promptly. A hide waits out <see cref="HideDelay"/>
    /// instead.
    /// </para>
    /// </summary>
    private static readonly TimeSpan ShowDelay = TimeSpan.FromMilliseconds(150);

    /// <summary>
    /// A hide waits twice as long as a show, so a short gap between leaving one link and entering
    /// the next does not make the chip blink.
    /// </summary>
    private static readonly TimeSpan HideDelay = TimeSpan.FromMilliseconds(300);

    private const double FadeMs = 120;

    /// <summary>
    /// One timer serves both the show and the hide; each new report stops it first, so at most one
    /// pending action is ever live.
    /// </summary>
    private readonly DispatcherQueueTimer _timer;

    private Action? _timerAction;

    /// <summary>
    /// The leave-fade, while one is running. Cancelled when a new link arrives while the chip
    /// is up, and identity-checked at completion so that a cancelled fade cannot collapse the
    /// chip afterwards.
    /// </summary>
    private Storyboard? _hide;

    public HoverUrlChip()
    {
        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);

        _timer = DispatcherQueue.CreateTimer();
        _timer.IsRepeating = false;
        // The action is read when the tick fires rather than when the handler is added, so the
        // latest show or hide is the one that runs.
        _timer.Tick += (_, _) => _timerAction?.Invoke();
    }

    /// <summary>
    /// Bind the chip to a core's status.
    ///
    /// <paramref name="isCurrent"/> guards a swap: the event can be in flight across a host swap,
    /// and its string is then a label on a target that is no longer shown — so the caller answers
    /// for whether <paramref name="core"/> is still the one its pointer is over, and a stale
    /// report is dropped. Read in the handler rather than captured here, because the answer
    /// changes under us.
    /// </summary>
    public void Attach(CoreWebView2 core, Func<bool>? isCurrent = null)
    {
        ArgumentNullException.ThrowIfNull(core);

        // Chromium's own bottom-left renderer would paint a second status over the chip.
        core.Settings.IsStatusBarEnabled = false;

        // The handler reads the core's current text instead of the event args, and checks
        // isCurrent on every event because the answer can change between events.
        core.StatusBarTextChanged += (_, _) =>
        {
            if (isCurrent is null || isCurrent())
                SetUrl(core.StatusBarText);
        };
    }

    /// <summary>
    /// Apply one status report. A non-empty one names the link about to be entered, so it
    /// shows after <see cref="ShowDelay"/> unless a following event supersedes it first.
    /// An empty one means the pointer left: a chip already up clears after
    /// <see cref="HideDelay"/>, so that a dwell between a left and the next entered never
    /// blinks, and a chip not yet up simply never appears.
    /// </summary>
    public void SetUrl(string text)
    {
        // Any pending show or hide is stopped first, so only the newest report can take effect.
        _timer.Stop();

        if (text.Length > 0)
        {
            // A chip already up is instant content — an adjacent link is the status the task is
            // *about*, and re-waiting it out would blank that text for the delay between every
            // pair.
            if (Chip.Visibility == Visibility.Visible)
            {
                // A new link cancels a running leave-fade; the storyboard's completion check then
                // sees that _hide no longer matches and skips the collapse.
                CancelHide();

                // Before the skip returns, else content stays one reply behind its own chip.
                ChipText.Text = text;

                return;
            }

            // Content lands immediately and only the *reveal* waits.
            ChipText.Text = text;
            _timerAction = Show;
            _timer.Interval = ShowDelay;
            _timer.Start();
            return;
        }

        // A chip already fading out needs no second hide.
        if (Chip.Visibility == Visibility.Visible && _hide is null)
        {
            _timerAction = Hide;
            _timer.Interval = HideDelay;
            _timer.Start();
        }
    }

    /// <summary>
    /// Drop anything shown immediately — the host is being dismissed, and a timer still
    /// pending must not fire into a control that is going.
    /// </summary>
    public void Clear()
    {
        // Stopping the timer before collapsing keeps a pending show from making the chip visible
        // again once it has been cleared.
        _timer.Stop();
        CancelHide();
        ChipText.Text = string.Empty;
        Chip.Visibility = Visibility.Collapsed;
    }

    private void Show()
    {
        // The chip becomes visible before the fade starts, so with motion turned off it simply
        // appears at whatever opacity it already has.
        Chip.Visibility = Visibility.Visible;
        if (!MotionSettings.MotionEnabled)
            return; // reduce-motion: appear instantly

        // Fade only — never a scale or a slide: an overlay drifting across the viewport reads
        // as a page oddity rather than a status.
        var fade = new DoubleAnimation
        {
            From = 0,
            To = 1,
            Duration = new Duration(MotionSettings.Scale(FadeMs)),
        };
        Storyboard.SetTarget(fade, Chip);
        Storyboard.SetTargetProperty(fade, "Opacity");
        var show = new Storyboard();
        show.Children.Add(fade);
        show.Begin();
    }

    private void Hide()
    {
        if (!MotionSettings.MotionEnabled)
        {
            // With motion off the chip collapses at once, and _hide stays null, so a later empty
            // report can schedule another hide.
            Chip.Visibility = Visibility.Collapsed;
            return;
        }

        var fade = new DoubleAnimation
        {
            From = 1,
            To = 0,
            Duration = new Duration(MotionSettings.Scale(FadeMs)),
        };
        Storyboard.SetTarget(fade, Chip);
        Storyboard.SetTargetProperty(fade, "Opacity");
        var storyboard = new Storyboard();
        storyboard.Children.Add(fade);

        // Collapse only if this storyboard is still the current one — a new link right before
        // the fade ended cancelled it, and a stale Collapsed would hide the next link's chip.
        storyboard.Completed += (_, _) =>
        {
            if (ReferenceEquals(_hide, storyboard))
            {
                _hide = null;
                Chip.Visibility = Visibility.Collapsed;
                // Stopping the storyboard releases its hold on Opacity, putting back the base
                // value, so a later show does not begin from the faded-out value.
                storyboard.Stop();
            }
        };

        // _hide is set before Begin, so the completion check compares against this storyboard.
        _hide = storyboard;
        storyboard.Begin();
    }

    private void CancelHide()
    {
        _hide?.Stop();
        _hide = null;
    }
}
