using System;
using System.Globalization;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Storage;
using TELNELIN.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.Web.WebView2.Core;
using Windows.System;

namespace TELNELIN.App.Views;

/// <summary>
/// The sales and billing surface: Free, Pro and Commercial columns over a scrim. A chosen plan opens
/// the hosted checkout in-app; the worker confirms the purchase and the license is activated before
/// the plan is shown as done. An entitled Pro customer is offered the Commercial upgrade confirm
/// instead (<see cref="BeginPurchase"/>).
/// </summary>
public sealed partial class PurchaseOverlay : UserControl
{
    /// <summary>
    /// Fixed fallback prices, used until a stored or fetched price table is available. Bundled so
    /// the overlay renders even with no connection.
    /// </summary>
    private const string FreePrice = "$0";
    private const string ProMonthlyPrice = "$9.99";
    private const string ProYearlyPrice = "$99.99";
    private const string CommercialMonthlyPrice = "$19.99";
    private const string CommercialYearlyPrice = "$199.99";
    /// <summary>
    /// 99.99 / 12 = 8.3325, shown as 8.33, and 199.99 / 12 = 16.6658, shown as 16.67. These must
    /// stay in step with the yearly constants above, since nothing derives them.
    /// </summary>
    private const string ProYearlyEquivalent = "$8.33";
    private const string CommercialYearlyEquivalent = "$16.67";
    private const string FallbackCurrency = "USD";

    private readonly IPurchaseWorkerClient _worker;
    private readonly IDisplayPricesStore _pricesStore;
    private readonly IPurchaseFlowService _purchaseFlow;
    private readonly IPlanUpgradeService _upgrades;
    private readonly ILicenseService _license;
    private readonly LicensingOptions _options;
    private readonly AppPaths _paths;
    private readonly ILocalizedStrings _strings;

    private enum Stage
    {
        Choosing,
        ConfirmUpgrade,
        CheckingOut,
        Finishing,
        Done,
        Failed,
    }

    /// <summary>What the Try again button re-runs.</summary>
    private enum RetryAction
    {
        None,
        RestartCheckout,
        RerunCompletion,
        RerunUpgrade,
        ReopenReceipt,
    }

    private Stage _stage = Stage.Choosing;
    private RetryAction _retryAction = RetryAction.None;

    /// <summary>The plan the last checkout was started for; Try again restarts it.</summary>
    private PurchaseProduct _selectedProduct = PurchaseProduct.Pro;

    /// <summary>
    /// The WebView2 environment shared by every page this overlay opens; cleared when a start fails.
    /// </summary>
    private CoreWebView2Environment? _environment;

    private WebView2? _checkoutView;

    /// <summary>Whether the open page is a portal/receipt page rather than checkout.</summary>
    private bool _receiptMode;
    private string? _checkoutId;
    private string? _customerSessionToken;
    private Uri? _portalUrl;
    private Uri? _receiptUrl;
    /// <summary>
    /// True while a completion or upgrade is awaiting. It drives the close warning and the resume
    /// on reopen.
    /// </summary>
    private bool _finishingInFlight;
    private bool _closeWarned;

    public PurchaseOverlay()
    {
        // Services are resolved before InitializeComponent because UpdatePrices below already
        // needs _strings.
        _worker = App.Services.GetRequiredService<IPurchaseWorkerClient>();
        _pricesStore = App.Services.GetRequiredService<IDisplayPricesStore>();
        _purchaseFlow = App.Services.GetRequiredService<IPurchaseFlowService>();
        _upgrades = App.Services.GetRequiredService<IPlanUpgradeService>();
        _license = App.Services.GetRequiredService<ILicenseService>();
        _options = App.Services.GetRequiredService<LicensingOptions>();
        _paths = App.Services.GetRequiredService<AppPaths>();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();

        InitializeComponent();

        // Hovering the current plan shows why it cannot be chosen.
        DisabledReason.SetText(CurrentPlanButton, ReasonText.Of(ShellWhyNot.CurrentPlan(), _strings));

        // Skin this view's resources only.
        DesignSystem.ThemeSettings.AttachSkin(Resources);

        // Shows the bundled dollar zero until a stored or fetched table supplies the currency.
        FreeAmount.Text = FreePrice;
        UpdatePrices();
    }

    /// <summary>Move keyboard focus into the overlay after activation.</summary>
    public void FocusOverlay()
    {
        Focus(FocusState.Programmatic);
    }

    /// <summary>
    /// Start the purchase journey: resume an in-flight completion, show the done state for a
    /// Commercial customer, the Commercial upgrade confirm for an entitled customer, or the plan
    /// picker otherwise. The first call also loads the price table.
    /// </summary>
    public void BeginPurchase()
    {
        // Each journey starts with a fresh two-step close warning.
        _closeWarned = false;
        CloseWarningText.Visibility = Visibility.Collapsed;

        // Prices are requested once per overlay instance. Reopening the overlay does not fetch
        // them again.
        if (!_pricesRequested)
        {
            _pricesRequested = true;
            _ = LoadPricesAsync();
        }

        // A completion or upgrade that is still running is shown again instead of starting a
        // second one.
        if (_finishingInFlight)
        {
            ShowStage(Stage.Finishing);
            return;
        }

        var snapshot = _license.Current;
        // This is checked before IsEntitled, so a Commercial customer sees the done state rather
        // than the upgrade confirm.
        if (snapshot.IsCommercialEntitled)
        {
            ShowDone(upgraded: true);
            return;
        }

        ShowStage(snapshot.IsEntitled ? Stage.ConfirmUpgrade : Stage.Choosing);
    }

    /// <summary>
    /// Open the customer portal in the overlay, unless a completion is still running.
    /// </summary>
    public void BeginPortal(Uri? portalUrl)
    {
        _closeWarned = false;
        CloseWarningText.Visibility = Visibility.Collapsed;

        if (_finishingInFlight)
        {
            ShowStage(Stage.Finishing);
            return;
        }

        // Portal pages open in receipt mode: no back button, and their load failures are ignored.
        _ = OpenBrowserAsync(portalUrl, receipt: true);
    }

    // === Choosing ==========================================================================

    private BillingInterval SelectedInterval =>
        YearlyToggle.IsChecked == true ? BillingInterval.Year : BillingInterval.Month;

    private void OnIntervalClick(object sender, RoutedEventArgs e)
    {
        // The two toggles act as one choice. Both states are set explicitly because each
        // ToggleButton flips itself on click, and clicking the checked one would otherwise uncheck
        // it.
        var monthly = sender == MonthlyToggle;
        MonthlyToggle.IsChecked = monthly;
        YearlyToggle.IsChecked = !monthly;
        UpdatePrices();
    }

    private DisplayPrices? _prices;
    private bool _pricesRequested;

    /// <summary>
    /// Begins with the last table this device saw, so amounts show in the remembered currency from
    /// the first frame, then lets the worker's table win when it differs.
    /// </summary>
    private async Task LoadPricesAsync()
    {
        // Load can return null on a device that has never stored a table. The bundled constants
        // then stay on screen until the worker answers.
        _prices = _pricesStore.Load();
        if (_prices is not null)
        {
            FreeAmount.Text = FormatZero(_prices.Currency);
            UpdatePrices();
        }

        var remote = await _worker.GetPricesAsync();
        // A missing worker table, or one equal to the stored table, leaves the current amounts as
        // they are and saves nothing.
        if (remote is null || remote == _prices)
        {
            return;
        }

        _prices = remote;
        // Saved so the next launch starts from this currency.
        _pricesStore.Save(remote);
        FreeAmount.Text = FormatZero(remote.Currency);
        UpdatePrices();
    }

    private void UpdatePrices()
    {
        var yearly = SelectedInterval == BillingInterval.Year;
        var unit = yearly ? _strings["Purchase_PerYear"] : _strings["Purchase_PerMonth"];

        // The fee note names the currency.
        PriceFoot.Text = _strings.Format("Purchase_PriceFoot", _prices?.Currency ?? FallbackCurrency);

        ProAmount.Text = AmountText(PurchaseProduct.Pro, yearly, ProMonthlyPrice, ProYearlyPrice);
        CommercialAmount.Text = AmountText(PurchaseProduct.Commercial, yearly, CommercialMonthlyPrice, CommercialYearlyPrice);
        ProPer.Text = unit;
        CommercialPer.Text = unit;

        // The sub line is always filled: the monthly equivalent when yearly, the billed-monthly note
        // otherwise, so the amounts above hold still across the switch.
        ProSub.Text = yearly ? Equivalent("Purchase_ProYearlySub", PurchaseProduct.Pro, ProYearlyEquivalent) : _strings["Purchase_BilledMonthly"];
        CommercialSub.Text = yearly ? Equivalent("Purchase_CommercialYearlySub", PurchaseProduct.Commercial, CommercialYearlyEquivalent) : _strings["Purchase_BilledMonthly"];
    }

    private string AmountText(PurchaseProduct product, bool yearly, string usdMonthly, string usdYearly)
    {
        var interval = yearly ? BillingInterval.Year : BillingInterval.Month;
        return _prices is not null
            ? FormatAmount(_prices.Currency, _prices.Amount(product, interval))
            : (yearly ? usdYearly : usdMonthly);
    }

    private string Equivalent(string resource, PurchaseProduct product, string usdEquivalent)
    {
        var amount = _prices is null
            ? usdEquivalent
            : FormatMonthlyEquivalent(_prices.Currency, _prices.Amount(product, BillingInterval.Year));
        return string.Format(CultureInfo.CurrentCulture, _strings[resource], amount);
    }

    /// <summary>
    /// A currency's display symbol and whether it has no minor unit. A currency not named below is
    /// shown with its own code as the prefix.
    /// </summary>
    private static (string Symbol, bool ZeroDecimal) CurrencyDisplay(string currency)
    {
        // The case that matches FallbackCurrency is the plain dollar sign. Any unlisted code
        // becomes a prefix such as the code followed by a space.
        return currency switch
        {
            FallbackCurrency => ("$", ZeroDecimal: false),
            "EUR" => ("€", false),
            "GBP" => ("£", false),
            "JPY" => ("¥", true),
            "AUD" => ("A$", false),
            "CAD" => ("CA$", false),
            _ => (currency + " ", false),
        };
    }

    /// <summary>Format minor units as the display currency shows them, never rounded away.</summary>
    private static string FormatAmount(string currency, int minorUnits)
    {
        var (symbol, zeroDecimal) = CurrencyDisplay(currency);
        // Zero-decimal currencies carry whole units already. Otherwise 999 minor units become
        // 9.99. The group and decimal separators follow the current culture.
        var major = zeroDecimal ? minorUnits : minorUnits / 100m;
        return symbol
            + major.ToString(zeroDecimal ? "N0" : "N2", CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// A yearly price shown as its monthly equivalent. Zero-decimal currencies round to whole units.
    /// </summary>
    private static string FormatMonthlyEquivalent(string currency, int yearlyMinorUnits)
    {
        var (symbol, zeroDecimal) = CurrencyDisplay(currency);
        var major = zeroDecimal ? yearlyMinorUnits : yearlyMinorUnits / 100m;
        // Rounds the monthly share of a yearly price: 9999 minor units gives 99.99 / 12 = 8.3325,
        // shown as 8.33. For a zero-decimal currency, 12000 gives 1000.
        var monthly = Math.Round(major / 12m, zeroDecimal ? 0 : 2, MidpointRounding.AwayFromZero);
        return symbol + monthly.ToString(zeroDecimal ? "N0" : "N2", CultureInfo.CurrentCulture);
    }

    private static string FormatZero(string currency)
    {
        var (symbol, _) = CurrencyDisplay(currency);
        // Free is always zero, so no amount formatting is needed, only the currency symbol.
        return symbol + "0";
    }

    private void OnChooseProClick(object sender, RoutedEventArgs e)
    {
        _ = StartCheckoutAsync(PurchaseProduct.Pro);
    }

    private void OnChooseCommercialClick(object sender, RoutedEventArgs e)
    {
        _ = StartCheckoutAsync(PurchaseProduct.Commercial);
    }

    private async Task StartCheckoutAsync(PurchaseProduct product)
    {
        _selectedProduct = product;
        // The progress stage covers the wait for session creation. Earlier status copy is cleared.
        ShowStage(Stage.Finishing);
        StatusText.Text = "";

        try
        {
            var result = await _worker.CreateCheckoutAsync(product, SelectedInterval);
            // A null result, any outcome other than Created, or a missing session all count as
            // failure. Only RateLimited gets its own copy.
            if (result?.Outcome != CheckoutCreateOutcome.Created || result.Session is not { } session)
            {
                ShowFailed(result?.Outcome == CheckoutCreateOutcome.RateLimited ? "Purchase_RateLimited" : "Purchase_CheckoutUnavailable", RetryAction.RestartCheckout);
                return;
            }

            _checkoutId = session.Id;
            await OpenBrowserAsync(session.Url, receipt: false);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            ShowFailed("Purchase_CheckoutUnavailable", RetryAction.RestartCheckout);
        }
    }

    // === Browser ===========================================================================

    /// <summary>Return from the browser to the plan picker without buying.</summary>
    private void OnBackToPlansClick(object sender, RoutedEventArgs e)
    {
        TearDownBrowser();
        ShowStage(Stage.Choosing);
    }

    /// <summary>Load one hosted checkout/customer page into the overlay.</summary>
    private async Task OpenBrowserAsync(Uri? url, bool receipt)
    {
        // Declared outside the try block so the catch can tell whether this call's view still owns
        // the host.
        WebView2? webView = null;
        try
        {
            // Set before any await, so the navigation handlers treat the page correctly from its
            // first event.
            _receiptMode = receipt;
            if (receipt)
            {
                _receiptUrl = url;
            }

            // Portal and receipt pages are not reached from the picker, so they have no way back
            // to it.
            BackToPlansButton.Visibility = receipt ? Visibility.Collapsed : Visibility.Visible;

            TearDownBrowser();

            // A fresh WebView2 for every page; the previous one was torn down above.
            webView = new WebView2();
            _checkoutView = webView;
            CheckoutBrowserHost.Children.Add(webView);

            var started = await WebViewStartup.StartAsync(
                _paths,
                webView,
                _environment,
                _paths.CheckoutWebViewProfileDirectory,
                "checkout");
            // Superseded means a newer OpenBrowserAsync call owns the host now, so this call
            // leaves the stage, the environment and the view alone.
            if (started.Verdict == TELNELIN.Core.Browser.EmbeddedBrowserStart.Withdrawn)
            {
                return;
            }

            if (started.Verdict != TELNELIN.Core.Browser.EmbeddedBrowserStart.Started || started.Core is not { } core)
            {
                // The environment is dropped so the next start builds a new one rather than
                // reusing one that failed.
                _environment = null;
                TearDownBrowser();
                ShowBrowserUnavailable(receipt);
                return;
            }

            // Kept so later pages in this overlay share one environment and its profile.
            _environment = started.Environment;

            HoverUrl.Attach(core);

            core.NavigationStarting += OnNavigationStarting;
            core.NavigationCompleted += OnNavigationCompleted;

            // target="_blank" becomes a navigation in the same view instead of a popup window.
            core.NewWindowRequested += (sender, args) =>
            {
                // Marking the request handled suppresses the separate popup window.
                args.Handled = true;
                sender.Navigate(args.Uri);
            };

            ShowStage(Stage.CheckingOut);
            core.Navigate(url.AbsoluteUri);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception)
        {
            // Tear down only this call's own view; a newer call may already own the surface.
            if (ReferenceEquals(_checkoutView, webView))
            {
                TearDownBrowser();
            }

            ShowBrowserUnavailable(receipt);
        }
    }

    /// <summary>
    /// Show the browser-unavailable failure; Try again reopens the receipt page or restarts checkout.
    /// </summary>
    private void ShowBrowserUnavailable(bool receipt)
    {
        ShowFailed("Browser_UnavailableText/Text", receipt ? RetryAction.ReopenReceipt : RetryAction.RestartCheckout);
    }

    /// <summary>
    /// Catch the hosted checkout's success return before it loads: the navigation is cancelled and
    /// its checkout id and customer-session token start the completion.
    /// </summary>
    private void OnNavigationStarting(CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        if (!Uri.TryCreate(args.Uri, UriKind.Absolute, out var uri)
            || !CheckoutSuccessUrl.TryParse(uri, _options.CheckoutSuccessPrefix, out var checkoutId, out var token))
        {
            return;
        }

        // Cancelling keeps the success page from loading inside the view. The checkout id read
        // from the return URL replaces the one stored when the session was created.
        args.Cancel = true;
        _checkoutId = checkoutId;
        _customerSessionToken = token;

        // The browser finishes cancelling the navigation before our async completion runs.
        DispatcherQueue.TryEnqueue(BeginCompletion);
    }

    /// <summary>
    /// A checkout page that fails to load shows the checkout failure. Cancelled navigations (such as
    /// the success return) and portal/receipt pages are left alone.
    /// </summary>
    private void OnNavigationCompleted(CoreWebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        // OperationCanceled also covers the success return cancelled in OnNavigationStarting,
        // which must not read as a failure.
        if (args.IsSuccess || args.WebErrorStatus == CoreWebView2WebErrorStatus.OperationCanceled)
        {
            return;
        }

        // A failure that arrives after the stage has moved on, for example to Finishing, must not
        // overwrite that stage. Portal and receipt pages never show the checkout failure.
        if (_stage != Stage.CheckingOut || _receiptMode)
        {
            return;
        }

        ShowFailed("Purchase_CheckoutUnavailable", RetryAction.RestartCheckout);
    }

    private void TearDownBrowser()
    {
        HoverUrl.Clear();
        CheckoutBrowserHost.Children.Clear();
        // After removal from the tree, Close releases the view's browser resources.
        _checkoutView?.Close();
        _checkoutView = null;
    }

    /// <summary>
    /// Finish a purchase from the captured checkout id and token; without both, the session counts
    /// as rejected.
    /// </summary>
    private void BeginCompletion()
    {
        // The view is removed before the ids are checked, so it is gone even when the session is
        // rejected.
        TearDownBrowser();

        if (string.IsNullOrEmpty(_checkoutId) || string.IsNullOrEmpty(_customerSessionToken))
        {
            // A session with no id or token cannot be completed, so no Try again is offered.
            ShowFailed("Purchase_SessionRejected", RetryAction.None);
            return;
        }

        // Try again re-enters here and reuses the same stored id and token.
        _ = FinishPurchaseAsync(_checkoutId, _customerSessionToken);
    }

    private async Task FinishPurchaseAsync(string checkoutId, string token)
    {
        _finishingInFlight = true;
        ShowStage(Stage.Finishing);
        StatusText.Text = _strings["Purchase_ConfirmingPayment"];

        try
        {
            var result = await _purchaseFlow.CompleteAsync(checkoutId, token, new Progress<PurchasePhase>(phase =>
            {
                StatusText.Text = phase switch
                {
                    PurchasePhase.WaitingForKey => _strings["Purchase_WaitingForKey"],
                    PurchasePhase.Activating => _strings["Purchase_Activating"],
                    _ => _strings["Purchase_ConfirmingPayment"],
                };
            }));

            // Cleared before the result is shown, so a close after this point no longer warns.
            _finishingInFlight = false;
            if (result.Outcome == PurchaseCompletionOutcome.Activated)
            {
                _portalUrl = result.PortalUrl;
                ShowDone(upgraded: false);
                return;
            }

            // The LimitReached case must be tested before the general ActivationFailed case, or it
            // would get the generic activation copy.
            var copy = result is { Outcome: PurchaseCompletionOutcome.ActivationFailed, Activation: ActivationOutcome.LimitReached }
                ? "Purchase_ActivationLimitReached"
                : result is { Outcome: PurchaseCompletionOutcome.ActivationFailed }
                ? "Purchase_ActivationFailed"
                : result.Outcome switch
                {
                    PurchaseCompletionOutcome.KeyTimedOut => "Purchase_KeyTimeout",
                    PurchaseCompletionOutcome.SessionRejected => "Purchase_SessionRejected",
                    PurchaseCompletionOutcome.PaymentNotConfirmed => "Purchase_PaymentNotConfirmed",
                    _ => "Purchase_Unreachable",
                };

            // A rejected session is final. Every other outcome can rerun the completion with the
            // same id and token.
            ShowFailed(copy, result.Outcome == PurchaseCompletionOutcome.SessionRejected ? RetryAction.None : RetryAction.RerunCompletion);
        }
        catch (OperationCanceledException)
        {
            _finishingInFlight = false;
        }
        catch (Exception)
        {
            _finishingInFlight = false;
            ShowFailed("Purchase_Unreachable", RetryAction.RerunCompletion);
        }
    }

    // === Commercial upgrade confirm ========================================================

    private void OnUpgradeConfirmClick(object sender, RoutedEventArgs e)
    {
        _ = RunUpgradeAsync();
    }

    /// <summary>
    /// Upgrade an entitled Pro customer to Commercial and show the result.
    /// </summary>
    private async Task RunUpgradeAsync()
    {
        // This uses the same flag as a purchase completion, so the close warning and the resume in
        // BeginPurchase also cover upgrades.
        _finishingInFlight = true;
        ShowStage(Stage.Finishing);
        StatusText.Text = _strings["Purchase_Upgrading"];

        try
        {
            var outcome = await _upgrades.UpgradeToCommercialAsync();
            _finishingInFlight = false;

            switch (outcome)
            {
                case UpgradeOutcome.Upgraded:
                case UpgradeOutcome.NothingToUpgrade:
                    ShowDone(upgraded: true);
                    break;

                case UpgradeOutcome.TimedOut:
                    // The upgrade is accepted but still pending, so it is shown as done with
                    // different body copy.
                    ShowDone(upgraded: true, bodyKey: "Purchase_UpgradeProcessing");
                    break;

                case UpgradeOutcome.PaymentRequired:
                    ShowFailed("Purchase_UpgradePaymentRequired", RetryAction.RerunUpgrade);
                    break;

                default:
                    ShowFailed("Purchase_UpgradeFailed", RetryAction.RerunUpgrade);
                    break;
            }
        }
        catch (OperationCanceledException)
        {
            _finishingInFlight = false;
        }
        catch (Exception)
        {
            _finishingInFlight = false;
            ShowFailed("Purchase_UpgradeFailed", RetryAction.RerunUpgrade);
        }
    }

    // === Result states =====================================================================

    private void ShowDone(bool upgraded, string? bodyKey = null)
    {
        // An explicit bodyKey takes precedence over the upgraded and purchase defaults.
        DoneBodyText.Text = _strings[bodyKey ?? (upgraded ? "Purchase_UpgradeDoneBody" : "Purchase_DoneBody/Text")];
        // Only a completed purchase sets _portalUrl. The upgrade path never sets it, so it can
        // only show a receipt left over from an earlier purchase.
        ViewReceiptButton.Visibility = _portalUrl is null ? Visibility.Collapsed : Visibility.Visible;

        ShowStage(Stage.Done);
    }

    private void ShowFailed(string copyKey, RetryAction retry)
    {
        FailureText.Text = _strings[copyKey];

        _retryAction = retry;
        // With no retry action the button is hidden, leaving close as the only way out.
        RetryButton.Visibility = retry == RetryAction.None ? Visibility.Collapsed : Visibility.Visible;

        ShowStage(Stage.Failed);
    }

    private void OnRetryClick(object sender, RoutedEventArgs e)
    {
        switch (_retryAction)
        {
            case RetryAction.RestartCheckout:
                _ = StartCheckoutAsync(_selectedProduct);
                break;

            case RetryAction.RerunCompletion:
                BeginCompletion();
                break;

            case RetryAction.RerunUpgrade:
                _ = RunUpgradeAsync();
                break;

            case RetryAction.ReopenReceipt:
                // With no stored receipt URL, Try again does nothing.
                if (_receiptUrl is { } receipt)
                {
                    _ = OpenBrowserAsync(receipt, receipt: true);
                }

                break;
        }
    }

    private void OnViewReceiptClick(object sender, RoutedEventArgs e)
    {
        if (_portalUrl is not null)
        {
            _ = OpenBrowserAsync(_portalUrl, receipt: true);
        }
    }

    // === Dismiss ===========================================================================

    private void OnOverlayKeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Marked handled so Escape does not also reach handlers outside the overlay.
        if (e.Key == VirtualKey.Escape)
        {
            e.Handled = true;
            RequestClose();
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e)
    {
        RequestClose();
    }

    private void RequestClose()
    {
        // While a completion runs, the first close only warns; a second close goes through.
        if (_finishingInFlight && !_closeWarned)
        {
            _closeWarned = true;
            CloseWarningText.Text = _strings["Purchase_CloseWhileFinishing"];
            CloseWarningText.Visibility = Visibility.Visible;
            return;
        }

        // The page is torn down before the event is raised, so nothing keeps running behind a
        // closed overlay.
        TearDownBrowser();
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Raised when the overlay asks to close.</summary>
    public event EventHandler? CloseRequested;

    // === State switching ===================================================================

    private void ShowStage(Stage stage)
    {
        _stage = stage;

        ChooserPanel.Visibility = stage == Stage.Choosing ? Visibility.Visible : Visibility.Collapsed;
        UpgradePanel.Visibility = stage == Stage.ConfirmUpgrade ? Visibility.Visible : Visibility.Collapsed;
        CheckoutPanel.Visibility = stage == Stage.CheckingOut ? Visibility.Visible : Visibility.Collapsed;
        ProgressPanel.Visibility = stage == Stage.Finishing ? Visibility.Visible : Visibility.Collapsed;
        DonePanel.Visibility = stage == Stage.Done ? Visibility.Visible : Visibility.Collapsed;
        FailedPanel.Visibility = stage == Stage.Failed ? Visibility.Visible : Visibility.Collapsed;

        // The spinner runs only while the progress panel is visible.
        ProgressSpinner.IsActive = stage == Stage.Finishing;
    }
}
