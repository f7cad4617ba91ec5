using System.Threading;
using TELNELIN.App;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media.Imaging;

namespace TELNELIN.App.Views;

/// <summary>
/// The Studio: the tools the player has added and customized on their items.
/// Shown when there's something there; an invitation otherwise.
///
/// Each tool is a row with its name, type, cost, origin and badges. Detail
/// lives in a single detail panel, so only one row is open at a time.
///
/// Edit / Delete / Hide / Restore go through a single CustomizationActionService
/// instance opened on the page. Each row shows only the actions that apply to
/// it, and says why an action isn't available.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
    private SessionInfo?             _session;
    private AbilityRowViewModel?     _expanded;
    // Null when no item is loaded — the page then shows the empty invitation,
    // same as when the item has no added tools / mods.
    private CustomizationActionService? _actions;
    private DelayedValueCommitter?   _numericBouncer;

    public void SetSession(SessionInfo session) => _session = session;

    public void Refresh()
    {
        // The service is created once, on the first Refresh, so Completed and Faulted are
        // subscribed only once however often the page refreshes.
        if (_actions is null)
        {
            _actions = new CustomizationActionService(Abilities);
            _actions.Completed += OnActionCompleted;
            _actions.Faulted   += OnActionFaulted;
        }

        // The rows are copies built from the snapshot — rebuild rather than
        // patch them, and drop any open detail (its rows belong to the old
        // build).
        _expanded = null;
        var view = StudioBuilder.Build(Abilities);
        HeaderText.Text = view.HeaderText;
        // A null header collapses the block rather than leaving an empty line.
        HeaderText.Visibility = view.HeaderText is null
            ? Visibility.Collapsed : Visibility.Visible;

        // Zero sections, whether there is no item or an empty item, shows the invitation instead
        // of the list.
        Invitation.IsActive = view.Sections.Count == 0;
        Invitation.Glyph = view.InvitationGlyph;
        Invitation.Heading = view.InvitationHeading;
        Invitation.Message = view.InvitationMessage;

        SectionsList.ItemsSource = view.Sections;

        // These run after ItemsSource is set, so they see the sections of the new build.
        RefreshNumericBouncer();
        RefreshActionsState();
    }

    /// <summary>
    /// TitleBar controls the host renders into its trailing column — the
    /// "Reorder mode" flag.
    /// </summary>
    public FrameworkElement? TitleBarTrailing => ReorderMode;

    /// <summary>The notes pencil is not part of this page's title bar.</summary>
    public bool ShowsNoteControl => false;

    // ---- expansion -----------------------------------------------------

    private void OnCardClick(object sender, RoutedEventArgs e)
    {
        // Header chrome that has its own job keeps it — the drag handle drags,
        // and each header button is its own control (Edit / Hide / Delete).
        if (e.OriginalSource is DependencyObject src
            && (HasAncestorButton(src) || HasAncestorHandle(src)))
        {
            return;
        }

        // …anywhere else on the row, including the title text, opens its detail.
        if (sender is FrameworkElement { Tag: AbilityRowViewModel row })
        {
            ToggleDetail(row);
        }
    }

    private void OnCopyMemoryClick(object sender, RoutedEventArgs e)
    {
        // Rows without memory text have nothing to copy, so the click is ignored.
        if (sender is FrameworkElement { Tag: AbilityRowViewModel vm }
            && vm.MemoryText is not null)
        {
            CopyToClipboard(vm.MemoryText);
        }
    }

    private void ToggleDetail(AbilityRowViewModel row)
    {
        // Rows are rebuilt on every Refresh, so this matches the exact instance. A row from an
        // older build never counts as the open one.
        if (ReferenceEquals(_expanded, row))
        {
            _expanded = null;
            // Clearing ItemsSource before reassigning it makes the list realize the rows again, so
            // each row's detail visibility reflects the new _expanded. Opening and closing take
            // the same path.
            SectionsList.ItemsSource = null;
            SectionsList.ItemsSource = BuildView().Sections;
            return;
        }

        _expanded = row;
        SectionsList.ItemsSource = null;
        SectionsList.ItemsSource = BuildView().Sections;

        // Tell the host (title-bar pills, status strip) that the toolbar lens
        // moved.
        StudioBuilder.LastLens     = new Lens(Composite.Tool, row.OwnerKey, "Ability");
        StudioBuilder.LastOwnerKey = row.OwnerKey;
    }

    // ---- actions -------------------------------------------------------

    /// <summary>Opens Customize (add:mod) on the studio row's base tool so the
    /// player lands in the mod editor with the tool picked.</summary>
    private void OnEditRowClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: AbilityRowViewModel row })
        {
            return;
        }

        var id = row.BaseToolId;
        var session = _session;
        // Edit needs both a base tool and a session. Before SetSession, or for a row with no base
        // tool, the click does nothing.
        if (id is null || !session.HasValue)
        {
            return;
        }

        RuntimeServices.Instance.SetModeLens(Composite.AddMod);
        // This program has no frame controller, so there is no navigation to the editor; the mode
        // lens above has already switched.
    }

    private void OnHideRowClick(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { Tag: AbilityRowViewModel row })
        {
            return;
        }

        // Before the first Refresh there is no service, which is reported the same way as a row
        // that is no longer in the current view.
        if (_actions is null || !_actions.TryHide(row))
        {
            RestoreHintText.Text = "This row isn't in the current view. Reload and try again.";
        }
    }

    // ---- delete / undo / failure ----------------------------------------

    /// <summary>
    /// A destructive remove: confirm first, then remove and offer Undo (a
    /// transient prompt, auto-dismissed).
    /// </summary>
    private async void OnDeleteRowClick(object sender, RoutedEventArgs e)
    {
        // The row is captured before the dialog awaits. A Refresh during the dialog can replace
        // it, and TryRemove then fails into the reload message below.
        if (sender is not FrameworkElement { Tag: AbilityRowViewModel row } || _actions is null)
        {
            return;
        }

        var confirmed = await DestructiveConfirmDialog.ShowAsync(
            XamlRoot,
            title:           "Remove this tool?",
            body:            $"{row.DisplayName} will be removed from {row.OwnerKey}.",
            removeButtonText: "Remove");
        // A declined dialog leaves everything untouched and shows no prompt.
        if (!confirmed)
        {
            return;
        }

        if (!_actions.TryRemove(row))
        {
            RestoreHintText.Text = "This row isn't in the current view. Reload and try again.";
            return;
        }

        // Completed / Faulted drive the result prompt (below) and the refresh.
    }

    /// <summary>
    /// A transient result prompt on success: rebuild the studio, then — for a
    /// remove that had an inverse — show a brief Undo affordance that
    /// auto-dismisses. Any other action shows no prompt — the rebuilt studio
    /// is the feedback.
    /// </summary>
    private void OnActionCompleted(object? sender, CustomizationActionCompletedEventArgs e)
    {
        // Completed can be raised off the UI thread, so the result is marshalled through the
        // dispatcher. If the enqueue is refused, the result runs inline on the raising thread
        // instead of being dropped.
        if (!DispatcherQueue.TryEnqueue(() => ShowActionResult(e.Kind, e.AffectedName, e.Undo)))
        {
            ShowActionResult(e.Kind, e.AffectedName, e.Undo);
        }
    }

    private void ShowActionResult(CustomizationActionKind kind, string? affected, ICustomizationUndo? undo)
    {
        // The studio rebuilds from the new current item.
        Refresh();

        // Every non-remove result clears any leftover remove prompt, so a stale Undo can't outlive
        // the action that followed it.
        if (kind != CustomizationActionKind.Remove)
        {
            HideRestorePrompt();
            RestoreHintText.Text = "";
            return;
        }

        // The confirmation prompt — auto-dismisses after a few seconds.
        _restoreDismissCts?.Cancel();
        RestoreHintText.Text    = $"Removed {affected ?? "that tool"}.";
        RestoreHint.Visibility  = Visibility.Visible;

        // With no inverse there is nothing to stage. The Restore button is then collapsed and
        // disabled, and only the message shows.
        _pendingUndo = undo is null ? null
                     : new ApplyResult(undo.InverseApply, undo.InverseSuccessText);
        RestoreButton.Visibility = _pendingUndo is null ? Visibility.Collapsed
                                                        : Visibility.Visible;
        RestoreButton.IsEnabled  = _pendingUndo is not null;
        RestorePromptText.Text   = "";

        _restoreDismissCts = new CancellationTokenSource();
        // Fire-and-forget. The token, not the task, is how a later result or prompt stops this
        // watcher.
        _ = WatchRestoreWindowAsync(_restoreDismissCts.Token);
    }

    private void HideRestorePrompt() => RestoreHint.Visibility = Visibility.Collapsed;

    // ---- restore -------------------------------------------------------

    /// <summary>
    /// Applies the restore: the staged <see cref="ApplyResult"/>, or the
    /// fallback restore when nothing is staged.
    /// </summary>
    private async void OnRestoreClick(object sender, RoutedEventArgs e)
    {
        await ApplyPromptButtonWorkAsync(
            RestoreButton,
            () => _pendingUndo ?? _fallbackRestore,
            CustomizationActionKind.Restore);

        // A restore *failure* keeps the prompt — its wording is the one place
        // that failure shows.
        if (RestoreButton.IsEnabled)
        {
            HideRestorePrompt();
        }
    }

    // ---- templates -----------------------------------------------------

    /// <summary>
    /// One tool row of the studio tree. The row is bound to its tree node;
    /// every value comes from the node's <see cref="AbilityRowViewModel"/>.
    /// </summary>
    private static Grid CreateToolRow()
    {
        var iconImage = new Image();
        BindRow(iconImage, Image.SourceProperty, "IconImage");

        var kindGlyph = new FontIcon();
        BindRow(kindGlyph, FontIcon.GlyphProperty, "KindGlyph");
        BindRow(kindGlyph, UIElement.VisibilityProperty, "GlyphVisibility");

        var icon = new Grid();
        icon.Children.Add(iconImage);
        icon.Children.Add(kindGlyph);

        var title = new TextBlock();
        BindRow(title, TextBlock.TextProperty, "DisplayName");

        var typeChipText = new TextBlock();
        BindRow(typeChipText, TextBlock.TextProperty, "TypeChipText");
        var typeChip = new Border { Child = typeChipText };

        var originChipText = new TextBlock();
        BindRow(originChipText, TextBlock.TextProperty, "OriginChipText");
        var originChip = new Border { Child = originChipText };
        BindRow(originChip, UIElement.VisibilityProperty, "OriginChipVisibility");

        var editedBadge = new Border();
        BindRow(editedBadge, UIElement.VisibilityProperty, "EditedBadgeVisibility");

        var hiddenBadge = new Border();
        BindRow(hiddenBadge, UIElement.VisibilityProperty, "HiddenBadgeVisibility");

        var costText = new TextBlock();
        BindRow(costText, TextBlock.TextProperty, "CostText");

        var chips = new StackPanel { Orientation = Orientation.Horizontal };
        chips.Children.Add(typeChip);
        chips.Children.Add(originChip);
        chips.Children.Add(editedBadge);
        chips.Children.Add(hiddenBadge);
        chips.Children.Add(costText);

        var memoryText = new TextBlock();
        BindRow(memoryText, TextBlock.TextProperty, "MemoryText");
        BindRow(memoryText, UIElement.VisibilityProperty, "MemoryVisibility");

        var detailText = new TextBlock();
        BindRow(detailText, TextBlock.TextProperty, "DetailText");

        var detail = new StackPanel();
        detail.Children.Add(memoryText);
        detail.Children.Add(detailText);
        BindRow(detail, UIElement.VisibilityProperty, "DetailVisibility");

        var body = new StackPanel();
        body.Children.Add(title);
        body.Children.Add(chips);
        body.Children.Add(detail);
        Grid.SetColumn(body, 1);

        var editButton = new Button();
        BindRow(editButton, DisabledReason.TextProperty, "EditWhyNot");
        BindRow(editButton, UIElement.VisibilityProperty, "EditVisibility");

        var deleteButton = new Button();
        BindRow(deleteButton, UIElement.VisibilityProperty, "DeleteVisibility");

        var hideButton = new Button();
        BindRow(hideButton, DisabledReason.TextProperty, "HideWhyNot");
        BindRow(hideButton, UIElement.VisibilityProperty, "HideVisibility");

        var restoreButton = new Button();
        BindRow(restoreButton, DisabledReason.TextProperty, "RestoreWhyNot");
        BindRow(restoreButton, UIElement.VisibilityProperty, "RestoreVisibility");

        var buttons = new StackPanel { Orientation = Orientation.Horizontal };
        buttons.Children.Add(editButton);
        buttons.Children.Add(deleteButton);
        buttons.Children.Add(hideButton);
        buttons.Children.Add(restoreButton);
        Grid.SetColumn(buttons, 2);

        var row = new Grid();
        // The grid has three columns: the icon at its natural width in column 0, the body taking
        // the rest in column 1, and the buttons at natural width in column 2.
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The row's accessible name follows the tool's display name.
        BindRow(row, AutomationProperties.NameProperty, "DisplayName");
        BindRow(row, UIElement.OpacityProperty, "RowOpacity");
        BindRow(row, UIElement.CanDragProperty, "CanDrag");
        row.Children.Add(icon);
        row.Children.Add(body);
        row.Children.Add(buttons);
        return row;
    }

    /// <summary>The attach-point picker of a mod attachment.</summary>
    private static ScrollSafeComboBox CreateAttachmentPicker()
    {
        var picker = new ScrollSafeComboBox();
        // The header and options are read once when the picker binds. Only the selected index
        // follows later changes to the source.
        picker.SetBinding(ComboBox.HeaderProperty,
            new Binding { Path = new PropertyPath("Header"), Mode = BindingMode.OneTime });
        picker.SetBinding(ItemsControl.ItemsSourceProperty,
            new Binding { Path = new PropertyPath("AttachOptions"), Mode = BindingMode.OneTime });
        picker.SetBinding(Selector.SelectedIndexProperty,
            new Binding { Path = new PropertyPath("AttachIndex"), Mode = BindingMode.OneWay });
        return picker;
    }

    /// <summary>
    /// Each template element's DataContext is the tree node, so every path reaches the row view
    /// model through the node's Content. Bindings are one-way: the row never writes back.
    /// </summary>
    private static void BindRow(DependencyObject target, DependencyProperty property, string rowProperty)
        => BindingOperations.SetBinding(target, property,
            new Binding { Path = new PropertyPath("Content." + rowProperty), Mode = BindingMode.OneWay });
}

/// <summary>The studio list's own elements, built in code, and the restore prompt's work.</summary>
public sealed partial class StudioPage
{
    private static readonly TimeSpan RestoreWindow = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan NumericCommitDelay = TimeSpan.FromMilliseconds(300);

    private readonly TextBlock HeaderText = new() { TextWrapping = TextWrapping.Wrap };
    private readonly StudioInvitation Invitation = new();
    private readonly ItemsControl SectionsList = new();
    private readonly StackPanel RestoreHint = new() { Orientation = Orientation.Horizontal, Spacing = 8, Visibility = Visibility.Collapsed };
    private readonly TextBlock RestoreHintText = new();
    private readonly Button RestoreButton = new() { Content = "Undo" };
    private readonly TextBlock RestorePromptText = new();
    private readonly ToggleSwitch ReorderMode = new() { Header = "Reorder mode" };
    private ApplyResult? _pendingUndo;
    private ApplyResult? _fallbackRestore;
    private CancellationTokenSource? _restoreDismissCts;

    /// <summary>A staged inverse: the work that applies it and the text shown once it went through.</summary>
    private sealed record ApplyResult(Action Apply, string SuccessText);

    private StudioView BuildView() => StudioBuilder.Build(Abilities);

    private void RefreshNumericBouncer()
    {
        // A value still waiting belongs to the rows of the old build: it is committed before they go.
        _numericBouncer?.Flush();
        _numericBouncer ??= new DelayedValueCommitter(NumericCommitDelay);
    }

    private void RefreshActionsState()
    {
        RestoreButton.IsEnabled = (_pendingUndo ?? _fallbackRestore) is not null;
        ReorderMode.IsEnabled = _actions is not null && SectionsList.Items.Count > 1;
    }

    private void OnActionFaulted(object? sender, Exception error)
    {
        void Show()
        {
            HideRestorePrompt();
            RestoreHintText.Text = error.Message;
            RestoreButton.Visibility = Visibility.Collapsed;
            RestoreHint.Visibility = Visibility.Visible;
        }
        if (!DispatcherQueue.TryEnqueue(Show))
        {
            Show();
        }
    }

    /// <summary>Hides the prompt once the restore window has passed, unless a later result cancelled the watch.</summary>
    private async Task WatchRestoreWindowAsync(CancellationToken token)
    {
        try
        {
            await Task.Delay(RestoreWindow, token);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        _pendingUndo = null;
        HideRestorePrompt();
    }

    /// <summary>
    /// Runs a prompt button's staged work with the button disabled. On success the button comes
    /// back enabled and the success text shows; a failure leaves it disabled with the failure's
    /// wording, so the prompt stays.
    /// </summary>
    private Task ApplyPromptButtonWorkAsync(Button button, Func<ApplyResult?> work, CustomizationActionKind kind)
    {
        button.IsEnabled = false;
        if (work() is not { } staged)
        {
            RestorePromptText.Text = "There is nothing to " + kind.ToString().ToLowerInvariant() + ".";
            return Task.CompletedTask;
        }
        try
        {
            staged.Apply();
        }
        catch (Exception ex)
        {
            RestorePromptText.Text = ex.Message;
            return Task.CompletedTask;
        }
        _pendingUndo = null;
        _restoreDismissCts?.Cancel();
        RestorePromptText.Text = staged.SuccessText;
        button.IsEnabled = true;
        Refresh();
        return Task.CompletedTask;
    }

    private static void CopyToClipboard(string text)
    {
        var package = new Windows.ApplicationModel.DataTransfer.DataPackage();
        package.SetText(text);
        Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
    }

    private static bool HasAncestorButton(DependencyObject source) => HasAncestor<ButtonBase>(source);

    private static bool HasAncestorHandle(DependencyObject source) => HasAncestor<DragStructureRibbon>(source);

    private static bool HasAncestor<T>(DependencyObject source) where T : DependencyObject
    {
        for (DependencyObject? at = source; at is not null; at = Microsoft.UI.Xaml.Media.VisualTreeHelper.GetParent(at))
        {
            if (at is T)
                return true;
        }
        return false;
    }
}
