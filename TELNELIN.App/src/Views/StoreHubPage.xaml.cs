using System.Text.Json;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Browser;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.Web.WebView2.Core;
using Windows.System;

namespace TELNELIN.App.Views;

/// <summary>
/// The store browser. Browser chrome (back / forward / reload / address
/// bar), tabs and bookmarks wrap embedded WebView2 views; the intake panel
/// stays docked beside them so downloads can be followed while still
/// browsing.
///
/// Downloads are redirected into the download cache and handed to the
/// intake pipeline; product pages are recorded for the recent-page
/// tracker. Pop-up windows open as new tabs, and a web link whose tab
/// fails to start opens in the default browser instead.
/// </summary>
public sealed partial class StoreHubPage : Page, ITitleBarHost
{
    // Store shortcuts.
    private const string BoothHomeUrl = "https://booth.pm/";
    private const string JinxxyHomeUrl = "https://jinxxy.com/";
    private const string NexyyHomeUrl = "https://nexyy.com/";
    // The VRChat product-tag page; it links through to each product's
    // store page, where the recent-page tracker picks up products.
    private const string GumroadVrchatUrl = "https://gumroad.com/3d/vrchat";

    // Page <head> meta[property="og:image"] content, or '' when absent.
    private const string OgImageScript =
        "(() => { const m = document.querySelector('meta[property=\"og:image\"]'); return m ? m.content : ''; })()";

    private readonly AppPaths _paths;
    private readonly IRecentPageTracker _tracker;
    private readonly IImportIntakeService _intake;
    private readonly IStoreNavigator _navigator;
    private readonly IAppSettingsService _settings;
    private readonly System.TimeProvider _time;
    private readonly ILocalizedStrings _strings;
    private readonly StoreBookmarkStore _bookmarks;
    private readonly List<StoreTab> _tabs = new();

    private CoreWebView2Environment? _environment;
    private StoreTab? _activeTab;
    private bool _browserStarted;

    public StoreHubPage()
    {
        _paths = App.Services.GetRequiredService<AppPaths>();
        _tracker = App.Services.GetRequiredService<IRecentPageTracker>();
        _intake = App.Services.GetRequiredService<IImportIntakeService>();
        _navigator = App.Services.GetRequiredService<IStoreNavigator>();
        _settings = App.Services.GetRequiredService<IAppSettingsService>();
        _time = App.Services.GetRequiredService<System.TimeProvider>();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _bookmarks = new StoreBookmarkStore(_paths);
        Intake = App.Services.GetRequiredService<WardrobeViewModel>();
        InitializeComponent();
        // The skin layers on this page's own chrome, same as the other
        // reskinned pages.
        ThemeSettings.AttachSkin(Resources);
        // The star button shows only an icon, so it carries an automation
        // name of its own.
        AutomationProperties.SetName(StarButton, _strings["Store_BookmarkAutomationName"]);
        // These run before the browser starts, so bookmarks and the disabled-control reasons show
        // while the state is still Starting.
        RebuildBookmarks();
        RefreshChrome();
        Loaded += OnLoaded;
    }

    // Bound by the page's intake panel through x:Bind.
    public WardrobeViewModel Intake { get; }

    // Raised to return to the hub home screen.
    public event EventHandler? HomeRequested;

    // ITitleBarHost.
    public UIElement TitleBarDragRegion => TitleBarArea;

    // The window opens without waiting on the WebView2 runtime: this
    // page's Loaded (which gates the custom title bar, see
    // HubShell.ApplySectionTitleBar) must fire even when the runtime
    // stalls, or the title bar never restores and the window loses its
    // drag area and caption buttons. The store's own first tab is
    // awaited here instead.
    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // The flag is set before the await, so a second Loaded while the first tab is still
            // starting cannot create another pinned tab. It stays set even when that start fails,
            // so later recovery goes through the retry button rather than through Loaded.
            if (_browserStarted) return;
            _browserStarted = true;
            await CreateTabAsync(HomePageUri, activate: true, pinned: true);
        }
        catch (Exception ex)
        {
            OnHandlerFailed(nameof(OnLoaded), ex);
        }
    }

    // Retries the pinned first tab after the browser failed to start. A
    // failure is logged and leaves the retry showing rather than escaping
    // the async-void handler.
    private async void OnBrowserRetryClick(object sender, RoutedEventArgs e)
    {
        try { await CreateTabAsync(HomePageUri, activate: true, pinned: true); }
        catch (Exception ex) { OnHandlerFailed(nameof(OnBrowserRetryClick), ex); }
    }

    private void OnHandlerFailed(string handler, Exception ex)
    {
        SetupLog.Write(_paths, $"store browser: {handler} failed{Environment.NewLine}{ex}");
        // The unavailable panel appears only when no tab is left. A failed handler with tabs still
        // open is only logged.
        if (_tabs.Count == 0) ShowBrowserUnavailable(true);
    }

    // Called by the shell when a store link is waiting to be opened. Only
    // meaningful once this page is shown.
    public void OpenPending()
    {
        // Only the first tab is used, which is normally the pinned one. While its browser has not
        // started, the pending link stays with the navigator, and CreateTabAsync picks it up for
        // the pinned tab.
        var core = _tabs.Count > 0 ? _tabs[0].View.CoreWebView2 : null;
        if (core is null) return;
        var url = _navigator.TakePending();
        if (url is null) return;
        ActivateTab(_tabs[0]);
        core.Navigate(url.AbsoluteUri);
    }

    /// <summary>
    /// A stored home that is missing, unparsable or not http/https falls back to the BOOTH home.
    /// </summary>
    private Uri HomePageUri =>
        IsWebUrl(_settings.Current.StoreHomeUrl, out var uri) ? uri! : new Uri(BoothHomeUrl);

    /// <summary>
    /// Only absolute http and https URIs count. Other schemes, such as file or about, are rejected.
    /// </summary>
    private static bool IsWebUrl(string? text, out Uri? uri)
    {
        if (Uri.TryCreate(text, UriKind.Absolute, out var parsed)
            && (parsed.Scheme == Uri.UriSchemeHttps || parsed.Scheme == Uri.UriSchemeHttp))
        {
            uri = parsed;
            return true;
        }
        uri = null;
        return false;
    }

    // A pinned first tab is the window's only surface, so a tab that was
    // never created means there is no browser at all - unlike an ordinary
    // tab, whose failure just leaves the tabs already open.
    //   Faulted   this tab itself failed: close it, and show the retry
    //             when no tab is left.
    //   Busy      a sibling's creation is already in flight, so the single
    //             environment is not being built twice; report it and keep
    //             that tab.
    // It is not a disposal: the embedded browser can be disabled by policy,
    // the WebView2 runtime is missing, or the startup budget elapsed on a
    // slow machine, and the rest of the window stays usable either way.
    private async Task<EmbeddedBrowserStart> CreateTabAsync(Uri url, bool activate, bool pinned = false)
    {
        // A retry must clear any stale pinned failure before a second attempt.
        ShowBrowserUnavailable(false);

        // Every new view starts collapsed. Only ActivateTab makes one visible, so exactly one view
        // shows at a time.
        var view = new WebView2 { Visibility = Visibility.Collapsed };
        BrowserHost.Children.Add(view);

        // The pinned tab shows a fixed localized title. Other tabs start with the URL host until
        // the page reports a title.
        var titleText = new TextBlock
        {
            Text = pinned ? _strings["Store_BrowseTabTitle"] : url.Host,
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // Vertical tab rows: a page glyph at the row's left
        // edge, the title after it, the close X on the far edge; the row
        // fills the rail so every tab is the same width.
        var row = new Grid { ColumnSpacing = 6 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        var rowIcon = new FontIcon
        {
            Glyph = pinned ? "\uE718" : "\uE774", // Pin / Globe
            FontSize = 12,
        };
        Grid.SetColumn(titleText, 1);
        row.Children.Add(rowIcon);
        row.Children.Add(titleText);

        var tabButton = new ToggleButton
        {
            Style = (Style)Resources["StudioRailButton"],
            Content = row,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8, 6, 4, 6),
            FontWeight = Microsoft.UI.Text.FontWeights.Normal,
        };
        AutomationProperties.SetAutomationId(tabButton, "StoreTab");

        var tab = new StoreTab { View = view, Button = tabButton, TitleText = titleText, Pinned = pinned };
        tabButton.Click += (_, _) => ActivateTab(tab);
        if (!pinned)
        {
            var closeButton = new Button
            {
                Style = (Style)Resources["StudioSubtleButton"],
                Content = new FontIcon { Glyph = "\uE711", FontSize = 9 }, // Cancel X
                Padding = new Thickness(4),
            };
            AutomationProperties.SetName(closeButton, _strings["Store_CloseTabAutomationName"]);
            closeButton.Click += (_, _) => CloseTab(tab);
            Grid.SetColumn(closeButton, 2);
            row.Children.Add(closeButton);
        }
        // Appended to the tab list under its own header.
        TabsHost.Children.Add(tabButton);
        // The tab joins the list before the await, so CloseTab, the Busy path and OpenPending can
        // all see it while its browser is still starting.
        _tabs.Add(tab);

        var start = await WebViewStartup.StartAsync(
            _paths, view, _environment, _paths.WebViewProfileDirectory, log: "store");

        // A Busy start leaves this tab in the list and the rail, with a view that was never
        // started and no handlers wired. It is not closed, and its core stays null.
        if (start.Verdict == EmbeddedBrowserStart.Withdrawn) return EmbeddedBrowserStart.Withdrawn;

        // On failure the shared environment is dropped so the next attempt builds a fresh one
        // instead of reusing one that just failed. Passing force is what lets a failed pinned tab
        // close at all.
        if (start.Verdict != EmbeddedBrowserStart.Started || start.Core is not { } core)
        {
            _environment = null;
            CloseTab(tab, force: true);
            if (_tabs.Count == 0) ShowBrowserUnavailable(true);
            return EmbeddedBrowserStart.Failed;
        }

        // Later tabs start against this stored environment, so they all share the one profile
        // directory.
        _environment = start.Environment;
        WireTab(tab, core);

        // A pinned first tab takes any pending navigation (a tipper link)
        // in place of its own home, so the link is not fetched twice.
        var target = pinned ? _navigator.TakePending() ?? url : url;

        core.Navigate(target.AbsoluteUri);
        // The tab may have been closed during the await, for example by its close button. The
        // check keeps a removed tab from becoming active.
        if (activate && _tabs.Contains(tab)) ActivateTab(tab);
        return EmbeddedBrowserStart.Started;
    }

    private void ActivateTab(StoreTab tab)
    {
        _activeTab = tab;
        foreach (var current in _tabs)
        {
            var active = ReferenceEquals(current, tab);
            current.View.Visibility = active ? Visibility.Visible : Visibility.Collapsed;
            current.Button.IsChecked = active;
        }

        HoverUrl.Clear();
        RefreshChrome();
    }

    // The pinned first tab is the only surface when the runtime is
    // unavailable; ordinary tabs close normally.
    private void CloseTab(StoreTab tab, bool force = false)
    {
        if (tab.Pinned && !force) return;

        var index = _tabs.IndexOf(tab);
        _tabs.Remove(tab);
        TabsHost.Children.Remove(tab.Button);
        BrowserHost.Children.Remove(tab.View);
        tab.View.Close();

        // The neighbour before the closed tab becomes active. With three tabs, closing index 2
        // activates the new index 1, and closing index 0 activates the new index 0. When the
        // closed tab was not active, the active tab is kept.
        if (ReferenceEquals(_activeTab, tab) && _tabs.Count > 0)
            ActivateTab(_tabs[Math.Clamp(index - 1, 0, _tabs.Count - 1)]);
    }

    private void WireTab(StoreTab tab, CoreWebView2 core)
    {
        // The hover chip shows only for the active tab, so hovering over a background tab does not
        // change it.
        HoverUrl.Attach(core, isCurrent: () => ReferenceEquals(tab, _activeTab));

        // target="_blank" and the like is handled in place: a page that
        // asks for a window gets a tab. A URI that does not parse is left
        // to the default handling, and a web URL whose tab fails to start
        // opens in the default browser: a link that silently does nothing
        // is the original bug, in reverse.
        core.NewWindowRequested += async (sender, args) =>
        {
            try
            {
                // A URI that does not parse is left unhandled, so WebView2 falls back to its
                // default window handling. Handled is set only once a tab will be attempted.
                if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var target)) return;
                args.Handled = true;
                // Only a Faulted start opens the external browser. A Busy result keeps the
                // half-made tab and launches nothing.
                if (await CreateTabAsync(target, activate: true) == EmbeddedBrowserStart.Failed
                    && (target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeHttp))
                    _ = Launcher.LaunchUriAsync(target);
            }
            catch (Exception ex)
            {
                OnHandlerFailed(nameof(core.NewWindowRequested), ex);
            }
        };

        core.DownloadStarting += (_, args) => OnDownloadStarting(tab, args);

        // Only the active tab refreshes the chrome. Background tabs update their own history
        // silently, and ActivateTab refreshes when one of them comes forward.
        core.HistoryChanged += (_, _) =>
        {
            if (ReferenceEquals(tab, _activeTab)) RefreshChrome();
        };
        core.SourceChanged += (_, _) =>
        {
            if (ReferenceEquals(tab, _activeTab)) RefreshChrome();
        };
        core.DocumentTitleChanged += (_, _) =>
        {
            if (!tab.Pinned) // the pinned tab keeps its fixed title
            {
                var title = core.DocumentTitle;
                // An empty title keeps the previous one, which at first is the host name set on
                // creation.
                if (!string.IsNullOrEmpty(title)) tab.TitleText.Text = title;
            }
        };
        tab.View.NavigationCompleted += async (_, args) =>
        {
            try { await OnTabNavigationCompletedAsync(tab, args); }
            catch (Exception ex) { OnHandlerFailed(nameof(tab.View.NavigationCompleted), ex); }
        };
    }

    private void RefreshChrome()
    {
        var core = _activeTab?.View.CoreWebView2;
        // The state chosen decides what each hover explains.
        var state = core is not null
            ? StoreWhyNot.Browser.Ready
            : BrowserUnavailablePanel.Visibility == Visibility.Visible
                ? StoreWhyNot.Browser.Failed
                : StoreWhyNot.Browser.Starting;
        // The state is Ready only once the active tab has a core. Before that it is Failed
        // while the panel shows, and otherwise Starting.
        DisabledReason.SetText(BackButton, Say(StoreWhyNot.Back(state, core?.CanGoBack ?? false)));
        DisabledReason.SetText(ForwardButton, Say(StoreWhyNot.Forward(state, core?.CanGoForward ?? false)));
        AddressBox.Text = core?.Source ?? string.Empty;
        var canBookmark = IsWebUrl(core?.Source, out var currentUrl);
        DisabledReason.SetText(StarButton, Say(StoreWhyNot.Bookmark(state, canBookmark)));
        // canBookmark is true only when Source parsed as a web URL, so core and Source are
        // non-null inside this branch.
        StarIcon.Glyph = canBookmark && _bookmarks.Contains(core!.Source!)
            ? "\uE735" // solid star: bookmarked
            : "\uE734"; // outline star
        DisabledReason.SetText(SetHomePageMenuItem, Say(StoreWhyNot.SetHome(state, canBookmark)));
        // Reset depends only on the stored setting, not on browser state, so it is enabled only
        // while a custom home is stored.
        DisabledReason.SetText(ResetHomePageMenuItem, Say(StoreWhyNot.ResetHome(_settings.Current.StoreHomeUrl is not null)));
    }

    // Words, or nothing. A nothing disables the control plainly, which is
    // turning forward on a page that has no forward history - not an
    // excuse.
    private string? Say(ReasonKey? reason) => ReasonText.Of(reason, _strings);

    private void ShowBrowserUnavailable(bool shown)
    {
        BrowserUnavailablePanel.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        RefreshChrome();
    }

    private void OnStarClick(object sender, RoutedEventArgs e)
    {
        var core = _activeTab?.View.CoreWebView2;
        // An empty or missing Source gives nothing to bookmark. Clicking again on a bookmarked URL
        // removes it, so the star toggles.
        if (core?.Source is not { Length: > 0 } url) return;
        if (_bookmarks.Contains(url)) _bookmarks.Remove(url);
        else
        {
            // A page without a title is bookmarked under its URL.
            var title = core.DocumentTitle is { Length: > 0 } t ? t : url;
            _bookmarks.Add(new StoreBookmark(title, url));
        }
        RebuildBookmarks();
        RefreshChrome();
    }

    private void RebuildBookmarks()
    {
        BookmarksHost.Children.Clear();
        foreach (var bookmark in _bookmarks.Bookmarks)
            BookmarksHost.Children.Add(BuildBookmarkRow(bookmark));
        NoBookmarksText.Visibility = _bookmarks.Bookmarks.Count == 0
            ? Visibility.Visible
            : Visibility.Collapsed;
    }

    private Button BuildBookmarkRow(StoreBookmark bookmark)
    {
        var row = new Grid { ColumnSpacing = 6 };
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var star = new FontIcon { Glyph = "\uE735", FontSize = 11 };
        var title = new TextBlock
        {
            Text = bookmark.Title,
            FontSize = 12,
            TextTrimming = TextTrimming.CharacterEllipsis,
            VerticalAlignment = VerticalAlignment.Center,
        };
        Grid.SetColumn(title, 1);
        row.Children.Add(star);
        row.Children.Add(title);

        var removeButton = new Button
        {
            Style = (Style)Resources["StudioSubtleButton"],
            Content = new FontIcon { Glyph = "\uE711", FontSize = 9 },
            Padding = new Thickness(4),
        };
        AutomationProperties.SetName(removeButton, _strings["Store_RemoveBookmarkAutomationName"]);
        removeButton.Click += (_, _) =>
        {
            // Removal is by URL, so it works even after the same URL has been re-added under
            // another title.
            _bookmarks.Remove(bookmark.Url);
            RebuildBookmarks();
            RefreshChrome();
        };
        Grid.SetColumn(removeButton, 2);
        row.Children.Add(removeButton);

        var button = new Button
        {
            Style = (Style)Resources["StudioSubtleButton"],
            Content = row,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Padding = new Thickness(8, 6, 4, 6),
        };
        AutomationProperties.SetName(button, bookmark.Title);
        // A bookmark opens in the active tab. Nothing happens while no tab has a started browser.
        button.Click += (_, _) => _activeTab?.View.CoreWebView2?.Navigate(bookmark.Url);
        return button;
    }

    private void OnViewOnStoreClicked(object sender, RoutedEventArgs e)
    {
        if (sender is FrameworkElement { DataContext: ImportItemViewModel row })
        {
            Intake.OpenInStore(row); // jump to the archive's own store page
        }
    }

    private void OnDismissFinishedClick(object sender, RoutedEventArgs e) => Intake.DismissFinished();
    private void OnHomeClick(object sender, RoutedEventArgs e) => HomeRequested?.Invoke(this, EventArgs.Empty);

    private void OnBackClick(object sender, RoutedEventArgs e)
    {
        if (_activeTab?.View.CoreWebView2 is { CanGoBack: true } core) core.GoBack();
    }

    private void OnForwardClick(object sender, RoutedEventArgs e)
    {
        if (_activeTab?.View.CoreWebView2 is { CanGoForward: true } core) core.GoForward();
    }

    private void OnReloadClick(object sender, RoutedEventArgs e) => _activeTab?.View.CoreWebView2?.Reload();

    private async void OnNewTabClick(object sender, RoutedEventArgs e)
    {
        try { await CreateTabAsync(HomePageUri, activate: true); }
        catch (Exception ex) { OnHandlerFailed(nameof(OnNewTabClick), ex); }
    }

    // The main click jumps to home; the flyout beside it sets home, and
    // resets back to the Booth default: two actions, kept apart so a
    // stray click never rewrites the preference.
    private void OnHomePageClick(SplitButton sender, SplitButtonClickEventArgs args)
    {
        _activeTab?.View.CoreWebView2?.Navigate(HomePageUri.AbsoluteUri);
    }

    private void OnSetHomePageClick(object sender, RoutedEventArgs e)
    {
        if (_activeTab?.View.CoreWebView2 is { } core && IsWebUrl(core.Source, out var uri))
        {
            // The normalised AbsoluteUri is stored, not the raw Source text. HomePageUri later
            // re-checks it with IsWebUrl.
            _settings.Update(s => s with { StoreHomeUrl = uri!.AbsoluteUri });
            RefreshChrome();
        }
    }

    private void OnResetHomePageClick(object sender, RoutedEventArgs e)
    {
        _settings.Update(s => s with { StoreHomeUrl = null });
        RefreshChrome();
    }

    private void OnBoothClick(object sender, RoutedEventArgs e) =>
        _activeTab?.View.CoreWebView2?.Navigate(BoothHomeUrl);
    private void OnJinxxyClick(object sender, RoutedEventArgs e) =>
        _activeTab?.View.CoreWebView2?.Navigate(JinxxyHomeUrl);
    private void OnNexyyClick(object sender, RoutedEventArgs e) =>
        _activeTab?.View.CoreWebView2?.Navigate(NexyyHomeUrl);
    private void OnGumroadClick(object sender, RoutedEventArgs e) =>
        _activeTab?.View.CoreWebView2?.Navigate(GumroadVrchatUrl);

    private void OnAddressKeyDown(object sender, Microsoft.UI.Xaml.Input.KeyRoutedEventArgs e)
    {
        if (e.Key != VirtualKey.Enter) return;
        if (_activeTab?.View.CoreWebView2 is not { } core) return;

        var text = AddressBox.Text.Trim();
        if (text.Length == 0) return;
        // Bare "booth.pm/..." gets the scheme the WebBrowser control
        // also assumed; anything that still won't parse is ignored
        // rather than guessed at.
        if (!text.Contains("://", StringComparison.Ordinal))
            text = "https://" + text;
        if (Uri.TryCreate(text, UriKind.Absolute, out var uri)
            && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp))
        {
            core.Navigate(uri.AbsoluteUri);
        }
    }

    // On a store's product page, records the page - with its og:image
    // preview when there is one - for the recent-page tracker.
    private async Task OnTabNavigationCompletedAsync(StoreTab tab, CoreWebView2NavigationCompletedEventArgs args)
    {
        // This is cleared first, so a failed or non-product navigation leaves no stale product.
        // Otherwise a download started afterwards would be credited to the previous product page.
        tab.CurrentProductPage = null;
        var core = tab.View.CoreWebView2;
        if (!args.IsSuccess
            || core is null
            || !Uri.TryCreate(core.Source, UriKind.Absolute, out var pageUri)
            || !StoreUrls.TryParseProductPage(pageUri, out var store, out var productId)) return;

        Uri? preview = null;
        try
        {
            // Page content is untrusted: ExecuteScriptAsync
            // returns its result as JSON, and an absent tag is an empty
            // string rather than an error.
            var json = await core.ExecuteScriptAsync(OgImageScript);
            // The script result arrives as a JSON string literal, so this unwraps it to the plain
            // text. Any COM or JSON failure here only leaves the preview empty; the page is still
            // recorded.
            var raw = JsonSerializer.Deserialize<string>(json);
            // Only absolute https URLs are kept as previews. Relative, http or other schemes give
            // no thumbnail.
            if (!string.IsNullOrEmpty(raw)
                && Uri.TryCreate(raw, UriKind.Absolute, out var candidate)
                && candidate.Scheme == Uri.UriSchemeHttps)
            {
                preview = candidate;
            }
        }
        catch (Exception ex) when (ex is System.Runtime.InteropServices.COMException
                                   or System.Text.Json.JsonException)
        {
        }

        var metadata = new StorePageMetadata
        {
            Store = store,
            ProductId = productId!,
            Url = pageUri,
            Title = core.DocumentTitle,
            ThumbnailUrl = preview,
            ViewedAt = _time.GetUtcNow(),
        };
        tab.CurrentProductPage = metadata;
        _tracker.Record(metadata);
    }

    // WebView2 acquires the downloaded file itself, so there is no
    // request/response stream for the downloader to copy from: the
    // download is redirected into the temporary cache and handed to the
    // existing intake pipeline on completion.
    private void OnDownloadStarting(StoreTab tab, CoreWebView2DownloadStartingEventArgs args)
    {
        var download = args.DownloadOperation;
        // The product page is captured when the download starts. Completion is credited to this
        // page even if the tab has navigated away in the meantime.
        var page = tab.CurrentProductPage;
        // The redirect must happen before BeginBrowserDownload, so the intake item is keyed on the
        // final cache path. CompleteBrowserDownload and ReleaseBrowserDownload later receive that
        // same path through op.ResultFilePath.
        RedirectToCacheFolder(args);

        var item = _intake.BeginBrowserDownload(args.ResultFilePath, page);
        // The progress handler reports by item id, and the initial report below covers bytes
        // received before it was attached.
        download.BytesReceivedChanged += (op, _) =>
            _intake.ReportDownloadProgress(item.Id, op.BytesReceived, TotalBytes(op));
        // Report the progress so far once up front; the event above only
        // fires on later changes.
        _intake.ReportDownloadProgress(item.Id, download.BytesReceived, TotalBytes(download));

        download.StateChanged += (op, _) =>
        {
            // Only Completed and Interrupted are acted on. Other state changes leave the intake
            // item untouched.
            if (op.State == CoreWebView2DownloadState.Completed)
            {
                _intake.CompleteBrowserDownload(op.ResultFilePath, page);
            }
            else if (op.State == CoreWebView2DownloadState.Interrupted)
            {
                _intake.ReleaseBrowserDownload(op.ResultFilePath);
            }
        };
    }

    /// <summary>
    /// WebView2 reports a total of 0 when the size is unknown. That maps to null, which the intake
    /// can show as an indeterminate bar.
    /// </summary>
    private static long? TotalBytes(CoreWebView2DownloadOperation op) =>
        op.TotalBytesToReceive > 0 ? op.TotalBytesToReceive : null;

    private void RedirectToCacheFolder(CoreWebView2DownloadStartingEventArgs args)
    {
        try
        {
            var cache = LibraryStorage.ResolveDownloadCache(_settings.Current, _paths);
            Directory.CreateDirectory(cache);
            // Only the suggested file name is kept, and its directory is replaced by the cache
            // folder. For example, a suggested path ending in "pack.zip" becomes
            // "<cache>/pack.zip", or a numbered name if that file already exists.
            args.ResultFilePath = UniquePath(Path.Combine(cache, Path.GetFileName(args.ResultFilePath)));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or ArgumentException)
        {
            // Fall back to the suggested location rather than refusing.
        }
    }

    // A file of the same name may still sit in the cache (a re-download,
    // or the same product fetched twice), so a clash gets a numbered name
    // rather than landing on the existing file.
    private static string UniquePath(string path)
    {
        // The counter starts at 1 and takes the first free name. If "pack.zip" exists, the result
        // is "pack (1).zip", then "pack (2).zip", and so on. The loop runs until a free name turns
        // up.
        if (!File.Exists(path)) return path;

        var directory = Path.GetDirectoryName(path)!;
        var stem = Path.GetFileNameWithoutExtension(path);
        var extension = Path.GetExtension(path);
        for (var n = 1; ; n++)
        {
            var candidate = Path.Combine(directory, $"{stem} ({n}){extension}");
            if (!File.Exists(candidate)) return candidate;
        }
    }

    // One entry per open tab. The pinned first tab hosts the browser's
    // home; every other tab can be closed.
    private sealed class StoreTab
    {
        public required WebView2 View { get; init; }
        public required ToggleButton Button { get; init; }
        public required TextBlock TitleText { get; init; }
        public bool Pinned { get; init; }
        public StorePageMetadata? CurrentProductPage { get; set; }
    }
}
