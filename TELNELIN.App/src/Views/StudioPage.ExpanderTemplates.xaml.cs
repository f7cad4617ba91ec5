/*
 * Holds XAML text for blendshape group and section expanders and turns it into DataTemplates at
 * runtime with XamlReader, wrapping each in a DataTemplate root that declares the XAML namespaces.
 * The group template embeds the section markup as its ItemsControl item template, so each group
 * shows its sections as nested expanders. The page also takes its view model as DataContext and
 * puts a TitleBar into the main window's title area.
 */
using TELNELIN.App.ViewModels;

using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;

using Windows.Graphics;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// Declared only on the wrapping DataTemplate root, so the nested Expander markup inherits them
    /// and needs no xmlns of its own.
    /// </summary>
    private const string TemplateNamespaces =
        "xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\" " +
        "xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\"";

    // Expander for one material group: header text and count, with the group's slots as content.
    private const string MaterialGroupExpanderXaml =
        "<Expander IsExpanded=\"{Binding IsExpanded, Mode=TwoWay}\"" +
        " Visibility=\"{Binding GroupVisibility}\">" +
        "<Expander.Header>" +
        "<StackPanel Orientation=\"Horizontal\">" +
        "<TextBlock Text=\"{Binding Header, Mode=OneTime}\" />" +
        "<TextBlock Text=\"{Binding CountLabel, Mode=OneTime}\" />" +
        "</StackPanel>" +
        "</Expander.Header>" +
        "<ItemsControl ItemsSource=\"{Binding Slots, Mode=OneTime}\" />" +
        "</Expander>";

    // Expander for one blendshape section: label and count, with the visible shapes as content.
    private const string BlendshapeSectionExpanderXaml =
        "<Expander IsExpanded=\"{Binding IsExpanded, Mode=TwoWay}\"" +
        " Visibility=\"{Binding SectionVisibility}\">" +
        "<Expander.Header>" +
        "<StackPanel Orientation=\"Horizontal\">" +
        "<TextBlock Text=\"{Binding Label, Mode=OneTime}\" />" +
        "<TextBlock Text=\"{Binding CountLabel, Mode=OneTime}\" />" +
        "</StackPanel>" +
        "</Expander.Header>" +
        "<ItemsRepeater ItemsSource=\"{Binding VisibleShapes}\" />" +
        "</Expander>";

    // Expander for one blendshape group: header text and count, with its sections as content.
    private const string BlendshapeGroupExpanderXaml =
        "<Expander IsExpanded=\"{Binding IsExpanded, Mode=TwoWay}\"" +
        " Visibility=\"{Binding GroupVisibility}\">" +
        "<Expander.Header>" +
        "<StackPanel Orientation=\"Horizontal\">" +
        "<TextBlock Text=\"{Binding Header, Mode=OneTime}\" />" +
        "<TextBlock Text=\"{Binding CountLabel, Mode=OneTime}\" />" +
        "</StackPanel>" +
        "</Expander.Header>" +
        "<ItemsControl ItemsSource=\"{Binding Sections, Mode=OneTime}\">" +
        "<ItemsControl.ItemTemplate>" +
        "<DataTemplate>" +
        BlendshapeSectionExpanderXaml +
        "</DataTemplate>" +
        "</ItemsControl.ItemTemplate>" +
        "</ItemsControl>" +
        "</Expander>";

    public StudioPage(StudioViewModel viewModel)
    {
        // Set before InitializeComponent so the ViewModel cast below has the view model while the
        // page markup is being built.
        DataContext = viewModel;
        InitializeComponent();
    }

    /// <summary>
    /// The cast throws if DataContext is later set to an object of another type.
    /// </summary>
    public StudioViewModel ViewModel => (StudioViewModel)DataContext;

    public void ConfigureTitleBar(TitleBar titleBar)
    {
        // The null-forgiving operator assumes App.MainWindow is already set when the title bar is
        // configured.
        App.MainWindow!.ExtendsContentIntoTitleBar = true;
        App.MainWindow.SetTitleBar(titleBar);
    }

    /// <summary>
    /// Each call parses the markup again and returns a new template instance.
    /// </summary>
    internal static DataTemplate CreateBlendshapeGroupTemplate() => LoadTemplate(BlendshapeGroupExpanderXaml);

    internal static DataTemplate CreateBlendshapeSectionTemplate() => LoadTemplate(BlendshapeSectionExpanderXaml);

    /// <summary>
    /// For example, content "&lt;Expander/&gt;" becomes "&lt;DataTemplate xmlns=...
    /// xmlns:x=...&gt;&lt;Expander/&gt;&lt;/DataTemplate&gt;" before parsing.
    /// </summary>
    private static DataTemplate LoadTemplate(string content) =>
        (DataTemplate)XamlReader.Load("<DataTemplate " + TemplateNamespaces + ">" + content + "</DataTemplate>");
}
