using System.ComponentModel;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Sends a viewport click to the Customize rail you are standing on: Appearance asks what
/// MATERIAL holds the surface under the click and opens that slot on <see cref="CustomizePanelViewModel.Studio"/>,
/// Equipped asks what PIECE or linked ITEM it is, and expands and outlines that row.
/// </summary>
public sealed class StudioClickPicker : IViewportClickSink
{
    private readonly IUnityBridgeClient _bridge;
    private readonly PreviewViewModel _preview;
    private readonly Func<string> _activeRail;
    private readonly Func<bool> _advancedStudio;
    /// <summary>
    /// Bumped by every click and every rail change, so an answer that lands late can tell that it
    /// is stale.
    /// </summary>
    private int _generation;
    /// <summary>
    /// The Equipped target shown last. A deeper click on the same spot steps past it.
    /// </summary>
    private object? _equippedShown;

    /// <summary>The card whose slot this picker tinted last.</summary>
    private CustomizeMaterialViewModel? _tintedCard;

    /// <summary>The Equipped row currently outlined, so the next pick can fade it.</summary>
    private PickHighlight? _highlight;

    /// <summary>Fences a pending fade: every new pick and every rail change moves it on, so only
    /// the latest highlight's fade may take it down.</summary>
    private int _highlightGeneration;

    public StudioClickPicker(
        IUnityBridgeClient bridge,
        PreviewViewModel preview,
        Func<string> activeRail,
        Func<bool> advancedStudio)
    {
        _bridge = bridge;
        _preview = preview;
        _activeRail = activeRail;
        _advancedStudio = advancedStudio;
        // This subscription is never removed, so the picker lives as long as the Customize panel
        // does.
        _preview.Customize.PropertyChanged += OnCustomizeChanged;
    }

    /// <summary>Fires once per Appearance pick, with the card it opened.</summary>
    public event EventHandler<CustomizeMaterialViewModel>? MaterialPicked;

    /// <summary>The same, for Equipped: the row or group the click resolved to — a
    /// <see cref="CustomizePartViewModel"/> or <see cref="CustomizePartGroupViewModel"/>.</summary>
    public event EventHandler<object>? PartPicked;

    public bool AcceptsClicks
    {
        get
        {
            var rail = _activeRail();
            // Clicks count only on the Appearance ("style") or Equipped rail, with a live stream
            // that is not recovering, modifiable, and not loading.
            return rail is "style" or "equipped" &&
                   _preview.IsStreaming &&
                   !_preview.IsRecovering &&
                   _preview.CanModify &&
                   !_preview.Customize.IsLoading;
        }
    }

    public async Task<ViewportClickResult?> ClickAsync(ViewportFramePoint point, ViewportFrameMapping mapping)
    {
        var rail = _activeRail();
        if (rail is not ("style" or "equipped")) return null;
        // Taken before any await, so a later click or rail change makes this one stale.
        var generation = ++_generation;
        var depth = _cycle.Next(point, mapping, _preview.CameraRevision);
        BridgeViewportPick pick;
        object? equipped = null;
        try
        {
            // The depth comes from the click cycle, so repeated clicks on one spot can reach
            // surfaces lying behind the first one.
            pick = await _bridge.PickViewportAsync(point.X, point.Y, depth: depth);
            if (rail == "equipped" && generation == _generation)
            {
                // A deeper click steps past the row this rail showed last.
                (pick, equipped) = await ViewportClickDeeper.PastAsync(
                    pick,
                    depth > 0 ? _equippedShown : null,
                    next => _bridge.PickViewportAsync(point.X, point.Y, depth: next),
                    EquippedTarget);
            }
        }
        catch (BridgeException)
        {
            // A failed bridge call yields no result rather than surfacing an error to the
            // viewport.
            return null;
        }

        // An answer that lands after the reader has left the rail must not open anything on a
        // rail they are no longer standing on.
        if (generation != _generation || _activeRail() != rail) return null;
        // The cycle records the depth actually answered, which can differ from the one asked for.
        _cycle.Answered(pick.Depth, pick.DepthCount);
        return rail == "style" ? ApplyStyle(pick) : ApplyEquipped(pick, equipped);
    }

    /// <summary>The depth cycle over repeated clicks on one spot.</summary>
    private readonly ViewportClickCycle _cycle = new();

    /// <summary>The rail changed. The pick that was showing is no longer what the reader meant:
    /// the tint comes down (except on Transform), any fade in flight dies here, and the depth
    /// cycle winds back.</summary>
    public void RailChanged(string rail)
    {
        // Invalidates any click still awaiting the bridge.
        _generation++;
        _cycle.Reset();
        _tintedCard = null;
        _equippedShown = null;
        HideHighlight();
        // Transform keeps the tint, so the selected piece stays marked there.
        if (rail != "transform") SendTint(null);
    }

    private ViewportClickResult ApplyStyle(BridgeViewportPick pick)
    {
        var customize = _preview.Customize;
        var cards = customize.MaterialGroups
            .Concat(customize.OutfitMaterialGroups.SelectMany(section => section.Groups)).ToList();
        var card = ViewportPickTargets.MaterialSlot(pick, cards.SelectMany(group => group.Slots),
            c => (c.View.RendererPath, c.View.Slot));
        if (card == null)
        {
            // A miss clears the tint and the remembered card, so no stale slot stays lit.
            _tintedCard = null;
            SendTint(null);
            return Result(pick, null);
        }

        var cardGroup = cards.FirstOrDefault(group => group.Slots.Contains(card));
        if (cardGroup != null)
        {
            // A search hiding the card's group would hide the opened slot.
            if (cardGroup.GroupVisibility != Microsoft.UI.Xaml.Visibility.Visible)
                customize.StyleSearchText = string.Empty;
            cardGroup.IsExpanded = true;
        }
        _tintedCard = card;
        // Only opens the Studio when it shows another card, so re-clicking the open slot does not
        // reopen it.
        if (customize.Studio?.Material != card)
            customize.OpenStudio(card, _advancedStudio());
        SendTint(card.View.RendererPath, card.View.Slot);
        MaterialPicked?.Invoke(this, card);
        return Result(pick, customize.Studio?.Title ?? card.MaterialName);
    }

    /// <summary>What an Equipped pick is ASKED for: a piece ROW outranks the shared ITEM group,
    /// and a group stands in for a click that hit no row.</summary>
    private object? EquippedTarget(BridgeViewportPick pick)
    {
        var customize = _preview.Customize;
        static IEnumerable<CustomizePartViewModel> PartsOf(
            IEnumerable<CustomizePartViewModel> pieces, IEnumerable<CustomizePartGroupViewModel> items)
        {
            foreach (var part in pieces) yield return part;
            foreach (var part in items.SelectMany(group => group.Parts)) yield return part;
        }

        // A piece row is tried before the item group, so the group stands in only when no row
        // matched.
        return (object?)ViewportPickTargets.PartRow(
                pick, PartsOf(customize.Parts, customize.OutfitPartGroups), row => row.Path)
            ?? ViewportPickTargets.ItemGroup(
                pick,
                customize.OutfitPartGroups,
                group => group.Parts.Select(part => part.Path));
    }

    private ViewportClickResult ApplyEquipped(BridgeViewportPick pick, object? target)
    {
        var customize = _preview.Customize;
        // Remembered even when null, so the next deeper click steps past exactly what this click
        // showed.
        _equippedShown = target;

        if (target is CustomizePartViewModel part)
        {
            // A search hiding the matched row would swallow the expand-and-outline.
            if (part.RowVisibility != Microsoft.UI.Xaml.Visibility.Visible)
                customize.EquippedSearchText = string.Empty;
            Highlight(part.Highlight);
            SendTint(part.Path);
            PartPicked?.Invoke(this, part);
            return Result(pick, part.Name);
        }
        if (target is CustomizePartGroupViewModel group)
        {
            if (group.GroupVisibility != Microsoft.UI.Xaml.Visibility.Visible)
                customize.EquippedSearchText = string.Empty;
            Highlight(group.Highlight);
            // A group is tinted by the picked item, not by a single piece path.
            SendTint(pick.Item);
            PartPicked?.Invoke(this, group);
            return Result(pick, group.Header);
        }

        HideHighlight();
        SendTint(null);
        return Result(pick, null);
    }

    private static ViewportClickResult Result(BridgeViewportPick pick, string? target) =>
        new(pick.Hit ? pick.Path : null, pick.Slot, pick.Depth, pick.DepthCount, pick.Item, target);

    private void OnCustomizeChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a Studio change matters, and only when this picker tinted a card.
        if (e.PropertyName != nameof(CustomizePanelViewModel.Studio)) return;
        if (_tintedCard == null) return;
        if (_preview.Customize.Studio?.Material != _tintedCard)
        {
            _tintedCard = null;
            // The taken card is gone, so the NEXT click must not deepen over where it last stood.
            _cycle.Reset();
            if (_activeRail() == "style") SendTint(null);
        }
    }

    /// <summary>
    /// The tint is sent without waiting for it. Failures go to the fire-and-forget handler under
    /// this label.
    /// </summary>
    private void SendTint(string? path, int? slot = null) =>
        TELNELIN.Core.FireAndForgetExtensions.FireAndForget(
            _preview.SetViewportSelectionAsync(path, BridgeViewportMarkerSet.None, slot),
            "viewport click tint");

    /// <summary>Outlines the row a pick resolved to and fades it after a beat; the generation
    /// fence keeps one pick's fade from ending another's highlight.</summary>
    private void Highlight(PickHighlight highlight)
    {
        HideHighlight();
        _highlight = highlight;
        highlight.Show();
        // Captured locally so the fade works on this highlight even after _highlight moves on.
        var fade = highlight;
        var generation = ++_highlightGeneration;
        TELNELIN.Core.FireAndForgetExtensions.FireAndForget(FadeLaterAsync(fade, generation), "equipped pick highlight");
    }

    private static readonly TimeSpan HighlightHold = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan HighlightFade = TimeSpan.FromMilliseconds(400);

    private void HideHighlight()
    {
        // Every pick and every rail change comes through here, and every one of them invalidates
        // whatever fade is in flight — not only the one that owned a highlight to take down.
        _highlightGeneration++;
        _highlight?.Hide();
        _highlight = null;
    }

    private async Task FadeLaterAsync(PickHighlight highlight, int generation)
    {
        // The highlight is held for 3 s, then fades for 400 ms, then is hidden. Each step checks
        // the fence again.
        await Task.Delay(HighlightHold);
        if (generation != _highlightGeneration) return; // a newer pick owns it now
        highlight.Fade();
        await Task.Delay(HighlightFade);
        if (generation != _highlightGeneration) return;
        highlight.Hide();
        _highlight = null;
    }
}
