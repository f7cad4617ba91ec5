using System.Runtime.CompilerServices;
using System;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;

namespace TELNELIN.App.Controls;

/// <summary>Visual-ancestry walks over live elements. Geometry and the ancestry
/// chain decide whether an element is still on screen, not flags like
/// IsEnabled: an element scrolled out of view keeps a non-zero size and still
/// passes every flag.</summary>
public static class VisualTree
{
    /// <summary>True when the element renders within the window and within the
    /// viewport of every ScrollViewer it sits inside.</summary>
    public static bool IsOnScreen(FrameworkElement element)
    {
        // A zero ActualWidth means the element is collapsed or not laid out yet, so it cannot be
        // on screen.
        if (element.XamlRoot is not { } root || element.ActualWidth == 0)
            return false;

        // The clip starts as the whole window. TransformToVisual(null) below maps into window
        // coordinates, so every rectangle here shares one space.
        var clip = new Rect(0, 0, root.Size.Width, root.Size.Height);
        for (DependencyObject? p = VisualTreeHelper.GetParent(element); p is not null;
             p = VisualTreeHelper.GetParent(p))
        {
            // Viewers with a zero-sized viewport are skipped, because they have not been measured
            // yet. Intersecting with their empty rectangle would hide everything inside them.
            if (p is ScrollViewer { ViewportWidth: > 0, ViewportHeight: > 0 } sv)
            {
                clip.Intersect(((UIElement)sv).TransformToVisual(null)
                    .TransformBounds(new Rect(0, 0, sv.ViewportWidth, sv.ViewportHeight)));
                // Nested viewports whose visible areas do not overlap leave nothing to test
                // against.
                if (clip.IsEmpty)
                    return false;
            }
        }

        var bounds = ((UIElement)element).TransformToVisual(null)
            .TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
        bounds.Intersect(clip);
        // Rects that only touch at an edge intersect to zero width or height, which IsEmpty alone
        // does not report.
        return !bounds.IsEmpty && bounds.Width > 0 && bounds.Height > 0;
    }

    /// <summary>Picks a horizontal teaching-tip placement for the target. Inside a
    /// dialog the target's center is compared with the dialog's center: Right
    /// when the target sits in the dialog's right half, else Left. Outside a
    /// dialog it is compared with the window's center: Left when the target sits
    /// in the right half, else Right. Auto when the target is not laid out.</summary>
    public static TeachingTipPlacementMode HorizontalPlacementFor(FrameworkElement target)
    {
        var host = target.XamlRoot;
        if (host is null || target.ActualWidth == 0)
            return TeachingTipPlacementMode.Auto;

        var bounds = ((UIElement)target).TransformToVisual(null)
            .TransformBounds(new Rect(0, 0, target.ActualWidth, target.ActualHeight));
        double targetCenter = bounds.X + bounds.Width / 2;

        for (DependencyObject? anc = VisualTreeHelper.GetParent(target); anc is not null;
             anc = VisualTreeHelper.GetParent(anc))
        {
            if (anc is ContentDialog dialog)
            {
                var dialogBounds = ((UIElement)dialog).TransformToVisual(null)
                    .TransformBounds(new Rect(0, 0,
                        dialog.ActualWidth, dialog.ActualHeight));
                // Example: a dialog at X=200 with width 400 has its center at 400. A target
                // centered at 450 gets Right.
                return targetCenter > dialogBounds.X + dialogBounds.Width / 2
                    ? TeachingTipPlacementMode.Right
                    : TeachingTipPlacementMode.Left;
            }
        }

        // Example: a window 1000 wide has its center at 500. A target centered at 700 gets Left,
        // so the tip opens toward the middle of the window.
        return targetCenter > host.Size.Width / 2
            ? TeachingTipPlacementMode.Left
            : TeachingTipPlacementMode.Right;
    }

    /// <summary>After a pointer press hands focus back to a host, cancels the next
    /// pointer-driven focus change on that host, so the press doesn't pull focus
    /// straight back out. Releasing the pointer disarms it. One latch per host.</summary>
    private sealed class PointerFocusLatch
    {
        /// <summary>
        /// The weak table ties each latch to its host's lifetime, so the handlers below are
        /// attached only once per host.
        /// </summary>
        private static readonly
            ConditionalWeakTable<Control, PointerFocusLatch> Latches = [];

        private bool _armed;

        public static void Arm(Control host)
        {
            var latch = Latches.GetValue(host, h =>
            {
                var created = new PointerFocusLatch();
                // handledEventsToo lets the latch see focus changes that another handler already
                // marked handled.
                h.AddHandler(UIElement.GettingFocusEvent,
                    new TypedEventHandler<UIElement, GettingFocusEventArgs>(created.OnGettingFocus),
                    handledEventsToo: true);
                // A press that never moved focus would leave the latch armed;
                // pointer-up means that press is over.
                h.AddHandler(UIElement.PointerReleasedEvent,
                    new PointerEventHandler((_, _) => h.DispatcherQueue.TryEnqueue(() => created._armed = false)),
                    handledEventsToo: true);
                return created;
            });
            latch._armed = true;
        }

        private void OnGettingFocus(UIElement sender, GettingFocusEventArgs args)
        {
            // Only pointer-driven focus changes are cancelled. Keyboard and programmatic focus
            // always pass through.
            if (!_armed || args.FocusState != FocusState.Pointer)
                return;

            // The latch is one-shot: it cancels at most one focus change per Arm.
            _armed = false;
            args.TryCancel();
        }
    }

    /// <summary>Hands keyboard focus back to the nearest page above
    /// <paramref name="from"/>, or to the nearest dialog (its content when that
    /// is a control, else the dialog itself). With
    /// <paramref name="fromPointerPress"/> the host is latched against the
    /// press pulling focus away again.</summary>
    public static void DropFocus(DependencyObject from, bool fromPointerPress = false)
    {
        for (DependencyObject? anc = VisualTreeHelper.GetParent(from); anc is not null; anc = VisualTreeHelper.GetParent(anc))
        {
            if (anc is Page page)
            {
                FocusHost(page, fromPointerPress);
                return;
            }
            // A dialog's Control content is preferred over the dialog itself. The siteless case
            // below catches every other dialog.
            if (anc is ContentDialog { Content: Control content } dialog)
            {
                FocusHost(content, fromPointerPress);
                return;
            }
            if (anc is ContentDialog siteless)
            {
                FocusHost(siteless, fromPointerPress);
                return;
            }
        }
    }

    // IsTabStop is raised only for the focus call, then restored.
    private static void FocusHost(Control host, bool fromPointerPress)
    {
        bool wasTabStop = host.IsTabStop;
        // Focus does not land on a control whose IsTabStop is false, so it is raised for this call
        // only.
        host.IsTabStop = true;
        host.Focus(FocusState.Programmatic);
        host.IsTabStop = wasTabStop;

        // The latch is armed after the focus call. That call is Programmatic and would not be
        // cancelled anyway.
        if (fromPointerPress)
            PointerFocusLatch.Arm(host);
    }

    /// <summary>Scrolls the nearest ancestor ScrollViewer that can scroll along the
    /// wheel's axis by the wheel delta over <paramref name="origin"/>. Targets
    /// are kept in <see cref="PendingScroll"/> so quick successive wheel clicks
    /// add up instead of restarting from a stale offset.</summary>
    public static void ForwardWheelToScrollAncestor(
        UIElement origin, PointerRoutedEventArgs e)
    {
        Microsoft.UI.Input.PointerPointProperties props = e.GetCurrentPoint(origin).Properties;
        int delta = props.MouseWheelDelta;
        if (delta == 0)
            return;

        for (DependencyObject? anc = VisualTreeHelper.GetParent(origin); anc is not null;
             anc = VisualTreeHelper.GetParent(anc))
        {
            if (anc is not ScrollViewer sv)
                continue;

            if (props.IsHorizontalMouseWheel)
            {
                // Viewers with no horizontal room are passed over, so an outer viewer can take the
                // wheel.
                if (sv.ScrollableWidth <= 0)
                    continue;
                PendingScroll pending = PendingScroll.For(sv);
                // Horizontal delta is added. Example: an offset of 100 with a delta of 120 targets
                // 220, clamped to ScrollableWidth.
                pending.Horizontal = Math.Clamp((pending.Horizontal ?? sv.HorizontalOffset) + delta,
                                                       0, sv.ScrollableWidth);
                sv.ChangeView(pending.Horizontal, null, null);
                return;
            }
            if (sv.ScrollableHeight > 0)
            {
                PendingScroll pending = PendingScroll.For(sv);
                // Vertical delta is subtracted, so a positive delta (wheel up) moves toward the
                // top. Example: an offset of 300 with a delta of 120 targets 180, and the clamp
                // floors it at 0.
                pending.Vertical = Math.Clamp((pending.Vertical ?? sv.VerticalOffset) - delta,
                                                       0, sv.ScrollableHeight);
                sv.ChangeView(null, pending.Vertical, null);
                return;
            }
        }
    }

    // Per-viewer scroll target, so back-to-back wheel clicks accumulate while a
    // view change is still running. Cleared once a view change completes.
    private sealed class PendingScroll
    {
        private static readonly
            ConditionalWeakTable<ScrollViewer, PendingScroll> Targets = [];

        public double? Horizontal;
        public double? Vertical;

        public static PendingScroll For(ScrollViewer viewer)
        {
            return Targets.GetValue(viewer, v =>
            {
                PendingScroll pending = new();
                v.ViewChanged += (_, args) =>
                {
                    // Intermediate events fire mid-animation. Clearing only on the final one keeps
                    // quick wheel clicks accumulating.
                    if (!args.IsIntermediate)
                        pending.Horizontal = pending.Vertical = null;
                };
                return pending;
            });
        }
    }

    /// <summary>Depth-first search of the visual tree from <paramref name="root"/>
    /// for an element with the given Name; null when there is none.</summary>
    public static FrameworkElement? FindNamedDescendant(DependencyObject? root, string name)
    {
        if (root is null)
            return null;
        // The root itself is tested first, so a root with a matching name is returned.
        if (root is FrameworkElement fe && fe.Name == name)
            return fe;
        int n = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < n; i++)
        {
            FrameworkElement? found = VisualTree.FindNamedDescendant(VisualTreeHelper.GetChild(root, i), name);
            if (found is not null)
                return found;
        }
        return null;
    }
}
