/*
 * Builds the data templates for the advanced settings rows and sections by parsing XAML strings at
 * runtime rather than declaring them in page markup. Each string declares its own default, x and
 * controls namespaces because XamlReader.Load resolves prefixes only from the markup it is given.
 * All bindings use {Binding} and resolve against each item's DataContext when it is displayed,
 * since runtime-loaded XAML cannot use compiled x:Bind. A section shows its VisibleRows and
 * VisibleChildren inside itself, so nesting is driven entirely by the bound data.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using Microsoft.UI;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Storage;
using Windows.System;
using WinRT.Interop;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    // One advanced row: label with the raw name as tooltip, a reset button that
    // exists only while the row overrides its default, and the value editors
    // whose Tag carries the row back to the click/change handlers.
    private const string AdvancedRowTemplateXaml =
        "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
        " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"" +
        " xmlns:controls=\"using:TELNELIN.App.Controls\">" +
        "<Grid>" +
        "<StackPanel Orientation=\"Horizontal\">" +
        "<TextBlock Text=\"{Binding Label}\" ToolTipService.ToolTip=\"{Binding Name}\" />" +
        "<Button x:Name=\"AdvancedRowReset\" Tag=\"{Binding}\" />" +
        "<ToggleSwitch IsOn=\"{Binding IsOn, Mode=TwoWay}\" Visibility=\"{Binding ToggleVisibility}\" />" +
        "<DropDownButton Visibility=\"{Binding ColorVisibility}\" />" +
        "<controls:ScrollSafeComboBox Tag=\"{Binding}\" />" +
        "<Slider Tag=\"{Binding}\" />" +
        "<Button Tag=\"{Binding}\" />" +
        "<Button Tag=\"{Binding}\" />" +
        "<Border Tag=\"{Binding}\" />" +
        "<controls:WheelColorPicker Tag=\"{Binding}\" />" +
        "</StackPanel>" +
        "</Grid>" +
        "</DataTemplate>";

    // One advanced section: an expander whose header holds the enable switch,
    // label, count and reset button, and whose body lists the visible rows and
    // the nested child sections.
    private const string AdvancedSectionTemplateXaml =
        "<DataTemplate xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\"" +
        " xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"" +
        " xmlns:controls=\"using:TELNELIN.App.Controls\">" +
        "<Expander Margin=\"{Binding Indent}\" IsExpanded=\"{Binding IsExpanded, Mode=TwoWay}\"" +
        " Visibility=\"{Binding SectionVisibility}\">" +
        "<Expander.Header>" +
        "<StackPanel Orientation=\"Horizontal\">" +
        "<ToggleSwitch IsOn=\"{Binding EnableOn, Mode=TwoWay}\" Visibility=\"{Binding EnableVisibility}\" />" +
        "<TextBlock Text=\"{Binding Label}\" ToolTipService.ToolTip=\"{Binding Label}\" />" +
        "<TextBlock Text=\"{Binding CountLabel}\" />" +
        "<Button Tag=\"{Binding}\" Visibility=\"{Binding ResetVisibility}\" />" +
        "</StackPanel>" +
        "</Expander.Header>" +
        "<StackPanel>" +
        "<TextBlock Visibility=\"{Binding DisabledHintVisibility}\" />" +
        "<ContentControl controls:DisabledReason.Text=\"{Binding ContentWhyNot}\" Opacity=\"{Binding ContentOpacity}\">" +
        "<StackPanel>" +
        "<ItemsRepeater ItemsSource=\"{Binding VisibleRows}\" />" +
        "<ItemsControl ItemsSource=\"{Binding VisibleChildren}\" />" +
        "</StackPanel>" +
        "</ContentControl>" +
        "</StackPanel>" +
        "</Expander>" +
        "</DataTemplate>";

    /// <summary>
    /// Parses the row markup on every call and returns a fresh DataTemplate, so callers needing one
    /// shared instance must keep the result. Malformed markup surfaces as an exception from
    /// XamlReader.Load, and the cast throws if the root is not a DataTemplate. The editors whose
    /// Tag is bound to the whole row item let a shared handler recover which row raised the click
    /// or change.
    /// </summary>
    private static DataTemplate CreateAdvancedRowTemplate()
        => (DataTemplate)XamlReader.Load(AdvancedRowTemplateXaml);

    /// <summary>
    /// Works the same way for sections. Margin binds to Indent, so each item supplies its own
    /// nesting offset, and the expander's open state writes back to the item through the two-way
    /// IsExpanded binding.
    /// </summary>
    private static DataTemplate CreateAdvancedSectionTemplate()
        => (DataTemplate)XamlReader.Load(AdvancedSectionTemplateXaml);
}
