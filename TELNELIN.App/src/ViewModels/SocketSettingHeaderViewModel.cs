/*
 * Heading row for one Socket setting, holding the setting, its label and the reset button's
 * automation name. IsEdited drives EditedVisibility, which is derived and has no notification of
 * its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;

namespace TELNELIN.App.ViewModels;

/// <summary>Socket 行。</summary>
public sealed partial class SocketSettingHeaderViewModel : BoundObject
{
    internal SocketSettingHeaderViewModel(SocketSetting setting, string label, string resetAutomationName)
    {
        Setting = setting;
        Label = label;
        ResetAutomationName = resetAutomationName;
    }

    public SocketSetting Setting { get; }

    public string Label { get; }

    public string ResetAutomationName { get; }

    [ObservableProperty]
    public partial bool IsEdited { get; set; }

    public Visibility EditedVisibility => IsEdited ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Without this notification, a binding to EditedVisibility would not refresh when IsEdited
    /// flips.
    /// </summary>
    partial void OnIsEditedChanged(bool value)
    {
        OnPropertyChanged(nameof(EditedVisibility));
    }
}
