/*
 * Builds two row DataTemplates at runtime by parsing XAML strings with XamlReader.Load: one for
 * rows of the bone tree and one for rows of the effect ability list. Bindings marked OneWay follow
 * later property changes; OneTime ones are read once when a row is bound, so later changes to
 * those values do not show.
 */
using TELNELIN.App.ViewModels;
using TELNELIN.Detection;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media.Imaging;
using Windows.ApplicationModel.DataTransfer;
using Windows.Foundation;
using Windows.Graphics;
using Windows.Storage;
using Windows.Storage.Streams;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// Both templates declare this as the default xmlns on their root element, which
    /// XamlReader.Load needs in order to resolve Grid, TextBlock and the other element names.
    /// </summary>
    private const string XamlPresentationNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

    // Row of the bone tree; the data context is the TreeViewNode whose Content is a BoneNodeViewModel.
    private static DataTemplate CreateBoneNodeTemplate()
    {
        // Bindings start with Content. because the row's data context is the TreeViewNode, not the
        // view model. Column 3 is the only star column, so the name takes the leftover width, with
        // the Auto indicator columns on either side.
        string xaml =
            "<DataTemplate xmlns=\"" + XamlPresentationNamespace + "\">" +
            "<Grid AutomationProperties.Name=\"{Binding Content.Name, Mode=OneTime}\">" +
            "<Grid.ColumnDefinitions>" +
            "<ColumnDefinition Width=\"Auto\"/>" +
            "<ColumnDefinition Width=\"Auto\"/>" +
            "<ColumnDefinition Width=\"Auto\"/>" +
            "<ColumnDefinition Width=\"*\"/>" +
            "<ColumnDefinition Width=\"Auto\"/>" +
            "<ColumnDefinition Width=\"Auto\"/>" +
            "<ColumnDefinition Width=\"Auto\"/>" +
            "<ColumnDefinition Width=\"Auto\"/>" +
            "</Grid.ColumnDefinitions>" +
            "<Border Grid.Column=\"0\" Visibility=\"{Binding Content.CarriedVisibility, Mode=OneWay}\"/>" +
            "<FontIcon Grid.Column=\"1\" Visibility=\"{Binding Content.SocketGlyphVisibility, Mode=OneTime}\"/>" +
            "<FontIcon Grid.Column=\"2\" Visibility=\"{Binding Content.PlugGlyphVisibility, Mode=OneTime}\"/>" +
            "<TextBlock Grid.Column=\"3\" Text=\"{Binding Content.Name, Mode=OneWay}\"/>" +
            "<TextBlock Grid.Column=\"4\" Text=\"{Binding Content.RoleLabel, Mode=OneTime}\" Visibility=\"{Binding Content.RoleVisibility, Mode=OneTime}\"/>" +
            "<Border Grid.Column=\"5\" Visibility=\"{Binding Content.EditedVisibility, Mode=OneWay}\"/>" +
            "<Border Grid.Column=\"6\" Visibility=\"{Binding Content.SocketRemovedVisibility, Mode=OneWay}\"/>" +
            "<Border Grid.Column=\"7\" Visibility=\"{Binding Content.PlugRemovedVisibility, Mode=OneWay}\"/>" +
            "</Grid>" +
            "</DataTemplate>";
        // Each call parses the string again and returns a new template; malformed markup throws
        // here.
        return (DataTemplate)XamlReader.Load(xaml);
    }

    // Row of the effect ability list; the data context is an FxAbilityRowViewModel.
    private static DataTemplate CreateFxAbilityRowTemplate()
    {
        // Binds Name and DetailText directly, because the data context is the row view model
        // itself.
        string xaml =
            "<DataTemplate xmlns=\"" + XamlPresentationNamespace + "\">" +
            "<StackPanel>" +
            "<TextBlock Text=\"{Binding Name, Mode=OneTime}\"/>" +
            "<TextBlock Text=\"{Binding DetailText, Mode=OneTime}\"/>" +
            "</StackPanel>" +
            "</DataTemplate>";
        return (DataTemplate)XamlReader.Load(xaml);
    }
}
