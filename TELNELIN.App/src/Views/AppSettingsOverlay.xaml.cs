using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TELNELIN.App.Controls;
using TELNELIN.App.DesignSystem;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Core.Updates;
using TELNELIN.Licensing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Input;
using Windows.System;

namespace TELNELIN.App.Views;

/// <summary>
/// Content of the Settings drawer: a category rail (Language / Interface / Updates /
/// Privacy / Storage / Unity / Account / About) that shows one panel at a time.
/// </summary>
public sealed partial class AppSettingsOverlay : UserControl
{
    private readonly InterfaceSettingsStore _interfaceStore;
    private readonly ILocalizedStrings _strings;
    private readonly ILicenseService _license;
    private readonly IUpdateService _updates;
    private readonly ILicenseStore _licenseStore;
    private readonly ILicensingWorkerClient _licenseValidator;
    private readonly ISubscriptionInfoService _subscriptionInfo;
    private ToggleButton? _activeCategory;
    private bool _revertingLanguage;

    /// <summary>True while constructing, before controls hold their persisted values —
    /// their ValueChanged/Selected handlers must not read as user edits then.</summary>
    private bool _initializing = true;

    /// <summary>Renewal details for the account panel; null when they are unavailable.</summary>
    private SubscriptionOverview? _overview;
    private bool _overviewLoaded;
    private bool _overviewLoading;

    /// <summary>Whether the panel currently shows the full license key; resets with each
    /// refresh and on close, so reopening the drawer always starts masked.</summary>
    private bool _keyRevealed;

    /// <summary>A license action (activate / reactivate / manage / sign out) is in flight;
    /// while set, the account buttons carry DisabledReason text.</summary>
    private bool _accountBusy;

    /// <summary>Last license snapshot absorbed by the panel — <see cref="OnLicenseChanged"/>
    /// only drops the renewal overview when entitlement or status actually changed.</summary>
    private LicenseSnapshot _lastLicenseSeen = LicenseSnapshot.NoLicense;

    public AppSettingsOverlay()
    {
        // Services are resolved before InitializeComponent, so ViewModel already exists when the
        // x:Bind expressions in the XAML are set up.
        ViewModel = App.Services.GetRequiredService<SettingsViewModel>();
        _strings = App.Services.GetRequiredService<ILocalizedStrings>();
        _license = App.Services.GetRequiredService<ILicenseService>();
        _licenseStore = App.Services.GetRequiredService<ILicenseStore>();
        _licenseValidator = App.Services.GetRequiredService<ILicensingWorkerClient>();
        _subscriptionInfo = App.Services.GetRequiredService<ISubscriptionInfoService>();
        _interfaceStore = new InterfaceSettingsStore(App.Services.GetRequiredService<AppPaths>());
        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);

        // A null language means follow the system. It is matched against the "system" tag used by
        // the first combo item.
        var currentLanguage = ViewModel.Language ?? "system";
        foreach (var item in LanguageCombo.Items.OfType<ComboBoxItem>())
        {
            if ((string)item.Tag == currentLanguage)
            {
                LanguageCombo.SelectedItem = item;
                break;
            }
        }

        var interfacePrefs = _interfaceStore.Load();
        ZoomSlider.Value = interfacePrefs.ZoomPercent;
        TextSizeSlider.Value = interfacePrefs.TextSize;
        ReduceMotionSwitch.IsOn = interfacePrefs.ReduceMotion;
        // This applies the same rule as OnReduceMotionToggled: on sets the override to false, off
        // clears it to null.
        MotionSettings.UserOverride = interfacePrefs.ReduceMotion ? false : null;
        Density.Level = interfacePrefs.Density;
        ThemeRadios.SelectedItem = ThemeRadios.Items.OfType<RadioButton>()
            .FirstOrDefault(radio => (string)radio.Tag == ThemeSettings.Theme);
        AccentRadios.SelectedItem = AccentRadios.Items.OfType<RadioButton>()
            .FirstOrDefault(radio => (string)radio.Tag == ThemeSettings.Accent);
        DensityRadios.SelectedItem = DensityRadios.Items.OfType<RadioButton>()
            .FirstOrDefault(radio => (string)radio.Tag == Density.Level);
        var viewportRadios = ViewportFrameRateRadios.Items.OfType<RadioButton>().ToList();
        // An unknown or missing stored frame rate falls back to the "60" radio. First throws if no
        // radio carries that tag.
        ViewportFrameRateRadios.SelectedItem = viewportRadios.FirstOrDefault(radio =>
                (string)radio.Tag == interfacePrefs.ViewportFrameRate)
            ?? viewportRadios.First(radio => (string)radio.Tag == "60");

        // The panel follows the session license: a background Activate/Refresh must
        // refresh the license details and the upgrade CTA if this drawer is open.
        AccountHeader.Text = _strings["Settings_AccountCategory/Content"];
        // The baseline snapshot is taken before the first redraw, so the first Changed callback is
        // compared against what is already on screen.
        _lastLicenseSeen = _license.Current;
        RefreshAccountPanel();
        // Changed may be raised off the UI thread. The handler is queued onto this control's
        // dispatcher before it touches any element.
        _license.Changed += (_, _) => DispatcherQueue.TryEnqueue(OnLicenseChanged);

        // Keep the updates panel current when the update service reports a change.
        _updates = App.Services.GetRequiredService<IUpdateService>();
        _updates.Changed += (_, _) => DispatcherQueue.TryEnqueue(ViewModel.RefreshUpdateState);

        // Open on the first category by default.
        _initializing = false;
        // This is the only place the constructor picks a category. Later license changes leave the
        // current choice alone.
        SetCategory(CatLanguage);
    }

    public SettingsViewModel ViewModel { get; }

    /// <summary>Fires when the drawer should close by itself — close button, scrim tap or Escape.</summary>
    public event EventHandler? CloseRequested;

    /// <summary>Fires whenever the user drags the zoom slider; the value is already saved.</summary>
    public event EventHandler? ZoomChanged;

    /// <summary>Fires whenever the user drags the text-size slider; the value is already saved.</summary>
    public event EventHandler? TextSizeChanged;

    public event EventHandler? ViewportFrameRateChanged;

    /// <summary>Fires when the user asks to replay the welcome tour.</summary>
    public event EventHandler? TourRequested;

    /// <summary>Fires when the user asks to upgrade.</summary>
    public event EventHandler? UpgradeRequested;

    /// <summary>Asks the host to open the subscription management page at the given URL.</summary>
    public event EventHandler<Uri>? ManageSubscriptionRequested;

    /// <summary>Current value while the panel is open, for the product-analytics snapshot.</summary>
    public double ZoomPercent => ZoomSlider.Value;

    /// <summary>Current value while the panel is open, for the product-analytics snapshot.</summary>
    public double TextSize => TextSizeSlider.Value;

    /// <summary>Current selected value while the panel is open, for product analytics.</summary>
    public string ViewportFrameRate => SelectedViewportFrameRate;

    /// <summary>Focus lands on the overlay itself (it is keyboard-focusable),
    /// never on a rail button — opening the drawer must not toggle any category.</summary>
    public void FocusOverlay()
    {
        // The overlay is a tab stop (IsTabStop in XAML), so it can take focus itself. That gives
        // Escape somewhere to land.
        Focus(FocusState.Programmatic);
    }

    private void OnOverlayKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (e.Key == VirtualKey.Escape)
        {
            // The key is marked handled so Escape does not also reach the host behind the drawer.
            e.Handled = true;
            RaiseClose();
        }
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => RaiseClose();

    private void RaiseClose()
    {
        _keyRevealed = false;                // a reopened drawer always starts masked
        _overview = null;                    // the renewal line is re-read the next
        _overviewLoaded = false;             // time Account is opened
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    private void OnRerunTour(object sender, RoutedEventArgs e)
    {
        TourRequested?.Invoke(this, EventArgs.Empty);
    }

    private void OnScrimTapped(object sender, TappedRoutedEventArgs e)
    {
        // Only a click on the scrim itself counts — a tap that originates on the panel
        // is bubbled through here too, and must not close the drawer.
        if (ReferenceEquals(e.OriginalSource, Scrim))
        {
            RaiseClose();
        }
    }

    private void OnCategoryClick(object sender, RoutedEventArgs e)
    {
        SetCategory((ToggleButton)sender);
    }

    /// <summary>
    /// Shows exactly one category panel and keeps the rail as a RadioButtons-equivalent:
    /// checking one toggle unchecks the previous (<see cref="ToggleButton"/> groups don't
    /// provide that by themselves).
    /// </summary>
    private void SetCategory(ToggleButton button)
    {
        // If the same button is clicked again, it stays checked rather than toggling off.
        if (_activeCategory != null && !ReferenceEquals(_activeCategory, button))
        {
            _activeCategory.IsChecked = false;
        }

        _activeCategory = button;
        button.IsChecked = true;

        var tag = (string)button.Tag;
        LanguagePanel.Visibility = tag == "language" ? Visibility.Visible : Visibility.Collapsed;
        InterfacePanel.Visibility = tag == "interface" ? Visibility.Visible : Visibility.Collapsed;
        UpdatesPanel.Visibility = tag == "updates" ? Visibility.Visible : Visibility.Collapsed;
        PrivacyPanel.Visibility = tag == "privacy" ? Visibility.Visible : Visibility.Collapsed;
        StoragePanel.Visibility = tag == "storage" ? Visibility.Visible : Visibility.Collapsed;
        UnityPanel.Visibility = tag == "unity" ? Visibility.Visible : Visibility.Collapsed;
        AccountPanel.Visibility = tag == "account" ? Visibility.Visible : Visibility.Collapsed;
        AboutPanel.Visibility = tag == "about" ? Visibility.Visible : Visibility.Collapsed;

        // Each data-backed panel is refreshed when shown, so it never keeps showing values from an
        // earlier visit.
        if (tag == "storage")
        {
            // A panel that was already loaded would otherwise keep reporting a usage
            // snapshot from whenever it was last opened.
            ViewModel.RefreshStorageUsageAsync();
        }
        else if (tag == "unity")
        {
            ViewModel.RefreshUnity();
        }
        else if (tag == "updates")
        {
            ViewModel.RefreshUpdateState();
        }
        else if (tag == "privacy")
        {
            ViewModel.RefreshPrivacy();
        }
        else if (tag == "account")
        {
            // Now that Account is visible, redraw it (which loads the renewal line)
            // and refresh the license in the background.
            RefreshAccountPanel();
            // The refresh result is not awaited. Its effect arrives through the Changed callback.
            _ = _license.RefreshAsync();
        }
    }

    private async void OnSwitchChannelClicked(object sender, RoutedEventArgs e)
    {
        try
        {
            // The try block covers only the channel switch. Any failure is reflected by the view
            // model's bound state.
            await ViewModel.SwitchToOtherChannelAsync();
        }
        catch (Exception)
        {
            // A failed check/apply still leaves the updates panel showing its current
            // state, so swallow rather than surface an exception from an async void handler.
        }
    }

    /// <summary>Refresh the account panel's <i>content</i>; the category choice is
    /// deliberately untouched (a sign-out on this panel must not yank the user to Language).</summary>
    private void OnLicenseChanged()
    {
        var current = _license.Current;
        // A background Activate/Refresh that leaves both the tier and the status alone
        // must not re-read the renewal details.
        var stateChanged = current.Status != _lastLicenseSeen.Status
            || current.EffectiveTier != _lastLicenseSeen.EffectiveTier;
        // The snapshot is updated on every callback, so the next comparison is always against the
        // most recent state.
        _lastLicenseSeen = current;
        if (stateChanged)
        {
            _overview = null;
            _overviewLoaded = false;
        }
        RefreshAccountPanel();
    }

    private void RefreshAccountPanel()
    {
        var license = _license.Current;
        AccountPlanText.Text = _strings.Format(
            "Settings_AccountPlanFormat", _strings["Settings_Tier" + license.EffectiveTier]);
        // Commercially entitled sessions hide the upgrade CTA; every other session keeps it visible.
        AccountUpgradeButton.Visibility = license.IsCommercialEntitled
            ? Visibility.Collapsed : Visibility.Visible;
        // None, and any status not listed here, maps to null, which hides the status line
        // entirely.
        var statusKey = license.Status switch
        {
            LicenseStatus.NoLicense => null,
            LicenseStatus.Active => "Settings_LicenseStatusActive",
            LicenseStatus.OfflineGrace => "Settings_LicenseStatusGrace",
            LicenseStatus.GraceExpired => "Settings_LicenseStatusGraceExpired",
            LicenseStatus.Lapsed => "Settings_LicenseStatusLapsed",
            LicenseStatus.Expired => "Settings_LicenseStatusExpired",
            LicenseStatus.ConditionsMismatch => "Settings_LicenseStatusMismatch",
            LicenseStatus.UnknownKey => "Settings_LicenseStatusUnknownKey",
            _ => null,
        };
        AccountStatusText.Text = statusKey == null ? "" : _strings[statusKey];
        AccountStatusText.Visibility = statusKey == null ? Visibility.Collapsed : Visibility.Visible;

        var keySupported = license.DisplayKey != null;
        // Every redraw masks the key again, so a key revealed before an activate, sign-out or
        // background change is never left showing.
        _keyRevealed = false;
        // Clear any copy confirmation still on screen — it belongs to the previous key.
        AccountCopiedText.Visibility = Visibility.Collapsed;
        UpdateKeyDisplay();
        // The key row and the actions row both depend on a DisplayKey being present. Without one,
        // neither can act on a stored key.
        AccountKeyRow.Visibility = keySupported ? Visibility.Visible : Visibility.Collapsed;
        // Key entry for a never-licensed session; a stored license is managed from the
        // actions row, with Reactivate only for a device mismatch or an unknown key.
        AccountEntryPanel.Visibility = license.Status == LicenseStatus.NoLicense
            ? Visibility.Visible : Visibility.Collapsed;
        AccountActionsRow.Visibility = keySupported ? Visibility.Visible : Visibility.Collapsed;
        // Reactivate is offered only for the two statuses where retrying the stored key can help.
        AccountReactivateButton.Visibility =
            license.Status is LicenseStatus.ConditionsMismatch or LicenseStatus.UnknownKey
                ? Visibility.Visible : Visibility.Collapsed;
        UpdateRenewalLine();

        // Load the renewal overview on demand while the Account panel is showing.
        if (license.IsEntitled && AccountPanel.Visibility == Visibility.Visible)
        {
            _ = LoadSubscriptionOverviewAsync();
        }
    }

    private void UpdateKeyDisplay()
    {
        // The stored key is shown in full only while reveal is on; otherwise (or with
        // no stored record) the masked display key is shown.
        AccountKeyText.Text = (_keyRevealed ? _licenseStore.Load()?.Activation.Key : null)
            ?? _license.Current.DisplayKey ?? "";
        ((ContentControl)AccountRevealButton).Content = _strings[
            _keyRevealed ? "Settings_LicenseHide" : "Settings_LicenseReveal"];
    }

    private void OnLicenseRevealToggle(object sender, RoutedEventArgs e)
    {
        _keyRevealed = !_keyRevealed;
        UpdateKeyDisplay();
    }

    private async void OnLicenseCopy(object sender, RoutedEventArgs e)
    {
        // With no stored record there is no full key to copy, so the click does nothing and shows
        // no feedback.
        var stored = _licenseStore.Load();
        if (stored == null)
        {
            return;
        }
        var copied = await TrySetClipboardTextAsync(stored.Activation.Key);
        AccountCopiedText.Text = _strings[copied ? "Settings_LicenseCopied" : "Settings_LicenseCopyFailed"];
        AccountCopiedText.Visibility = Visibility.Visible;
        // The confirmation clears itself after 2 s. A RefreshAccountPanel in the meantime
        // collapses it earlier, and collapsing again here does no harm.
        await Task.Delay(TimeSpan.FromSeconds(2));
        AccountCopiedText.Visibility = Visibility.Collapsed;
    }

    /// <summary>
    /// Writes the clipboard, retrying once after a short delay when the first attempt
    /// throws a COMException (the clipboard can be held by another process).
    /// </summary>
    private static async Task<bool> TrySetClipboardTextAsync(string text)
    {
        // The clipboard write gets at most two attempts. Only a COMException on the first attempt
        // leads to a retry. A COMException on the second returns false, and any other exception
        // propagates to the caller.
        for (var attempt = 0; attempt < 2; attempt++)
        {
            int? failedHResult = null;
            try
            {
                var package = new global::Windows.ApplicationModel.DataTransfer.DataPackage();
                package.SetText(text);
                global::Windows.ApplicationModel.DataTransfer.Clipboard.SetContent(package);
                return true;
            }
            catch (System.Runtime.InteropServices.COMException ex) when (attempt == 0)
            {
                failedHResult = ex.HResult;
            }
            catch (System.Runtime.InteropServices.COMException)
            {
                return false;
            }
            // This is reached only after a first-attempt failure. The 100 ms pause gives the other
            // process a chance to release the clipboard.
            if (failedHResult is not null)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(100));
            }
        }
        // The loop always returns from inside, so this line is only there to satisfy the
        // compiler's return-path check.
        return false;
    }

    private void OnLicenseActivate(object sender, RoutedEventArgs e)
    {
        var key = AccountKeyBox.Text.Trim();
        if (key.Length > 0)
        {
            _ = ActivateKeyAsync(key);
        }
    }

    /// <summary>
    /// Re-activates the stored key — the retry for the device-mismatch and
    /// unknown-key branches.
    /// </summary>
    private void OnLicenseReactivate(object sender, RoutedEventArgs e)
    {
        var stored = _licenseStore.Load();
        if (stored != null)
        {
            _ = ActivateKeyAsync(stored.Activation.Key);
        }
    }

    /// <summary>
    /// One journal record per failed license activation, carrying only the typed
    /// outcome (never the key).
    /// </summary>
    private static void JournalActivationFailed(string outcome)
    {
        App.Services.GetRequiredService<ISessionJournal>().Record(
            JournalEventKind.Diagnostics, "LicenseActivationFailed",
            new Dictionary<string, string> { { "outcome", outcome } });
    }

    /// <summary>License Activate for an explicit key (the input box or a
    /// stored-key reactivation).</summary>
    private async Task ActivateKeyAsync(string key)
    {
        // A second click while a license action is running is ignored. The buttons are only marked
        // through DisabledReason, so this flag is what actually stops overlapping requests.
        if (_accountBusy)
        {
            return;
        }
        // The busy flag is set before the first await, so a click arriving during ActivateAsync
        // already sees it.
        SetAccountBusy(AccountAction.Activate);
        SetAccountFeedback("Settings_ActivateWorking");
        try
        {
            var outcome = await _license.ActivateAsync(key);
            if (outcome == ActivationOutcome.Activated)
            {
                // Clearing the box before redrawing means a successful key is not left in the
                // entry field once the panel switches to the stored-license rows.
                AccountKeyBox.Text = "";
                SetAccountFeedback(null);
                // This redraws right away instead of waiting for the queued Changed callback, so
                // feedback and rows update in the same turn.
                RefreshAccountPanel();
            }
            else
            {
                // Only the enum name goes into the journal, never the key, on both the outcome
                // path and the exception path.
                JournalActivationFailed(outcome.ToString());
                SetAccountFeedback(await ActivationErrorKeyAsync(outcome, key));
            }
        }
        catch (Exception)
        {
            JournalActivationFailed("exception");
            SetAccountFeedback("Settings_ActivateErrorUnreachable");
        }
        finally { SetAccountBusy(null); }
    }

    /// <summary>
    /// Maps a non-success outcome to its localized error key. An
    /// <see cref="ActivationOutcome.KeyNotActivatable"/> key is re-validated to tell a lapsed,
    /// expired or dead key apart.
    /// </summary>
    private async Task<string> ActivationErrorKeyAsync(ActivationOutcome outcome, string key)
    {
        if (outcome == ActivationOutcome.KeyNotActivatable)
        {
            // KeyNotActivatable is the only outcome that costs a second round trip. Any validate result
            // other than lapsed or expired is reported as a dead key.
            var revalidated = await _licenseValidator.ValidateAsync(key, null!, new Dictionary<string, string>());
            return revalidated.Outcome switch
            {
                ValidateOutcome.Lapsed => "Settings_ActivateErrorLapsed",
                ValidateOutcome.Expired => "Settings_ActivateErrorExpired",
                _ => "Settings_ActivateErrorDead",
            };
        }
        // LimitReached and UnknownKey get their own messages. Every remaining non-success outcome
        // is shown as "unreachable".
        return outcome switch
        {
            ActivationOutcome.LimitReached => "Settings_ActivateErrorLimit",
            ActivationOutcome.UnknownKey => "Settings_ActivateErrorUnknown",
            _ => "Settings_ActivateErrorUnreachable",
        };
    }

    private async void OnLicenseSignOut(object sender, RoutedEventArgs e)
    {
        if (_accountBusy)
        {
            return;
        }
        SetAccountBusy(AccountAction.SignOut);
        SetAccountFeedback("Settings_SignOutWorking");
        try
        {
            var ok = await _license.DeactivateAsync();
            // A false result and an exception show the same error. Success hides the feedback, and
            // the panel redraw comes from the Changed callback.
            SetAccountFeedback(ok ? null : "Settings_SignOutError");
        }
        catch (Exception)
        {
            SetAccountFeedback("Settings_SignOutError");
        }
        finally { SetAccountBusy(null); }
    }

    private async void OnManageSubscription(object sender, RoutedEventArgs e)
    {
        if (_accountBusy)
        {
            return;
        }
        SetAccountBusy(AccountAction.Manage);
        SetAccountFeedback("Settings_ManageWorking");
        try
        {
            var url = await _subscriptionInfo.GetPortalUrlAsync();
            // A null portal URL is treated as an error. The host is only asked to open a real URL.
            if (url == null)
            {
                SetAccountFeedback("Settings_ManageError");
            }
            else
            {
                SetAccountFeedback(null);
                ManageSubscriptionRequested?.Invoke(this, url);
            }
        }
        catch (Exception)
        {
            SetAccountFeedback("Settings_ManageError");
        }
        finally { SetAccountBusy(null); }
    }

    /// <summary>Loads the renewal overview once, while the license is entitled and
    /// until the drawer closes or the license state changes.</summary>
    private async Task LoadSubscriptionOverviewAsync()
    {
        // The loading flag stops a second fetch while the first is still awaiting. The loaded flag
        // stops refetching until RaiseClose or a status or tier change clears it. An entitlement
        // lost in the meantime means nothing is fetched.
        if (_overviewLoading || _overviewLoaded || !_license.Current.IsEntitled)
        {
            return;
        }
        _overviewLoading = true;
        try
        {
            _overview = await _subscriptionInfo.GetOverviewAsync();
            // This is set only on success. After an exception the flag stays false, so the next
            // panel redraw tries again.
            _overviewLoaded = true;
        }
        catch (Exception)
        {
            // The renewal line is non-essential; leave it hidden.
        }
        finally
        {
            _overviewLoading = false;
        }
        // This runs on both success and failure. After a failure the renewal line is hidden if no
        // earlier overview is held, or keeps showing the one already held.
        UpdateRenewalLine();
    }

    /// <summary>"Renews …" or, when the subscription cancels at period end, "Ends …".
    /// Collapsed while the overview is unavailable or the license is not entitled.</summary>
    private void UpdateRenewalLine()
    {
        // Entitlement is checked again here, because the license can change while the overview was
        // loading. A non-entitled session never shows a stale renewal date.
        var overview = _license.Current.IsEntitled ? _overview : null;
        var when = overview?.RenewsAt;
        AccountRenewalText.Visibility = when == null ? Visibility.Collapsed : Visibility.Visible;
        if (when != null)
        {
            AccountRenewalText.Text = _strings.Format(
                overview!.CancelAtPeriodEnd ? "Settings_LicenseEndsFormat" : "Settings_LicenseRenewsFormat",
                when.Value.ToLocalTime().ToString("d", CultureInfo.CurrentCulture));
        }
    }

    /// <summary>Shows a localized status line for the account actions; <c>null</c> hides it.</summary>
    private void SetAccountFeedback(string? key)
    {
        AccountFeedbackText.Text = key == null ? "" : _strings[key];
        AccountFeedbackText.Visibility = key == null ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>Marks a license action in flight (and which one): the buttons go
    /// disabled through the DisabledReason channel; <c>null</c> clears.</summary>
    private void SetAccountBusy(AccountAction? running)
    {
        // Sign-out, activate and manage all share this one flag, so at most one of them runs at a
        // time.
        _accountBusy = running != null;
        // A null running action produces the "no reason" text, which re-enables all four buttons
        // together.
        var whyNot = ReasonText.Of(SettingsWhyNot.Account(running), _strings);
        DisabledReason.SetText(AccountActivateButton, whyNot);
        DisabledReason.SetText(AccountReactivateButton, whyNot);
        DisabledReason.SetText(AccountManageButton, whyNot);
        DisabledReason.SetText(AccountSignOutButton, whyNot);
    }

    private void OnAccountUpgrade(object sender, RoutedEventArgs e) =>
        UpgradeRequested?.Invoke(this, EventArgs.Empty);

    private void OnZoomChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        // Slider value changes raised during construction are skipped. Only later changes save and
        // notify the host.
        if (_initializing) return;
        SaveInterfaceSettings();
        ZoomChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnTextSizeChanged(object sender, RangeBaseValueChangedEventArgs e)
    {
        if (_initializing) return;
        SaveInterfaceSettings();
        TextSizeChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnDensityChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_initializing) return;
        Density.Level = SelectedDensity;
        SaveInterfaceSettings();
    }

    private void OnViewportFrameRateChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_initializing) return;
        SaveInterfaceSettings();
        ViewportFrameRateChanged?.Invoke(this, EventArgs.Empty);
    }

    private void OnReduceMotionToggled(object sender, RoutedEventArgs e)
    {
        if (_initializing) return;
        // Off clears the override so OS/user animation preferences win again.
        MotionSettings.UserOverride = ReduceMotionSwitch.IsOn ? false : null;
        SaveInterfaceSettings();
    }

    private void OnThemeChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_initializing) return;
        ThemeSettings.Theme = SelectedTheme;
        SaveInterfaceSettings();
    }

    private void OnAccentChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_initializing) return;
        ThemeSettings.Accent = SelectedAccent;
        SaveInterfaceSettings();
    }

    /// <summary>
    /// While no radio is selected, the current global value is saved back unchanged.
    /// </summary>
    private string SelectedDensity => (DensityRadios.SelectedItem as RadioButton)?.Tag as string
        ?? Density.Level;

    private string SelectedTheme => (ThemeRadios.SelectedItem as RadioButton)?.Tag as string
        ?? ThemeSettings.Theme;

    private string SelectedAccent => (AccentRadios.SelectedItem as RadioButton)?.Tag as string
        ?? ThemeSettings.Accent;

    /// <summary>
    /// With no selection, "60" is used, the same default the constructor falls back to.
    /// </summary>
    private string SelectedViewportFrameRate =>
        (ViewportFrameRateRadios.SelectedItem as RadioButton)?.Tag as string ?? "60";

    /// <summary>Writes the drawer's values over the stored interface settings, keeping
    /// every other field as it was.</summary>
    private void SaveInterfaceSettings()
    {
        // The file is loaded fresh on every save, so fields this drawer does not edit keep
        // whatever value is stored.
        var prefs = _interfaceStore.Load();
        _interfaceStore.Save(prefs with
        {
            ZoomPercent = ZoomSlider.Value,
            ReduceMotion = ReduceMotionSwitch.IsOn,
            TextSize = TextSizeSlider.Value,
            Density = SelectedDensity,
            Theme = SelectedTheme,
            Accent = SelectedAccent,
            ViewportFrameRate = SelectedViewportFrameRate,
        });
    }

    private async void OnLanguageChanged(object sender, SelectionChangedEventArgs e)
    {
        if (_initializing || _revertingLanguage)
        {
            return;
        }

        var tag = (LanguageCombo.SelectedItem as ComboBoxItem)?.Tag as string;
        // The "system" item is stored as a null language. Picking the item that is already in
        // effect does nothing.
        var selected = tag == "system" ? null : tag;
        if (selected == ViewModel.Language)
        {
            return;
        }

        // A restart-required preference must never silently change —
        // confirm, and put the combo back if the user cancels.
        if (selected != null)
        {
            var confirm = new ContentDialog
            {
                Tag = "SettingsLanguageRestartConfirm",
                RequestedTheme = ThemeSettings.EffectiveElementTheme,
                XamlRoot = XamlRoot,
                Title = _strings["SettingsPage_LangRestartTitle"],
                Content = new TextBlock
                {
                    Text = _strings["SettingsPage_LangRestartBody"],
                    TextWrapping = TextWrapping.Wrap,
                },
                PrimaryButtonText = _strings["SettingsPage_LangRestartConfirm"],
                CloseButtonText = _strings["SettingsPage_LangRestartCancel"],
                DefaultButton = ContentDialogButton.Primary,
            };
            if (await DialogGate.TryShowAsync(confirm) != ContentDialogResult.Primary)
            {
                // Putting the previous item back raises SelectionChanged again. This flag makes
                // that nested call return early.
                _revertingLanguage = true;
                LanguageCombo.SelectedItem = LanguageCombo.Items.OfType<ComboBoxItem>()
                    .FirstOrDefault(item => (string)item.Tag == (ViewModel.Language ?? "system"));
                _revertingLanguage = false;
                return;
            }
        }

        // The new value is only written after confirmation, or directly when reverting to the
        // system language.
        ViewModel.Language = selected;
    }

    private void OnProjectsFolderBrowse(object sender, RoutedEventArgs e)
    {
        var chosen = Win32FileDialogs.PickFolder();
        if (chosen != null) ViewModel.SetProjectsFolder(chosen);
    }

    private void OnProjectsFolderReset(object sender, RoutedEventArgs e) =>
        ViewModel.SetProjectsFolder(null);

    private void OnUnityEditorBrowse(object sender, RoutedEventArgs e)
    {
        var chosen = Win32FileDialogs.PickFile(".exe");
        if (chosen != null) ViewModel.SetUnityEditorPath(chosen);
    }

    private void OnUnityEditorReset(object sender, RoutedEventArgs e) =>
        ViewModel.SetUnityEditorPath(null);

    private void OnUnityHubBrowse(object sender, RoutedEventArgs e)
    {
        var chosen = Win32FileDialogs.PickFile(".exe");
        if (chosen != null) ViewModel.SetUnityHubPath(chosen);
    }

    private void OnUnityHubReset(object sender, RoutedEventArgs e) =>
        ViewModel.SetUnityHubPath(null);

    private void OnLibraryFolderBrowse(object sender, RoutedEventArgs e)
    {
        var chosen = Win32FileDialogs.PickFolder();
        if (chosen != null) ViewModel.SetLibraryFolder(chosen);
    }

    private void OnLibraryFolderReset(object sender, RoutedEventArgs e) =>
        ViewModel.SetLibraryFolder(null);

    private void OnDownloadCacheFolderBrowse(object sender, RoutedEventArgs e)
    {
        var chosen = Win32FileDialogs.PickFolder();
        if (chosen != null) ViewModel.SetDownloadCacheFolder(chosen);
    }

    private void OnDownloadCacheFolderReset(object sender, RoutedEventArgs e) =>
        ViewModel.SetDownloadCacheFolder(null);

    private async void OnCompactStorage(object sender, RoutedEventArgs e) => await ViewModel.CompactAsync();

    private async void OnDataCheck(object sender, RoutedEventArgs e) => await ViewModel.CheckDataAsync();

    private async void OnOpenQuarantine(object sender, RoutedEventArgs e)
    {
        try
        {
            // A false result shows a notice with the folder path. Exceptions from the launch or
            // the dialog are swallowed.
            if (!ShellLauncher.TryOpenFolder(ViewModel.QuarantineFolder))
            {
                await ShowNoticeAsync(_strings["Shell_OpenFailedTitle"],
                    _strings.Format("Shell_OpenFolderFailedFormat", ViewModel.QuarantineFolder));
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Each link goes to the same site path, with the Japanese variant chosen when the app language
    /// is Japanese.
    /// </summary>
    private void OnOpenPrivacyPage(object sender, RoutedEventArgs e) => OpenSitePageAsync("privacy");

    private void OnOpenTermsPage(object sender, RoutedEventArgs e) => OpenSitePageAsync("terms");

    private void OnOpenRefundPage(object sender, RoutedEventArgs e) => OpenSitePageAsync("refunds");

    private async Task OpenSitePageAsync(string slug)
    {
        try
        {
            var url = AppLanguage.IsJapanese
                ? $"https://product.example/ja/{slug}/"
                : $"https://product.example/{slug}/";
            if (!ShellLauncher.TryOpenUrl(url))
            {
                await ShowNoticeAsync(_strings["Shell_OpenFailedTitle"],
                    _strings.Format("Shell_OpenUrlFailedFormat", url));
            }
        }
        catch (Exception)
        {
        }
    }

    private async void OnTelemetryExport(object sender, RoutedEventArgs e)
    {
        var report = App.Services.GetRequiredService<ISupportReportBuilder>();
        string message;
        // With nothing captured, no save dialog is shown. The notice explains that there is
        // nothing to export.
        if (!report.HasCapturedData)
        {
            // Nothing has been captured, so there is no report to export.
            message = _strings["Settings_TelemetryExportNone"];
        }
        else
        {
            var chosen = Win32FileDialogs.SaveFile("telnelin-report", ".zip");
            // A cancelled save dialog returns without showing any notice.
            if (chosen == null) return;
            var outcome = await report.BuildAsync(chosen, ViewModel.Version);
            message = outcome == SupportReportOutcome.Written
                ? _strings["Settings_TelemetryExportDone"]
                : ReportFailureText(outcome);
        }
        await ShowNoticeAsync(_strings["Settings_TelemetryExportTitle"], message);
    }

    /// <summary>The non-Success report outcomes, localized.</summary>
    private string ReportFailureText(SupportReportOutcome outcome) =>
        outcome == SupportReportOutcome.DestinationInUse
            ? _strings["Settings_ReportSaveInUse"]
            : _strings["Settings_ReportSaveFailed"];

    /// <summary>A single in-context notice with one close button.</summary>
    private async Task ShowNoticeAsync(string title, string message)
    {
        var dialog = new ContentDialog
        {
            Tag = "SettingsNotice",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = title,
            CloseButtonText = _strings["Settings_TelemetryExportClose"],
            Content = new TextBlock
            {
                Text = message,
                TextWrapping = TextWrapping.Wrap,
            },
        };
        await DialogGate.TryShowAsync(dialog);
    }

    private async void OnReportProblem(object sender, RoutedEventArgs e)
    {
        var report = App.Services.GetRequiredService<ISupportReportBuilder>();
        // This is read once and drives the dialog body, the zip build, the attach line and the
        // failure text, so all four stay consistent.
        var hasData = report.HasCapturedData;

        var confirm = new ContentDialog
        {
            Tag = "SettingsReportProblemConfirm",
            RequestedTheme = ThemeSettings.EffectiveElementTheme,
            XamlRoot = XamlRoot,
            Title = _strings["Settings_ReportProblemTitle"],
            PrimaryButtonText = _strings["Settings_ReportProblemContinue"],
            CloseButtonText = _strings["Settings_ReportProblemCancel"],
            DefaultButton = ContentDialogButton.Primary,
            Content = new TextBlock
            {
                Text = _strings[hasData
                    ? "Settings_ReportProblemBody"
                    : "Settings_ReportProblemBodyNoData"],
                TextWrapping = TextWrapping.Wrap,
            },
        };

        if (await DialogGate.TryShowAsync(confirm) != ContentDialogResult.Primary)
        {
            return;
        }

        var paths = App.Services.GetRequiredService<AppPaths>();
        var mailBody = _strings["Settings_ReportProblemMailBody"];
        if (hasData)
        {
            // A fixed path, overwritten per use: there is never more than one recent report.
            var zipPath = System.IO.Path.Combine(paths.ReportsDirectory, "telnelin-report.zip");
            var outcome = await report.BuildAsync(zipPath, ViewModel.Version);
            // A failed build stops here, and no mail is opened without the report it refers to.
            if (outcome != SupportReportOutcome.Written)
            {
                await ShowNoticeAsync(
                    _strings["Settings_ReportProblemTitle"], ReportFailureText(outcome));
                return;
            }
            if (ShellLauncher.TryRevealInExplorer(zipPath))
            {
                // Let Explorer settle before the mail client launch steals focus;
                // the attachment happens inside the mail client, never here.
                await Task.Delay(TimeSpan.FromSeconds(1.5));
            }
            // The attach line is added only when a zip was actually built.
            mailBody += "\r\n\r\n" + _strings["Settings_ReportProblemMailAttachLine"];
        }

        // The localized subject is a format string that takes the version as its first argument.
        var subject = string.Format(CultureInfo.CurrentCulture,
            _strings["Settings_ReportProblemMailSubject"], ViewModel.Version);
        // Subject and body are percent-encoded separately, so line breaks and reserved characters
        // survive inside the mailto URL.
        var mailUrl = "mailto:support@product.example"
            + $"?subject={Uri.EscapeDataString(subject)}"
            + $"&body={Uri.EscapeDataString(mailBody)}";
        if (!ShellLauncher.TryOpenUrl(mailUrl))
        {
            await ShowNoticeAsync(_strings["Settings_ReportProblemTitle"],
                _strings[hasData ? "Settings_ReportMailFailed" : "Settings_ReportMailFailedNoData"]);
        }
    }
}
