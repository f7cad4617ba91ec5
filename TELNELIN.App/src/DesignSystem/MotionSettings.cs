using System;

using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.UI.ViewManagement;

namespace TELNELIN.App.DesignSystem;

/// <summary>
/// Central motion scaling, mirroring the Reduced-motion rule in
/// design-new/app/tokens.css: when motion is off, every transition and animation
/// duration collapses to zero (state changes still happen, just with no subtle
/// idle motion). Query the current effective default from Windows; the user can
/// force "Reduced motion" or "Motion" in Settings() (null = follow the system) —
/// the design's toggle with its three states.
/// </summary>
public static class MotionSettings
{
    public static event EventHandler? Changed;

    /// <summary>
    /// A user override, when set, wins over the system setting.
    /// </summary>
    public static bool MotionEnabled => _userOverride ?? _systemEnabled;

    /// <summary>null = follow the system; Settings() sets this from the motion row.</summary>
    public static bool? UserOverride
    {
        get => _userOverride;
        set
        {
            // Setting the same value raises no Changed.
            if (_userOverride == value) return;
            _userOverride = value;
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Call from app startup (on the UI thread): caches the current system setting and
    /// starts watching for changes. The system query needs Windows 10 19041+, same as the
    /// rest of the visual treatment (guarded below).
    /// </summary>
    public static void Initialize(DispatcherQueue dispatcher)
    {
        _dispatcher = dispatcher;
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041))
        {
            // On older Windows this is skipped and _systemEnabled stays true, so motion defaults
            // to on.
            _systemEnabled = Ui.AnimationsEnabled;
            Ui.AnimationsEnabledChanged += OnAnimationsEnabledChanged;
        }
    }

    /// <summary>Scales a duration in milliseconds: zero when reduced motion is on.</summary>
    public static TimeSpan Scale(double milliseconds) =>
        MotionEnabled ? TimeSpan.FromMilliseconds(milliseconds) : TimeSpan.Zero;

    private static void OnAnimationsEnabledChanged(
        UISettings sender, UISettingsAnimationsEnabledChangedEventArgs args)
    {
        // The event arrives off the UI thread; the value is read here and the state change and
        // Changed are marshalled onto the dispatcher.
        bool enabled = OperatingSystem.IsWindowsVersionAtLeast(10, 0, 19041) && sender.AnimationsEnabled;
        _dispatcher?.TryEnqueue(() =>
        {
            // Changed fires on the UI thread and only when the system value actually flips.
            if (_systemEnabled == enabled) return;
            _systemEnabled = enabled;
            Changed?.Invoke(null, EventArgs.Empty);
        });
    }

    private static DispatcherQueue? _dispatcher;
    private static readonly UISettings Ui = new();
    /// <summary>
    /// Until Initialize runs, motion counts as enabled.
    /// </summary>
    private static bool _systemEnabled = true;
    private static bool? _userOverride;
}
