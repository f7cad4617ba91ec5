/*
 * Defines the module panel's item templates as a XAML string and turns them into live DataTemplate
 * objects on demand. The string is parsed only on the first read of TemplateResources and the
 * resulting dictionary is cached for the page instance. The two template properties look up their
 * entries by key, so the keys in the markup and in the accessors must stay identical.
 * StudioModuleTemplate pulls in AdvancedRowTemplate through StaticResource, so the row template
 * has to stay declared above the module template.
 */
using TELNELIN.App.Controls;
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    // Item templates for the module panel. A module is an expander with its
    // header, reset button, note and setting rows. Each row carries one editor
    // per value kind, and the row's visibility properties show only the editor
    // that matches.
    private const string TemplateResourcesXaml = @"
<ResourceDictionary
    xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation""
    xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml""
    xmlns:controls=""using:TELNELIN.App.Controls"">

    <DataTemplate x:Key=""AdvancedRowTemplate"">
        <StackPanel Spacing=""4"">
            <ToggleSwitch IsOn=""{Binding IsOn, Mode=TwoWay}"" />
            <controls:ScrollSafeComboBox
                ItemsSource=""{Binding EnumOptions, Mode=OneTime}""
                SelectedIndex=""{Binding SelectedEnumIndex, Mode=TwoWay}""
                Visibility=""{Binding EnumVisibility, Mode=OneTime}"" />
            <controls:SafeNumberBox
                Value=""{Binding Value, Mode=TwoWay}""
                Visibility=""{Binding FloatVisibility, Mode=OneTime}"" />
            <Slider
                Value=""{Binding Value, Mode=OneWay}""
                Minimum=""{Binding Min, Mode=OneTime}""
                Maximum=""{Binding Max, Mode=OneTime}""
                StepFrequency=""{Binding Step, Mode=OneTime}""
                Visibility=""{Binding RangeVisibility, Mode=OneTime}"" />
            <StackPanel Orientation=""Horizontal"" Spacing=""4""
                        Visibility=""{Binding VectorVisibility, Mode=OneTime}"">
                <controls:SafeNumberBox Value=""{Binding VectorX, Mode=TwoWay}"" />
                <controls:SafeNumberBox Value=""{Binding VectorY, Mode=TwoWay}"" />
                <controls:SafeNumberBox Value=""{Binding VectorZ, Mode=TwoWay}"" />
                <controls:SafeNumberBox Value=""{Binding VectorW, Mode=TwoWay}"" />
            </StackPanel>
            <StackPanel Spacing=""4""
                        Visibility=""{Binding TextureVisibility, Mode=OneTime}"">
                <StackPanel Orientation=""Horizontal"" Spacing=""4"">
                    <controls:SafeNumberBox Value=""{Binding TilingX, Mode=TwoWay}"" />
                    <controls:SafeNumberBox Value=""{Binding TilingY, Mode=TwoWay}"" />
                    <controls:SafeNumberBox Value=""{Binding OffsetX, Mode=TwoWay}"" />
                    <controls:SafeNumberBox Value=""{Binding OffsetY, Mode=TwoWay}"" />
                </StackPanel>
                <StackPanel Orientation=""Horizontal"" Spacing=""4"">
                    <Button Visibility=""{Binding TextureClearVisibility, Mode=OneWay}"">
                        <SymbolIcon Symbol=""Clear"" />
                    </Button>
                    <TextBlock Text=""{Binding TextureFileName, Mode=OneWay}""
                               VerticalAlignment=""Center"" />
                </StackPanel>
                <Grid>
                    <TextBlock Visibility=""{Binding TextureEmptyVisibility, Mode=OneWay}"" />
                    <Image Source=""{Binding Thumbnail, Mode=OneWay}"" />
                </Grid>
            </StackPanel>
            <Rectangle Height=""4"" HorizontalAlignment=""Left""
                       Width=""{Binding AlphaBarWidth, Mode=OneWay}"">
                <Rectangle.Fill>
                    <SolidColorBrush Color=""{Binding OpaqueColor, Mode=OneWay}"" />
                </Rectangle.Fill>
            </Rectangle>
        </StackPanel>
    </DataTemplate>

    <DataTemplate x:Key=""StudioModuleTemplate"">
        <Expander HorizontalAlignment=""Stretch"" HorizontalContentAlignment=""Stretch"">
            <Expander.Header>
                <Grid>
                    <TextBlock Text=""{Binding Header, Mode=OneTime}""
                               VerticalAlignment=""Center"" />
                    <Button HorizontalAlignment=""Right""
                            Tag=""{Binding Mode=OneTime}""
                            Visibility=""{Binding ResetVisibility, Mode=OneWay}"">
                        <SymbolIcon Symbol=""Refresh"" />
                    </Button>
                </Grid>
            </Expander.Header>
            <StackPanel Spacing=""8"">
                <TextBlock Text=""{Binding Note, Mode=OneTime}""
                           Visibility=""{Binding NoteVisibility, Mode=OneTime}""
                           TextWrapping=""Wrap"" />
                <ItemsControl ItemsSource=""{Binding Rows, Mode=OneTime}""
                              ItemTemplate=""{StaticResource AdvancedRowTemplate}"" />
                <StackPanel Orientation=""Horizontal"" Spacing=""8"">
                    <Slider MinWidth=""160"" />
                    <Button>
                        <SymbolIcon Symbol=""Accept"" />
                    </Button>
                </StackPanel>
            </StackPanel>
        </Expander>
    </DataTemplate>
</ResourceDictionary>";

    /// <summary>
    /// Null until TemplateResources is first read; after that it holds the one parsed dictionary
    /// for this page, so every lookup shares the same template objects.
    /// </summary>
    private ResourceDictionary? _templateResources;

    /// <summary>
    /// The ??= assignment parses the markup once and reuses it on later reads. A malformed string
    /// or an unresolved controls type is reported as an exception on this first access, not when
    /// the page is constructed. The StaticResource reference inside StudioModuleTemplate is
    /// resolved during this parse, which is why its order in the dictionary matters.
    /// </summary>
    private ResourceDictionary TemplateResources =>
        _templateResources ??= (ResourceDictionary)XamlReader.Load(TemplateResourcesXaml);

    /// <summary>
    /// Indexer lookup plus cast, so a renamed key or a non-template entry throws here. In the row
    /// template every visibility binding is OneTime, so which editor a row shows is fixed when the
    /// row is created. Value feeds both the number box (TwoWay) and the slider (OneWay), so only
    /// the number box pushes edits back to the row through its binding.
    /// </summary>
    private DataTemplate AdvancedRowTemplate =>
        (DataTemplate)TemplateResources["AdvancedRowTemplate"];

    /// <summary>
    /// In the module template the reset button's Tag binds with no path, so it carries the whole
    /// module item and a click handler can recover the module from the sender. Rows is bound
    /// OneTime, so assigning a different collection to Rows after the first bind does not reach the
    /// ItemsControl.
    /// </summary>
    private DataTemplate StudioModuleTemplate =>
        (DataTemplate)TemplateResources["StudioModuleTemplate"];
}
