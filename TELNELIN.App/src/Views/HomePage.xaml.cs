using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Export;
using TELNELIN.Core.Ledger;
using TELNELIN.Core.Import;
using TELNELIN.Core.News;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Updates;
using TELNELIN.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Shapes;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Path = System.IO.Path;

namespace TELNELIN.App.Views;

/// <summary>
/// The home page: avatar cards, a project hero, and the doors to the other rooms. The hero shows the first avatar in the list; the
/// cards show the rest, and the create dialog runs the setup that makes a new one.
/// </summary>
public sealed partial class HomePage : Page, ITitleBarHost
{
    private readonly ILocalizedStrings _strings;
    private readonly ILicenseContext _license;
    private readonly AppPaths _paths;
    private readonly IUnityHubTerms _hubTerms;
    private readonly IAppSettingsService _settings;
    private readonly IEnvironmentService _environment;
    private readonly KnownGoodVersions _versions;
    private readonly IFolderLockInspector _lockInspector;
    private readonly ILockHolderCloser _holderCloser;
    private readonly IAvatarProjectExporter _exporter;
    private readonly IUnityPackageWriter _packageWriter;
    private readonly IAvatarProjectImporter _importer;
    private readonly IUnityBridgeClient _bridge;
    private readonly IEditorBusyTracker _busy;
    private readonly ISessionJournal _journal;
    private readonly string _primaryButtonText;
    private readonly string _closeButtonText;
    private Action? _cancelProvisioning;
    private SetupStage _currentStage;

    // The setup brief's Start step runs with the arguments stashed here; a failure stashes its own for the fix button's retry.
    private (string Name, string Path)? _pendingCreate;
    private (string Name, string Path)? _failedCreate;

    /// <summary>
    /// The named fix the shown failure answers to. The code lives here and nowhere else, so a failure can only ever offer a button that is
    /// really wired.
    /// </summary>
    private SetupFailureCopy.Fix _pendingFix = SetupFailureCopy.Fix.None;

    /// <summary>
    /// A provisioning run that succeeded may still owe the hub's one-time terms notice, so the dialog stays open on the hub panel;
    /// this says to move from the hub to the done panel once the captain clears it.
    /// </summary>
    private bool _showDoneAfterHub;

    /// <summary>
    /// Where the provisioning run moved a leftover project folder aside, taken from its progress feed or from its failure. The done
    /// panel names it, so the captain knows the folder still exists.
    /// </summary>
    private string? _leftoverMovedTo;

    // A delete is running; a reload would put its row straight back.
    private bool _deleteFlowOpen;
    private readonly INewsFeed _news;
    private readonly IUpdateService _updates;

    // One transfer at a time: export, import, copy and delete never run together.
    private bool _exportFlowOpen;
    private bool _importFlowOpen;
    private bool _copyFlowOpen;

    /// <summary>
    /// The time-bounded flow the captain can see is running, or none. The reason the screen shows for a disabled control comes from here,
    /// nowhere else.
    /// </summary>
    private HomeWhyNot.Flow? _holding;

    /// <summary>
    /// The "+ new avatar" card, kept so the tour can point at it. Replaced whenever the card set is rebuilt.
    /// </summary>
    private Button? _newAvatarCard;

    // The first-run tour's invitation to press Create. On from the tour's step that shows it until it is hidden, so every rebuild of the card set re-targets it.
    private bool _tourTipActive;

    // The LayoutUpdated hook that stays on while the invitation is up — a layout change can move the target without rebuilding the cards.
    private bool _tourLayoutHooked;

    // Whether the create dialog is open: it covers the home page, so the tour points inside it instead.
    private bool _createDialogOpen;

    // Whether the student has typed into the name box yet.
    private bool _tourNameEdited;

    /// <summary>
    /// The stage the create dialog's tip was last aimed at — "name", "create" or one of the setup panels, which is what tells a live tip apart
    /// from one still showing a different stage.
    /// </summary>
    private string? _tourDialogStage;

    /// <summary>
    /// A tip taken down on purpose because its target moved; its Closed event brings it back at the new place.
    /// </summary>
    private TeachingTip? _tourHeldTip;

    // When the tip now on screen was opened or last retargeted, in ticks, so a retarget waits out the settle time.
    private long _tourOpenedAtTicks;

    // The timer that re-checks a deferred open, and the element whose viewport changes are watched while a tip points at it.
    private DispatcherQueueTimer? _tourRetryTimer;
    private FrameworkElement? _tourViewportTarget;

    // Where the target was the moment the tip opened. A LayoutUpdated that lands with the target somewhere else has left the tip pointing into
    // empty space.
    private Point _tourOpenOrigin;

    /// <summary>
    /// Set when the create dialog's import link was clicked: the file picker opens only once the dialog has closed.
    /// </summary>
    private bool _importAfterCreateClose;

    /// <summary>
    /// The create → open avatar sequence waits until the create dialog has actually finished closing, so opening the new avatar
    /// does not fight the dialog's own teardown.
    /// </summary>
    private Guid? _openAfterCreateClose;

    public HomePage()
    {
        ViewModel = App.Services.GetRequiredService<ProjectsViewModel>();

        _strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _license = App.Services.GetRequiredService<ILicenseContext>();
        _paths = App.Services.GetRequiredService<AppPaths>();
        _hubTerms = App.Services.GetRequiredService<IUnityHubTerms>();
        _settings = App.Services.GetRequiredService<IAppSettingsService>();
        _environment = App.Services.GetRequiredService<IEnvironmentService>();
        _versions = App.Services.GetRequiredService<KnownGoodVersions>();
        _lockInspector = App.Services.GetRequiredService<IFolderLockInspector>();
        _holderCloser = App.Services.GetRequiredService<ILockHolderCloser>();
        _exporter = App.Services.GetRequiredService<IAvatarProjectExporter>();
        _packageWriter = App.Services.GetRequiredService<IUnityPackageWriter>();
        _importer = App.Services.GetRequiredService<IAvatarProjectImporter>();
        _bridge = App.Services.GetRequiredService<IUnityBridgeClient>();
        _busy = App.Services.GetRequiredService<IEditorBusyTracker>();
        _journal = App.Services.GetRequiredService<ISessionJournal>();
        _news = App.Services.GetRequiredService<INewsFeed>();
        _updates = App.Services.GetRequiredService<IUpdateService>();
        InitializeComponent();
        _primaryButtonText = CreateDialog.PrimaryButtonText;
        _closeButtonText = CreateDialog.CloseButtonText;

        // The setup steps inside the create dialog report their hub panel back to the page.
        SetupSteps.HubPanelShown = OnHubPanelShown;
        SetupSteps.HubContinued = OnHubContinued;

        // A tip left open after the page is gone would keep aiming at a dead target.
        Unloaded += (_, _) => HideTourTips();
        TitleText.Text = _strings["AppTitle"];

        // The UIA names the .xaml does not declare, for the buttons that wrap an icon with their own text.
        AutomationProperties.SetName(ContinueButton, _strings["Home_ContinueAutomationName"]);
        AutomationProperties.SetName(StoreDoor, _strings["Home_StoreDoorText/Text"]);
        AutomationProperties.SetName(LibraryDoor, _strings["Home_LibraryDoorText/Text"]);
        AutomationProperties.SetName(FeedbackDoor, _strings["Home_FeedbackDoorText/Text"]);
        AutomationProperties.SetName(SettingsDoor, _strings["Home_SettingsDoorText/Text"]);
        AutomationProperties.SetName(NewsButton, _strings["Home_NewsButtonText/Text"]);
        RefreshNewsDot();
        AutomationProperties.SetName(HeroMenuButton, _strings["Home_HeroMenuAutomationName"]);

        ThemeSettings.AttachSkin(Resources);
        CreateDialog.RequestedTheme = ThemeSettings.EffectiveElementTheme;
        TourCreateTip.RequestedTheme = ThemeSettings.EffectiveElementTheme;
        TourDialogTip.RequestedTheme = ThemeSettings.EffectiveElementTheme;

        // Changing the theme rebuilds the cards, because their brushes are read from the skin when
        // each card is built.
        ThemeSettings.Changed += (_, _) =>
        {
            CreateDialog.RequestedTheme = ThemeSettings.EffectiveElementTheme;
            TourCreateTip.RequestedTheme = ThemeSettings.EffectiveElementTheme;
            TourDialogTip.RequestedTheme = ThemeSettings.EffectiveElementTheme;
            RebuildCards();
        };

        // The license resolves off the UI thread; once it lands, the hero and the cards recount against the real ceiling.
        _license.Changed += (_, _) => DispatcherQueue.TryEnqueue(() =>
        {
            RefreshProjects();
            RebuildCards();
        });

        ViewModel.Projects.CollectionChanged += OnProjectsChanged;
        RebuildCards();
    }

    /// <summary>Raised when the captain opens an avatar; <see cref="SelectedProjectId"/> names it.</summary>
    public event EventHandler? AvatarOpened;
    public event EventHandler? StoreRequested;
    public event EventHandler? LibraryRequested;
    public event EventHandler? SettingsRequested;
    public event EventHandler? FeedbackRequested;
    public event EventHandler? NewsRequested;

    /// <summary>
    /// Fires when the captain taps the card or offer that says the avatar limit is reached — the shell steps into the upgrade, so it does
    /// not have to know the cards exist.
    /// </summary>
    public event EventHandler? UpgradeRequested;

    public ProjectsViewModel ViewModel { get; }
    public Guid? SelectedProjectId { get; private set; }

    /// <summary>
    /// The open avatar's identity, name, and whether its renderer is still view-only (mid-preparation). Wired by the shell, returning
    /// null when nothing is open.
    /// </summary>
    internal Func<(Guid ProjectId, string Name, bool ViewOnly)?>? ActiveProjectStatus { get; set; }

    /// <summary>
    /// Closes the open project through the shell's own sequence, including the renderer. That is what releases the project folder's lock;
    /// deleting while the renderer still holds it fails at the cleanup.
    /// </summary>
    internal Func<Task>? CloseActiveProjectAsync { get; set; }

    /// <summary>
    /// Shows the loading dialog for an avatar whose renderer is mid-preparation, so the studio tells the captain what it is waiting for
    /// instead of sitting silent.
    /// </summary>
    internal Func<string?, Task>? ShowProjectLoadingDialogAsync { get; set; }

    /// <summary>The window's title bar belongs to the page, under the title text.</summary>
    public UIElement? TitleBarDragRegion => TitleBarArea;

    private void OnProjectsChanged(object? sender, NotifyCollectionChangedEventArgs e) => RebuildCards();

    /// <summary>
    /// Reloads the studio's avatar list. The shell calls this when the page is shown again, because an import may have landed while a
    /// different page was up.
    /// </summary>
    internal void RefreshProjects()
    {
        // A delete's disk work is still running, so that row is already leaving and a reload would put it straight back.
        if (_deleteFlowOpen)
        {
            return;
        }

        ViewModel.Load();
    }

    /// <summary>
    /// True when <paramref name="index"/> (0-based) falls past the license's avatar cap, so its card should show as
    /// locked-but-readable. An install with no cap always returns false.
    /// </summary>
    private bool IsViewOnly(int index) => _license.MaxActiveAvatars is { } max && index >= max;

    private void RebuildCards()
    {
        // Nothing is rebuilt once the app's UI lifetime has ended, so a late event cannot touch
        // controls that are being torn down.
        if (UiLifetime.App.Ended("homeCards"))
        {
            return;
        }

        // The whole card set is rebuilt from the list, so any card built earlier, along with the
        // handlers on it, is dropped here. That is why the "+ new avatar" card is stored again in
        // BuildNewCard.
        CardsHost.Children.Clear();
        var rows = ViewModel.Projects;
        // The hero takes the first row, so the cards skip it. The index still counts from the
        // whole list, so a card's place against the cap matches the avatar's real position: with a
        // cap of 3, rows 1 and 2 are cards that stay active, and row 3 and later are view-only.
        foreach (var (row, index) in rows.Select((r, i) => (r, i)).Skip(1))
        {
            CardsHost.Children.Add(BuildCard(row, IsViewOnly(index)));
        }

        // The new-avatar card always comes last, after every avatar card, and it sets the tour
        // target again each time it is built.
        CardsHost.Children.Add(BuildNewCard());
        // Reasons and the hero are refreshed after the cards exist, because RefreshCardReasons
        // only reaches the controls that are already in CardsHost.
        RefreshCardReasons();
        RefreshHero();

        if (_license.MaxActiveAvatars is { } max)
        {
            // The caption never claims more than the cap, even when the list holds more rows than
            // the plan allows. Five avatars on a cap of 3 read as 3 of 3, and the extra two show
            // as view-only cards.
            var used = Math.Min(rows.Count, max);
            CapCaption.Text = _strings.Format("Home_CapCaptionFormat", used, max);
        }
        else
        {
            CapCaption.Text = _strings["Home_CapCaptionPro"];
        }
    }

    private void RefreshHero()
    {
        // An empty list leaves the hero with no avatar. Its name is then empty, its meta line
        // shows the new-avatar hint, and Continue and the hero menu show their disabled reasons.
        var first = ViewModel.Projects.FirstOrDefault();
        HeroName.Text = first?.Name ?? string.Empty;
        HeroMeta.Text = first is null ? _strings["Home_NewAvatarHint"] : MetaLine(first);

        DisabledReason.SetText(ContinueButton, Say(HomeWhyNot.Continue(first is not null, _holding)));
        DisabledReason.SetText(HeroMenuButton, Say(HomeWhyNot.HeroMenu(first is not null, _holding)));

        // Copy and both exports need a project folder on disk; a projectless hero has none yet.
        var transfer = Say(HomeWhyNot.Transfer(first is not null, first?.FolderMissing ?? false));
        DisabledReason.SetText(HeroCopyMenuItem, transfer);
        DisabledReason.SetText(HeroExportMenuItem, transfer);
        DisabledReason.SetText(HeroExportPackageMenuItem, transfer);

        // A missing folder outranks missing assets, and only one warning is ever shown at a time.
        // Assets are reported only when the folder is present and the text is not empty.
        var warn = first switch
        {
            { FolderMissing: true } => _strings["Home_FolderMissingNote"],
            { FolderMissing: false, MissingAssetsText.Length: > 0 } => first.MissingAssetsText,
            _ => string.Empty,
        };
        HeroWarnRow.Visibility = warn.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
        HeroWarnText.Text = warn;
        HeroWarnText.Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioWarnBrush");
        HeroWarnIcon.Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioWarnBrush");

        HeroPlaceholderFill.Fill = first is null
            ? ThemeSettings.Skin<Brush>(Resources, "StudioChipBrush")
            : HomeFormat.ThumbBrush(first.Id);
        // The glyph is made visible again on every refresh, because an earlier capture may have
        // collapsed it for a different first avatar.
        HeroPlaceholderGlyph.Visibility = Visibility.Visible;
        HeroPlaceholderGlyph.Foreground = first is null
            ? ThemeSettings.Skin<Brush>(Resources, "StudioPlaceholderGlyphBrush")
            : ThemeSettings.Skin<Brush>(Resources, "StudioOnMediaBrush");

        // The avatar's captured face replaces the art only once a capture is actually on disk — the art stays put until then.
        if (first is not null)
        {
            // This is fire-and-forget. The art set above stays in place until a capture actually
            // loads, and it stays for good if none does.
            ApplyCaptureAsync(HeroPlaceholderFill, HeroPlaceholderGlyph,
                AvatarThumbnailService.HeroPathFor(_paths, first.Id));
        }
    }

    /// <summary>
    /// This is async void, so every failure has to be caught in here. A throw would otherwise
    /// escape onto the dispatcher, because no caller awaits it.
    /// </summary>
    private static async void ApplyCaptureAsync(Shape fill, UIElement glyph, string path)
    {
        try
        {
            var bitmap = await HomeFormat.LoadCaptureAsync(path);
            // A missing capture comes back as null rather than as an exception. Nothing is applied
            // once the app's UI lifetime has ended.
            if (bitmap is null || UiLifetime.App.Ended("homeCapture"))
            {
                return;
            }

            // The capture fills the same shape the placeholder art used, then hides the glyph that
            // sat over the art.
            fill.Fill = new ImageBrush { ImageSource = bitmap, Stretch = Stretch.UniformToFill };
            glyph.Visibility = Visibility.Collapsed;
        }
        catch (Exception)
        {
            // No capture yet, a locked or missing file, or an unsupported stream — keep the art.
        }
    }

    /// <summary>
    /// The date is converted to local time and formatted with the current culture's short-date
    /// pattern. It shows for display only and is never parsed back.
    /// </summary>
    private string MetaLine(ProjectRowViewModel row) =>
        _strings.Format("Home_LastUsedFormat", row.Project.LastUsedAt.ToLocalTime().ToString("d", CultureInfo.CurrentCulture));

    private Button BuildCard(ProjectRowViewModel row, bool viewOnly)
    {
        var art = new Grid { Height = 128 };

        // A view-only card dims its art, at 0.45 for the wash and 0.5 for the glyph, so locked
        // cards read as locked-but-readable at a glance.
        var wash = new Rectangle { RadiusX = 10, RadiusY = 10, Fill = HomeFormat.ThumbBrush(row.Id), Opacity = viewOnly ? 0.45 : 1.0 };
        var glyph = new FontIcon { Glyph = "\uE77B", FontSize = 46, Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioOnMediaBrush"), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Opacity = viewOnly ? 0.5 : 1.0 };
        art.Children.Add(wash);
        art.Children.Add(glyph);
        // Cards use the face capture path, while the hero uses the hero path, so the two can show
        // different images of the same avatar.
        ApplyCaptureAsync(wash, glyph, AvatarThumbnailService.FacePathFor(_paths, row.Id));

        if (viewOnly)
        {
            var lockBadge = new Border
            {
                Height = 20,
                CornerRadius = new CornerRadius(10),
                Background = ThemeSettings.Skin<Brush>(Resources, "StudioChipBrush"),
                Padding = new Thickness(8, 0, 8, 0),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(8),
            };
            var lockPanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 4 };
            lockPanel.Children.Add(new FontIcon { Glyph = "\uE72E", FontSize = 10, VerticalAlignment = VerticalAlignment.Center });
            lockPanel.Children.Add(new TextBlock { Text = _strings["Home_ViewOnlyBadge"], FontSize = 11, VerticalAlignment = VerticalAlignment.Center });
            lockBadge.Child = lockPanel;
            art.Children.Add(lockBadge);
        }

        var more = new Button
        {
            Style = (Style)Resources["HomeCardButton"],
            Content = new FontIcon { Glyph = "\uE712", FontSize = 12 },
            Background = ThemeSettings.Skin<Brush>(Resources, "StudioMediaScrimBrush"),
            BorderThickness = new Thickness(0),
            Padding = new Thickness(6),
            CornerRadius = new CornerRadius(6),
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(8),
        };
        AutomationProperties.SetName(more, _strings.Format("Home_AvatarMenuNameFormat", row.Name));
        var copyItem = new MenuFlyoutItem
        {
            Text = _strings["Home_CopyAvatarMenuItem/Text"],
            Icon = new FontIcon { Glyph = "\uE8C8" },
        };
        copyItem.Click += async (_, _) => await CopyAvatarFlowAsync(row);

        var exportItem = new MenuFlyoutItem
        {
            Text = _strings["Home_ExportAvatarMenuItem/Text"],
            Icon = new FontIcon { Glyph = "\uEDE1" },
        };
        exportItem.Click += async (_, _) => await ExportAvatarFlowAsync(row, AvatarExportKind.Bundle);

        var exportPackageItem = new MenuFlyoutItem
        {
            Text = _strings["Home_ExportUnityPackageMenuItem/Text"],
            Icon = new FontIcon { Glyph = "\uE7B8" },
        };
        exportPackageItem.Click += async (_, _) => await ExportAvatarFlowAsync(row, AvatarExportKind.UnityPackage);

        var deleteItem = new MenuFlyoutItem
        {
            Text = _strings["Home_HeroDeleteMenuItem/Text"],
            Icon = new FontIcon { Glyph = "\uE74D" },
        };
        deleteItem.Click += async (_, _) => await ConfirmDeleteAsync(row);

        // The same reason the hero menu gives, so the two surfaces never disagree about one transfer.
        var transfer = Say(HomeWhyNot.Transfer(true, row.FolderMissing));
        DisabledReason.SetText(copyItem, transfer);
        DisabledReason.SetText(exportItem, transfer);
        DisabledReason.SetText(exportPackageItem, transfer);

        var flyout = new MenuFlyout();
        flyout.Items.Add(copyItem);
        flyout.Items.Add(exportItem);
        flyout.Items.Add(exportPackageItem);
        flyout.Items.Add(new MenuFlyoutSeparator());
        flyout.Items.Add(deleteItem);
        more.Flyout = flyout;
        art.Children.Add(more);

        var caption = new StackPanel { Spacing = 2, Margin = new Thickness(2, 8, 2, 0) };
        caption.Children.Add(new TextBlock
        {
            Text = row.Name,
            FontFamily = (FontFamily)Resources["StudioDisplayFont"],
            Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioTextBrush"),
            FontWeight = FontWeights.SemiBold,
            FontSize = 16,
        });
        caption.Children.Add(new TextBlock
        {
            Text = MetaLine(row),
            Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioMistBrush"),
            FontSize = 12,
        });
        // Only one note appears under the caption, in this order: missing folder, then missing
        // assets, then view-only.
        if (row.FolderMissing)
        {
            caption.Children.Add(BuildWarnRow(_strings["Home_FolderMissingNote"]));
        }
        else if (row.MissingAssetsVisibility == Visibility.Visible)
        {
            caption.Children.Add(BuildWarnRow(row.MissingAssetsText));
        }
        else if (viewOnly)
        {
            caption.Children.Add(new TextBlock
            {
                Text = _strings["Home_ViewOnlyNote"],
                Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioMistBrush"),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 4, 0, 0),
            });
        }

        var cardContent = new Grid();
        cardContent.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        cardContent.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        Grid.SetRow(caption, 1);
        cardContent.Children.Add(art);
        cardContent.Children.Add(caption);

        var card = new Button
        {
            Style = (Style)Resources["HomeCardButton"],
            Content = cardContent,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 0, 12, 12),
        };
        AutomationProperties.SetName(card, _strings.Format("Home_OpenAvatarNameFormat", row.Name));
        AutomationProperties.SetAutomationId(card, "AvatarCard");
        // The click wiring has three branches, checked in this order: a missing folder, then a
        // view-only card, then a normal open. A row whose folder is missing never opens, even when
        // it is within the cap.
        if (row.FolderMissing)
        {
            // Unity's editor would open a fresh empty project at the stale path, so the click only names what went missing and how to clear it.
            card.Click += (_, _) => ShowFolderMissingFlyout(card, row);
        }
        else if (viewOnly)
        {
            var tip = new Flyout
            {
                Content = new StackPanel
                {
                    Spacing = 10,
                    MaxWidth = 280,
                    Children =
                    {
                        new TextBlock { Text = _strings["Home_ViewOnlyTip"], TextWrapping = TextWrapping.Wrap },
                        new Button
                        {
                            Content = _strings["Home_ViewOnlyUpgradeButton"],
                            HorizontalAlignment = HorizontalAlignment.Right,
                        },
                    },
                },
            };
            ((StackPanel)tip.Content).Children.OfType<Button>().Single()
                .Click += (_, _) => { tip.Hide(); UpgradeRequested?.Invoke(this, EventArgs.Empty); };
            // A view-only card opens nothing. It only explains the lock and offers the upgrade.
            card.Click += (_, _) => tip.ShowAt(card);
        }
        else
        {
            // The row's id is captured, not its index, so a rebuild that reorders the list cannot
            // open the wrong avatar.
            card.Click += (_, _) => OpenAvatar(row.Id);
        }

        return card;
    }

    private StackPanel BuildWarnRow(string text) => new()
    {
        Orientation = Orientation.Horizontal,
        Spacing = 5,
        Margin = new Thickness(0, 4, 0, 0),
        Children =
        {
            new FontIcon { Glyph = "\uE7BA", FontSize = 12, Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioWarnBrush"), VerticalAlignment = VerticalAlignment.Center },
            new TextBlock { Text = text, Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioWarnBrush"), FontSize = 12, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center },
        },
    };

    /// <summary>
    /// What the page says when a captain taps an avatar whose folder is gone. It opens no project — Unity would otherwise open a fresh
    /// empty one at exactly this path — and offers to remove the avatar instead.
    /// </summary>
    private void ShowFolderMissingFlyout(FrameworkElement anchor, ProjectRowViewModel row)
    {
        var panel = new StackPanel
        {
            Spacing = 10,
            MaxWidth = 300,
            Children =
            {
                new TextBlock
                {
                    Text = _strings.Format("Home_FolderMissingTipFormat",
                        string.IsNullOrEmpty(row.Project.UnityProjectPath)
                            ? _strings["Home_FolderMissingUnknownLocation"]
                            : row.Project.UnityProjectPath),
                    TextWrapping = TextWrapping.Wrap,
                },
            },
        };

        // The flyout is named first so the Remove handler can dismiss it.
        var flyout = new Flyout { Content = panel };
        var remove = new Button { Content = _strings["Home_FolderMissingRemove"], HorizontalAlignment = HorizontalAlignment.Right };
        // The flyout is hidden before the confirm dialog is awaited, so the two never show at
        // once.
        remove.Click += async (_, _) =>
        {
            flyout.Hide();
            await ConfirmDeleteAsync(row);
        };
        panel.Children.Add(remove);
        flyout.ShowAt(anchor);
    }

    private Button BuildNewCard()
    {
        // CanCreateProject decides whether the card offers a new avatar or an upgrade. The cap's
        // number appears in the headline only when the license actually has a cap.
        var atCap = !ViewModel.CanCreateProject;
        var gold = ThemeSettings.Skin<Brush>(Resources, "StudioGoldBrush");
        // With a cap of 3, a full plan titles the card with that number through
        // Home_PlanFullTitleFormat. An uncapped plan can only reach here through CanCreateProject,
        // and it then keeps the ordinary title.
        var headline = atCap && _license.MaxActiveAvatars is { } max
            ? _strings.Format("Home_PlanFullTitleFormat", max)
            : _strings["Home_NewAvatarTitle"];
        var art = new Grid();
        art.Children.Add(new Rectangle
        {
            RadiusX = 12,
            RadiusY = 12,
            Stroke = atCap ? gold : ThemeSettings.Skin<Brush>(Resources, "StudioGoldDimBrush"),
            StrokeThickness = 1.5,
            StrokeDashArray = new DoubleCollection { 4, 3 },
        });
        var plus = new StackPanel { Spacing = 8, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        plus.Children.Add(new FontIcon { Glyph = atCap ? "\uE735" : "\uE710", FontSize = 28, Foreground = gold, HorizontalAlignment = HorizontalAlignment.Center });
        plus.Children.Add(new TextBlock { Text = headline, FontFamily = (FontFamily)Resources["StudioDisplayFont"], Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioTextBrush"), FontWeight = FontWeights.SemiBold, FontSize = 16, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, MaxWidth = 190, HorizontalAlignment = HorizontalAlignment.Center });
        plus.Children.Add(new TextBlock { Text = _strings[atCap ? "Home_PlanFullUpgradeHint" : "Home_NewAvatarHint"], Foreground = ThemeSettings.Skin<Brush>(Resources, "StudioMistBrush"), FontSize = 12, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, MaxWidth = 170 });
        art.Children.Add(plus);

        var newCard = new Button
        {
            Style = (Style)Resources["HomeGhostButton"],
            Content = art,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Stretch,
            Margin = new Thickness(0, 0, 12, 12),
        };
        // The automation name is the visible headline, so screen readers announce whichever of the
        // two titles is showing.
        AutomationProperties.SetName(newCard, headline);
        AutomationProperties.SetAutomationId(newCard, "NewAvatarCard");

        if (atCap)
        {
            // Shown, not hidden, at the cap: the card explains where the new-avatar limit comes from instead of going silent.
            newCard.Click += (_, _) => UpgradeRequested?.Invoke(this, EventArgs.Empty);
        }
        else
        {
            newCard.Click += OnNewAvatarClicked;
        }

        // The tour points at the card through this field. Retargeting right after the card is
        // replaced keeps an open tip from aiming at the old, discarded card.
        _newAvatarCard = newCard;
        RetargetTourTip();
        return newCard;
    }

    /// <summary>
    /// The tour tip that belongs on screen right now: the dialog's own tip while the create dialog is open, the home tip otherwise.
    /// </summary>
    private TeachingTip? CurrentTourTip => _createDialogOpen ? TourDialogTip : TourCreateTip;

    /// <summary>Raised when the captain follows the skip link on an open tour tip.</summary>
    public event EventHandler? TourSkipRequested;

    /// <summary>Starts pointing at the Create avatar control — the first-run tour's create step. Survives rebuilds of the card set.</summary>
    public void ShowTourCreateTip()
    {
        // The flag is set before the retarget, because RetargetTourTip does nothing while the flag
        // is off.
        _tourTipActive = true;
        RetargetTourTip();
        // The layout hook stays on until HideTourTips, so a move without a card rebuild still
        // re-aims the tip.
        HookTourLayout(true);
    }

    /// <summary>Takes the invitation down — the tour moved past or off that step — and closes both tips.</summary>
    public void HideTourTips()
    {
        // Clearing the flag first turns any pending timer tick or Closed event into a no-op,
        // because RetargetTourTip checks the flag before anything else.
        _tourTipActive = false;
        // Clearing the held tip means the Closed event raised by the closes below is ignored, so
        // that event cannot reopen a tip.
        _tourHeldTip = null;
        _tourRetryTimer?.Stop();
        HookTourLayout(false);
        HookTourViewport(null);
        TourCreateTip.IsOpen = false;
        TourDialogTip.IsOpen = false;
    }

    private void OnTourTipSkip(TeachingTip sender, object args)
    {
        HideTourTips();
        TourSkipRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// The handler is attached at most once. A repeat call with the same value returns early, so
    /// LayoutUpdated never gets a second subscription.
    /// </summary>
    private void HookTourLayout(bool on)
    {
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

    // Watches the target's effective viewport, so a scroll that moves it re-checks the tip.
    private void HookTourViewport(FrameworkElement? target)
    {
        // The subscription moves from the old target to the new one. Passing the same element
        // again does nothing, and passing null only unsubscribes.
        if (ReferenceEquals(_tourViewportTarget, target))
        {
            return;
        }

        if (_tourViewportTarget is { } old)
        {
            old.EffectiveViewportChanged -= OnTourViewportChanged;
        }

        _tourViewportTarget = target;
        if (target is not null)
        {
            target.EffectiveViewportChanged += OnTourViewportChanged;
        }
    }

    // A scroll or size change does not always raise LayoutUpdated, so it gets its own re-check once it settles.
    private void OnTourViewportChanged(FrameworkElement sender, EffectiveViewportChangedEventArgs args) =>
        ScheduleTourRetry(TourScrollSettle);

    /// <summary>
    /// This is the target's top-left corner in window coordinates, from a transform against the
    /// root.
    /// </summary>
    private static Point TourTargetOrigin(FrameworkElement target) =>
        target.TransformToVisual(null).TransformPoint(new Point(0f, 0f));

    // Moved since the tip opened, by more than half a pixel on either axis.
    private bool TourTargetMoved(FrameworkElement target)
    {
        var origin = TourTargetOrigin(target);
        // The half-pixel margin absorbs sub-pixel layout rounding. Without it, every LayoutUpdated
        // could count as a move and close the tip again and again.
        return Math.Abs(origin.X - _tourOpenOrigin.X) > 0.5 || Math.Abs(origin.Y - _tourOpenOrigin.Y) > 0.5;
    }

    private void RetargetTourTip()
    {
        if (!_tourTipActive)
        {
            return;
        }

        // A tip taken down because its target moved comes back through its Closed event; while it is still closing, only restart the settle wait.
        if (_tourHeldTip is { } deferred)
        {
            // A held tip that is already closed is waiting on its Closed event, which will call
            // back here. One that is still open never started its close, so it is released and
            // given a fresh settle time.
            if (!deferred.IsOpen)
            {
                return;
            }

            _tourHeldTip = null;
            _tourOpenedAtTicks = Environment.TickCount64;
            ScheduleTourRetry(TourTipSettle);
            return;
        }

        // The dialog branch and the page branch follow the same steps: resolve the target, hook
        // its viewport, close and requeue the tip if it moved or changed, aim it, and open it once
        // the target is on screen.
        if (_createDialogOpen)
        {
            var tip = TourDialogTip;
            var (target, stage, caption) = ResolveDialogStage();
            // The dialog's panels may not exist yet, for example while the setup control is
            // changing panels. The next layout pass or retry tries again.
            if (target is null)
            {
                return;
            }

            HookTourViewport(target);

            // The stage is compared as well as the target, because the name box stands in for the
            // primary button. The name stage and the create stage can then share one target while
            // needing different text.
            var retarget = !ReferenceEquals(tip.Target, target) || !string.Equals(_tourDialogStage, stage, StringComparison.Ordinal);
            // A move is checked only for an open tip that keeps its target, because a retarget
            // already closes and reopens the tip.
            var moved = !retarget && tip.IsOpen && TourTargetMoved(target);
            if ((retarget || moved) && tip.IsOpen)
            {
                // A tip that just opened gets its settle time first; after that it is closed and reopened at the new target.
                var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount64 - _tourOpenedAtTicks);
                if (elapsed < TourTipSettle)
                {
                    ScheduleTourRetry(TourTipSettle - elapsed);
                    return;
                }

                // The tip is marked as held before it is closed, so the Closed handler recognises
                // this close and reopens the tip rather than ignoring it.
                _tourHeldTip = tip;
                tip.IsOpen = false;
                return;
            }

            if (retarget)
            {
                _tourDialogStage = stage;
                tip.Target = target;
                // Stage and caption are resource keys, so the title and subtitle follow the
                // current language.
                tip.Title = _strings[stage];
                tip.Subtitle = _strings[caption];
                // The scroll starts here. The open below waits until the target is actually on
                // screen, and the viewport hook brings the check back once the scroll ends.
                target.StartBringIntoView();
            }

            if (!tip.IsOpen)
            {
                // The placement is written only when it differs, so that reassigning it does not
                // disturb a tip that is already positioned.
                var placement = VisualTree.HorizontalPlacementFor(target);
                if (tip.PreferredPlacement != placement)
                {
                    tip.PreferredPlacement = placement;
                }

                // The tip opens only once its target is on screen; the scroll started above brings it there.
                if (VisualTree.IsOnScreen(target))
                {
                    // The open time and the origin are recorded together, because both the settle
                    // wait and the move check measure from this moment.
                    _tourOpenedAtTicks = Environment.TickCount64;
                    _tourOpenOrigin = TourTargetOrigin(target);
                    tip.IsOpen = true;
                }
            }

            return;
        }

        var home = TourCreateTip;
        var control = ResolveHomeTarget();
        if (control is null)
        {
            return;
        }

        HookTourViewport(control);
        var retargetHome = !ReferenceEquals(home.Target, control);
        var movedHome = !retargetHome && home.IsOpen && TourTargetMoved(control);
        // The page tip follows the same close-and-requeue rule as the dialog tip. It has no stage
        // text to compare, so only a change of target or a move counts.
        if ((retargetHome || movedHome) && home.IsOpen)
        {
            var elapsed = TimeSpan.FromMilliseconds(Environment.TickCount64 - _tourOpenedAtTicks);
            if (elapsed < TourTipSettle)
            {
                ScheduleTourRetry(TourTipSettle - elapsed);
                return;
            }

            _tourHeldTip = home;
            home.IsOpen = false;
            return;
        }

        if (retargetHome)
        {
            home.Target = control;
            control.StartBringIntoView();
        }

        // The target counts only once it is on screen.
        if (!home.IsOpen && VisualTree.IsOnScreen(control))
        {
            _tourOpenedAtTicks = Environment.TickCount64;
            _tourOpenOrigin = TourTargetOrigin(control);
            home.IsOpen = true;
        }
    }

    private void OnTourTipClosed(TeachingTip sender, TeachingTipClosedEventArgs args)
    {
        // Closes that nobody held, such as the skip button or a manual close, do not reopen the
        // tip.
        if (!ReferenceEquals(sender, _tourHeldTip))
        {
            return;
        }

        // The reopen runs one dispatcher turn later, once the close has finished.
        _tourHeldTip = null;
        // The reopen is queued instead of run inline, so that IsOpen is not set again from inside
        // the tip's own Closed event.
        DispatcherQueue.TryEnqueue(RetargetTourTip);
    }

    /// <summary>
    /// Re-runs <see cref="RetargetTourTip"/> once <paramref name="delay"/> has passed, on a single reusable timer.
    /// </summary>
    private void ScheduleTourRetry(TimeSpan delay)
    {
        // One timer is created lazily and reused, so a newer schedule replaces the older one
        // instead of piling up ticks.
        if (_tourRetryTimer is null)
        {
            _tourRetryTimer = DispatcherQueue.CreateTimer();
            _tourRetryTimer.IsRepeating = false;
            _tourRetryTimer.Tick += (_, _) => RetargetTourTip();
        }

        // The timer is given a positive interval. A delay of zero or less becomes 1 ms, which
        // still defers the check to a later dispatcher turn.
        _tourRetryTimer.Interval = delay > TimeSpan.Zero ? delay : TimeSpan.FromMilliseconds(1);
        _tourRetryTimer.Start();
    }

    private (FrameworkElement? Target, string Stage, string Caption) ResolveDialogStage()
    {
        // The stages are checked from the latest to the earliest: done, then hub, brief and
        // progress, then the form. The panel that is on screen wins even when an earlier panel's
        // flag is also set.
        if (CreateDonePanel.Visibility == Visibility.Visible)
        {
            return (CreateOpenStudioButton, "Tour_DialogDoneTitle", "Tour_DialogDoneSubtitle");
        }

        if (SetupSteps.IsHubShowing)
        {
            return (SetupSteps.HubContinueTarget, "Tour_DialogHubTitle", "Tour_DialogHubSubtitle");
        }

        if (SetupSteps.IsBriefShowing)
        {
            return (SetupSteps.StartSetupTarget, "Tour_DialogBriefTitle", "Tour_DialogBriefSubtitle");
        }

        if (SetupSteps.IsProgressShowing)
        {
            return (SetupSteps.ProgressTarget, "Tour_DialogProgressTitle", "Tour_DialogProgressSubtitle");
        }

        // The two form stages: the name box until something has been typed into it, then the dialog's own primary button.
        if (!_tourNameEdited)
        {
            return (CreateNameBox, "Tour_DialogNameTitle", "Tour_DialogNameSubtitle");
        }

        // The primary button lives in the dialog's popup template; when it cannot be found yet, the name box stands in.
        return (FindDialogPrimaryButton() ?? CreateNameBox,
            "Tour_DialogCreateTitle", "Tour_DialogCreateSubtitle");
    }

    private FrameworkElement? FindDialogPrimaryButton()
    {
        foreach (var popup in VisualTreeHelper.GetOpenPopupsForXamlRoot(XamlRoot))
        {
            if (VisualTree.FindNamedDescendant(popup.Child, "PrimaryButton") is { } button)
            {
                return button;
            }
        }

        return null;
    }

    /// <summary>
    /// The page target is the new-avatar card while it is enabled, then Continue, and otherwise the
    /// card again, so the tip always has some control to aim at.
    /// </summary>
    private Button? ResolveHomeTarget() => _newAvatarCard is { IsEnabled: true } card ? card : ContinueButton.IsEnabled ? ContinueButton : _newAvatarCard;

    /// <summary>The dialog owns the screen from here on: the name box is what it was opened for, so that is where the tip points first.</summary>
    private void OnCreateDialogOpened(ContentDialog sender, ContentDialogOpenedEventArgs args)
    {
        _createDialogOpen = true;

        // A fresh dialog starts with no leftover to report.
        _leftoverMovedTo = null;

        // A fresh dialog asks for its name again.
        _tourNameEdited = false;

        // The first retarget of a fresh open must aim the tip anew.
        _tourDialogStage = null;

        Journal("CreateDialogOpened");

        // The home tip would be drawn under the dialog, so it comes down and the dialog's tip takes over.
        if (_tourTipActive)
        {
            // Closing the page tip before the retarget lets CurrentTourTip, which is now the
            // dialog tip, take over without both tips being open at once.
            TourCreateTip.IsOpen = false;
            RetargetTourTip();
        }
    }

    private async void OnCreateDialogClosed(ContentDialog sender, ContentDialogClosedEventArgs args)
    {
        _createDialogOpen = false;

        // A later open starts on the name box again.
        _tourDialogStage = null;
        TourDialogTip.IsOpen = false;
        // The panel is read before anything below changes it, so the journal records where the
        // captain closed the dialog.
        Journal("CreateDialogClosed", new Dictionary<string, string> { ["panel"] = VisibleCreatePanel() });
        if (_tourTipActive)
        {
            RetargetTourTip();
        }

        // An import asked for from this dialog runs once the dialog is gone, so the file picker is not opened on top of it.
        if (_importAfterCreateClose)
        {
            // The flag is cleared before the await, so a second Closed event raised during the
            // import cannot start the picker again.
            _importAfterCreateClose = false;
            await PickAndImportAvatarAsync();
        }

        if (_openAfterCreateClose is { } openId)
        {
            // The open runs only after the close has finished. The id comes from the done panel's
            // Open button.
            _openAfterCreateClose = null;
            OpenAvatar(openId);
        }
    }

    /// <summary>Closes the create dialog to import an existing avatar file instead.</summary>
    private void OnCreateImportClicked(object sender, RoutedEventArgs e)
    {
        // The flag is set before Hide, because the import itself runs from the Closed handler.
        _importAfterCreateClose = true;
        CreateDialog.Hide();
    }

    /// <summary>
    /// Request a delete from another page (e.g., Library gallery flyout). Finds the project row by id and runs the normal confirm
    /// flow without duplicating the confirmation/busy-tracking logic.
    /// </summary>
    internal async Task RequestDeleteAsync(Guid projectId)
    {
        // An id that is no longer in the list does nothing, with no dialog and no journal entry.
        var row = ViewModel.Projects.FirstOrDefault(r => r.Id == projectId);
        if (row is not null)
        {
            await ConfirmDeleteAsync(row);
        }
    }

    /// <summary>
    /// Asks before deleting an avatar and its project folder, then deletes it, offering to free a locked folder and retry.
    /// </summary>
    private async Task ConfirmDeleteAsync(ProjectRowViewModel row)
    {
        // One delete at a time, and never while an export, import or copy is touching the folders.
        if (_deleteFlowOpen || _exportFlowOpen || _importFlowOpen || _copyFlowOpen)
        {
            return;
        }

        _deleteFlowOpen = true;
        try
        {
            await RunDeleteFlowAsync(row);
        }
        finally
        {
            // The flag is released even when the flow throws, so that deletes, reloads and other
            // transfers are not blocked for good.
            _deleteFlowOpen = false;
        }
    }

    private async Task RunDeleteFlowAsync(ProjectRowViewModel row)
    {
        var isActive = false;

        // An avatar that is open gets closed before its folder is deleted; one whose renderer is still preparing cannot be deleted yet.
        if (ActiveProjectStatus?.Invoke() is var (activeId, activeName, activeViewOnly))
        {
            if (activeId == row.Id)
            {
                // A renderer that is still preparing holds the folder, and it cannot be closed
                // from here. The flow only shows the loading dialog and stops without deleting.
                if (activeViewOnly)
                {
                    // The renderer is still preparing this avatar, so the loading dialog tells the captain what the page is waiting for.
                    if (ShowProjectLoadingDialogAsync is { } showLoading)
                    {
                        await showLoading(activeName);
                    }

                    return;
                }

                isActive = true;
            }
        }

        var dialog = new ContentDialog
        {
            Tag = "HomeDeleteAvatarConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["DeleteProject_Title"],
            Content = _strings.Format(DeleteMessageKey(row, isActive), row.Name),
            PrimaryButtonText = _strings["DeleteProject_Confirm"],
            CloseButtonText = _strings["DeleteProject_Cancel"],
            DefaultButton = ContentDialogButton.Close,
        };

        // null means another dialog already holds the window.
        var holding = await DialogGate.TryShowAsync(dialog);
        // A null result means the dialog never showed. That is logged apart from a real cancel, so
        // the journal does not count it as the captain declining.
        if (holding is null)
        {
            SetupLog.Write(_paths, "project deletion: the confirm dialog was refused, another dialog holds the window");
            Journal("DeleteConfirmRefused");
            return;
        }

        if (holding != ContentDialogResult.Primary)
        {
            Journal("DeleteCancelled");
            return;
        }

        Journal("DeleteConfirmed", new Dictionary<string, string> { ["active"] = isActive ? "true" : "false" });
        var started = Stopwatch.GetTimestamp();
        try
        {
            // From here until the finally block, cards and hero controls show the deleting reason.
            Hold(HomeWhyNot.Flow.Deleting);

            // The open project is closed first, through the shell, so the renderer releases the
            // folder lock before the delete. Without that, the cleanup fails on the locked files.
            if (isActive && CloseActiveProjectAsync != null)
            {
                await CloseActiveProjectAsync();
            }

            LockRecovery recovery;
            // The delete is retried for as long as the captain asks for a retry. Success returns
            // straight away, so the generic failure below is reached only when the loop breaks.
            while (true)
            {
                try
                {
                    await ViewModel.DeleteProjectCommand.ExecuteAsync(row.Project);
                    Journal("DeleteLanded", new Dictionary<string, string> { ["elapsedMs"] = ElapsedMs(started) });
                    return;
                }
                catch (Exception ex)
                {
                    LogFailure("project deletion", ex);
                    // recovery is assigned on every failure before the loop can break, so it is
                    // always set when the loop ends.
                    recovery = await OfferLockHolderRecoveryAsync(row, ex);
                    Journal("DeleteFailed", new Dictionary<string, string>
                        {
                            ["outcome"] = "error",
                            ["recovery"] = recovery switch
                            {
                                LockRecovery.Retry => "retry",
                                LockRecovery.Cancelled => "cancelled",
                                _ => "unavailable",
                            },
                        });
                    // A cancel ends the flow quietly. Only Unavailable, meaning nothing
                    // recoverable, falls through to the generic failure dialog.
                    if (recovery != LockRecovery.Retry)
                    {
                        break;
                    }
                }
            }

            if (recovery == LockRecovery.Unavailable)
            {
                await ShowGenericDeleteFailureAsync();
            }
        }
        catch (Exception ex)
        {
            LogFailure("project deletion", ex);
            Journal("DeleteFailed", new Dictionary<string, string> { ["outcome"] = "error", ["recovery"] = "none" });
            await ShowGenericDeleteFailureAsync();
        }
        finally
        {
            // The hold is cleared before the rebuild, so the new cards show no deleting reason.
            // The rebuild also drops the deleted row.
            _holding = null;
            RebuildCards();
        }
    }

    /// <summary>A row whose folder is already gone, and an avatar that is open, each get their own wording.</summary>
    private static string DeleteMessageKey(ProjectRowViewModel row, bool isActive) => row.FolderMissing switch
    {
        true => "DeleteProject_MissingFolderMessage",
        false => isActive ? "DeleteProject_ActiveMessage" : "DeleteProject_Message",
    };

    /// <summary>
    /// The fallback for a delete that failed with nothing recoverable — no lock holder found, and retrying cannot change anything.
    /// </summary>
    private async Task ShowGenericDeleteFailureAsync()
    {
        await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "HomeDeleteAvatarFailed",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["DeleteProject_FailedTitle"],
            Content = _strings["DeleteProject_FailedMessage"],
            CloseButtonText = _strings["DeleteProject_FailedClose"],
        });
    }

    /// <summary>
    /// Finds a process holding a file in the avatar folder, offers to close it, and lets the caller retry the delete.
    /// </summary>
    private async Task<LockRecovery> OfferLockHolderRecoveryAsync(ProjectRowViewModel row, Exception failure)
    {
        // Without a recorded folder there is nothing to inspect, so the caller gets Unavailable
        // and shows the generic failure.
        var folder = row.Project.UnityProjectPath;
        if (string.IsNullOrEmpty(folder))
        {
            return LockRecovery.Unavailable;
        }

        IReadOnlyList<LockHolder> holders;
        try
        {
            // Inspecting locks can be slow, so it runs off the UI thread. Any failure there counts
            // as "no recovery" and is not an error to retry.
            holders = await Task.Run(() => _lockInspector.FindLockHolders(folder));
        }
        catch (Exception inspectionFailure)
        {
            LogFailure("lock holder inspection", inspectionFailure);
            return LockRecovery.Unavailable;
        }

        // The Hub comes ahead of a Unity editor process, and either comes ahead of anything else.
        var holder = holders.FirstOrDefault(h => h.Kind == LockHolderKind.UnityHub)
            ?? holders.FirstOrDefault(h => h.Kind == LockHolderKind.UnityEditor)
            ?? holders.FirstOrDefault();
        if (holder is null)
        {
            // No process was found, but a failure that says the folder is in use is still worth a retry.
            return IndicatesFolderInUse(failure) ? await OfferUnattributedRetryAsync() : LockRecovery.Unavailable;
        }

        // Unity's own processes can be closed for the captain; anything else only gets a retry after the captain closes it.
        var managed = holder.Kind != LockHolderKind.Other;
        var message = holder.Kind switch
        {
            LockHolderKind.UnityEditor => _strings["DeleteProject_EditorHoldingMessage"],
            LockHolderKind.UnityHub when holder.Confirmed => _strings["DeleteProject_HubHoldingMessage"],
            LockHolderKind.UnityHub => _strings["DeleteProject_HubSuspectedMessage"],
            _ => _strings.Format("DeleteProject_OtherHoldingMessage",
                string.Join(", ", holders.Where(h => h.Kind == LockHolderKind.Other).Select(h => h.Name).Distinct())),
        };

        var dialog = new ContentDialog
        {
            Tag = "HomeDeleteAvatarLockHolder",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["DeleteProject_FailedTitle"],
            Content = message,
            PrimaryButtonText = _strings[managed ? "DeleteProject_CloseAndRetry" : "DeleteProject_TryAgain"],
            CloseButtonText = _strings["DeleteProject_Cancel"],
            DefaultButton = ContentDialogButton.Primary,
        };
        // Anything but the primary button counts as cancelled, including a dialog refused because
        // another one is showing.
        if (await DialogGate.TryShowAsync(dialog) != ContentDialogResult.Primary)
        {
            return LockRecovery.Cancelled;
        }

        if (managed)
        {
            try
            {
                // Closing a process can block, so it runs off the UI thread. Its failure is only
                // logged, because the retry that follows shows the real state.
                await Task.Run(() => _holderCloser.TryClose(holder));
            }
            catch (Exception closeFailure)
            {
                LogFailure("lock holder close", closeFailure);
                // The retry still runs and reports the real state.
            }
        }

        // The retry is what reports whether the close actually freed the folder.
        return LockRecovery.Retry;
    }

    /// <summary>
    /// Whether a delete failure, or any exception inside it, says the Recycle Bin found the folder in use.
    /// </summary>
    private static bool IndicatesFolderInUse(Exception failure)
    {
        // The whole inner-exception chain is walked, so a RecycleBinInUseException wrapped by the
        // delete command still counts.
        for (var current = failure; current is not null; current = current.InnerException)
        {
            if (current is RecycleBinInUseException)
            {
                return true;
            }
        }

        return false;
    }

    private async Task<LockRecovery> OfferUnattributedRetryAsync()
    {
        var dialog = new ContentDialog
        {
            Tag = "HomeDeleteAvatarInUseRetry",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["DeleteProject_FailedTitle"],
            Content = _strings["DeleteProject_InUseMessage"],
            PrimaryButtonText = _strings["DeleteProject_TryAgain"],
            CloseButtonText = _strings["DeleteProject_Cancel"],
            DefaultButton = ContentDialogButton.Primary,
        };

        // A refused dialog, which returns null, also counts as cancelled.
        return await DialogGate.TryShowAsync(dialog) == ContentDialogResult.Primary
            ? LockRecovery.Retry
            : LockRecovery.Cancelled;
    }

    /// <summary>
    /// Exports an avatar as an avatar bundle or a Unity package to a file the captain picks.
    /// </summary>
    private async Task ExportAvatarFlowAsync(ProjectRowViewModel row, AvatarExportKind kind)
    {
        // One transfer at a time: a second export would pile its file dialog on top of the first's.
        if (_deleteFlowOpen || _exportFlowOpen || _importFlowOpen || _copyFlowOpen)
        {
            return;
        }

        _exportFlowOpen = true;
        try
        {
            await RunExportFlowAsync(row, kind);
        }
        finally
        {
            _exportFlowOpen = false;
        }
    }

    private async Task RunExportFlowAsync(ProjectRowViewModel row, AvatarExportKind kind)
    {
        // An open avatar is saved before it is exported; one whose renderer is still preparing gets the same loading dialog the delete shows.
        var isActive = false;
        // The active check matches the one in the delete flow, but an open avatar here is saved
        // instead of closed.
        if (ActiveProjectStatus?.Invoke() is var (activeId, activeName, activeViewOnly))
        {
            if (activeId == row.Id)
            {
                if (activeViewOnly)
                {
                    if (ShowProjectLoadingDialogAsync is { } showLoading)
                    {
                        await showLoading(activeName);
                    }

                    return;
                }

                isActive = true;
            }
        }

        // These are the kind labels the journal uses. They are fixed strings and are never
        // localized.
        var kindName = kind == AvatarExportKind.Bundle ? "bundle" : "unityPackage";
        Journal("ExportStarted", new Dictionary<string, string> { ["kind"] = kindName, ["active"] = isActive ? "true" : "false" });

        var extension = kind == AvatarExportKind.Bundle
            ? ".lasavatar"
            : ".unitypackage";
        // A null path means the captain closed the save dialog. That is journaled as a cancel at
        // the pick stage.
        var destination = Win32FileDialogs.SaveFile(row.Name, extension);
        if (destination is null)
        {
            Journal("ExportCancelled", new Dictionary<string, string> { ["stage"] = "pick" });
            return;
        }

        // A destination inside the project folder is refused before anything is written, because
        // the export reads that same folder.
        if (!string.IsNullOrEmpty(row.Project.UnityProjectPath) && PathScope.IsUnder(destination, row.Project.UnityProjectPath))
        {
            Journal("ExportFailed", new Dictionary<string, string> { ["outcome"] = "insideProject" });
            await ShowExportNoticeAsync(_strings["Home_ExportFailedTitle"], _strings["Home_ExportInsideProjectMessage"]);
            return;
        }

        var started = Stopwatch.GetTimestamp();
        // Indeterminate until the first real progress report.
        var bar = new ProgressBar { IsIndeterminate = true };
        var progressPanel = new StackPanel { Spacing = 12, MinWidth = 320 };
        progressPanel.Children.Add(bar);
        progressPanel.Children.Add(new TextBlock { Text = _strings["Home_ExportingCaption"], TextWrapping = TextWrapping.Wrap, Opacity = 0.7 });

        // The token source is disposed when the method returns, after the work and the dialog are
        // both finished with it.
        using var cancellation = new CancellationTokenSource();
        var progressDialog = new ContentDialog
        {
            Tag = "HomeExportProgress",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings.Format("Home_ExportingTitleFormat", row.Name),
            Content = progressPanel,
            CloseButtonText = _strings["Home_ExportCancel"],
        };
        // The dialog's Close button cancels the work through the token. The work then ends in the
        // OperationCanceledException branch.
        progressDialog.CloseButtonClick += (_, _) => cancellation.Cancel();

        Hold(HomeWhyNot.Flow.Exporting);
        try
        {
            // The progress dialog is started without awaiting it, so the export runs while the
            // dialog is on screen. The task is awaited only after the dialog is hidden.
            var showing = DialogGate.TryShowAsync(progressDialog);
            string? doneMessage = null;
            var failed = false;
            try
            {
                // The open editor's unsaved scene is saved first, so the export carries what the captain sees.
                if (isActive)
                {
                    // The editor is marked busy only for the length of the save, so other parts of
                    // the app hold back from the editor meanwhile.
                    using (_busy.Begin())
                    {
                        if (!(await _bridge.SaveSceneAsync(cancellation.Token)).Saved)
                            throw new BridgeException(BridgeErrorCode.CommandFailed, "the editor did not save the scene", method: "saveScene");
                    }
                }

                var progress = new Progress<AvatarExportProgress>(p =>
                {
                    // Reports are throttled to every 25th item and the last one. With a total of
                    // 130, the bar moves at 0, 25, 50, 75, 100, 125 and 130.
                    if (p.Done % 25 == 0 || p.Done == p.Total)
                    {
                        bar.IsIndeterminate = false;
                        bar.Maximum = p.Total;
                        bar.Value = p.Done;
                    }
                });
                if (kind == AvatarExportKind.Bundle)
                {
                    await _exporter.ExportAsync(row.Project, destination, AppVersion.Current, progress, cancellation.Token);
                    doneMessage = _strings.Format("Home_ExportDoneMessageFormat", row.Name, destination);
                }
                else
                {
                    var write = await _packageWriter.WriteAsync(row.Project.UnityProjectPath, destination, progress, cancellation.Token);
                    doneMessage = _strings.Format("Home_ExportPackageDoneMessageFormat", row.Name, destination);
                    // Files the package writer skipped are added to the done message as a count,
                    // and the export is still reported as done.
                    if (write.SkippedCount > 0)
                    {
                        doneMessage += Environment.NewLine + Environment.NewLine +
                            _strings.Format("Home_ExportPackageSkippedFormat", write.SkippedCount);
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // A cancel leaves doneMessage null and failed false, so no notice is shown after
                // the dialog closes.
                Journal("ExportCancelled", new Dictionary<string, string> { ["stage"] = "write" });
            }
            catch (Exception ex)
            {
                LogFailure("avatar export", ex);
                Journal("ExportFailed", new Dictionary<string, string> { ["outcome"] = "error" });
                failed = true;
            }

            // Hide comes before awaiting the shown task. Awaiting first would wait on a dialog
            // that only the captain could close.
            progressDialog.Hide();

            // The progress dialog must be fully gone before the next dialog is shown.
            await showing;

            if (failed)
            {
                await ShowExportNoticeAsync(_strings["Home_ExportFailedTitle"], _strings["Home_ExportFailedMessage"]);
            }
            else if (doneMessage != null)
            {
                Journal("ExportLanded", new Dictionary<string, string>
                {
                    ["kind"] = kindName,
                    ["bytes"] = FileLength(destination),
                    ["elapsedMs"] = ElapsedMs(started),
                });
                await ShowExportNoticeAsync(_strings["Home_ExportDoneTitle"], doneMessage);
            }
        }
        finally
        {
            // The hold is released and the cards rebuilt whether the export finished, was
            // cancelled or failed.
            _holding = null;
            RebuildCards();
        }
    }

    // Runs after the create dialog has closed, so the file picker is not opened on top of it.
    private async Task PickAndImportAvatarAsync()
    {
        var file = Win32FileDialogs.PickFile(".lasavatar");
        if (file is not null)
        {
            await ImportAvatarFlowAsync(file, ImportSource.CreateDialog);
        }
    }

    internal async Task ImportAvatarFlowAsync(string bundlePath, ImportSource source)
    {
        // The source is journaled before the busy check, so an import refused as busy still
        // records where it came from.
        Journal("ImportBundlePicked", new Dictionary<string, string>
        {
            ["source"] = source switch
            {
                ImportSource.CreateDialog => "createDialog",
                ImportSource.Drop => "drop",
                _ => "launch",
            },
        });

        // One transfer at a time: the import writes a new project folder and claims a project record at the end.
        if (_deleteFlowOpen || _exportFlowOpen || _importFlowOpen || _copyFlowOpen)
        {
            Journal("ImportFailed", new Dictionary<string, string> { ["outcome"] = "flowBusy" });
            return;
        }

        _importFlowOpen = true;
        try
        {
            // An import makes a new avatar, so it is refused at the cap with an offer to upgrade.
            if (!ViewModel.CanCreateProject)
            {
                Journal("ImportFailed", new Dictionary<string, string> { ["outcome"] = "capReached" });
                // With no cap number the upgrade dialog is skipped and nothing happens. The &&
                // stops before the dialog is ever shown.
                var upgrade = _license.MaxActiveAvatars is { } max && await CapReachedConfirm.AskAsync(XamlRoot, _strings, _journal, CapReachedAction.Import, max);
                if (upgrade)
                {
                    UpgradeRequested?.Invoke(this, EventArgs.Empty);
                }

                return;
            }

            await RunImportFlowAsync(bundlePath);
        }
        finally
        {
            _importFlowOpen = false;
        }
    }

    private async Task RunImportFlowAsync(string bundlePath)
    {
        // The bundle is inspected before any confirmation, so a file that is not a bundle, or is
        // from a newer format, is refused without the captain confirming first.
        var inspection = _importer.Inspect(bundlePath);
        if (inspection.Outcome == AvatarImportOutcome.NotATelnelinBundle)
        {
            Journal("ImportFailed", new Dictionary<string, string> { ["outcome"] = "notATelnelinBundle" });
            await ShowExportNoticeAsync(_strings["Home_ImportNotBundleTitle"], _strings["Home_ImportNotBundleMessage"]);
            return;
        }

        if (inspection.Outcome == AvatarImportOutcome.NewerFormat)
        {
            Journal("ImportFailed", new Dictionary<string, string> { ["outcome"] = "newerFormat" });
            await ShowExportNoticeAsync(_strings["Home_ImportNewerTitle"], _strings["Home_ImportNewerMessage"]);
            return;
        }

        // A bundle without a name is shown by its file name.
        var manifestName = inspection.Manifest!.Project.Name;
        // A manifest name that is empty or all whitespace falls back to the bundle's file name
        // without its extension.
        var displayName = string.IsNullOrWhiteSpace(manifestName) ? Path.GetFileNameWithoutExtension(bundlePath) : manifestName;

        var confirmation = new ContentDialog
        {
            Tag = "HomeImportConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Home_ImportConfirmTitle"],
            Content = _strings.Format("Home_ImportConfirmMessageFormat", displayName),
            PrimaryButtonText = _strings["Home_ImportConfirmButton"],
            CloseButtonText = _strings["Home_ExportCancel"],
            DefaultButton = ContentDialogButton.Primary,
        };
        confirmation.Opened += (_, _) => Journal("ImportConfirmShown");

        // null means another dialog was already up, which is not the captain declining the import.
        var holding = await DialogGate.TryShowAsync(confirmation);
        // A refused dialog is logged and journaled apart from a cancel by the captain.
        if (holding is null)
        {
            SetupLog.Write(_paths, "avatar import: the confirm dialog was refused, another dialog holds the window");
            Journal("ImportConfirmRefused");
            return;
        }

        if (holding != ContentDialogResult.Primary)
        {
            Journal("ImportCancelled", new Dictionary<string, string> { ["stage"] = "confirm" });
            return;
        }

        Journal("ImportConfirmed");
        var started = Stopwatch.GetTimestamp();

        var bar = new ProgressBar { IsIndeterminate = true };
        var progressPanel = new StackPanel { Spacing = 12, MinWidth = 320 };
        progressPanel.Children.Add(bar);
        progressPanel.Children.Add(new TextBlock { Text = _strings["Home_ExportingCaption"], TextWrapping = TextWrapping.Wrap, Opacity = 0.7 });

        using var cancellation = new CancellationTokenSource();
        var progressDialog = new ContentDialog
        {
            Tag = "HomeImportProgress",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings.Format("Home_ImportingTitleFormat", displayName),
            Content = progressPanel,
            CloseButtonText = _strings["Home_ExportCancel"],
        };
        progressDialog.CloseButtonClick += (_, _) => cancellation.Cancel();

        Hold(HomeWhyNot.Flow.Importing);
        try
        {
            // The same pattern as the export: show the dialog without awaiting it, do the work,
            // hide the dialog, then await it.
            var showing = DialogGate.TryShowAsync(progressDialog);
            AvatarImportResult? result = null;
            var failed = false;
            var leftover = false;
            try
            {
                var progress = new Progress<AvatarImportProgress>(p =>
                {
                    if (p.Done % 25 == 0 || p.Done == p.Total)
                    {
                        bar.IsIndeterminate = false;
                        bar.Maximum = p.Total;
                        bar.Value = p.Done;
                    }
                });
                result = await _importer.ImportAsync(bundlePath, progress, cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                Journal("ImportCancelled", new Dictionary<string, string> { ["stage"] = "extraction" });
            }
            catch (Exception ex)
            {
                LogFailure("avatar import", ex);
                Journal("ImportFailed", JournalError.WithReason(new Dictionary<string, string>
                {
                    ["outcome"] = "error",
                    ["errorType"] = ex.GetType().Name,
                }, ex));
                failed = true;
                // The importer flags a deferred cleanup on the exception's Data. That picks the
                // leftover wording instead of the plain failure.
                leftover = IsCleanupDeferred(ex);
            }

            progressDialog.Hide();
            await showing;

            if (failed)
            {
                await ShowExportNoticeAsync(_strings["Home_ImportFailedTitle"], _strings[leftover ? "Home_ImportLeftoverMessage" : "Home_ImportFailedMessage"]);
            }
            else if (result is { Outcome: AvatarImportOutcome.Imported, Project: { } imported })
            {
                Journal("ImportLanded", new Dictionary<string, string>
                {
                    ["projectId"] = imported.Id.ToString("N"),
                    ["missingAssets"] = result.MissingAssets.Count.ToString(CultureInfo.InvariantCulture),
                    ["blueprintDetached"] = result.BlueprintDetached ? "true" : "false",
                    ["elapsedMs"] = ElapsedMs(started),
                });
                var message = _strings.Format("Home_ImportDoneMessageFormat", imported.Name);
                if (result.BlueprintDetached)
                {
                    message += Environment.NewLine + Environment.NewLine + _strings["Home_ImportBlueprintDetachedNote"];
                }

                if (result.MissingAssets.Count > 0)
                {
                    // Names only, each listed once.
                    var names = string.Join(", ", result.MissingAssets
                        .Select(m => string.IsNullOrEmpty(m.Name) ? _strings["Home_ImportUnknownItem"] : m.Name)
                        .Distinct());
                    message += Environment.NewLine + Environment.NewLine + _strings.Format("Home_ImportMissingAssetsFormat", names);
                }

                await ShowExportNoticeAsync(_strings["Home_ImportDoneTitle"], message);
            }
            else if (result is not null)
            {
                var newer = result.Outcome == AvatarImportOutcome.NewerFormat;
                Journal("ImportFailed", new Dictionary<string, string> { ["outcome"] = newer ? "newerFormat" : "notATelnelinBundle" });
                await ShowExportNoticeAsync(
                    _strings[newer ? "Home_ImportNewerTitle" : "Home_ImportNotBundleTitle"],
                    _strings[newer ? "Home_ImportNewerMessage" : "Home_ImportNotBundleMessage"]);
            }
        }
        finally
        {
            _holding = null;
            // The list is reloaded because the import added a project record, even when it failed
            // partway. The rebuild then draws the cards from the reloaded list.
            RefreshProjects();
            RebuildCards();
        }
    }

    /// <summary>
    /// Copies an avatar into a new avatar, after an estimate of its size and a confirmation that shows it.
    /// </summary>
    private async Task CopyAvatarFlowAsync(ProjectRowViewModel row)
    {
        // One copy at a time, and never while a delete, an export or an import is touching the folders.
        if (_deleteFlowOpen || _exportFlowOpen || _importFlowOpen || _copyFlowOpen)
        {
            return;
        }

        _copyFlowOpen = true;
        try
        {
            // A copy makes a new avatar, so it follows the same cap rule as an import.
            if (!ViewModel.CanCreateProject)
            {
                Journal("CopyFailed", new Dictionary<string, string> { ["outcome"] = "capReached" });
                var upgrade = _license.MaxActiveAvatars is { } max && await CapReachedConfirm.AskAsync(XamlRoot, _strings, _journal, CapReachedAction.Copy, max);
                if (upgrade)
                {
                    UpgradeRequested?.Invoke(this, EventArgs.Empty);
                }

                return;
            }

            await RunCopyFlowAsync(row);
        }
        finally
        {
            _copyFlowOpen = false;
        }
    }

    private async Task RunCopyFlowAsync(ProjectRowViewModel row)
    {
        // An open avatar is saved before it is copied; one whose renderer is still preparing gets the loading dialog instead.
        var isActive = false;
        if (ActiveProjectStatus?.Invoke() is var (activeId, activeName, activeViewOnly))
        {
            if (activeId == row.Id)
            {
                if (activeViewOnly)
                {
                    if (ShowProjectLoadingDialogAsync is { } showLoading)
                    {
                        await showLoading(activeName);
                    }

                    return;
                }

                isActive = true;
            }
        }

        Journal("CopyStarted", new Dictionary<string, string> { ["active"] = isActive ? "true" : "false" });

        // The copy's name comes from the localized format around the source name. It is not
        // checked against the existing names here.
        var name = _strings.Format("Home_CopyNameFormat", row.Name);

        // The estimate walks the whole folder, so it runs off the UI thread.
        AvatarCopyEstimate estimate;
        try
        {
            estimate = await Task.Run(() => _importer.EstimateCopy(row.Id, name));
        }
        catch (AvatarCopyException ex)
        {
            LogFailure("avatar copy estimate", ex);
            Journal("CopyFailed", new Dictionary<string, string> { ["outcome"] = "binaryScene" });
            await ShowExportNoticeAsync(_strings["Home_CopyFailedTitle"], _strings["Home_CopyBinarySceneMessage"]);
            return;
        }
        catch (Exception ex)
        {
            LogFailure("avatar copy estimate", ex);
            Journal("CopyFailed", new Dictionary<string, string> { ["outcome"] = "error", ["errorType"] = ex.GetType().Name });
            await ShowExportNoticeAsync(_strings["Home_CopyFailedTitle"], _strings["Home_CopyFailedMessage"]);
            return;
        }

        // Space is checked before the confirmation, so the captain is never asked to confirm a
        // copy that cannot fit.
        if (!estimate.FitsOnDisk)
        {
            Journal("CopyFailed", new Dictionary<string, string>
            {
                ["outcome"] = "noSpace",
                ["bytes"] = estimate.NeededBytes.ToString(CultureInfo.InvariantCulture),
            });
            await ShowExportNoticeAsync(_strings["Home_CopyFailedTitle"],
                _strings.Format("Home_CopyNoSpaceMessageFormat", ByteSizeText.Format(estimate.NeededBytes)));
            return;
        }

        var confirmation = new ContentDialog
        {
            Tag = "HomeCopyConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Home_CopyConfirmTitle"],
            Content = _strings.Format("Home_CopyConfirmMessageFormat", row.Name, ByteSizeText.Format(estimate.Bytes), ByteSizeText.Format(estimate.RebuildBytes)),
            PrimaryButtonText = _strings["Home_CopyConfirmButton"],
            CloseButtonText = _strings["Home_ExportCancel"],
            DefaultButton = ContentDialogButton.Primary,
        };

        // null means another dialog was already up — nothing copied, nothing opened.
        var holding = await DialogGate.TryShowAsync(confirmation);
        if (holding is null)
        {
            SetupLog.Write(_paths, "avatar copy: the confirm dialog was refused, another dialog holds the window");
            Journal("CopyConfirmRefused");
            return;
        }

        if (holding != ContentDialogResult.Primary)
        {
            Journal("CopyCancelled", new Dictionary<string, string> { ["stage"] = "confirm" });
            return;
        }

        Journal("CopyConfirmed", new Dictionary<string, string>
        {
            ["bytes"] = estimate.Bytes.ToString(CultureInfo.InvariantCulture),
            ["files"] = estimate.FileCount.ToString(CultureInfo.InvariantCulture),
            ["rebuildBytes"] = estimate.RebuildBytes.ToString(CultureInfo.InvariantCulture),
        });
        var started = Stopwatch.GetTimestamp();

        var bar = new ProgressBar { IsIndeterminate = true };
        var progressPanel = new StackPanel { Spacing = 12, MinWidth = 320 };
        progressPanel.Children.Add(bar);
        progressPanel.Children.Add(new TextBlock { Text = _strings["Home_ExportingCaption"], TextWrapping = TextWrapping.Wrap, Opacity = 0.7 });

        using var cancellation = new CancellationTokenSource();
        var progressDialog = new ContentDialog
        {
            Tag = "HomeCopyProgress",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings.Format("Home_CopyingTitleFormat", row.Name),
            Content = progressPanel,
            CloseButtonText = _strings["Home_ExportCancel"],
        };
        progressDialog.CloseButtonClick += (_, _) => cancellation.Cancel();

        Hold(HomeWhyNot.Flow.Copying);
        try
        {
            var showing = DialogGate.TryShowAsync(progressDialog);
            AvatarImportResult? result = null;
            string? failure = null;
            // The flag is true only while the scene is being saved, so a failure in that window is
            // classified as a save failure, and one after it as a copy failure.
            var saving = false;
            try
            {
                // The copy takes what is on disk, so the open editor's scene is saved first; a failed save is reported as such.
                if (isActive)
                {
                    saving = true;
                    using (_busy.Begin())
                    {
                        if (!(await _bridge.SaveSceneAsync(cancellation.Token)).Saved)
                            throw new BridgeException(BridgeErrorCode.CommandFailed, "the editor did not save the scene", method: "saveScene");
                    }

                    // The flag is reset only when the save finished. A throwing save leaves it set
                    // for the classifier.
                    saving = false;
                }

                var progress = new Progress<AvatarImportProgress>(p =>
                {
                    if (p.Done % 25 == 0 || p.Done == p.Total)
                    {
                        bar.IsIndeterminate = false;
                        bar.Maximum = p.Total;
                        bar.Value = p.Done;
                    }
                });
                result = await _importer.CopyAsync(row.Id, name, progress, cancellation.Token);
            }
            catch (OperationCanceledException)
            {
                Journal("CopyCancelled", new Dictionary<string, string> { ["stage"] = "copy" });
            }
            catch (Exception ex)
            {
                LogFailure("avatar copy", ex);
                var category = AvatarCopyFailures.Classify(ex, saving);
                // The category picks the message key, with Home_CopyFailedMessage as the fallback
                // when the category names none.
                failure = CopyFailureCopy.MessageKey(category, "Home_CopyFailedMessage");
                Journal("CopyFailed", JournalError.WithReason(new Dictionary<string, string>
                {
                    ["outcome"] = AvatarCopyFailures.Outcome(category),
                    ["errorType"] = ex.GetType().Name,
                }, ex));
            }

            progressDialog.Hide();
            await showing;

            if (failure is not null)
            {
                await ShowExportNoticeAsync(_strings["Home_CopyFailedTitle"], _strings[failure]);
            }
            else if (result?.Project is { } copied)
            {
                Journal("CopyLanded", new Dictionary<string, string>
                {
                    ["projectId"] = copied.Id.ToString("N"),
                    ["sourceId"] = row.Id.ToString("N"),
                    ["blueprintDetached"] = result.BlueprintDetached ? "true" : "false",
                    ["elapsedMs"] = ElapsedMs(started),
                });
                await ShowExportNoticeAsync(_strings["Home_CopyDoneTitle"], _strings.Format("Home_CopyDoneMessageFormat", copied.Name));
            }
        }
        finally
        {
            _holding = null;
            // The list is reloaded, as after an import, so the new avatar's card appears.
            RefreshProjects();
            RebuildCards();
        }
    }

    private void OnHomeDragOver(object sender, DragEventArgs e)
    {
        // Only drags that carry storage items are accepted. Anything else keeps the default, which
        // does not accept the drop.
        if (e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            e.AcceptedOperation = DataPackageOperation.Copy;
            if (e.DragUIOverride is { } caption)
            {
                caption.Caption = _strings["Home_ImportDropCaption"];
            }
        }
    }

    private async void OnHomeDrop(object sender, DragEventArgs e)
    {
        if (!e.DataView.Contains(StandardDataFormats.StorageItems))
        {
            return;
        }

        var items = await e.DataView.GetStorageItemsAsync();
        // Only the first file of a multi-file drop is imported. Folders are skipped by the OfType
        // filter.
        if (items.OfType<StorageFile>().FirstOrDefault() is { } file)
        {
            await ImportAvatarFlowAsync(file.Path, ImportSource.Drop);
        }
    }

    /// <summary>
    /// Only a boxed true on that key counts. A missing key or any other value means no leftover.
    /// </summary>
    private static bool IsCleanupDeferred(Exception ex) => ex.Data["TELNELIN.CleanupDeferred"] is true;

    private async Task ShowExportNoticeAsync(string title, string message)
    {
        await DialogGate.TryShowAsync(new ContentDialog
        {
            Tag = "HomeTransferNotice",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = title,
            Content = message,
            CloseButtonText = _strings["Home_ExportClose"],
        });
    }

    /// <summary>
    /// The reason is set before both refreshes, because each of them reads _holding.
    /// </summary>
    private void Hold(HomeWhyNot.Flow flow)
    {
        _holding = flow;
        RefreshCardReasons();
        RefreshHero();
    }

    private void RefreshCardReasons()
    {
        // Every card, including the new-avatar card, gets the same reason for the running flow, or
        // none when nothing is held.
        var reason = Say(HomeWhyNot.Card(_holding));
        foreach (var control in CardsHost.Children.OfType<Control>())
        {
            DisabledReason.SetText(control, reason);
        }
    }

    private string Say(ReasonKey? reason) => ReasonText.Of(reason, _strings);

    private void OpenAvatar(Guid projectId)
    {
        SelectedProjectId = projectId;
        AvatarOpened?.Invoke(this, EventArgs.Empty);
    }

    private async void OnNewAvatarClicked(object sender, RoutedEventArgs e)
    {
        // The name is cleared before the placeholder is set. Its TextChanged event then recomputes
        // the suggested location from the placeholder name.
        CreateNameBox.Text = string.Empty;
        CreateNameBox.PlaceholderText = ViewModel.SuggestProjectName();
        CreateLocationBox.Text = string.Empty;
        SetSuggestedLocation();
        ShowForm();
        // A refused dialog, with another one up, leaves the form reset and nothing shown.
        await DialogGate.TryShowAsync(CreateDialog);
    }

    /// <summary>The typed name, or the suggested one while the box is empty.</summary>
    private string EffectiveCreateName
    {
        get
        {
            var typed = CreateNameBox.Text.Trim();
            // Surrounding whitespace is trimmed, so a name of only spaces falls back to the
            // suggestion.
            return typed.Length > 0 ? typed : CreateNameBox.PlaceholderText;
        }
    }

    private void OnCreateNameChanged(object sender, TextChangedEventArgs e)
    {
        SetSuggestedLocation();
        // Only the first edit while the dialog is open moves the tip to the primary button. The
        // reset in ShowForm's open does not count, because the dialog is closed then.
        if (_createDialogOpen && !_tourNameEdited)
        {
            _tourNameEdited = true;
            RetargetTourTip();
        }
    }

    private void SetSuggestedLocation() =>
        CreateLocationBox.PlaceholderText = ViewModel.SuggestProjectPath(EffectiveCreateName);

    private void OnBrowseClicked(object sender, RoutedEventArgs e)
    {
        var folder = Win32FileDialogs.PickFolder();
        if (folder is null)
        {
            return;
        }

        // The suggested leaf is kept under the picked folder. Picking C:\Work for a suggested path
        // ending in MyAvatar gives C:\Work\MyAvatar.
        var leaf = Path.GetFileName(ViewModel.SuggestProjectPath(EffectiveCreateName));
        CreateLocationBox.Text = Path.Combine(folder, leaf);
    }

    private async void OnCreateDialogPrimaryClick(ContentDialog sender, ContentDialogButtonClickEventArgs args)
    {
        // The dialog stays open: it shows the setup that follows.
        args.Cancel = true;
        var name = EffectiveCreateName;
        var path = CreateLocationBox.Text.Trim();
        if (path.Length == 0)
        {
            // An empty location falls back to the suggested path shown as the placeholder.
            path = CreateLocationBox.PlaceholderText;
        }

        if (name.Length == 0)
        {
            ShowMessage(InfoBarSeverity.Warning, _strings["CreateProject_NameRequired"]);
            JournalCreateRefused("nameRequired");
            return;
        }

        var verdict = ClassifyTarget(path);
        if (verdict == CreateLocationVerdict.Malformed)
        {
            ShowMessage(InfoBarSeverity.Warning, _strings["CreateProject_InvalidLocation"]);
            JournalCreateRefused("invalidLocation");
            return;
        }

        // The overlap check runs before the occupied check, so a folder inside another avatar's
        // project gets the overlap message, which names that avatar.
        if (ViewModel.FindOverlappingProject(path) is { } overlapping)
        {
            ShowMessage(InfoBarSeverity.Warning, _strings.Format("CreateProject_LocationOverlapsFormat", overlapping.Name));
            JournalCreateRefused("overlapsProject");
            return;
        }

        if (verdict == CreateLocationVerdict.Occupied)
        {
            ShowMessage(InfoBarSeverity.Warning, _strings["CreateProject_FolderOccupied"]);
            JournalCreateRefused("folderOccupied");
            return;
        }

        // A machine that is not ready yet sees the setup brief first; its Start button runs the create.
        if (!_environment.Check().Ready)
        {
            // The arguments are stored for the brief's Start button. ShowForm clears them, so a
            // later form cannot start a stale create.
            _pendingCreate = (name, path);
            ShowBriefPanel();
            Journal("CreateBriefShown");
            return;
        }

        await RunProvisioningAsync(name, path, "create");
    }

    private void ShowBriefPanel()
    {
        CreateFormPanel.Visibility = Visibility.Collapsed;
        CreateDonePanel.Visibility = Visibility.Collapsed;
        SetupSteps.ShowBrief();
        // An empty text hides the dialog's primary button, so the brief's own Start button is the
        // only way forward.
        CreateDialog.PrimaryButtonText = "";
    }

    /// <summary>While setup runs, closing the dialog asks the run to stop instead, unless its current stage cannot be stopped.</summary>
    private void OnCreateDialogClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        // A set cancel action means a run is in progress. The dialog then stays open, and the
        // close becomes a request to stop.
        if (_cancelProvisioning is not null)
        {
            args.Cancel = true;

            // The dialog stays open, so nothing queued for its close may run.
            _importAfterCreateClose = false;
            _openAfterCreateClose = null;

            // A stage that cannot be interrupted runs to its end; the dialog keeps showing it.
            if (!UnitySetupSteps.IsUninterruptible(_currentStage))
            {
                _cancelProvisioning();
            }
        }
    }

    /// <summary>Shows the name-and-location form again, with the dialog's own buttons.</summary>
    private void ShowForm()
    {
        CreateFormPanel.Visibility = Visibility.Visible;
        SetupSteps.HideAll();
        CreateDonePanel.Visibility = Visibility.Collapsed;
        CreateMessageBar.IsOpen = false;
        // The form's primary button gets the "not creating" reason again.
        DisabledReason.SetPrimary(CreateDialog, Say(HomeWhyNot.Create(false)));
        CreateDialog.PrimaryButtonText = _primaryButtonText;
        CreateDialog.CloseButtonText = _closeButtonText;
        _pendingCreate = null;
        // Coming back to the form drops a done panel still owed after the hub.
        _showDoneAfterHub = false;
    }

    /// <summary>Hides the form and the done panel while the setup's progress runs.</summary>
    private void ShowProgressPanel()
    {
        CreateFormPanel.Visibility = Visibility.Collapsed;
        CreateDonePanel.Visibility = Visibility.Collapsed;
        SetupSteps.ShowProgress();
    }

    private void OnHubPanelShown(bool midFlow, UnityHubCheckpoint reason)
    {
        CreateFormPanel.Visibility = Visibility.Collapsed;
        CreateDonePanel.Visibility = Visibility.Collapsed;
        CreateDialog.PrimaryButtonText = "";
        // Mid-run, the hub panel keeps the close button, so the run can still be stopped. After a
        // run there is nothing to cancel, so it is hidden.
        CreateDialog.CloseButtonText = midFlow ? _closeButtonText : "";
        var data = new Dictionary<string, string> { ["midFlow"] = midFlow ? "true" : "false" };
        if (midFlow)
        {
            data["reason"] = reason.ToString();
        }

        Journal("CreateHubPanelShown", data);
    }

    /// <summary>The setup brief's Start button: runs the create that was waiting on it.</summary>
    private async void OnStartSetupClicked(object? sender, EventArgs e)
    {
        try
        {
            // A missing pending create, such as a second click, does nothing. This is async void,
            // so failures are only logged.
            if (_pendingCreate is not var (name, path))
            {
                return;
            }

            // The stored arguments are taken before the await, so a repeated Start cannot run the
            // same create twice.
            _pendingCreate = null;
            SetupSteps.HideAll();
            await RunProvisioningAsync(name, path, "brief");
        }
        catch (Exception ex)
        {
            LogFailure("starting setup", ex);
        }
    }

    private async Task RunProvisioningAsync(string name, string path, string trigger)
    {
        // The reason is set before the panels change, and the finally block puts it back.
        DisabledReason.SetPrimary(CreateDialog, Say(HomeWhyNot.Create(true)));
        ShowProgressPanel();
        SetupSteps.ResetProgress();
        var cts = new CancellationTokenSource();
        try
        {
            // Closing the dialog raises this through OnCreateDialogClosing.
            _cancelProvisioning = cts.Cancel;
            _currentStage = default;
            var started = Stopwatch.GetTimestamp();

            // One journal entry per stage, not per report: a stage that reports again would otherwise write the same line twice.
            SetupStage? journaledStage = null;
            Journal("CreateStarted", new Dictionary<string, string> { ["trigger"] = trigger });
            var progress = new Progress<SetupProgress>(p =>
            {
                // A leftover report only carries the moved path. It returns early, so it does not
                // change the stage or the journal.
                if (p.LeftoverMovedTo is { } movedTo)
                {
                    _leftoverMovedTo = movedTo;
                    return;
                }

                _currentStage = p.Stage;
                if (journaledStage != p.Stage)
                {
                    journaledStage = p.Stage;
                    Journal("CreateStageReached", new Dictionary<string, string>
                    {
                        ["stage"] = p.Stage.ToString(),
                        ["elapsedMs"] = ElapsedMs(started),
                    });
                }

                SetupSteps.Report(p);

                // A stage that cannot be interrupted withdraws the close button; the next stage brings it back.
                CreateDialog.CloseButtonText = UnitySetupSteps.IsUninterruptible(p.Stage) ? "" : _closeButtonText;
            });

            try
            {
                // The hub sign-in step hands control to the setup control's panel and waits there,
                // through the handoff delegate.
                await ViewModel.CreateProjectAsync(name, path, progress, onUnityHubSignInNeeded: SetupSteps.WaitForHubSignInAsync, cts.Token);
                // The cancel action is cleared before the done panel, so closing the done panel
                // closes the dialog normally.
                _cancelProvisioning = null;
                JournalCreateFinished("done", started);
                // The done panel is held back until the hub's terms notice has been cleared.
                // OnHubContinued then shows it.
                if (ShouldShowHubTermsNotice())
                {
                    _showDoneAfterHub = true;
                    SetupSteps.ShowHub(midFlow: false, reason: UnityHubCheckpoint.ReadinessWithoutPrompt);
                }
                else
                {
                    ShowDonePanel(name);
                }
            }
            catch (OperationCanceledException) when (cts.IsCancellationRequested)
            {
                // The captain left on purpose, so this is a clean close, not a failure to retry.
                _cancelProvisioning = null;
                JournalCreateFinished("cancelled", started);
                CreateDialog.Hide();
            }
            catch (Exception ex)
            {
                LogFailure("project provisioning", ex);
                JournalCreateFinished("failed", started, ex, recordedProjectPath: path);

                // A failure that moved the project folder aside says where it went.
                _leftoverMovedTo = SetupStepException.Find(ex)?.MovedLeftover ?? _leftoverMovedTo;
                // ShowForm runs before ShowFailure, because ShowForm closes the message bar that
                // ShowFailure then opens.
                ShowForm();
                ShowFailure(ex, name, path);
            }
        }
        finally
        {
            _cancelProvisioning = null;
            DisabledReason.SetPrimary(CreateDialog, Say(HomeWhyNot.Create(false)));
            // The source is disposed only after _cancelProvisioning is cleared, so a late close
            // cannot cancel a disposed source.
            cts.Dispose();
        }
    }

    private void ShowDonePanel(string createdName)
    {
        CreateDoneText.Text = _strings.Format("Home_CreateDoneFormat", createdName);

        // Only a run that moved a leftover folder aside says so.
        var leftoverNote = SetupFailureCopy.LeftoverNote(_leftoverMovedTo, _strings);
        CreateLeftoverNote.Text = leftoverNote ?? string.Empty;
        CreateLeftoverNote.Visibility = leftoverNote is null ? Visibility.Collapsed : Visibility.Visible;
        CreateFormPanel.Visibility = Visibility.Collapsed;
        SetupSteps.HideAll();
        CreateDonePanel.Visibility = Visibility.Visible;
        CreateDialog.PrimaryButtonText = "";
        // With both buttons hidden, the done panel's own two buttons are the only way out.
        CreateDialog.CloseButtonText = "";
        _showDoneAfterHub = false;
    }

    /// <summary>
    /// True when the hub's one-time terms notice has not been shown yet and the hub reports its terms as not accepted.
    /// </summary>
    private bool ShouldShowHubTermsNotice() =>
        !_settings.Current.HubTermsNoticeSeen && _hubTerms.CheckAccepted() == false;

    /// <summary>
    /// The hub panel's Continue: mid-setup it only lets the run go on; after a finished run it moves on to the done panel, or closes the dialog.
    /// </summary>
    private void OnHubContinued(bool midFlow)
    {
        Journal("CreateHubContinued", new Dictionary<string, string> { ["midFlow"] = midFlow ? "true" : "false" });
        if (midFlow)
        {
            return;
        }

        if (_showDoneAfterHub)
        {
            // The name is read again from the form, which is unchanged since the run started, so
            // it matches the created name.
            ShowDonePanel(EffectiveCreateName);
        }
        else
        {
            CreateDialog.Hide();
        }
    }

    private void OnCreateStayHereClick(object sender, RoutedEventArgs e)
    {
        Journal("CreateDoneChoice", new Dictionary<string, string> { ["choice"] = "stayHere" });
        CreateDialog.Hide();
    }

    private void OnCreateOpenStudioClick(object sender, RoutedEventArgs e)
    {
        Journal("CreateDoneChoice", new Dictionary<string, string> { ["choice"] = "openStudio" });

        // The tour's tips must not stay open over the studio that opens next.
        HideTourTips();

        // The avatar to open is the first row of the list, the one the hero shows. It opens from
        // the Closed handler, once the dialog is gone.
        _openAfterCreateClose = ViewModel.Projects.FirstOrDefault()?.Id;
        CreateDialog.Hide();
    }

    private void ShowMessage(InfoBarSeverity severity, string message, SetupFailureCopy.Fix fix = SetupFailureCopy.Fix.None)
    {
        CreateMessageBar.Severity = severity;
        CreateMessageBar.Message = message;
        CreateMessageBar.IsOpen = true;

        // The fix button appears only when the message names a fix.
        _pendingFix = fix;
        CreateFixButton.Content = SetupFailureCopy.FixButtonText(fix, _strings);
        CreateFixButton.Visibility = fix == SetupFailureCopy.Fix.None ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>
    /// Shows why setup failed, with the fix the failure answers to, and keeps the run's arguments for the fix's retry.
    /// </summary>
    private void ShowFailure(Exception exception, string name, string path)
    {
        _failedCreate = (name, path);
        // The failure is described against the stage the run reached, and the known-good Unity
        // version goes into the message.
        var (message, fix) = SetupFailureCopy.Describe(exception, _currentStage, _strings, _versions.Unity.Version);
        ShowMessage(InfoBarSeverity.Error, message, fix);
    }

    /// <summary>
    /// Lets the captain pick the program the failure asked for, hands the pick to the fix's own check, and retries setup once it is accepted.
    /// </summary>
    private async void OnCreateFixClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // Without a stored failure or a named fix, the click does nothing.
            if (_failedCreate is not var (name, path) || _pendingFix == SetupFailureCopy.Fix.None)
            {
                return;
            }

            // Read once, so the journal and the check name the same fix.
            var fix = _pendingFix;
            var picked = Win32FileDialogs.PickFile(".exe");
            if (picked is null)
            {
                JournalCreateFixPicked(fix, "cancelled");
                return;
            }

            // The fix's own check decides whether the pick is accepted. A rejection keeps the same
            // fix button, so the captain can pick again.
            var (accepted, rejection, outcome) = SetupFailureCopy.ApplyPick(fix, picked, _settings, _versions, _strings);
            JournalCreateFixPicked(fix, outcome);
            if (!accepted)
            {
                ShowMessage(InfoBarSeverity.Warning, rejection ?? string.Empty, fix);
                return;
            }

            // The failure is cleared before the retry. A second failure stores its own arguments
            // again.
            _failedCreate = null;
            await RunProvisioningAsync(name, path, "fix");
        }
        catch (Exception ex)
        {
            LogFailure("choose Unity manually", ex);
            ShowMessage(InfoBarSeverity.Error, _strings["CreateProject_Failed"]);
        }
    }

    /// <summary>
    /// Classifies the chosen location: an empty or relative path is malformed, and a file or a non-empty folder is occupied.
    /// </summary>
    private static CreateLocationVerdict ClassifyTarget(string path)
    {
        try
        {
            if (path.Length == 0 || !Path.IsPathFullyQualified(path))
            {
                return CreateLocationVerdict.Malformed;
            }

            // A folder that exists but is empty counts as usable. A file at the path, or any entry
            // inside the folder, makes it occupied.
            return (File.Exists(path) ||
                (Directory.Exists(path) && Directory.EnumerateFileSystemEntries(path).Any()))
                ? CreateLocationVerdict.Occupied
                : CreateLocationVerdict.Usable;
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or UnauthorizedAccessException)
        {
            return CreateLocationVerdict.Malformed;
        }
    }

    /// <summary>
    /// Writes a failure and its exception to the setup log.
    /// </summary>
    private void LogFailure(string context, Exception exception) =>
        SetupLog.Write(_paths, $"{context} failed{Environment.NewLine}{exception}");

    /// <summary>
    /// Records an action in the session journal.
    /// </summary>
    private void Journal(string name, IReadOnlyDictionary<string, string>? data = null) => _journal.Record(JournalEventKind.Action, name, data);

    private void JournalCreateRefused(string reason) =>
        Journal("CreateRefused", new Dictionary<string, string> { ["reason"] = reason });

    private void JournalCreateFinished(string outcome, long startedTimestamp, Exception? failure = null, string? recordedProjectPath = null)
    {
        var data = new Dictionary<string, string>
        {
            ["outcome"] = outcome,
            ["stage"] = _currentStage.ToString(),
            ["elapsedMs"] = ElapsedMs(startedTimestamp),
        };

        if (failure is not null)
        {
            // Setup failures carry the tools folder and the project path into the journal, through
            // JournalError.
            JournalError.WithSetupFailure(data, failure, _paths.ToolsDirectory, recordedProjectPath);
        }

        Journal("CreateFinished", data);
    }

    private void JournalCreateFixPicked(SetupFailureCopy.Fix fix, string outcome) =>
        Journal("CreateFixPicked", new Dictionary<string, string>
        {
            ["fix"] = fix.ToString(),
            ["outcome"] = outcome,
        });

    /// <summary>The create dialog's panel on screen right now, named for the journal.</summary>
    private string VisibleCreatePanel()
    {
        if (SetupSteps.IsProgressShowing)
        {
            return "progress";
        }

        if (SetupSteps.IsHubShowing)
        {
            return "hub";
        }

        if (SetupSteps.IsBriefShowing)
        {
            return "brief";
        }

        return CreateDonePanel.Visibility == Visibility.Visible ? "done" : "form";
    }

    /// <summary>
    /// Milliseconds are truncated, not rounded, so 1234.9 ms is recorded as "1234", written in the
    /// invariant culture.
    /// </summary>
    private static string ElapsedMs(long startedTimestamp) =>
        ((long)Stopwatch.GetElapsedTime(startedTimestamp).TotalMilliseconds).ToString(CultureInfo.InvariantCulture);

    private static string FileLength(string path)
    {
        try
        {
            return new FileInfo(path).Length.ToString(CultureInfo.InvariantCulture);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return "unknown";
        }
    }

    private void OnContinueClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Projects.FirstOrDefault() is { } row)
        {
            // A hero whose folder is missing gets the removal flyout instead of opening.
            if (row.FolderMissing)
            {
                ShowFolderMissingFlyout(ContinueButton, row);
                return;
            }

            OpenAvatar(row.Id);
        }
    }

    /// <summary>
    /// Delete from the hero's menu — the same confirmation and busy-tracking path the avatar cards take.
    /// Removing the row moves the next avatar up to the front automatically.
    /// </summary>
    private async void OnHeroDeleteClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Projects.FirstOrDefault() is { } row)
        {
            await ConfirmDeleteAsync(row);
        }
    }

    /// <summary>Copies the hero's avatar through the same flow the cards use.</summary>
    private async void OnHeroCopyClick(object sender, RoutedEventArgs e)
    {
        try
        {
            if (ViewModel.Projects.FirstOrDefault() is { } row)
            {
                await CopyAvatarFlowAsync(row);
            }
        }
        catch (Exception ex)
        {
            LogFailure("avatar copy", ex);
        }
    }

    /// <summary>Exports the hero's avatar as an avatar bundle.</summary>
    private async void OnHeroExportClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Projects.FirstOrDefault() is { } row)
        {
            await ExportAvatarFlowAsync(row, AvatarExportKind.Bundle);
        }
    }

    private async void OnHeroExportPackageClick(object sender, RoutedEventArgs e)
    {
        if (ViewModel.Projects.FirstOrDefault() is { } row)
        {
            await ExportAvatarFlowAsync(row, AvatarExportKind.UnityPackage);
        }
    }

    private void OnStoreClick(object sender, RoutedEventArgs e) => StoreRequested?.Invoke(this, EventArgs.Empty);
    private void OnLibraryClick(object sender, RoutedEventArgs e) => LibraryRequested?.Invoke(this, EventArgs.Empty);
    private void OnSettingsClick(object sender, RoutedEventArgs e) => SettingsRequested?.Invoke(this, EventArgs.Empty);
    private void OnFeedbackClick(object sender, RoutedEventArgs e) => FeedbackRequested?.Invoke(this, EventArgs.Empty);
    private void OnNewsClick(object sender, RoutedEventArgs e) => NewsRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>Shows the news dot when a post is unread; runs in the background.</summary>
    public void RefreshNewsDot() => RefreshNewsDotAsync().FireAndForget("Home.NewsDot", null);

    private async Task RefreshNewsDotAsync()
    {
        // The feed is chosen by locale and by whether the beta channel is followed. The page's
        // lifetime is checked after the await.
        var posts = await _news.GetPostsAsync(NewsOverlay.NewsLocaleFor(), _updates.IsFollowingBeta);
        if (UiLifetime.App.Ended("newsDot"))
        {
            return;
        }

        var readThrough = _settings.Current.NewsReadThrough;
        // The dot shows when any post is unread against the saved read-through marker.
        NewsDot.Visibility = posts.Any(p => NewsReadMarker.IsUnread(p, readThrough)) ? Visibility.Visible : Visibility.Collapsed;
    }

    private async void OnDiscordClick(object sender, RoutedEventArgs e)
    {
        try
        {
            // The Discord app's own link first, when it is installed; the web invite otherwise.
            if (ShellLauncher.IsSchemeRegistered("discord") && ShellLauncher.TryOpenUrl(DiscordAppInviteUrl))
            {
                return;
            }

            if (!ShellLauncher.TryOpenUrl(DiscordInviteUrl))
            {
                // Only a failed web open shows a notice. Exceptions from the launch are swallowed.
                await ShowExportNoticeAsync(_strings["Shell_OpenFailedTitle"], _strings.Format("Shell_OpenUrlFailedFormat", DiscordInviteUrl));
            }
        }
        catch (Exception)
        {
            // Nothing to do about a failed launch.
        }
    }

    private const string DiscordInviteUrl = "https://discord.gg/EXAMPLE0000";
    private const string DiscordAppInviteUrl = "discord://-/invite/EXAMPLE0000";

    /// <summary>How long a freshly opened tip is left alone before it may be closed and reopened elsewhere.</summary>
    private static readonly TimeSpan TourTipSettle = TimeSpan.FromMilliseconds(400);

    /// <summary>How long a scroll or a size change is waited out before the tip is re-checked.</summary>
    private static readonly TimeSpan TourScrollSettle = TimeSpan.FromMilliseconds(150);

    private enum CreateLocationVerdict
    {
        Usable,
        Malformed,
        Occupied,
    }

    /// <summary>Where an import was started from, for the journal.</summary>
    internal enum ImportSource
    {
        CreateDialog,
        Drop,
        Launch,
    }

    /// <summary>What the captain chose after a failed delete.</summary>
    private enum LockRecovery
    {
        Retry,
        Cancelled,
        Unavailable,
    }

    private enum AvatarExportKind { Bundle, UnityPackage }
}
