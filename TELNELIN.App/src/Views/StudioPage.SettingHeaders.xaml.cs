namespace TELNELIN.App.Views;

using System;
using System.ComponentModel;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;
using TELNELIN.App.ViewModels;

public sealed partial class StudioPage
{
    // =================================================================================
    // CUSTOMIZE PART ROW (include switch, rest warning, sibling note)
    // =================================================================================

    /// <summary>The include switch of a customize-part row, kept in sync both ways.</summary>
    private static ToggleSwitch CreatePartIncludeSwitch(CustomizePartViewModel part)
    {
        var includeSwitch = new ToggleSwitch();
        // Two-way, so flipping the switch writes IsIncluded back to the part.
        includeSwitch.SetBinding(ToggleSwitch.IsOnProperty,
            Bind(part, nameof(CustomizePartViewModel.IsIncluded), BindingMode.TwoWay));
        return includeSwitch;
    }

    /// <summary>The rest warning line; shown only while the part reports one.</summary>
    private static TextBlock CreatePartRestWarning(CustomizePartViewModel part)
        => CreatePartNote(part,
            nameof(CustomizePartViewModel.RestWarning),
            nameof(CustomizePartViewModel.RestWarningVisibility));

    /// <summary>The sibling note line; shown only while the part reports one.</summary>
    private static TextBlock CreatePartSiblingNote(CustomizePartViewModel part)
        => CreatePartNote(part,
            nameof(CustomizePartViewModel.SiblingNote),
            nameof(CustomizePartViewModel.SiblingNoteVisibility));

    private static TextBlock CreatePartNote(CustomizePartViewModel part, string textPath, string visibilityPath)
    {
        var note = new TextBlock();
        note.SetBinding(TextBlock.TextProperty, Bind(part, textPath, BindingMode.OneWay));
        // The view model supplies a Visibility value directly, so the note collapses without a
        // converter.
        note.SetBinding(UIElement.VisibilityProperty, Bind(part, visibilityPath, BindingMode.OneWay));
        return note;
    }

    private static Binding Bind(object source, string path, BindingMode mode)
        => new Binding { Source = source, Path = new PropertyPath(path), Mode = mode };

    // =================================================================================
    // SETTING HEADERS (label, edited chip and reset button while edited)
    // =================================================================================

    /// <summary>Header of a plug setting: the edited chip and the reset button exist only while edited.</summary>
    private static Grid CreatePlugSettingHeader(PlugSettingHeaderViewModel header)
        => CreateSettingHeader(header, header.Label, header.ResetAutomationName,
            () => header.IsEdited, nameof(PlugSettingHeaderViewModel.IsEdited),
            "TransformPlugSettingEditedChip", "TransformPlugSettingResetButton");

    /// <summary>Header of a socket setting, laid out like the plug setting header.</summary>
    private static Grid CreateSocketSettingHeader(SocketSettingHeaderViewModel header)
        => CreateSettingHeader(header, header.Label, header.ResetAutomationName,
            () => header.IsEdited, nameof(SocketSettingHeaderViewModel.IsEdited),
            null, null);

    private static Grid CreateSettingHeader(INotifyPropertyChanged header, string label, string resetAutomationName,
        Func<bool> isEdited, string isEditedProperty, string editedChipName, string resetButtonName)
    {
        var root = new Grid();
        root.Children.Add(new TextBlock { Text = label });

        var editedChip = new Border();
        // A null name leaves the element unnamed; the socket header passes null for both names.
        if (editedChipName is not null) editedChip.Name = editedChipName;
        // The header rides in Tag so a shared click handler can tell which setting to reset.
        var resetButton = new Button { Tag = header };
        if (resetButtonName is not null) resetButton.Name = resetButtonName;
        // The button carries no visible text, so screen readers rely on this name.
        AutomationProperties.SetName(resetButton, resetAutomationName);
        root.Children.Add(editedChip);
        root.Children.Add(resetButton);

        void ApplyEdited()
        {
            // Chip and button always share one visibility, so neither shows without the other.
            var visibility = isEdited() ? Visibility.Visible : Visibility.Collapsed;
            editedChip.Visibility = visibility;
            resetButton.Visibility = visibility;
        }
        // Applies the current state once before subscribing, so a header built while already
        // edited shows its chip and reset button from the start.
        ApplyEdited();
        // The handler captures the chip and button, so the header view model keeps them alive for
        // as long as it lives; nothing here unsubscribes.
        header.PropertyChanged += (_, e) =>
        {
            // An empty or null property name means every property may have changed, so it must
            // refresh too; skipping it would leave the chip and button stale after a full refresh.
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == isEditedProperty)
                ApplyEdited();
        };
        return root;
    }
}
