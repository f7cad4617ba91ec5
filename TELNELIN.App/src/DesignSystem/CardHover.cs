using System;
using System.Numerics;

using Microsoft.UI;
using Microsoft.UI.Composition;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Hosting;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;

namespace TELNELIN.App.DesignSystem;

/// <summary>
/// Attached opt-in card-hover treatment: raise on hover, tracking tilt toward the
/// pointer, plus a cursor-following light catch. Direct port of the `hover-card`
/// treatment in `design-new/app/tokens.css`.
///
/// The hover colors are applied to a template `Border` named `HoverCard` (its border brush
/// and background carry the hover colors); the light catch is an optional child named
/// `HoverSheen` (a RadialGradientBrush stored as the border's Background), whose center
/// follows the cursor. An optional element named `HoverShadow` hosts the drop shadow.
/// The card lifts via a transform that scales and *tilts* rather than lifting on Z;
/// see the IMPORTANT note below.
/// Setting the attached IsEnabled=True on a root element does all of this; no per-card code.
/// All motion is skipped under Reduced motion (MotionSettings).
///
/// IMPORTANT — engine notes:
///  *  A plain (non-interactive) Border already owns a child visual (its background-brush
///     visual), so handing it foreign visuals — children OR Offset/RotationAngle/
///     TransformMatrix expression references — breaks the visual tree.
///     So: NO composition children and NO Offset/Rotation/Scale/AnchorPoint
///     expressions on the Border's visual. The sheen is a real XAML element and the
///     shadow lives on its own host element.
///  *  The lift uses TransformMatrix (= T(-p) · Scale · RotX · RotY · Perspective · T(p)),
///     which never references anything. Shadow strength comes from the shadow
///     visual's opacity instead of its offset.
///  *  Hover is driven from XAML pointer events.
/// </summary>
public static class CardHover
{
    public static readonly DependencyProperty IsEnabledProperty =
        DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(CardHover),
            new PropertyMetadata(false, OnIsEnabledChanged));

    public static bool GetIsEnabled(DependencyObject element) =>
        (bool)element.GetValue(IsEnabledProperty);

    public static void SetIsEnabled(DependencyObject element, bool value) =>
        element.SetValue(IsEnabledProperty, value);

    public static readonly DependencyProperty HoverBackgroundProperty =
        DependencyProperty.RegisterAttached(
            "HoverBackground", typeof(Brush), typeof(CardHover),
            new PropertyMetadata(null));

    public static Brush? GetHoverBackground(DependencyObject element) =>
        (Brush?)element.GetValue(HoverBackgroundProperty);

    public static void SetHoverBackground(DependencyObject element, Brush? value) =>
        element.SetValue(HoverBackgroundProperty, value);

    public static readonly DependencyProperty HoverBorderBrushProperty =
        DependencyProperty.RegisterAttached(
            "HoverBorderBrush", typeof(Brush), typeof(CardHover),
            new PropertyMetadata(null));

    public static Brush? GetHoverBorderBrush(DependencyObject element) =>
        (Brush?)element.GetValue(HoverBorderBrushProperty);

    public static void SetHoverBorderBrush(DependencyObject element, Brush? value) =>
        element.SetValue(HoverBorderBrushProperty, value);

    // One controller per element, alive while the element is (weak keys/values).
    static readonly System.Runtime.CompilerServices.ConditionalWeakTable<FrameworkElement, Controller> Controllers = new();

    static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only FrameworkElements can host the controller; other targets ignore the property.
        if (d is not FrameworkElement root) return;
        if (e.NewValue is true)
            Controllers.GetValue(root, r => new Controller(r));
        else if (Controllers.TryGetValue(root, out var controller))
        {
            // Detach unhooks events and resets visuals before the entry is dropped, otherwise the
            // handlers would keep working on the element.
            controller.Detach();
            Controllers.Remove(root);
        }
    }

    sealed class Controller
    {
        const float HoverScale = 1.05f;
        const float MaxTiltDegrees = 9f;
        const float PerspectiveDistance = 700f;
        // Exponential-approach time constants (ms) — one-pole lag: fast while following
        // the pointer, slower to settle. The per-frame factor is derived from the frame's
        // actual delta time, so the motion is frame-rate independent.
        const double FollowMs = 60, SettleMs = 110;
        const float SettledEpsilon = 0.001f;

        readonly FrameworkElement _root;
        bool _partsFound;
        Border? _card;
        UIElement? _shadowHost;
        SpriteVisual? _shadow;
        FrameworkElement? _sheen;
        RadialGradientBrush? _sheenBrush;

        // Animated state (approaches its target over several frames; see FollowMs/SettleMs).
        float _scale = 1f, _tiltX, _tiltY, _glow;      // current
        float _targetScale = 1f, _targetTiltX, _targetTiltY, _targetGlow; // target
        bool _hovered, _lifted, _looping;
        TimeSpan _lastFrame;
        UIElement? _raisedContainer;

        public Controller(FrameworkElement root)
        {
            _root = root;
            _root.PointerEntered += OnPointerEntered;
            _root.PointerMoved += OnPointerMoved;
            _root.PointerExited += OnPointerLeft;
            _root.PointerCanceled += OnPointerLeft;
            _root.PointerCaptureLost += OnPointerLeft;
            _root.DataContextChanged += OnRecycled;
            _root.Unloaded += OnUnloaded;
        }

        public void Detach()
        {
            _root.PointerEntered -= OnPointerEntered;
            _root.PointerMoved -= OnPointerMoved;
            _root.PointerExited -= OnPointerLeft;
            _root.PointerCanceled -= OnPointerLeft;
            _root.PointerCaptureLost -= OnPointerLeft;
            _root.DataContextChanged -= OnRecycled;
            _root.Unloaded -= OnUnloaded;
            ResetNow();
        }

        void FindParts()
        {
            if (_partsFound) return;
            _partsFound = true;
            _card = _root.FindName("HoverCard") as Border ?? _root as Border;
            var host = _root.FindName("HoverShadow") as UIElement;
            _shadowHost = host;
            var sheen = _root.FindName("HoverSheen") as FrameworkElement;
            _sheen = sheen;
            _sheenBrush = (sheen as Border)?.Background as RadialGradientBrush;
            if (_card is { } card && card.BackgroundTransition is null)
            {
                // Hover colors transition instead of snapping.
                card.BackgroundTransition = new BrushTransition { Duration = MotionSettings.Scale(120) };
            }
        }

        void OnPointerEntered(object sender, PointerRoutedEventArgs e)
        {
            // Touch never hovers, so a touch contact gets neither the hover colours nor the lift.
            if (e.Pointer.PointerDeviceType == PointerDeviceType.Touch) return;
            FindParts();
            _hovered = true;
            if (_card is { } card)
            {
                if (GetHoverBackground(_root) is { } background) card.Background = background;
                if (GetHoverBorderBrush(_root) is { } border) card.BorderBrush = border;
            }
            // Colours apply to pen and mouse alike, but only a mouse lifts and tilts, and only
            // while motion is enabled; without _lifted, moves and exits leave the transform alone.
            if (!MotionSettings.MotionEnabled || e.Pointer.PointerDeviceType != PointerDeviceType.Mouse) return;
            _lifted = true;
            // Raise before the first frame so the scaled card already paints above its later
            // siblings.
            Raise();
            EnsureShadow();
            _targetScale = HoverScale;
            _targetGlow = 1f;
            // Seeds the tilt from the entry point so the first frames lean toward the cursor
            // instead of starting flat.
            Follow(e);
        }

        void OnPointerMoved(object sender, PointerRoutedEventArgs e)
        {
            if (_lifted) Follow(e);
        }

        void OnPointerLeft(object sender, PointerRoutedEventArgs e)
        {
            // Capture loss, cancel and exit can all arrive for one leave; the _hovered guard makes
            // the second and later calls do nothing.
            if (!_hovered) return;
            _hovered = false;
            ClearHoverBrushes();
            if (!_lifted) return;
            // Motion was turned off mid-hover: snap back at once instead of animating the return.
            if (!MotionSettings.MotionEnabled)
            {
                ResetNow();
                return;
            }
            _targetScale = 1f;
            _targetTiltX = 0f;
            _targetTiltY = 0f;
            _targetGlow = 0f;
            // Targets go back to rest and the loop eases there using SettleMs, since _hovered is
            // now false.
            StartLoop();
        }

        // WinUI recycles DataTemplates: a replacement item can show up at this element
        // without Hover/Unloaded — drop any hover state immediately.
        void OnRecycled(FrameworkElement sender, DataContextChangedEventArgs args) => ResetNow();

        void OnUnloaded(object sender, RoutedEventArgs e) => ResetNow();

        void Follow(PointerRoutedEventArgs e)
        {
            // Before layout the size is zero; dividing by it would give NaN tilt, so the target is
            // left unchanged.
            double width = _root.ActualWidth, height = _root.ActualHeight;
            if (width < 1 || height < 1) return;
            var p = e.GetCurrentPoint(_root).Position;
            // Maps the pointer to -1..1 across the card; for example x = 75 on a 100-wide card
            // gives nx = 0.5 and a Y tilt of -4.5 degrees.
            float nx = (float)Math.Clamp(p.X / width * 2 - 1, -1, 1);
            float ny = (float)Math.Clamp(p.Y / height * 2 - 1, -1, 1);
            // Negating nx makes the side under the cursor dip toward the viewer, while ny tilts on
            // X with no sign flip.
            _targetTiltY = -nx * MaxTiltDegrees;
            _targetTiltX = ny * MaxTiltDegrees;
            if (_sheen is { ActualWidth: > 0, ActualHeight: > 0 } sheen && _sheenBrush is { } brush)
            {
                var pt = e.GetCurrentPoint(sheen).Position;
                // Brush centre is in relative units (0..1 of the sheen's box), so the point is
                // divided by the sheen's own size.
                var nPoint = new Windows.Foundation.Point(pt.X / sheen.ActualWidth, pt.Y / sheen.ActualHeight);
                brush.Center = nPoint;
                brush.GradientOrigin = nPoint;
            }
            StartLoop();
        }

        void EnsureShadow()
        {
            // Without a HoverShadow element there is no shadow; Apply then finds _shadow null and
            // only drives the sheen.
            if (_shadowHost is null) return;
            if (_shadow is null)
            {
                var compositor = global::Microsoft.UI.Xaml.Hosting.ElementCompositionPreview.GetElementVisual(_shadowHost).Compositor;
                var mask = compositor.CreateDropShadow();
                mask.Color = Colors.Black;
                mask.BlurRadius = 28f;
                mask.Offset = new Vector3(0f, 10f, 0f);
                mask.Opacity = 0.5f;
                // A solid mask makes the shadow follow the full rectangle instead of the
                // transparent sprite brush.
                mask.Mask = compositor.CreateColorBrush(Colors.Black);
                _shadow = compositor.CreateSpriteVisual();
                _shadow.Brush = compositor.CreateColorBrush(Windows.UI.Color.FromArgb(0, 0, 0, 0));
                _shadow.Shadow = mask;
                // Starts invisible; Apply fades it in with _glow.
                _shadow.Opacity = 0f;
                ElementCompositionPreview.SetElementChildVisual(_shadowHost, _shadow);
            }
            // Runs on every enter so the sprite tracks the host's size after layout changes.
            _shadow.Size = _shadowHost.ActualSize;
        }

        void StartLoop()
        {
            // One Rendering subscription per controller; a second one would advance the animation
            // twice per frame.
            if (_looping) return;
            _looping = true;
            // Zero marks the first frame, which assumes a 16 ms step.
            _lastFrame = TimeSpan.Zero;
            CompositionTarget.Rendering += OnRendering;
        }

        void StopLoop()
        {
            if (!_looping) return;
            _looping = false;
            CompositionTarget.Rendering -= OnRendering;
        }

        // One-pole approach toward the targets, then push the cheap properties onto this
        // element. No expressions anywhere (see the class header): the effect lives in
        // TransformMatrix and the shadow/sheen visuals' own opacity/center.
        // The whole transform is folded into ONE Matrix4x4 — T(-p)·Scale·RotX·RotY·Persp·T(p) —
        // applied via TransformMatrix, so the element and every descendant
        // compose into the same single transform.
        void OnRendering(object sender, object e)
        {
            var now = (e as RenderingEventArgs)?.RenderingTime ?? TimeSpan.Zero;
            // Clamped to 1..50 ms so a stall after a hitch cannot jump the card straight to its
            // target in one step.
            double dtMs = _lastFrame == TimeSpan.Zero ? 16 : Math.Clamp((now - _lastFrame).TotalMilliseconds, 1, 50);
            _lastFrame = now;
            // One-pole factor: for 16 ms while following, 1 - e^(-16/60) ≈ 0.23 of the remaining
            // gap is covered each frame.
            float t = (float)(1 - Math.Exp(-dtMs / (_hovered ? FollowMs : SettleMs)));
            _scale += (_targetScale - _scale) * t;
            _tiltX += (_targetTiltX - _tiltX) * t;
            _tiltY += (_targetTiltY - _tiltY) * t;
            _glow += (_targetGlow - _glow) * t;
            // Scale uses 0.001 while tilts (in degrees) and glow use 0.01, since a sub-0.01-degree
            // tilt is not visible.
            bool settled = Math.Abs(_targetScale - _scale) < SettledEpsilon
                && Math.Abs(_targetTiltX - _tiltX) < SettledEpsilon * 10
                && Math.Abs(_targetTiltY - _tiltY) < SettledEpsilon * 10
                && Math.Abs(_targetGlow - _glow) < SettledEpsilon * 10;
            // Settled at rest: clear everything, including the z-raise, rather than applying a
            // near-identity matrix.
            if (settled && !_hovered)
            {
                ResetNow(); // settled at rest: ResetNow stops the loop
                return;
            }
            Apply();
            // Settled while hovered: stop the loop, and the next PointerMoved restarts it through
            // Follow.
            if (settled) StopLoop();
        }

        void Apply()
        {
            // Pivot at the card centre, so scaling and tilting happen about the middle, not the
            // top-left corner.
            var center = new Vector3((float)_root.ActualWidth / 2, (float)_root.ActualHeight / 2, 0);
            var perspective = Matrix4x4.Identity;
            // M34 adds the perspective divide; a smaller distance would exaggerate the 9-degree
            // tilt.
            perspective.M34 = -1f / PerspectiveDistance;
            // Row-vector order: translate to the pivot, scale, rotate X then Y, project, then
            // translate back.
            _root.TransformMatrix =
                Matrix4x4.CreateTranslation(-center)
                * Matrix4x4.CreateScale(_scale)
                * Matrix4x4.CreateRotationX(ToRadians(_tiltX))
                * Matrix4x4.CreateRotationY(ToRadians(_tiltY))
                * perspective
                * Matrix4x4.CreateTranslation(center);
            if (_sheen is { } sheen) sheen.Opacity = _glow;
            if (_shadow is { } shadow) shadow.Opacity = _glow; // downward cast grows with the lift
        }

        void ResetNow()
        {
            StopLoop();
            // Used by recycle, unload, detach and settle, so it has to leave the element fully at
            // rest whatever the current state.
            _hovered = _lifted = false;
            ClearHoverBrushes();
            _scale = _targetScale = 1f;
            _tiltX = _targetTiltX = 0f;
            _tiltY = _tiltY = 0f;
            _targetTiltY = 0f;
            _glow = _targetGlow = 0f;
            // Explicit identity so a recycled element never keeps a half-tilted matrix.
            _root.TransformMatrix = Matrix4x4.Identity;
            if (_sheen is { } sheen) sheen.Opacity = 0;
            if (_shadow is { } shadow) shadow.Opacity = 0;
            Lower();
        }

        void ClearHoverBrushes()
        {
            // ClearValue restores the template or style brushes instead of storing and
            // re-assigning the originals.
            _card?.ClearValue(Border.BackgroundProperty);
            _card?.ClearValue(Border.BorderBrushProperty);
        }

        // Panel children paint in order, which would paint this scaled card under its
        // later neighbors. Raise the top-level child of the nearest panel for the
        // duration of the lift.
        void Raise()
        {
            // Climbs to the ancestor whose parent is a Panel; that ancestor is the item whose
            // z-order matters among siblings.
            DependencyObject? node = _root, parent = VisualTreeHelper.GetParent(node);
            while (parent is not null and not Panel)
            {
                node = parent;
                parent = VisualTreeHelper.GetParent(node);
            }
            // No Panel ancestor means there are no siblings to outpaint, so nothing is raised.
            if (parent is not Panel) return;
            if (node is UIElement container)
            {
                // ZIndex 1 beats the default 0 of the sibling items; it is cleared, not reset, on
                // Lower.
                Canvas.SetZIndex(container, 1);
                _raisedContainer = container;
            }
        }

        void Lower()
        {
            _raisedContainer?.ClearValue(Canvas.ZIndexProperty);
            _raisedContainer = null;
        }

        static float ToRadians(float degrees) => degrees * (float)Math.PI / 180f;
    }
}
