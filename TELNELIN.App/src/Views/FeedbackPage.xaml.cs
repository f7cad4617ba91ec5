using Windows.System;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.Core.Browser;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Web.WebView2.Core;
using Button = Microsoft.UI.Xaml.Controls.Button;

namespace TELNELIN.App.Views;

/// <summary>
/// The app's embedded portal pane. The hosting site's chrome is an app concern, so it is hidden from the URL itself
/// (<c>hideMenu</c>/<c>hideLogo</c>), while the portal is put back inside the app with its own
/// Feedback · Roadmap · What's new switcher.
/// </summary>
public sealed partial class FeedbackPage : Page, ITitleBarHost
{
    private const string DefaultPortalUrl = "https://portal.example/";

    private const string PortalQuery = "?hideMenu=true&hideLogo=true";

    private const string RoadmapPath = "roadmap";

    private const string WhatsNewPath = "changelog";

    public event EventHandler? HomeRequested;

    public UIElement TitleBarDragRegion => TitleBarArea;

    private readonly AppPaths _paths;

    private readonly IAppSettingsService _settings;

    private CoreWebView2Environment? _environment;

    private WebView2? _browser;

    private bool _browserStarted;

    public FeedbackPage()
    {
        _paths = App.Services.GetRequiredService<AppPaths>();
        _settings = App.Services.GetRequiredService<IAppSettingsService>();

        InitializeComponent();
        // The page carries the skin's resource overrides (ThemeSettings.AttachSkin).
        ThemeSettings.AttachSkin(Resources);
        FeedbackTab.IsChecked = true;
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded fires again whenever the page is re-attached; the browser is started only once per instance.
        try
        {
            // The flag is set before awaiting so a second Loaded during startup cannot start
            // another browser.
            if (_browserStarted)
            {
                return;
            }

            _browserStarted = true;

            await StartBrowserAsync();
        }
        catch (Exception ex)
        {
            OnHandlerFailed(nameof(OnLoaded), ex);
        }
    }

    private async void OnBrowserRetryClick(object sender, RoutedEventArgs e)
    {
        try
        {
            await StartBrowserAsync();
        }
        catch (Exception ex)
        {
            OnHandlerFailed(nameof(OnBrowserRetryClick), ex);
        }
    }

    private void OnHandlerFailed(string handler, Exception ex)
    {
        SetupLog.Write(_paths, $"feedback browser: {handler} failed{Environment.NewLine}{ex}");
        BrowserUnavailablePanel.Visibility = Visibility.Visible;
    }

    private async Task StartBrowserAsync()
    {
        BrowserUnavailablePanel.Visibility = Visibility.Collapsed;

        // Any earlier WebView2 is closed and removed first, so the host holds at most one browser
        // at a time.
        TearDownBrowser();

        var browser = new WebView2();
        _browser = browser;
        BrowserHost.Children.Add(browser);

        var result = await WebViewStartup.StartAsync(_paths, browser, _environment, _paths.WebViewProfileDirectory, "feedback");
        // A later StartBrowserAsync (retry) supersedes this one; returning here leaves the newer
        // attempt's browser and panel state untouched.
        if (result.Verdict == EmbeddedBrowserStart.Withdrawn)
        {
            // Superseded - nothing to show, and the newer attempt's outcome is the one that counts.
            return;
        }

        if (result.Verdict != EmbeddedBrowserStart.Started || result.Core is not { } core)
        {
            // The cached environment is dropped after a failure so the next retry creates a fresh
            // one instead of reusing a broken one.
            _environment = null;
            TearDownBrowser();
            BrowserUnavailablePanel.Visibility = Visibility.Visible;
            return;
        }

        _environment = result.Environment;
        core.NewWindowRequested += OnNewWindowRequested;

        // Each start creates a new WebView2, so the hover chip is attached to the new core.
        HoverUrl.Attach(core);

        core.SourceChanged += (_, _) => UpdateTabChecks();

        // The first load always opens the Feedback tab, matching FeedbackTab.IsChecked set in the
        // constructor.
        core.Navigate(PortalUri(string.Empty).AbsoluteUri);
    }

    private void TearDownBrowser()
    {
        HoverUrl.Clear();
        BrowserHost.Children.Clear();

        _browser?.Close();
        _browser = null;
    }

    private Uri PortalUri(string path)
    {
        // The configured portal address is used only when it is an absolute http(s) URL; otherwise the default portal.
        if (!Uri.TryCreate(_settings.Current.FeedbackPortalUrl, UriKind.Absolute, out var root)
            || (root.Scheme != Uri.UriSchemeHttps && root.Scheme != Uri.UriSchemeHttp))
        {
            root = new Uri(DefaultPortalUrl);
        }

        return new Uri(root, path + PortalQuery);
    }

    private void OnNewWindowRequested(CoreWebView2 sender, CoreWebView2NewWindowRequestedEventArgs e)
    {
        // New windows are never opened inside the app; an http(s) destination opens in the default browser instead.
        e.Handled = true;
        if (Uri.TryCreate(e.Uri, UriKind.Absolute, out var target)
            && (target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeHttp))
        {
            _ = Launcher.LaunchUriAsync(target);
        }
    }

    private void UpdateTabChecks()
    {
        // Follows in-portal navigation so an in-portal link into /roadmap or /changelog keeps the matching tab lit.
        var source = _browser?.CoreWebView2?.Source;
        // A missing or unparseable source yields an empty path, which lights only the Feedback
        // tab.
        var path = source is not null && Uri.TryCreate(source, UriKind.Absolute, out var uri)
            ? uri.AbsolutePath.Trim('/')
            : string.Empty;
        SetTabChecks(path);
    }

    private void SetTabChecks(string path)
    {
        RoadmapTab.IsChecked = path.StartsWith(RoadmapPath, StringComparison.OrdinalIgnoreCase);
        WhatsNewTab.IsChecked = path.StartsWith(WhatsNewPath, StringComparison.OrdinalIgnoreCase);
        // Feedback is lit exactly when neither other tab matches, so one tab is always checked.
        FeedbackTab.IsChecked = RoadmapTab.IsChecked != true && WhatsNewTab.IsChecked != true;
    }

    private void OnFeedbackTabClick(object sender, RoutedEventArgs e) => NavigateTo(string.Empty);

    private void OnRoadmapTabClick(object sender, RoutedEventArgs e) => NavigateTo(RoadmapPath);

    private void OnWhatsNewTabClick(object sender, RoutedEventArgs e) => NavigateTo(WhatsNewPath);

    private void NavigateTo(string path)
    {
        if (_browser?.CoreWebView2 is { } core)
        {
            core.Navigate(PortalUri(path).AbsoluteUri);
        }

        // Tabs are updated even when no browser core exists, so the clicked tab still shows as
        // selected.
        SetTabChecks(path);
    }

    private void OnReloadClick(object sender, RoutedEventArgs e) => _browser?.CoreWebView2?.Reload();

    private void OnHomeClick(object sender, RoutedEventArgs e) => HomeRequested?.Invoke(this, EventArgs.Empty);
}
