using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Windows.Foundation;
using TELNELIN.App.Graphics;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace TELNELIN.App.Controls;

/// <summary>
/// The embedded interactive viewport. Input is forwarded to the host,
/// which owns the camera.
/// </summary>
public sealed partial class ViewportHost : UserControl
{
    private const double OrbitDegreesPerPixel = 0.35;
    private const double WheelZoomBase = 0.90;
    private const double MaxInertiaDegreesPerSecond = 540;

    private readonly ViewportPresenter _presenter = new();
    private readonly ManualResetEvent _renderStop = new(false);
    private Thread? _renderThread;
    private volatile bool _renderRunning;
    private volatile bool _renderPaused;
    private volatile IViewportFrameSource? _source;
    private Point _lastPanPoint;
    private bool _panning;
    private bool _manipulationIsPan;
    private long _lastOrbitTimestamp;

    public ViewportHost()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;
        IsTabStop = true;
        KeyDown += OnKeyDown;
        // This is the backdrop until the host names one through SetBackdrop.
        SurfaceBackdrop.Background = new SolidColorBrush(
            Windows.UI.Color.FromArgb(0xff, 0x26, 0x26, 0x2e));
    }

    public IViewportFrameSource? Source
    {
        get => _source;
        set => _source = value;
    }

    /// <summary>
    /// The pointer channel to the host. Setting a sink creates a
    /// channel for it; clearing it drops the channel.
    /// </summary>
    public IViewportPointerSink? PointerSink
    {
        get => _pointerSink;
        set
        {
            _pointerSink = value;
            // A new channel is built with the current click sink, so the order in which ClickSink
            // and PointerSink are assigned does not matter.
            _channel = value is null
                ? null
                : new ViewportPointerChannel(value, ApplyHoverCursor) { ClickSink = _clickSink };
        }
    }
    private IViewportPointerSink? _pointerSink;

    /// <summary>
    /// Per-click digest-time measurements. Survives PointerSink
    /// swaps and assignment order, like the rest of the bridge wiring.
    /// </summary>
    public IViewportClickSink? ClickSink
    {
        get => _clickSink;
        set
        {
            _clickSink = value;
            if (_channel is not null) _channel.ClickSink = value;
        }
    }
    private IViewportClickSink? _clickSink;
    private ViewportPointerChannel? _channel;

    public bool TakesPointer => _channel is { TakesPress: true };

    /// <summary>
    /// Holds presentation after the current frame while a scripted scene
    /// verifier freezes capture. The render loop is a no-op while this is
    /// set, so no SwapPresent can land behind the capture.
    /// </summary>
    public bool IsPaused
    {
        get => _renderPaused;
        set => _renderPaused = value;
    }

    /// <summary>
    /// Whether scripted pointer replay can deliver input here: a
    /// pointer sink is attached and a host frame has been accepted, so the
    /// replayed coordinates inside the viewport rectangle would actually
    /// place markers rather than reading as outside.
    /// </summary>
    public bool CanReplayPointer => _channel is not null && _presenter.Mapping.HasFrame;

    /// <summary>
    /// The repaint color behind the frame: the effective viewport background
    /// named by the host at activation and on Apply. Matches the
    /// framebuffer clear, so the letterbox reads as part of the viewport.
    /// Drawn behind the swap chain, not through it: a composition visual
    /// above the swap chain would steal the input hit-test from the surface
    /// pointer handlers.
    /// </summary>
    public void SetBackdrop(byte r, byte g, byte b)
    {
        _presenter.SetBackdrop(r, g, b);
        SurfaceBackdrop.Background = new SolidColorBrush(
            Windows.UI.Color.FromArgb(0xff, r, g, b));
    }

    /// <summary>
    /// Requests the panel's pixel resolution immediately, when the panel
    /// already has a size. A layout-driven request still happens
    /// when the size arrives, so this only shortens the wait for a layout
    /// that is already done.
    /// </summary>
    public void PushResolution()
    {
        var (width, height) = PanelPixelSize();
        _source?.RequestResolution(width, height);
    }

    /// <summary>
    /// Scripted pointer replay: each step is sent through the
    /// channel in frame pixels and awaited, and its result is recorded with
    /// the elapsed time and, for a release, the click it produced.
    /// </summary>
    public async Task<IReadOnlyList<ScriptedPointerOutcome>> ReplayPointerAsync(
        IReadOnlyList<ScriptedPointerStep> steps)
    {
        ArgumentNullException.ThrowIfNull(steps);
        var channel = _channel
            ?? throw new InvalidOperationException("No pointer sink is attached to the viewport.");
        var results = new List<ScriptedPointerOutcome>(steps.Count);
        foreach (var step in steps)
        {
            var framePoint = new ViewportFramePoint(step.X, step.Y);
            // Replay updates the hover position too, so modal anchors and release fallbacks follow
            // the scripted pointer.
            _lastFramePoint = framePoint;
            var started = Stopwatch.GetTimestamp();
            BridgeViewportPointerResult? result;
            ViewportClickResult? click = null;
            // A left-independent button 1 press during a consumed gesture is sent as a secondary
            // press, mirroring the live right-press path in OnPointerMoved.
            if (step.Kind == BridgePointerKind.Down && step.Button == 1 && channel.Consumed)
            {
                result = await channel.SecondaryPressAsync(framePoint);
            }
            else if (step.Kind == BridgePointerKind.Down)
            {
                result = await channel.DownAsync(framePoint, _presenter.Mapping, step.Button, step.Modifiers);
            }
            else if (step.Kind == BridgePointerKind.Up)
            {
                result = await channel.UpAsync(framePoint, step.Modifiers);
                // The click is read straight after the release, before the next step can replace
                // it.
                click = channel.LastClick;
            }
            else if (step.Kind == BridgePointerKind.Cancel)
            {
                await channel.CancelAsync();
                result = null;
            }
            else
            {
                result = await channel.MoveNowAsync(framePoint, step.Modifiers);
            }
            results.Add(new ScriptedPointerOutcome(result, Stopwatch.GetElapsedTime(started), click));
        }
        return results;
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        var (width, height) = PanelPixelSize();
        _presenter.Attach(Surface, width, height,
            Surface.CompositionScaleX, Surface.CompositionScaleY);
        StartRenderLoop();
    }

    private void OnUnloaded(object sender, RoutedEventArgs e)
    {
        StopRenderLoop();
        _presenter.Detach();
    }

    // -- Present loop (dedicated thread at compositor cadence) ----------------

    private void StartRenderLoop()
    {
        // This guard makes a repeated Loaded event start only one present thread.
        if (_renderRunning) return;
        _renderRunning = true;
        _renderStop.Reset();
        _renderThread = new Thread(RenderLoop) { IsBackground = true, Name = "TELNELIN viewport present" };
        _renderThread.Start();
    }

    private void StopRenderLoop()
    {
        _renderRunning = false;
        // Setting the stop event wakes any pending WaitAny, so the loop sees _renderRunning as
        // false without waiting out its timeout. Join gives it at most two seconds.
        _renderStop.Set();
        _renderThread?.Join(TimeSpan.FromSeconds(2));
        _renderThread = null;
    }

    private void RenderLoop()
    {
        var presentedFrames = 0;
        var fpsSince = Environment.TickCount64;
        var compositionWaits = new WaitHandle[] { _presenter.WakeSignal, _renderStop };
        // Slot 0 starts as the stop event and is swapped for the reader's frame signal once one
        // appears. The stop event also sits at the end, so stopping still wakes the wait after
        // slot 0 is replaced.
        var frameWaits = new WaitHandle[] { _renderStop, _presenter.WakeSignal, _renderStop };
        EventWaitHandle? frameSignal = null;
        while (_renderRunning)
        {
            // While paused the reader is forced to null, so the loop keeps waking but presents
            // from no reader. This is what keeps a present from landing behind a frozen capture.
            var reader = _renderPaused ? null : _source?.Reader;
            try
            {
                var signal = reader?.FrameSignal;
                if (signal is not null)
                {
                    // The signal is compared by reference so the array is only rewritten when the
                    // reader hands out a different handle.
                    if (!ReferenceEquals(signal, frameSignal))
                    {
                        frameSignal = signal;
                        frameWaits[0] = signal;
                    }
                    // The 100 ms timeout bounds how long a pause, a reader change or a stop can go
                    // unseen when no frame arrives.
                    WaitHandle.WaitAny(frameWaits, millisecondsTimeout: 100);
                }
                else
                {
                    // Without a frame signal the loop polls at the presenter's wake signal,
                    // waiting 50 ms when there is no reader and 8 ms when the reader exposes no
                    // signal.
                    WaitHandle.WaitAny(compositionWaits,
                        millisecondsTimeout: reader is null ? 50 : 8);
                }
                // This re-check stops the loop from presenting once more after the stop event has
                // been set.
                if (!_renderRunning) break;
                if (_presenter.Present(reader)) presentedFrames++;
            }
            catch (ObjectDisposedException)
            {
                // Panel or renderer torn down underneath; carry on quietly.
            }

            var now = Environment.TickCount64;
            // The rate is taken over the real elapsed window. For example, 45 presents over 1500
            // ms reports 30 fps.
            if (now - fpsSince >= 1000)
            {
                _source?.ReportPresentedFps(presentedFrames * 1000.0 / (now - fpsSince));
                presentedFrames = 0;
                fpsSince = now;
            }
        }
    }

    // -- Input forwarding -----------------------------------------------------

    private void OnManipulationStarted(object sender, ManipulationStartedRoutedEventArgs e)
    {
        _manipulationIsPan = _panning;
        _lastOrbitTimestamp = Stopwatch.GetTimestamp();
    }

    private void OnManipulationCompleted(object sender, ManipulationCompletedRoutedEventArgs e)
    {
        _manipulationIsPan = false;
        _gestureConsumed = false;
    }

    private void OnManipulationDelta(object sender, ManipulationDeltaRoutedEventArgs e)
    {
        // Pan drags also raise manipulation deltas, so those deltas are dropped here rather than
        // orbiting as well.
        if (_panning || _manipulationIsPan) return;
        // A press the host consumed owns the whole drag, so a glancing handle
        // must not orbit. While the decision is pending, orbit is deferred
        // until the verdict.
        if (_gestureConsumed) return;

        // Inertial orbit is capped at MaxInertiaDegreesPerSecond over the
        // interval since the previous manipulation update.
        var timestamp = Stopwatch.GetTimestamp();
        // The interval is measured from the previous delta, or from ManipulationStarted for the
        // first one.
        var intervalSeconds = (timestamp - _lastOrbitTimestamp) / (double)Stopwatch.Frequency;
        _lastOrbitTimestamp = timestamp;
        if (e.Delta.Translation.X != 0 || e.Delta.Translation.Y != 0)
        {
            // At 0.35 degrees per pixel, a 10 px drag turns the camera 3.5 degrees.
            var yawDegrees = e.Delta.Translation.X * OrbitDegreesPerPixel;
            var pitchDegrees = e.Delta.Translation.Y * OrbitDegreesPerPixel;
            if (e.IsInertial)
            {
                // The per-update cap scales with the interval, clamped to between 1 ms and 100 ms.
                // At 16 ms this is 540 × 0.016 = 8.64 degrees; it never exceeds 54 degrees or goes
                // below 0.54.
                var limit = MaxInertiaDegreesPerSecond * Math.Clamp(intervalSeconds, 0.001, 0.1);
                yawDegrees = Math.Clamp(yawDegrees, -limit, limit);
                pitchDegrees = Math.Clamp(pitchDegrees, -limit, limit);
            }
            // While the host is still deciding on a press, the orbit is held back so it can be
            // dropped if the press is consumed.
            if (_decisionPending)
            {
                _deferredYaw += yawDegrees;
                _deferredPitch += pitchDegrees;
            }
            else
            {
                _source?.AddOrbit(yawDegrees, pitchDegrees);
            }
        }
        var scale = e.Delta.Scale;
        // A scale of 0 or 1 carries no zoom. Pinching out by 1.25 sends 0.8.
        if (scale != 0 && scale != 1) _source?.AddZoom(1 / e.Delta.Scale);
    }

    private void OnPointerWheel(object sender, PointerRoutedEventArgs e)
    {
        var delta = e.GetCurrentPoint(Surface).Properties.MouseWheelDelta;
        // The delta is measured in notches of 120. One notch of +120 gives 0.90, and -120 gives
        // about 1.111. Wheel zoom is ignored while a modal is live.
        if (delta != 0 && !(_channel is { ModalLive: true }))
            _source?.AddZoom(Math.Pow(WheelZoomBase, delta / 120.0));
        // The event is handled even when it is ignored, so the wheel never scrolls a parent.
        e.Handled = true;
    }

    // The press decision is asynchronous: while the host answers,
    // orbit drags are deferred so a glancing handle press never orbits the
    // camera, and a press the host does not consume flushes the deltas back.
    private bool _decisionPending;
    private bool _gestureConsumed;
    private double _deferredYaw;
    private double _deferredPitch;

    // Last hover position in frame pixels: the modal anchor and the release
    // fallback.
    private System.Nullable<ViewportFramePoint> _lastFramePoint;

    private void OnPointerPressed(object sender, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(Surface);
        if (point.PointerDeviceType == PointerDeviceType.Mouse
            && (point.Properties.IsRightButtonPressed || point.Properties.IsMiddleButtonPressed))
        {
            // A right or middle press cancels a consumed press or a live
            // modal instead of panning.
            if (_channel is { Consumed: true } or { ModalLive: true })
            {
                _channel.CancelAsync().FireAndForget("viewport pointer cancel", null);
                e.Handled = true;
                return;
            }
            _panning = true;
            _lastPanPoint = point.Position;
            Surface.CapturePointer(e.Pointer);
            e.Handled = true;
            return;
        }
        if (_channel is not { TakesPress: true }) return;
        // A second press is ignored while a decision or a gesture is still open, so DownAsync
        // never overlaps itself.
        if (_decisionPending || _channel.GestureActive) return;
        _gestureConsumed = false;
        var framePoint = MapToFrame(point.Position);
        // A press outside the frame is let through, except when a modal is live, which accepts
        // presses anywhere.
        if (framePoint is not { } frame || (!frame.IsInside && !_channel.ModalLive)) return;

        Focus(FocusState.Pointer);
        Surface.CapturePointer(e.Pointer);
        e.Handled = true;
        // The flag is set before the asynchronous decision starts, so every delta from this press
        // is deferred until the verdict.
        _decisionPending = true;
        _deferredYaw = 0;
        _deferredPitch = 0;
        DecideGestureAsync(_channel, frame, ModifiersOf(e))
            .FireAndForget("viewport pointer down", null);
    }

    private async System.Threading.Tasks.Task DecideGestureAsync(
        ViewportPointerChannel channel, ViewportFramePoint framePoint,
        BridgePointerModifiers modifiers)
    {
        var result = await channel.DownAsync(framePoint, _presenter.Mapping,
            button: 0, modifiers);
        // Clearing the flag before the deferred deltas are read sends later deltas straight to the
        // camera.
        _decisionPending = false;
        // A consumed press owns the gesture and drops the deferred orbit;
        // otherwise the deferred deltas are flushed to the camera.
        if (result is { Consumed: true }) _gestureConsumed = true;
        else if (_deferredYaw != 0 || _deferredPitch != 0)
            _source?.AddOrbit(_deferredYaw, _deferredPitch);
        // The deferred deltas are reset on both outcomes so a later press never inherits a stale
        // orbit.
        _deferredYaw = 0;
        _deferredPitch = 0;
    }

    private void OnPointerMoved(object sender, PointerRoutedEventArgs e)
    {
        var point = e.GetCurrentPoint(Surface);
        var position = point.Position;
        if (_panning)
        {
            // Pan is normalised by the panel height, with a floor of 1 to avoid dividing by zero.
            // For example, 100 px on a 500 px tall panel gives 0.2.
            var h = Math.Max(1.0, Surface.ActualHeight);
            _source?.AddPan((position.X - _lastPanPoint.X) / h,
                (position.Y - _lastPanPoint.Y) / h);
            _lastPanPoint = position;
            e.Handled = true;
            return;
        }
        if (_channel is not { } channel) return;
        // A new right or middle button during a consumed gesture arrives as a move. A right press
        // becomes a secondary press, and a middle press cancels.
        if (channel.Consumed && IsSecondaryButtonPress(point))
        {
            if (point.Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed
                && MapToFrame(position) is { } pressPoint)
            {
                channel.SecondaryPressAsync(pressPoint)
                    .FireAndForget("viewport pointer right press", null);
            }
            else
            {
                channel.CancelAsync().FireAndForget("viewport pointer cancel", null);
            }

            Surface.ReleasePointerCaptures();
            e.Handled = true;
            return;
        }

        // A hover outside the mapping clears the stored position, so the fallbacks below no longer
        // use an old point.
        _lastFramePoint = MapToFrame(position);
        if (_lastFramePoint is { } framePoint)
            channel.Move(framePoint, ModifiersOf(e));
    }

    // A right or middle button-down transition.
    private static bool IsSecondaryButtonPress(PointerPoint point)
    {
        return point.Properties.PointerUpdateKind switch
        {
            PointerUpdateKind.RightButtonPressed or PointerUpdateKind.MiddleButtonPressed => true,
            _ => false,
        };
    }

    /// <summary>
    /// Pointer leaving the viewport: the channel clears the hover.
    /// </summary>
    private void OnPointerExited(object sender, PointerRoutedEventArgs e)
    {
        _channel?.Exit(_lastFramePoint);
        _lastFramePoint = null;
    }

    private void OnPointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (_panning)
        {
            EndPan();
            e.Handled = true;
            return;
        }
        if (_channel is { GestureActive: true } channel)
        {
            var point = MapToFrame(e.GetCurrentPoint(Surface).Position);
            // If the release does not map to the frame, the last hover position is used, then the
            // default point.
            channel.UpAsync(point ?? _lastFramePoint ?? default, ModifiersOf(e))
                .FireAndForget("viewport pointer up", null);
            Surface.ReleasePointerCaptures();
        }
    }

    private void OnPointerLost(object sender, PointerRoutedEventArgs e)
    {
        if (_panning)
        {
            EndPan();
            e.Handled = true;
        }
        // A lost or canceled pointer cancels an open gesture even after a pan has ended.
        if (_channel is { GestureActive: true } channel)
            channel.CancelAsync().FireAndForget("viewport pointer cancel", null);
    }

    private void EndPan()
    {
        _panning = false;
        Surface.ReleasePointerCaptures();
    }

    /// <summary>
    /// Keys while focused: a live modal takes G/R/S and its modal
    /// keys; otherwise Escape cancels an active gesture or clears the
    /// selection, G/R/S start a modal and T selects the transform gizmo.
    /// </summary>
    private void OnKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (HandleKey(e.Key))
            e.Handled = true;
    }

    /// <summary>
    /// Key path with the modifier state as a parameter, so tests drive the
    /// exact routing Escape and G/R/S take live.
    /// </summary>
    public bool HandleKey(Windows.System.VirtualKey key, bool shift)
    {
        // Keys do nothing unless both a channel and a sink are attached.
        if (_channel is not { } channel || _pointerSink is not { } sink) return false;
        // A live modal takes G/R/S before Escape is checked, so Escape reaches the modal as a
        // modal key rather than cancelling a gesture.
        if (channel.ModalLive)
        {
            var kind = ModalKindOf(key);
            if (kind is { } modalKind)
            {
                channel.StartModalAsync(modalKind, ModalAnchor())
                    .FireAndForget("viewport modal start", null);
                return true;
            }
            var scripted = ModalKeyOf(key);
            if (scripted is { } scriptedKey)
            {
                channel.HandleModalKeyAsync(scriptedKey, shift)
                    .FireAndForget("viewport modal key", null);
                return true;
            }
            return false;
        }
        if (key == Windows.System.VirtualKey.Escape)
        {
            if (channel.GestureActive)
            {
                channel.CancelAsync().FireAndForget("viewport pointer cancel", null);
                return true;
            }
            if (sink.IsPointerEditing)
            {
                sink.ClearSelection();
                return true;
            }
            return false;
        }
        // Starting a modal or switching to the gizmo needs pointer editing and no open gesture.
        if (!sink.IsPointerEditing || channel.GestureActive) return false;
        var startKind = ModalKindOf(key);
        if (startKind is { } target)
        {
            channel.StartModalAsync(target, ModalAnchor())
                .FireAndForget("viewport modal start", null);
            return true;
        }
        if (key == Windows.System.VirtualKey.T)
        {
            sink.SelectGizmoMode(BridgeGizmoMode.All);
            return true;
        }
        return false;
    }

    /// <summary>G/R/S starts a modal of that target under the pointer.</summary>
    private static System.Nullable<BridgeModalKind> ModalKindOf(Windows.System.VirtualKey key)
    {
        return key switch
        {
            Windows.System.VirtualKey.G => BridgeModalKind.Move,
            Windows.System.VirtualKey.R => BridgeModalKind.Rotate,
            Windows.System.VirtualKey.S => BridgeModalKind.Scale,
            _ => null,
        };
    }

    /// <summary>
    /// Keys a live modal takes: axes, digits, minus, period, Backspace,
    /// Enter and Escape.
    /// </summary>
    private static System.Nullable<ViewportModalKey> ModalKeyOf(Windows.System.VirtualKey key)
    {
        switch (key)
        {
            case Windows.System.VirtualKey.X: return ViewportModalKey.AxisX;
            case Windows.System.VirtualKey.Y: return ViewportModalKey.AxisY;
            case Windows.System.VirtualKey.Z: return ViewportModalKey.AxisZ;
            case >= Windows.System.VirtualKey.Number0
                and <= Windows.System.VirtualKey.Number9:
                return ViewportModalKey.Digit0 + (key - Windows.System.VirtualKey.Number0);
            case >= Windows.System.VirtualKey.NumberPad0
                and <= Windows.System.VirtualKey.NumberPad9:
                return ViewportModalKey.Digit0 + (key - Windows.System.VirtualKey.NumberPad0);
            case OemMinus
                or Windows.System.VirtualKey.Subtract:
                return ViewportModalKey.Minus;
            case OemPeriod
                or Windows.System.VirtualKey.Decimal:
                return ViewportModalKey.Period;
            case Windows.System.VirtualKey.Back:
                return ViewportModalKey.Backspace;
            case Windows.System.VirtualKey.Enter:
                return ViewportModalKey.Enter;
            case Windows.System.VirtualKey.Escape:
                return ViewportModalKey.Escape;
            default:
                // Keys that do not match return null, so the caller returns false and the key is
                // left unhandled.
                return default;
        }
    }

    private const Windows.System.VirtualKey OemMinus = (Windows.System.VirtualKey)189;
    private const Windows.System.VirtualKey OemPeriod = (Windows.System.VirtualKey)190;

    /// <summary>State of the live modal, if any.</summary>
    public ViewportModalStatus? ModalStatus => _channel?.ModalStatus;

    private ViewportFramePoint ModalAnchor()
    {
        // This fallback is used when no hover position has been recorded.
        return _lastFramePoint ?? new ViewportFramePoint(0.5, 0.5);
    }

    /// <summary>Key path with the shift state read live.</summary>
    public bool HandleKey(Windows.System.VirtualKey key)
    {
        // Shift is read for the current thread at the time of the key event.
        return HandleKey(key, InputKeyboardSource.GetKeyStateForCurrentThread(
            Windows.System.VirtualKey.Shift).HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down));
    }

    /// <summary>
    /// Frame-pixel mapping through the panel's current composition scale.
    /// </summary>
    private ViewportFramePoint? MapToFrame(Point dip)
    {
        var scaleX = Surface.CompositionScaleX;
        var scaleY = Surface.CompositionScaleY;
        // DIPs are converted to panel pixels before mapping. For example, 100 DIP at a scale of
        // 1.25 becomes 125 px.
        return _presenter.Mapping.Map(dip.X * scaleX, dip.Y * scaleY);
    }

    private static BridgePointerModifiers ModifiersOf(PointerRoutedEventArgs e)
    {
        var result = BridgePointerModifiers.None;
        if (e.KeyModifiers.HasFlag(Windows.System.VirtualKeyModifiers.Control))
            result |= BridgePointerModifiers.Ctrl;
        if (e.KeyModifiers.HasFlag(Windows.System.VirtualKeyModifiers.Shift))
            result |= BridgePointerModifiers.Shift;
        if (e.KeyModifiers.HasFlag(Windows.System.VirtualKeyModifiers.Menu))
            result |= BridgePointerModifiers.Alt;
        return result;
    }

    private void ApplyHoverCursor(BridgeViewportHover? hover)
    {
        // Each cursor is created on first use and then reused. The "surface" gizmo handle gets a
        // cross, other handles a move cursor, and any other hit a hand.
        InputCursor? next = hover?.Kind switch
        {
            BridgeViewportHitKind.Handle when hover.Handle == "surface"
                => _crossCursor ??= InputSystemCursor.Create(InputSystemCursorShape.Cross),
            BridgeViewportHitKind.Handle
                => _grabCursor ??= InputSystemCursor.Create(InputSystemCursorShape.SizeAll),
            not null and not BridgeViewportHitKind.None
                => _handCursor ??= InputSystemCursor.Create(InputSystemCursorShape.Hand),
            _ => null,
        };
        ProtectedCursor = next;
    }

    private InputSystemCursor? _handCursor;
    private InputSystemCursor? _grabCursor;
    private InputSystemCursor? _crossCursor;

    // -- Resize ---------------------------------------------------------------

    private void OnSurfaceSizeChanged(object sender, SizeChangedEventArgs e) => OnPanelGeometryChanged();
    private void OnSurfaceScaleChanged(SwapChainPanel sender, object args) => OnPanelGeometryChanged();

    private void OnPanelGeometryChanged()
    {
        var (width, height) = PanelPixelSize();
        _presenter.Resize(width, height, Surface.CompositionScaleX, Surface.CompositionScaleY);
        // The resolution is requested after the presenter has resized, so the host renders at the
        // new panel size.
        _source?.RequestResolution(width, height);
    }

    private (int Width, int Height) PanelPixelSize()
    {
        // Each size is rounded to whole pixels with a floor of 1, so a collapsed panel never
        // requests a zero-sized frame. For example, 800 DIP at a scale of 1.5 gives 1200.
        var width = Math.Max(1, (int)Math.Round(Surface.ActualWidth * Surface.CompositionScaleX));
        var height = Math.Max(1, (int)Math.Round(Surface.ActualHeight * Surface.CompositionScaleY));
        return (width, height);
    }
}
