namespace TELNELIN.Core.Bridge;

using System.Globalization;


/// <summary>
/// The live pointer path between the docked viewport control and the Unity
/// bridge.
///
/// <para>
/// Moves are coalesced onto one outbound request at a time. While a move is in
/// flight no new one is sent: the newest point is parked and goes out the
/// instant the reply returns. Every round trip is serialised behind the
/// previous one.
/// </para>
///
/// <list type="bullet">
/// <item><description>
/// Idle – hover queries run while the pointer is inside the frame and the sink
/// is editing.
/// </description></item>
/// <item><description>
/// Gesture – a press inside the frame sends a down (or, without edit rights,
/// latches a click-only gesture resolved through the click sink on release);
/// moves coalesce while the down was consumed; the up applies the drag result
/// or commits the click selection from the hover captured at the press.
/// </description></item>
/// <item><description>
/// Modal – a running G/R/S transform absorbs pointer motion and keys until a
/// click or Enter confirms it, or Escape / a secondary press cancels it.
/// </description></item>
/// </list>
/// </summary>
public sealed class ViewportPointerChannel
{
    /// <summary>
    /// The editor host's pointer sink.
    /// </summary>
    private readonly IViewportPointerSink _sink;

    /// <summary>
    /// Receives the hover target (null: clear) for the panel's status line.
    /// Invoked on the caller's context.
    /// </summary>
    private readonly Action<BridgeViewportHover> _hoverChanged;

    /// <summary>
    /// The press currently latched (press … release), or null.
    /// </summary>
    private ViewportPointerChannel.Gesture? _gesture;

    /// <summary>
    /// The active modal transform: G/R/S, started from a local menu
    /// item. While set, pointer motion and clicks feed the modal session, not the
    /// gesture machine — so a modal that started from an <i>empty</i> selection
    /// genuinely claims the viewport without needing the bridge. Null when idle.
    /// </summary>
    private ViewportPointerChannel.Modal? _modal;

    /// <summary>
    /// The newest move/hover waiting for the wire. Coalescing: a send is issued
    /// only when the request queue is empty, and its completion drains this — so
    /// at most one move is ever in flight and the freshest point always wins.
    /// </summary>
    private (BridgePointerKind Kind, ViewportFramePoint Point, BridgePointerModifiers Modifiers)? _pending;

    /// <summary>
    /// True while a coalescing pump owns the wire. The pump re-checks
    /// <see cref="_pending"/> after every send, so moves that arrive mid-flight
    /// are never stranded behind an empty queue.
    /// </summary>
    private bool _pumpRunning;

    /// <summary>
    /// True while the highlight belongs to a hover query rather than to a
    /// gesture report (whose hover is forwarded as-is).
    /// </summary>
    private bool _hoverShown;

    /// <summary>
    /// Serialises round trips: <see cref="IUnityBridgeClient"/> promises its
    /// implementations tolerate one in-flight request per bridge, and a move
    /// completion, a new hover move and a click must never tear each other
    /// apart.
    /// </summary>
    private Task _tail = Task.CompletedTask;

    /// <summary>Initializes a channel over the editor host's pointer sink.</summary>
    public ViewportPointerChannel(IViewportPointerSink sink, Action<BridgeViewportHover> hoverChanged)
    {
        _sink = sink;
        _hoverChanged = hoverChanged;
    }

    /// <summary>
    /// The reach a selection click has with the bridge dormant (read from the
    /// committed DataStore by the editor host).
    /// </summary>
    public IViewportClickSink? ClickSink { get; set; }

    /// <summary>The last click outcome (null without one, or when Unity answered).</summary>
    public ViewportClickResult? LastClick { get; private set; }

    /// <summary>
    /// Whether new input may begin a gesture while no modal is running: either
    /// the bridge holds edit rights, or the click-only path is reachable — a
    /// session preview or the committed scene lens resolves the press. A viewport
    /// press with neither does nothing and never reports handled, so the panel
    /// stays inert (husk editor, or a card nothing selects from — nothing to
    /// preview there) and the context menu stays the default host Unity menu.
    /// </summary>
    public bool TakesPress => _sink.IsPointerEditing || (ClickSink?.AcceptsClicks ?? false);

    /// <summary>
    /// Whether a gesture is between down and up (press … release, possibly
    /// still pending). False while idle <b>and</b> while a modal is running —
    /// a modal never holds a button down.
    /// </summary>
    public bool GestureActive => _gesture is not null;

    /// <summary>
    /// Whether the current gesture is a manipulation rather than a passthrough;
    /// false when idle.
    /// </summary>
    public bool Consumed => _gesture?.Consumed == true;

    /// <summary>
    /// Whether a modal transform (G/R/S) is running — the panel absorbs all
    /// pointer and key input until confirm/cancel resolves it.
    /// </summary>
    public bool ModalLive => _modal is not null;

    /// <summary>The running modal's live status for the panel cue, or null.</summary>
    public ViewportModalStatus? ModalStatus => _modal?.Status;


    /// <summary>
    /// A press inside the viewport. With edit rights the down is sent to Unity
    /// and the gesture latches its reply; without them, a click-only gesture
    /// latches when the click sink accepts clicks.
    ///
    /// <para>
    /// While a modal is running a primary press <i>confirms</i> it —
    /// the result is returned so the host applies the committed drag transform —
    /// and any other button cancels it.
    /// </para>
    /// </summary>
    public async Task<BridgeViewportPointerResult?> DownAsync(
        ViewportFramePoint point, ViewportFrameMapping mapping, int button,
        BridgePointerModifiers modifiers)
    {
        if (_modal is not null)
        {
            if (button != 0)
            {
                // While a modal runs the child gates off hover, so no pointer
                // move stamps a cursor ray toward this press: right-click-
                // cancelling silently keeps the last hover sample by design.
                await CancelAsync();
                return null;
            }
            return await ConfirmModalAsync(point, modifiers);
        }

        if (!point.IsInside)
        {
            return null;
        }
        // The editor yields the viewport only while Unity Editor is running:
        // off, no bridge group is activated, no
        // press latches (its Up/Cancel would reach no one), and every port in
        // this panel is inert too. ClickOnly presses (a session preview or the
        // committed scene lens) keep their path — no bridge involved.
        var clickOnly = !_sink.IsPointerEditing;
        if (clickOnly && ClickSink is not { AcceptsClicks: true })
        {
            return null;
        }

        if (_gesture is not null)
        {
            // A second press with the first still latched (a misordered host
            // event stream): abandon the stale one; _gesture stays null across
            // the round trip so a late Move cannot revive it.
            await CancelAsync();
        }

        LastClick = null;
        if (clickOnly)
        {
            // No Unity round trip here — the release resolves the click
            // through the click sink.
            _gesture = new ViewportPointerChannel.Gesture(button, point, mapping) { ClickOnly = true };
            return null;
        }

        var gesture = new ViewportPointerChannel.Gesture(button, point, mapping);
        _gesture = gesture;
        _pending = null;

        var down = await SendSerializedAsync(BridgePointerKind.Down, point, button, modifiers);
        if (down is null)
        {
            if (ReferenceEquals(_gesture, gesture))
            {
                _gesture = null;
            }
            return null;
        }

        gesture.Consumed = down.Consumed;
        gesture.DownHover = down.Hover;
        ShowHover(down.Hover);
        return down;
    }

    /// <summary>
    /// A pointer move. During a gesture, fire-and-forget: the newest point is
    /// parked (replacing any previous parked one) and the wire pump sends it
    /// when the current request completes. At most one move is ever in
    /// flight, and the newest point always wins.
    /// </summary>
    public void Move(ViewportFramePoint point, BridgePointerModifiers modifiers)
    {
        if (Resolve(point, modifiers) is { } pending)
        {
            _pending = pending; // newest wins; the parked point is never stale
            KickPump();
        }
    }

    /// <summary>
    /// A move whose answer is the caller's: the latest point is sent NOW (the
    /// in-flight one may be as much as a frame old, so parking it would leave
    /// Unity's edit-rights report a frame behind) and its settled report is
    /// returned — how a press landing on open-plane white declines to its
    /// menu instead of committing to a button that can never work.
    /// </summary>
    public Task<BridgeViewportPointerResult?> MoveNowAsync(
        ViewportFramePoint point, BridgePointerModifiers modifiers)
    {
        if (Resolve(point, modifiers) is { } pending)
        {
            _pending = null; // superseded: the immediate send carries the newest point
            return SendAndShowAsync(pending.Kind, pending.Point, pending.Modifiers);
        }

        return Task.FromResult<BridgeViewportPointerResult?>(null);
    }

    /// <summary>
    /// A primary release. A click-only gesture resolves an undragged primary
    /// click through the click sink; otherwise the up is sent to Unity: a
    /// consumed gesture applies the returned drag transform, and an undragged
    /// click selects from (or, over empty space, clears by) the hover captured
    /// at the press.
    /// </summary>
    public async Task<BridgeViewportPointerResult?> UpAsync(
        ViewportFramePoint point, BridgePointerModifiers modifiers)
    {
        if (_modal is not null)
        {
            return await ConfirmModalAsync(point, modifiers);
        }

        LastClick = null;
        if (_gesture is not { } gesture)
        {
            return null; // no press, or a press declined before it latched
        }

        _gesture = null;
        _pending = null;

        // The release position decides the click/drag split; a drag that ends
        // on a pixel still counts as a drag.
        gesture.NoteMovement(point);

        if (gesture.ClickOnly)
        {
            // The session-preview path: a press never
            // dragged resolves through the click sink; releases judged as drags
            // leave the view as it was. No wire involved.
            if (!gesture.Dragged && gesture.Button == 0 && ClickSink is { } clicks)
            {
                LastClick = await clicks.ClickAsync(gesture.DownPoint, gesture.Mapping);
            }

            return null;
        }

        var result = await SendSerializedAsync(
            BridgePointerKind.Up, point.Clamped(), gesture.Button, modifiers);
        if (result is null)
        {
            return null;
        }

        ShowHover(result.Hover);

        if (gesture.Consumed)
        {
            // A drag's outcome is the manipulated Transform: the host
            // adopts and applies it in one call. Absent
            // for suspended strokes and failures — the edit already happened
            // (or didn't) Unity-side, and the apply path idles on nulls.
            if (result?.Transform is { } drag)
            {
                _sink.ApplyDragResult(drag);
            }
        }
        else if (!gesture.Dragged)
        {
            // A click commits by HOST decree rather than by the child's reply:
            // the hover captured at the press names the target. Empty names
            // clear.
            if (gesture.DownHover is { } down)
            {
                if (down.Kind == BridgeViewportHitKind.None)
                {
                    _sink.ClearSelection();
                }
                else
                {
                    _sink.SelectFromHover(down);
                }
            }
        }

        return result;
    }

    /// <summary>Aborts the current gesture (release outside the viewport).</summary>
    public async Task CancelAsync()
    {
        if (_modal is { } modal)
        {
            // Escape / right-click restores the first transform and dismisses;
            // the modal answered instantly, so the walk is cheap.
            _pending = null;
            EndModal();
            await SendSerializedAsync(BridgePointerKind.Cancel, modal.Anchor, 0, BridgePointerModifiers.None);
            return;
        }

        if (_gesture is not { } gesture)
        {
            return; // nothing latched (declined press, or already resolved)
        }

        _gesture = null;
        _pending = null;
        if (!gesture.ClickOnly)
        {
            await SendSerializedAsync(BridgePointerKind.Cancel, gesture.DownPoint, gesture.Button, BridgePointerModifiers.None);
        }
    }

    /// <summary>
    /// The second button over a latched manipulation gesture: hand it to the
    /// child as a (re)press so Unity opens its own context menu over the held
    /// manipulator, exactly where a desktop raises one (rights exist — a latch
    /// requires them). Anywhere else — no gesture, or one no confirmed handle
    /// backs — the gesture is abandoned and the second button's own menu is
    /// Unity's by declining, exactly as <see cref="TakesPress"/> declines
    /// presses it cannot serve.
    /// </summary>
    public async Task<BridgeViewportPointerResult?> SecondaryPressAsync(ViewportFramePoint point)
    {
        if (_gesture is not { Consumed: true } gesture)
        {
            await CancelAsync();
            return null; // decline: Unity's own viewport menu
        }

        _gesture = null; // the held manipulator (Unity's responsibility) backs the menu
        _pending = null;

        var current = await SendSerializedAsync(
            BridgePointerKind.Down, point.Clamped(), 1, BridgePointerModifiers.None);

        if (current is not null)
        {
            ShowHover(current.Hover);
        }

        return current;
    }

    /// <summary>
    /// The pointer left the viewport (or its frame). Drops the highlight;
    /// parked and in-flight hover moves complete (they describe where the
    /// cursor joined, and the boundary's suppression makes a re-entry at the
    /// same spot free).
    /// </summary>
    public void Exit(ViewportFramePoint? lastPoint)
    {
        if (_hoverShown)
        {
            _hoverShown = false;
            _hoverChanged(null);
        }

        if (_gesture is null && _modal is null && lastPoint is { } p && _sink.IsPointerEditing)
        {
            // Keeps whichever move target the cursor left through current
            // during idle hover; coalesced like every other move. A running
            // modal's wire selection is frozen at its anchor, so there is
            // nothing to keep current while the cursor leaves.
            _pending = (BridgePointerKind.Hover, p.Clamped(), BridgePointerModifiers.None);
            KickPump();
        }
    }

    /// <summary>
    /// Starts a modal transform: G/R/S, entered from a menu item.
    /// With no editable editor nothing starts, and the caller surfaces the
    /// card's refusal reason. Absorbs the current hover input and feeds the
    /// cursor as the modal's live delta until confirm/cancel.
    /// </summary>
    public async Task<BridgeViewportModalState?> StartModalAsync(BridgeModalKind kind, ViewportFramePoint point)
    {
        if (!_sink.IsPointerEditing)
        {
            return null; // hidden by context: the card supplies the reason
        }

        if (_gesture is not null)
        {
            await CancelAsync(); // a menu entry mid-drag replaces the gesture
        }

        var anchor = point.Clamped();
        _pending = null;
        var result = await SerializedAsync(() => _sink.StartModalAsync(kind, anchor));
        if (result is not { Live: true, Kind: { } resultKind, Path: { } path })
        {
            EndModal();
            return result;
        }

        _modal = new ViewportPointerChannel.Modal(resultKind, path, result.Space ?? BridgeGizmoSpace.Local, anchor);
        _sink.ModalChanged(_modal.Status);
        return result;
    }

    /// <summary>
    /// One key press while a modal runs: X/Y/Z cycle the constraint (with
    /// Shift selecting the plane), a digit or '.' (and '-') feed the numeric
    /// entry, Backspace edits it, Enter confirms, Escape cancels; every key's
    /// send rides the same serialized round trips as pointer input.
    /// </summary>
    public async Task HandleModalKeyAsync(ViewportModalKey key, bool shift)
    {
        if (_modal is not { } modal)
        {
            return;
        }

        switch (key)
        {
            case ViewportModalKey.AxisX or ViewportModalKey.AxisY or ViewportModalKey.AxisZ:
                modal.CycleAxis((BridgeModalAxis)(key - ViewportModalKey.AxisX), shift);
                var after = modal;
                var shown = await SerializedAsync(() => _sink.ConstrainModalAsync(modal.Axis, modal.Plane, modal.Space));
                AdoptModal(after, shown);
                break;
            case ViewportModalKey.Enter:
                await ConfirmModalAsync(modal.LastPoint, BridgePointerModifiers.None);
                break;
            case ViewportModalKey.Escape:
                await CancelAsync();
                break;
            default:
                if (modal.EditTyped(key))
                {
                    var after2 = modal;
                    var shown2 = await SerializedAsync(() => _sink.SetModalValueAsync(modal.Amount));
                    AdoptModal(after2, shown2);
                }

                break;
        }
    }

    /// <summary>
    /// Click or Enter confirms the running transform: the released press
    /// commits through the matching pointer Up — the final value flows out as
    /// the drag transform and the host applies it in one call. The wire
    /// selection is not asserted for a modal edit (Unity keeps the target
    /// selected through it).
    /// </summary>
    private async Task<BridgeViewportPointerResult?> ConfirmModalAsync(
        ViewportFramePoint point, BridgePointerModifiers modifiers)
    {
        _pending = null;
        var result = await SendSerializedAsync(BridgePointerKind.Up, point.Clamped(), 0, modifiers);
        EndModal();
        if (result is null)
        {
            return null;
        }

        ShowHover(result.Hover);
        if (result.Transform is { } drag)
        {
            _sink.ApplyDragResult(drag);
        }

        return result;
    }

    /// <summary>
    /// Applies a serialized completion to the local modal, if it wins: the
    /// modal may have ended first (confirm/cancel), or Unity may report the
    /// modal gone (Live false), which dismisses the channel without a second
    /// wire message.
    /// </summary>
    private void AdoptModal(ViewportPointerChannel.Modal modal, BridgeViewportModalState? result)
    {
        if (!ReferenceEquals(_modal, modal))
        {
            return;
        }

        if (result is null || !result.Live)
        {
            EndModal();
            return;
        }

        modal.Adopt(result);
        _sink.ModalChanged(modal.Status);
    }

    private void EndModal()
    {
        if (_modal is null)
        {
            return;
        }

        _modal = null;
        _sink.ModalChanged(null);
    }

    /// <summary>
    /// Turns current input into the position worth sending: null negotiates
    /// nothing (the child would answer Noop). An active gesture qualifies only
    /// when its down was consumed; a running modal always qualifies; idle hover
    /// only from inside the frame while the sink is editing, so outside-frame
    /// moves stay out of the way and views in front keep their own hover and
    /// context menus.
    /// </summary>
    private (BridgePointerKind Kind, ViewportFramePoint Point, BridgePointerModifiers Modifiers)? Resolve(
        ViewportFramePoint point, BridgePointerModifiers modifiers)
    {
        if (_gesture is { } gesture)
        {
            gesture.NoteMovement(point);
            return gesture.Consumed
                ? (BridgePointerKind.Move, point.Clamped(), modifiers)
                : null;
        }

        if (_modal is { } modal)
        {
            if (!_sink.IsPointerEditing)
            {
                EndModal(); // lens ↔ hierarchy transitions restore the first transforms
                return null;
            }

            // Running modal: motion goes out unconditionally and the cursor may
            // keep travelling past the frame or the window edge.
            var clamped = point.Clamped();
            modal.LastPoint = clamped;
            return (BridgePointerKind.Move, clamped, modifiers);
        }

        if (!_sink.IsPointerEditing || !point.IsInside)
        {
            // Neither a candidate press nor an idle probe can act here: a
            // dormant panel lets go of its highlight at once (the status must
            // never read as a live pick while the editor owns nothing).
            if (_hoverShown)
            {
                _hoverShown = false;
                _hoverChanged(null);
            }

            return null;
        }

        return (BridgePointerKind.Hover, point, modifiers);
    }

    /// <summary>Starts the coalescing pump when it is not already running.</summary>
    private void KickPump()
    {
        if (_pumpRunning)
        {
            return;
        }

        _pumpRunning = true;
        PumpAsync().FireAndForget("viewport pointer pump");
    }

    /// <summary>
    /// Drains the parked move, one request at a time. The move in hand is the
    /// only request in flight — clicks, releases and other hovers queue behind
    /// it through <see cref="_tail"/> — and each completion re-checks the
    /// parked slot, so the wire carries the freshest point the moment the
    /// previous one replies. The slot is cleared before every send: anything
    /// parked meanwhile rides with the next request instead of being
    /// overwritten or stranded.
    /// </summary>
    private async Task PumpAsync()
    {
        try
        {
            while (_pending is { } queued)
            {
                _pending = null;
                await SendAndShowAsync(queued.Kind, queued.Point, queued.Modifiers);
            }
        }
        finally
        {
            _pumpRunning = false;
        }

        if (_pending is not null)
        {
            KickPump(); // moves that arrived while the final request flew
        }
    }

    /// <summary>
    /// Sends one wire message and shows its hover.
    /// </summary>
    private async Task<BridgeViewportPointerResult?> SendAndShowAsync(
        BridgePointerKind kind, ViewportFramePoint point, BridgePointerModifiers modifiers)
    {
        var result = await SendSerializedAsync(kind, point, _gesture?.Button ?? 0, modifiers);
        if (result is not null)
        {
            ShowHover(result.Hover);

            // A modal whose send is no longer consumed by the child ends here
            // too; the channel follows rather than animating stale input.
            if (_modal is not null && !result.Consumed)
            {
                EndModal();
            }
        }

        return result;
    }

    /// <summary>
    /// Performs one round trip after every earlier one completes.
    /// </summary>
    private Task<BridgeViewportPointerResult?> SendSerializedAsync(
        BridgePointerKind kind, ViewportFramePoint point, int button, BridgePointerModifiers modifiers)
        => SerializedAsync(() => _sink.SendPointerAsync(kind, point, button, modifiers));

    /// <summary>
    /// Runs one serialised exchange: every round trip queues behind the
    /// previous one through <see cref="_tail"/>, which the FINISHED exchange
    /// releases. Callers that need completion order per-exchange await their
    /// own result rather than serialising through the return value.
    /// </summary>
    private async Task<T?> SerializedAsync<T>(Func<Task<T?>> send) where T : class
    {
        var previous = _tail;
        var signal = new TaskCompletionSource();
        _tail = signal.Task; // the next exchange waits for THIS one's reply
        try
        {
            await previous;
            return await send();
        }
        finally
        {
            signal.SetResult();
        }
    }

    /// <summary>Shows a hover snapshot and remembers that it owns the highlight.</summary>
    private void ShowHover(BridgeViewportHover hover)
    {
        _hoverShown = true;
        _hoverChanged(hover);
    }

    /// <summary>The press currently latched to the child (press … release), with its reported state.</summary>
    private sealed class Gesture
    {
        /// <summary>Initializes a latched gesture for the pressed button at the press point.</summary>
        public Gesture(int button, ViewportFramePoint downPoint, ViewportFrameMapping mapping)
        {
            Button = button;
            DownPoint = downPoint;
            Mapping = mapping;
        }

        /// <summary>The pressed button the gesture is latched to (0 primary, 1 secondary).</summary>
        public int Button { get; }

        /// <summary>The press point in panel-control coordinates (where the preview clicks resolve).</summary>
        public ViewportFramePoint DownPoint { get; }

        /// <summary>The press point's frame mapping (slop arithmetic lives there, single-implementation).</summary>
        public ViewportFrameMapping Mapping { get; }

        /// <summary>
        /// True for a session-preview gesture: no wire
        /// traffic happens anywhere in the gesture — the release resolves
        /// through <see cref="IViewportClickSink"/> after the drag check.
        /// </summary>
        public bool ClickOnly { get; init; }

        /// <summary>Whether the down request was answered yes (moves only flow then); not meaningful for click-only gestures.</summary>
        public bool Consumed { get; set; }

        /// <summary>The hover captured at the press point (click commit source); not meaningful for click-only gestures.</summary>
        public BridgeViewportHover? DownHover { get; set; }

        /// <summary>Whether the pointer travelled past the slop since the press.</summary>
        public bool Dragged { get; private set; }

        /// <summary>Judges drag-versus-click from the up point (releases outside the frame still drag).</summary>
        public void NoteMovement(ViewportFramePoint point)
        {
            if (!Dragged && Mapping.HasFrame && Mapping.PixelDistance(DownPoint, point) > ViewportPointerChannel.ClickThresholdPixels)
            {
                Dragged = true;
            }
        }
    }

    private const double ClickThresholdPixels = 6;

    /// <summary>
    /// The local half of a running modal transform: the last
    /// action the panel asked — for the status cue, chosen axis, amount, space
    /// — while the child owns the live value. The typed text accumulates digits,
    /// at most one '.', and an optional leading '-'.
    /// </summary>
    private sealed class Modal
    {
        /// <summary>The space the modal opened in, for single-axis space flips and their cycle back.</summary>
        private readonly BridgeGizmoSpace _initialSpace;

        /// <summary>The typed numeric entry ('-' prefix, digits, at most one '.').</summary>
        private string _typed = string.Empty;

        public Modal(BridgeModalKind kind, string path, BridgeGizmoSpace initialSpace, ViewportFramePoint anchor)
        {
            Kind = kind;
            Path = path;
            _initialSpace = initialSpace;
            Anchor = anchor;
            LastPoint = anchor;
            Space = initialSpace;
        }

        public BridgeModalKind Kind { get; }

        public string Path { get; }

        public ViewportFramePoint Anchor { get; }

        public ViewportFramePoint LastPoint { get; set; }

        public BridgeModalAxis? Axis { get; private set; }

        public bool Plane { get; private set; }

        public BridgeGizmoSpace Space { get; private set; }

        public double? Amount { get; private set; }

        public ViewportModalStatus Status => new(Kind, Path, Axis, Plane, Space, _typed, Amount);

        /// <summary>
        /// X/Y/Z: a fresh axis (scale: a fresh plane) starts in the modal's own
        /// space; the same key again flips global/local for that one axis; the
        /// same key a third time frees the axis. Shift selects the plane.
        /// </summary>
        public void CycleAxis(BridgeModalAxis axis, bool plane)
        {
            if (Axis != axis || Plane != plane)
            {
                Axis = axis;
                Plane = plane;
                Space = _initialSpace;
                return;
            }

            if (Space == _initialSpace)
            {
                Space = _initialSpace == BridgeGizmoSpace.Local
                    ? BridgeGizmoSpace.World
                    : BridgeGizmoSpace.Local;
                return;
            }

            Axis = null;
            Plane = false;
            Space = _initialSpace;
        }

        /// <summary>
        /// Applies one numeric-entry key to the typed text; true when the text
        /// (and so the parsed amount) changed. Keys that do not edit the entry
        /// (Backspace on an empty entry) return false without a wire refresh.
        /// </summary>
        public bool EditTyped(ViewportModalKey key)
        {
            switch (key)
            {
                case >= ViewportModalKey.Digit0 and <= ViewportModalKey.Digit9:
                    _typed += (char)('0' + (key - ViewportModalKey.Digit0));
                    break;
                case ViewportModalKey.Period:
                    if (_typed.Contains('.', StringComparison.Ordinal))
                    {
                        return false;
                    }

                    _typed += '.';
                    break;
                case ViewportModalKey.Minus:
                    _typed = _typed.StartsWith('-') ? _typed[1..] : "-" + _typed;
                    break;
                case ViewportModalKey.Backspace:
                    if (_typed.Length == 0)
                    {
                        return false;
                    }

                    _typed = _typed[..^1];
                    break;
                default:
                    return false;
            }

            Amount = double.TryParse(_typed, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && double.IsFinite(value)
                ? value
                : null;
            return true;
        }

        /// <summary>Merges one wire result into the last panel action (a null space keeps what was asked).</summary>
        public void Adopt(BridgeViewportModalState state)
        {
            Axis = state.Axis;
            Plane = state.Plane;
            Space = state.Space ?? Space;
            Amount = state.Amount;
        }
    }
}
