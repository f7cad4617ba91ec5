/*
 * Builds the Library page's asset tile layout from a XAML string, parsing it into a DataTemplate
 * on first use and caching it. Each tile binds by name to item properties for its labels, menu
 * button, status badges and image, so any bound item needs properties with those names.
 */
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using System.Text.Json;
using System.Text.Json.Serialization;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.Foundation;

namespace TELNELIN.App.Views
{
    /// <summary>
    /// Wardrobe &gt; Library. iMessage-style adaptive-width tile grid of
    /// indexed wardrobe assets; clicking any tile opens the Asset Inspector
    /// (embedded StudioPageâ€™s inspector, fed into the permanent right Details
    /// pane on wide windows / an overlay on narrow ones).
    /// </summary>
    public sealed partial class LibraryPage : Page, ITitleBarHost
    {
        /// <summary>
        /// Plain {Binding} is used because XamlReader.Load parses at run time and cannot use the
        /// compiled x:Bind. The default xmlns on the root lets the parser resolve the element
        /// types. Category, companion and name use OneTime bindings, read once when the tile binds;
        /// the others keep the default mode and so can follow later changes. In the bottom row, the
        /// badges, placeholder icon and image share one cell and stack in declaration order, and
        /// their Visibility bindings decide which ones show.
        /// </summary>
        private const string AssetTileTemplateXaml = """
            <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
              <Border>
                <Grid>
                  <Grid.RowDefinitions>
                    <RowDefinition Height="Auto"/>
                    <RowDefinition Height="Auto"/>
                    <RowDefinition Height="*"/>
                  </Grid.RowDefinitions>
                  <Grid Grid.Row="0">
                    <StackPanel Orientation="Vertical">
                      <TextBlock Text="{Binding CategoryText, Mode=OneTime}"
                                 Visibility="{Binding CategoryVisibility, Mode=OneTime}"/>
                      <TextBlock Text="{Binding InUseText}"
                                 Visibility="{Binding InUseVisibility}"/>
                    </StackPanel>
                    <DropDownButton HorizontalAlignment="Right"
                                    VerticalAlignment="Top"
                                    Visibility="{Binding AssetMenuVisibility}"/>
                  </Grid>
                  <StackPanel Grid.Row="1" Orientation="Vertical">
                    <TextBlock Text="{Binding CompanionOfText, Mode=OneTime}"
                               Visibility="{Binding CompanionOfVisibility, Mode=OneTime}"/>
                    <TextBlock Text="{Binding Name, Mode=OneTime}"/>
                  </StackPanel>
                  <Grid Grid.Row="2">
                    <StackPanel Orientation="Horizontal"
                                HorizontalAlignment="Left"
                                VerticalAlignment="Top">
                      <FontIcon Visibility="{Binding MissingBadgeVisibility}"/>
                      <FontIcon Visibility="{Binding CorruptBadgeVisibility}"/>
                      <FontIcon Visibility="{Binding NeedsMaterialsBadgeVisibility}"/>
                      <FontIcon Visibility="{Binding CannotAutoSetupBadgeVisibility}"/>
                      <FontIcon Visibility="{Binding LegacySdk2BadgeVisibility}"/>
                      <FontIcon Visibility="{Binding MadeForWorldsBadgeVisibility}"/>
                    </StackPanel>
                    <FontIcon HorizontalAlignment="Center"
                              VerticalAlignment="Center"
                              Visibility="{Binding PlaceholderVisibility}"/>
                    <Image Source="{Binding Thumbnail}"
                           Visibility="{Binding ThumbnailVisibility}"/>
                  </Grid>
                </Grid>
              </Border>
            </DataTemplate>
            """;

        /// <summary>
        /// Static, so every LibraryPage instance shares one parsed template; it is null until
        /// AssetTileTemplate is first read.
        /// </summary>
        private static DataTemplate _assetTileTemplate;

        /// <summary>
        /// The ??= parses the string only on the first read and returns the cached object
        /// afterwards; the cast throws if the root element is not a DataTemplate.
        /// </summary>
        private static DataTemplate AssetTileTemplate =>
            _assetTileTemplate ??= (DataTemplate)XamlReader.Load(AssetTileTemplateXaml);
    }
}
