using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.Controls;

/// <summary>
/// Why a control is disabled, as one attached value: a reason disables the control and says why
/// (its tooltip and its accessible help text); no reason enables it again. On a dialog the
/// <c>Primary</c> and <c>Secondary</c> reasons do the same for its two buttons.
/// </summary>
public static class DisabledReason
{
    public static readonly DependencyProperty TextProperty = DependencyProperty.RegisterAttached(
        "Text", typeof(string), typeof(DisabledReason), new PropertyMetadata(null, OnTextChanged));

    public static readonly DependencyProperty PrimaryProperty = DependencyProperty.RegisterAttached(
        "Primary", typeof(string), typeof(DisabledReason), new PropertyMetadata(null, OnDialogReasonChanged));

    public static readonly DependencyProperty SecondaryProperty = DependencyProperty.RegisterAttached(
        "Secondary", typeof(string), typeof(DisabledReason), new PropertyMetadata(null, OnDialogReasonChanged));

    public static string? GetText(Control control) => (string?)control.GetValue(TextProperty);

    public static void SetText(Control control, string? value) => control.SetValue(TextProperty, value);

    public static string? GetPrimary(ContentDialog dialog) => (string?)dialog.GetValue(PrimaryProperty);

    public static void SetPrimary(ContentDialog dialog, string? value) => dialog.SetValue(PrimaryProperty, value);

    public static string? GetSecondary(ContentDialog dialog) => (string?)dialog.GetValue(SecondaryProperty);

    public static void SetSecondary(ContentDialog dialog, string? value) => dialog.SetValue(SecondaryProperty, value);

    private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Control control) return;
        var reason = e.NewValue as string;
        // An empty reason counts as none, so the control is enabled again.
        var disabled = !string.IsNullOrEmpty(reason);
        control.IsEnabled = !disabled;
        ToolTipService.SetToolTip(control, disabled ? reason : null);
        AutomationProperties.SetHelpText(control, disabled ? reason : string.Empty);
    }

    private static void OnDialogReasonChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ContentDialog dialog) return;
        dialog.IsPrimaryButtonEnabled = string.IsNullOrEmpty(GetPrimary(dialog));
        dialog.IsSecondaryButtonEnabled = string.IsNullOrEmpty(GetSecondary(dialog));
        // The dialog's own help text names the first reason in force.
        AutomationProperties.SetHelpText(dialog, DisabledReasonRules.Effective([GetPrimary(dialog), GetSecondary(dialog)]) ?? string.Empty);
    }
}
