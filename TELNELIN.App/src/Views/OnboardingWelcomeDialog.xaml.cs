using TELNELIN.App.DesignSystem;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

/// <summary>
/// First-run welcome dialog. It attaches the app skin to its resources and
/// follows the app's effective theme.
/// </summary>
public sealed partial class OnboardingWelcomeDialog : ContentDialog
{
    public OnboardingWelcomeDialog()
    {
        // InitializeComponent must run first so the XAML-built Resources dictionary exists before
        // the skin is attached to it.
        InitializeComponent();
        ThemeSettings.AttachSkin(Resources);
        // A ContentDialog opens in its own popup root, so the theme is set here to match the app.
        RequestedTheme = ThemeSettings.EffectiveElementTheme;
    }
}
