/*
 * WinUI dialog that gathers five separate consent toggles; callers read each choice through a
 * read-only property that mirrors its switch.
 */
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Views;

// First-run explicit consent: crash reporting/upload and detection-event/
// session-replay telemetry each require a separate choice.
public sealed partial class PrivacyPromptDialog : ContentDialog
{
    public PrivacyPromptDialog()
    {
        // Builds the XAML-defined toggles, so the properties below only work after it has run.
        this.InitializeComponent();
        DesignSystem.ThemeSettings.AttachSkin(Resources);
        this.RequestedTheme = DesignSystem.ThemeSettings.EffectiveElementTheme;
    }

    /// <summary>
    /// Each property reads the toggle's state at the moment it is called, nothing is cached.
    /// </summary>
    public bool CrashReportingEnabled => CrashToggle.IsOn;
    public bool CrashUploadEnabled => CrashUploadToggle.IsOn;
    public bool DetectionTelemetryEnabled => TelemetryToggle.IsOn;
    public bool SessionReplayEnabled => ReplayToggle.IsOn;
    public bool UsageCountsEnabled => UsageCountsToggle.IsOn;
}
