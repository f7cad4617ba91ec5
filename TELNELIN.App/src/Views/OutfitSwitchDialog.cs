/*
 * Builds and shows a content dialog for editing an outfit switch, backed by an OutfitSwitchLooks
 * model that holds the draft looks. ShowAsync creates the fixed controls and wires their handlers,
 * then DrawLooks rebuilds one card per look and calls Refresh. Refresh copies model state back
 * into every control, with the shared refreshing flag set, so that the Checked and Unchecked
 * events it raises are ignored. Once the dialog opens, the rank and the pieces are read in the
 * background, and the pieces read ends by calling DrawLooks again. The primary button applies the
 * snapshot and the secondary button removes the switch; either one stays open on a
 * ToggleException.
 */
using TELNELIN.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;
using Windows.Foundation;

namespace TELNELIN.App.Views;

/// Makes, updates or removes an outfit switch: a set of named looks, each wearing chosen outfits
/// and pieces, with optional base clothing. Every change redraws the explanation of what each
/// look wears, what stays worn and what gets hidden.
internal static class OutfitSwitchDialog
{
    /// <summary>
    /// Returns false without building any UI when the view model offers no switch or no project.
    /// Otherwise it returns true only when the dialog ends through the make/update or the remove
    /// button.
    /// </summary>
    internal static async Task<bool> ShowAsync(XamlRoot xamlRoot, ResourceDictionary pageResources,
        ILocalizedStrings strings, AbilitiesViewModel abilities)
    {
        var offer = abilities.DescribeOutfitSwitch();
        if (offer is null)
        {
            return false;
        }
        var project = abilities.OutfitSwitchProject();
        if (project is null)
        {
            return false;
        }

        // All edits go through this model and its Draft looks. The controls only mirror it, and
        // RefreshQuickPath rewrites them from it.
        var model = new OutfitSwitchLooks(project, offer.Items, offer.Looks);

        var body = new StackPanel { Spacing = 8, MaxWidth = 520 };
        body.Children.Add(Caption(strings["OutfitSwitch_DialogIntro"]));

        // The quick path: tick an outfit to give it a look of its own.
        body.Children.Add(Caption(strings["OutfitSwitch_QuickText"]));
        // Pairs each quick checkbox with its outfit's asset id, so the refresh and the handlers
        // work from the id rather than from the box's content.
        var quickBoxes = new List<(CheckBox Box, Guid Item)>();
        foreach (var item in offer.Items)
        {
            var box = new CheckBox { Content = item.Name };
            // The "N" format writes the Guid as 32 hex digits with no hyphens, which keeps the
            // automation id a single token.
            AutomationProperties.SetAutomationId(box, "OutfitSwitchOutfit_" + item.AssetId.ToString("N"));
            quickBoxes.Add((box, item.AssetId));
            body.Children.Add(box);
            // An outfit's note, when it has one, sits indented under its checkbox. The negative
            // top margin pulls it up close to the box.
            if (item.Note is { } quickNote)
            {
                var quickCaption = Caption(quickNote);
                quickCaption.Margin = new Thickness(28, -6, 0, 0);
                AutomationProperties.SetAutomationId(quickCaption, "OutfitSwitchOutfitNote_" + item.AssetId.ToString("N"));
                body.Children.Add(quickCaption);
            }
        }
        // Names the switches that the outfits worn whole would hide.
        var outfitHidesText = Caption("");
        AutomationProperties.SetAutomationId(outfitHidesText, "OutfitSwitchOutfitHidesText");
        body.Children.Add(outfitHidesText);

        body.Children.Add(new TextBlock { Text = strings["OutfitSwitch_LooksHeader"], Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["BodyStrongTextBlockStyle"] });

        var looksPanel = new StackPanel { Spacing = 8 };
        body.Children.Add(looksPanel);

        var addLook = new Button { Content = strings["OutfitSwitch_AddLook"] };
        AutomationProperties.SetAutomationId(addLook, "OutfitSwitchAddLook");
        body.Children.Add(addLook);

        var piecesText = Caption(strings["OutfitSwitch_PiecesNeedEditor"]);
        AutomationProperties.SetAutomationId(piecesText, "OutfitSwitchPiecesText");
        body.Children.Add(piecesText);

        var alwaysText = Caption("");
        AutomationProperties.SetAutomationId(alwaysText, "OutfitSwitchAlwaysWornText");
        body.Children.Add(alwaysText);

        // Starts collapsed. RefreshJudgement shows it only when base parts are offered for the
        // outfits the looks currently hold.
        var baseBox = new CheckBox
        {
            Content = strings["OutfitSwitch_BaseClothingCheck"],
            IsChecked = offer.IncludeBaseClothing,
            Visibility = Visibility.Collapsed,
        };
        AutomationProperties.SetAutomationId(baseBox, "OutfitSwitchBaseClothing");
        body.Children.Add(baseBox);

        var basePartsText = Caption(strings["OutfitSwitch_BasePartsText"]);
        basePartsText.Margin = new Thickness(28, -6, 0, 0);
        AutomationProperties.SetAutomationId(basePartsText, "OutfitSwitchBasePartsText");
        body.Children.Add(basePartsText);

        var partsPanel = new StackPanel { Margin = new Thickness(28, 0, 0, 0) };
        body.Children.Add(partsPanel);

        // Says which switches the picked base clothing hides.
        var hidesText = Caption("");
        hidesText.Margin = new Thickness(28, 0, 0, 0);
        AutomationProperties.SetAutomationId(hidesText, "OutfitSwitchHidesText");
        body.Children.Add(hidesText);

        var baseNote = Caption(strings["OutfitSwitch_BaseClothingShipsText"]);
        baseNote.Margin = new Thickness(28, -6, 0, 0);
        baseNote.Visibility = Visibility.Collapsed;
        body.Children.Add(baseNote);

        // Boxes are looked up by part path with ordinal comparison. offeredParts starts empty, so
        // the first non-empty offer counts as a change and gets its boxes drawn. An empty first
        // offer counts as no change and draws nothing.
        var partBoxes = new Dictionary<string, CheckBox>(StringComparer.Ordinal);
        IReadOnlyList<OutfitSwitchBasePart> offeredParts = Array.Empty<OutfitSwitchBasePart>();

        var defaultText = Caption("");
        AutomationProperties.SetAutomationId(defaultText, "OutfitSwitchDefaultText");
        body.Children.Add(defaultText);

        var costText = Caption(strings["OutfitSwitch_CostText"]);
        AutomationProperties.SetAutomationId(costText, "OutfitSwitchCostText");
        body.Children.Add(costText);

        var rankText = Caption(strings["Upload_PerfNowReading"]);
        AutomationProperties.SetAutomationId(rankText, "OutfitSwitchRankText");
        body.Children.Add(rankText);

        // Stays collapsed until a button click fails with a ToggleException.
        var errorText = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = ThemeSettings.Skin<Brush>(pageResources, "StudioFailBrush"), Visibility = Visibility.Collapsed };
        body.Children.Add(errorText);

        var dialog = new ContentDialog
        {
            Tag = "OutfitSwitchConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = xamlRoot,
            Title = strings["OutfitSwitch_DialogTitle"],
            Content = new ScrollViewer { Content = body },
            PrimaryButtonText = strings[offer.HasSwitch ? "OutfitSwitch_DialogUpdate" : "OutfitSwitch_DialogMake"],
            SecondaryButtonText = offer.HasSwitch ? strings["OutfitSwitch_DialogRemove"] : string.Empty,
            CloseButtonText = strings["OutfitSwitch_DialogCancel"],
            DefaultButton = ContentDialogButton.Primary,
        };

        // Shared by every local function and handler. It is true while Refresh writes IsChecked
        // values, because those writes raise the same Checked and Unchecked events that a user's
        // click does.
        var refreshing = false;
        List<LookCard> cards = [];

        // Keeps the offer order and returns only paths whose box is ticked. The lookup by path
        // succeeds because RefreshJudgement creates a box for each path whenever the offer
        // changes.
        List<string> PickedParts() =>
            offeredParts.Where(p => partBoxes[p.Path].IsChecked == true).Select(p => p.Path).ToList();

        // Passes whether the base box is visible, whether it is ticked, and how many parts are
        // picked; the decision itself is made by OutfitSwitchDialogWhyNot.
        bool BasePicked() => OutfitSwitchDialogWhyNot.BasePicked(baseBox.Visibility == Visibility.Visible,
            baseBox.IsChecked == true, PickedParts().Count);

        // Writes the model's state into the controls: quick ticks and their disabled reasons, each
        // card's summary, hidden parts, item and piece ticks, and the always-worn line. The pieces
        // note shows only when the pieces were read but are not known.
        void RefreshQuickPath()
        {
            foreach (var (box, item) in quickBoxes)
            {
                box.IsChecked = model.IsOwnLook(item);
                DisabledReason.SetText(box, ReasonText.Of(model.QuickWhyNot(item), strings));
            }

            foreach (var card in cards)
            {
                var wearing = model.Wearing(card.Look);
                // For example, a look wearing Jacket and Hat gets the wears format filled with
                // "Jacket, Hat"; an empty list gets the wears-nothing text instead.
                card.Summary.Text = wearing.Count == 0
                    ? strings["OutfitSwitch_LookWearsNothing"]
                    : strings.Format("OutfitSwitch_LookWearsFormat", string.Join(", ", wearing));
                var hidden = model.HiddenUnder(card.Look);
                card.HiddenNote.Text = hidden.Count > 0
                    ? strings.Format("OutfitSwitch_LookHiddenPartsFormat", string.Join(", ", hidden))
                    : string.Empty;
                card.HiddenNote.Visibility = hidden.Count > 0 ? Visibility.Visible : Visibility.Collapsed;

                foreach (var (box, item) in card.ItemBoxes)
                {
                    box.IsChecked = card.Look.Items.Contains(item);
                    DisabledReason.SetText(box, ReasonText.Of(model.ItemWhyNot(card.Look, item), strings));
                }
                foreach (var (box, piece) in card.PieceBoxes)
                {
                    box.IsChecked = OutfitSwitchLooks.Wears(card.Look, piece);
                    DisabledReason.SetText(box, ReasonText.Of(model.PieceWhyNot(card.Look, piece), strings));
                }
                // Pieces toggles get only a disabled reason here. Their checked state is left
                // alone because it only opens or closes the card's piece panel.
                foreach (var (toggle, item) in card.PieceToggles)
                {
                    DisabledReason.SetText(toggle, ReasonText.Of(model.PiecesWhyNot(item), strings));
                }
            }

            var always = model.AlwaysWorn();
            alwaysText.Text = always.Count > 0
                ? strings.Format("OutfitSwitch_AlwaysWornFormat", string.Join(", ", always))
                : string.Empty;
            alwaysText.Visibility = always.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            piecesText.Visibility = model.PiecesRead && !model.PiecesKnown ? Visibility.Visible : Visibility.Collapsed;
        }

        // The finally block clears the flag even if a refresh throws. Without it, every later user
        // change would be dropped by the refreshing checks.
        void Refresh()
        {
            refreshing = true;
            try
            {
                RefreshQuickPath();
                RefreshJudgement();
            }
            finally
            {
                refreshing = false;
            }
        }

        // Recomputes the base clothing offer from the outfits the looks hold, redraws the part
        // boxes when that offer changes, and then updates the hides lines, the base note, the
        // primary button's reason, the default look line and the cost line.
        void RefreshJudgement()
        {
            var held = model.HeldItems();
            var (parts, every) = abilities.OutfitSwitchBaseClothing(held);
            // Compares paths in order with ordinal comparison, so the same paths in a different
            // order still count as changed and the panel is rebuilt.
            var changed = !parts.Select(p => p.Path).SequenceEqual(offeredParts.Select(p => p.Path), StringComparer.Ordinal);
            offeredParts = parts;
            // Cleared only when the offer actually changes; the loop below re-adds the boxes.
            if (changed)
            {
                partsPanel.Children.Clear();
            }
            // Keyed by path, never recreated, so a box keeps its tick across offers.
            for (var i = 0; changed && i < parts.Count; i++)
            {
                if (!partBoxes.TryGetValue(parts[i].Path, out var box))
                {
                    box = new CheckBox { Content = parts[i].Name, IsChecked = true };
                    box.Checked += (_, _) => RefreshIfIdle();
                    box.Unchecked += (_, _) => RefreshIfIdle();
                    partBoxes[parts[i].Path] = box;
                }
                AutomationProperties.SetAutomationId(box, "OutfitSwitchBasePart_" + i.ToString(System.Globalization.CultureInfo.InvariantCulture));
                partsPanel.Children.Add(box);
            }
            // Both conditions are needed because the base box can stay ticked while it is hidden.
            // With nothing offered, the part list and the hides line stay collapsed regardless of
            // the tick.
            var forced = parts.Count > 0 && baseBox.IsChecked == true;
            baseBox.Visibility = parts.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            basePartsText.Visibility = forced ? Visibility.Visible : Visibility.Collapsed;
            partsPanel.Visibility = forced ? Visibility.Visible : Visibility.Collapsed;
            // With no forced base clothing this is an empty array, so the hides line below
            // collapses.
            var hides = forced ? abilities.OutfitSwitchHides(PickedParts()) : Array.Empty<string>();
            hidesText.Text = hides.Count > 0
                ? strings.Format("OutfitSwitch_HidesSwitchesFormat", string.Join(", ", hides))
                : string.Empty;
            hidesText.Visibility = hides.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Uses the outfits that the looks wear whole, not the picked base parts, to name the
            // switches those outfits would hide.
            var spareOffs = abilities.OutfitSwitchOutfitHides(model.WholeItems());
            outfitHidesText.Text = spareOffs.Count > 0
                ? strings.Format("OutfitSwitch_HidesOutfitSwitchesFormat", string.Join(", ", spareOffs))
                : string.Empty;
            outfitHidesText.Visibility = spareOffs.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            // Shown only when base clothing is forced and the second value returned with the parts
            // is true.
            baseNote.Visibility = forced && every ? Visibility.Visible : Visibility.Collapsed;
            // The primary button's disabled reason comes from the model. It is given whether any
            // parts are offered, whether the base box is ticked and how many parts are picked.
            DisabledReason.SetPrimary(dialog, ReasonText.Of(model.PrimaryWhyNot(parts.Count > 0,
                baseBox.IsChecked == true, PickedParts().Count), strings));

            // A null name collapses the default line; otherwise the name fills the default format.
            var defaultLook = abilities.OutfitSwitchDefaultName(model.Snapshot(), BasePicked());
            defaultText.Text = defaultLook is null
                ? string.Empty
                : strings.Format("OutfitSwitch_DefaultFormat", defaultLook);
            defaultText.Visibility = defaultLook is null ? Visibility.Collapsed : Visibility.Visible;
            // The cost caption applies only when there are two or more looks.
            costText.Visibility = model.Looks.Count >= 2 ? Visibility.Visible : Visibility.Collapsed;
        }

        // Checked/Unchecked fired by a refresh itself must not start another one.
        void RefreshIfIdle()
        {
            if (refreshing)
            {
                return;
            }
            Refresh();
        }

        // Discards every card and builds fresh ones from model.Looks, then refreshes. It is used
        // after any change that can add, remove or reorder looks, because card indexes and
        // automation ids follow list position.
        void DrawLooks()
        {
            looksPanel.Children.Clear();
            cards.Clear();
            for (var i = 0; i < model.Looks.Count; i++)
            {
                var look = model.Looks[i];
                var card = DrawCard(model, look, i, strings, pageResources);
                // A rename only refreshes, so the focused name box stays where it is.
                card.NameBox.TextChanged += (_, _) =>
                {
                    look.Name = card.NameBox.Text;
                    RefreshIfIdle();
                };
                // Removing a look shifts the positions of the looks after it, so the whole list is
                // redrawn rather than only this card being dropped.
                card.RemoveButton.Click += (_, _) =>
                {
                    model.RemoveLook(look);
                    DrawLooks();
                };
                // New boxes start with no tick. The Refresh at the end of DrawLooks sets their
                // ticks while refreshing is true, so these handlers ignore those writes.
                foreach (var (box, item) in card.ItemBoxes)
                {
                    box.Checked += (_, _) => ApplyChange(() => card.Look.SetItem(item, true));
                    box.Unchecked += (_, _) => ApplyChange(() => card.Look.SetItem(item, false));
                }
                foreach (var (box, piece) in card.PieceBoxes)
                {
                    box.Checked += (_, _) => ApplyChange(() => card.Look.SetPiece(piece, true));
                    box.Unchecked += (_, _) => ApplyChange(() => card.Look.SetPiece(piece, false));
                }
                cards.Add(card);
                looksPanel.Children.Add(card.Root);
            }
            Refresh();
        }

        // A user's toggle change is applied to the look and redrawn at once, so the summaries say
        // what the look will wear; changes made by a refresh itself are ignored.
        void ApplyChange(Action change)
        {
            // Same guard as RefreshIfIdle. Without it, a tick written by RefreshQuickPath would be
            // applied back to the look as if the user had made it.
            if (refreshing)
            {
                return;
            }
            change();
            Refresh();
        }

        // Ticking or unticking a quick box can add or remove a look, so the model change is
        // followed by a full redraw rather than a plain refresh.
        foreach (var (box, item) in quickBoxes)
        {
            box.Checked += (_, _) =>
            {
                if (!refreshing)
                {
                    model.SetOwnLook(item, true);
                    DrawLooks();
                }
            };
            box.Unchecked += (_, _) =>
            {
                if (!refreshing)
                {
                    model.SetOwnLook(item, false);
                    DrawLooks();
                }
            };
        }

        // The default name counts from the current number of looks, so with two looks the format
        // gets 3. The cards are rebuilt by the redraw, so the new card is found by reference to
        // its Draft before its name box is focused.
        addLook.Click += (_, _) =>
        {
            var added = model.AddLook(strings.Format("OutfitSwitch_NewLookFormat", model.Looks.Count + 1));
            DrawLooks();
            cards.FirstOrDefault(c => ReferenceEquals(c.Look, added))?.NameBox.Focus(FocusState.Programmatic);
        };

        // The base box changes no looks, so a refresh is enough to update the part list, the hides
        // lines and the button state.
        baseBox.Checked += (_, _) => RefreshIfIdle();
        baseBox.Unchecked += (_, _) => RefreshIfIdle();

        // Drawn once before the dialog shows, so the cards exist and every control matches the
        // model on first paint.
        DrawLooks();

        // Picked parts are sent only when base clothing is picked, and null otherwise. Both
        // BasePicked calls read the same control state.
        dialog.PrimaryButtonClick += (_, args) =>
        {
            try
            {
                abilities.SetOutfitSwitch(model.Snapshot(), BasePicked(), BasePicked() ? PickedParts() : null);
            }
            catch (ToggleException exception)
            {
                errorText.Text = abilities.DescribeError(exception);
                errorText.Visibility = Visibility.Visible;
                args.Cancel = true;
            }
        };
        dialog.SecondaryButtonClick += (_, args) =>
        {
            try
            {
                abilities.RemoveOutfitSwitch();
            }
            catch (ToggleException exception)
            {
                errorText.Text = abilities.DescribeError(exception);
                errorText.Visibility = Visibility.Visible;
                args.Cancel = true;
            }
        };
        // The rank and the pieces are read once the dialog is open.
        dialog.Opened += (_, _) =>
        {
            // Both reads start together and are not awaited here. The pieces read finishes by
            // calling DrawLooks, which rebuilds the cards with piece boxes.
            ShowRankAsync(abilities, strings, rankText).FireAndForget("outfit switch rank");
            LoadPiecesAsync(abilities, model, DrawLooks).FireAndForget("outfit switch pieces");
        };

        var result = await DialogGate.TryShowAsync(dialog, nameof(dialog.ShowAsync));
        // Any other result, such as a close by cancel, counts as no change.
        return result is ContentDialogResult.Primary or ContentDialogResult.Secondary;
    }

    // One look's editor: its name, what it wears, and a checkbox for every outfit, with the
    // outfit's pieces behind a toggle.
    private static LookCard DrawCard(OutfitSwitchLooks model, OutfitSwitchLooks.Draft look, int index,
        ILocalizedStrings strings, ResourceDictionary pageResources)
    {
        var n = index.ToString(System.Globalization.CultureInfo.InvariantCulture);
        var panel = new StackPanel { Spacing = 4 };

        var nameBox = new TextBox { Text = look.Name, PlaceholderText = strings["OutfitSwitch_LookNamePlaceholder"], MinWidth = 220 };
        AutomationProperties.SetAutomationId(nameBox, "OutfitSwitchLookName_" + n);
        AutomationProperties.SetName(nameBox, strings["OutfitSwitch_LookNamePlaceholder"]);
        var remove = new Button { Content = strings["OutfitSwitch_RemoveLook"], Margin = new Thickness(8, 0, 0, 0) };
        AutomationProperties.SetAutomationId(remove, "OutfitSwitchLookRemove_" + n);
        var header = new StackPanel { Orientation = Orientation.Horizontal };
        header.Children.Add(nameBox);
        header.Children.Add(remove);
        panel.Children.Add(header);

        var summary = Caption("");
        AutomationProperties.SetAutomationId(summary, "OutfitSwitchLookSummary_" + n);
        panel.Children.Add(summary);

        // Names the parts that this look's outfits hide.
        var hiddenNote = Caption("");
        hiddenNote.Foreground = ThemeSettings.Skin<Brush>(pageResources, "StudioWarnBrush");
        hiddenNote.Visibility = Visibility.Collapsed;
        AutomationProperties.SetAutomationId(hiddenNote, "OutfitSwitchLookHiddenNote_" + n);
        panel.Children.Add(hiddenNote);

        var itemBoxes = new List<(CheckBox Box, Guid Item)>();
        var pieceBoxes = new List<(CheckBox Box, AbilityPieceTarget Target)>();
        var pieceToggles = new List<(ToggleButton Toggle, Guid Item)>();
        foreach (var item in model.Items)
        {
            // Combines the look's index with the outfit id, so the ids stay distinct across cards
            // and rows.
            var toggleId = n + "_" + item.AssetId.ToString("N");
            var box = new CheckBox { Content = item.Name };
            AutomationProperties.SetAutomationId(box, "OutfitSwitchLookItem_" + toggleId);
            itemBoxes.Add((box, item.AssetId));
            var pieces = model.PiecesOf(item.AssetId);
            // Named per outfit so a screen reader can tell the rows' toggles apart.
            var piecesToggle = new ToggleButton
            {
                Content = strings["OutfitSwitch_PiecesToggle"],
                Margin = new Thickness(8, 0, 0, 0),
                IsChecked = look.Pieces.Any(p => p.OutfitAssetId == item.AssetId),
            };
            AutomationProperties.SetAutomationId(piecesToggle, "OutfitSwitchLookPieces_" + toggleId);
            AutomationProperties.SetName(piecesToggle, strings.Format("OutfitSwitch_PiecesToggleNameFormat", item.Name));
            pieceToggles.Add((piecesToggle, item.AssetId));
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            row.Children.Add(box);
            row.Children.Add(piecesToggle);
            panel.Children.Add(row);
            // The toggle is added even when the outfit has no pieces; it then has no panel to
            // open.
            if (pieces.Count > 0)
            {
                var piecePanel = new StackPanel { Margin = new Thickness(28, 0, 0, 0) };
                for (var p = 0; p < pieces.Count; p++)
                {
                    var target = pieces[p];
                    // A piece with an empty display name is labelled by its path.
                    var pieceBox = new CheckBox { Content = target.DisplayName.Length > 0 ? target.DisplayName : target.Path };
                    AutomationProperties.SetAutomationId(pieceBox, "OutfitSwitchLookPiece_" + toggleId + "_" + p.ToString(System.Globalization.CultureInfo.InvariantCulture));
                    pieceBoxes.Add((pieceBox, target));
                    piecePanel.Children.Add(pieceBox);
                }
                // The panel's first visibility follows the toggle's starting state; after that,
                // the two handlers below keep them in step.
                piecePanel.Visibility = piecesToggle.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                piecesToggle.Checked += (_, _) => piecePanel.Visibility = Visibility.Visible;
                piecesToggle.Unchecked += (_, _) => piecePanel.Visibility = Visibility.Collapsed;
                panel.Children.Add(piecePanel);
            }
        }

        var card = new Border
        {
            Child = panel,
            Padding = new Thickness(12),
            CornerRadius = new CornerRadius(6),
            BorderThickness = new Thickness(1),
            BorderBrush = ThemeSettings.Skin<Brush>(pageResources, "StudioPanelStrokeBrush"),
        };
        AutomationProperties.SetAutomationId(card, "OutfitSwitchLook_" + n);
        return new LookCard(look, card, nameBox, remove, summary, hiddenNote, itemBoxes, pieceBoxes, pieceToggles);
    }

    // Started when the dialog opens; a Task rather than an async void.
    private static async Task LoadPiecesAsync(AbilitiesViewModel abilities, OutfitSwitchLooks model, Action redraw)
    {
        // A failed read leaves pieces null, and SetPieces is still called with it. Out-of-memory
        // is the one exception not caught.
        IReadOnlyList<AbilityPieceTarget>? pieces = null;
        try
        {
            pieces = await abilities.OutfitSwitchPiecesAsync();
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // The pieces stay unread (null).
        }

        // The dialog may already be gone when the read finishes; a failed redraw is ignored.
        try
        {
            model.SetPieces(pieces);
            redraw();
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
        }
    }

    // Started when the dialog opens; without a known rank the row is hidden.
    private static async Task ShowRankAsync(AbilitiesViewModel abilities, ILocalizedStrings strings, TextBlock rankText)
    {
        // A missing result, a missing snapshot, or a rank outside the five known names all hide
        // the row.
        var snapshot = (await abilities.MeasureOutfitSwitchCostAsync())?.Snapshot;
        if (snapshot is null || RankKey(snapshot.Rank) is not { } key)
        {
            rankText.Visibility = Visibility.Collapsed;
            return;
        }

        // The over-limit format is used only when the MaterialCount stat has both a value and a
        // PoorLimit, and the value exceeds the limit. For example, 12 with a limit of 8 fills the
        // over format with 12 and 8. Both numbers are cast to int.
        var materials = snapshot.Stats?.FirstOrDefault(s => s.Name == "MaterialCount");
        var materialCount = materials?.Value;
        var limit = materials?.PoorLimit;
        rankText.Text = materialCount is { } count && limit is { } max && count > max
            ? strings.Format("OutfitSwitch_RankOverFormat", strings[key], (int)count, (int)max)
            : strings.Format("OutfitSwitch_RankFormat", strings[key]);
    }

    /// <summary>
    /// For example, "Good" maps to "Upload_PerfRankGood". Any other string, including one that
    /// differs only in case, gives null.
    /// </summary>
    private static string? RankKey(string rank) =>
        rank is "Excellent" or "Good" or "Medium" or "Poor" or "VeryPoor" ? "Upload_PerfRank" + rank : null;

    // One look's card and the controls a refresh updates.
    private sealed record LookCard(OutfitSwitchLooks.Draft Look, Border Root, TextBox NameBox, Button RemoveButton,
        TextBlock Summary, TextBlock HiddenNote, List<(CheckBox Box, Guid Item)> ItemBoxes,
        List<(CheckBox Box, AbilityPieceTarget Target)> PieceBoxes, List<(ToggleButton Toggle, Guid Item)> PieceToggles);

    /// <summary>
    /// Every caption shares the app's CaptionTextBlockStyle and wraps, so long names and notes stay
    /// within the body's width.
    /// </summary>
    private static TextBlock Caption(string text) => new()
    {
        Text = text,
        Style = (Style)Microsoft.UI.Xaml.Application.Current.Resources["CaptionTextBlockStyle"],
        TextWrapping = TextWrapping.Wrap,
    };
}
