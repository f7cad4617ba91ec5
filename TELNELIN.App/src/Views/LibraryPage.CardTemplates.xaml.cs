/*
 * Holds the XAML for three item templates as string constants: a texture row, a texture card and a
 * wardrobe asset card. Each template is parsed with XamlReader only when its property is first
 * read, and the result is cached in a field so later reads reuse it. Text that describes the item
 * uses one-time bindings. Thumbnails and badge visibilities use {Binding} without a mode, which in
 * WinUI defaults to one-way, so they update when the bound view model raises property changes.
 */
using TELNELIN.App.Services;
using TELNELIN.App.ViewModels;
using TELNELIN.Core;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.System;
using Windows.UI;

namespace TELNELIN.App.Views;

/// <summary>
/// The Library page. Displays the user's wardrobe assets and, per asset,
/// its texture rows.
/// </summary>
public sealed partial class LibraryPage : Page, ITitleBarHost
{
    // Item templates of the page. Name, subtitle, category and companion
    // texts are bound once; thumbnails and badge visibilities follow the
    // view models' property changes.

    private const string TextureRowXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Grid>
                <FontIcon Glyph="&#xE7BA;" Visibility="{Binding MissingBadgeVisibility}" />
                <FontIcon Glyph="&#xEB9F;" Visibility="{Binding PlaceholderVisibility}" />
                <Image Stretch="UniformToFill"
                       Source="{Binding Thumbnail}"
                       Visibility="{Binding ThumbnailVisibility}" />
            </Grid>
        </DataTemplate>
        """;

    /// <summary>
    /// Subtitle and Name bind with Mode=OneTime, so renaming an item after it has been realized
    /// won't refresh the card. The two icons and the Image sit in one Grid cell and overlap, so
    /// their Visibility bindings decide which one shows.
    /// </summary>
    private const string TextureCardXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Border>
                <StackPanel>
                    <TextBlock Text="{Binding Subtitle, Mode=OneTime}" />
                    <TextBlock Text="{Binding Name, Mode=OneTime}" />
                    <Grid>
                        <FontIcon Glyph="&#xE7BA;" Visibility="{Binding MissingBadgeVisibility}" />
                        <FontIcon Glyph="&#xEB9F;" Visibility="{Binding PlaceholderVisibility}" />
                        <Image Stretch="UniformToFill"
                               Source="{Binding Thumbnail}"
                               Visibility="{Binding ThumbnailVisibility}" />
                    </Grid>
                </StackPanel>
            </Border>
        </DataTemplate>
        """;

    /// <summary>
    /// CategoryVisibility and CompanionOfVisibility are also one-time bindings, so a later change
    /// to those view-model values won't show or hide the lines on an existing card. The two Borders
    /// and the InUseText block come after the StackPanel in the outer Grid and have no row or
    /// column, so they draw on top of the whole card content.
    /// </summary>
    private const string AssetCardXaml = """
        <DataTemplate xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation">
            <Grid>
                <StackPanel>
                    <TextBlock Text="{Binding CategoryText, Mode=OneTime}"
                               ToolTipService.ToolTip="{Binding CategoryText, Mode=OneTime}"
                               Visibility="{Binding CategoryVisibility, Mode=OneTime}" />
                    <TextBlock Text="{Binding CompanionOfText, Mode=OneTime}"
                               ToolTipService.ToolTip="{Binding CompanionOfText, Mode=OneTime}"
                               Visibility="{Binding CompanionOfVisibility, Mode=OneTime}" />
                    <TextBlock Text="{Binding Name, Mode=OneTime}"
                               ToolTipService.ToolTip="{Binding Name, Mode=OneTime}" />
                    <StackPanel Orientation="Horizontal">
                        <FontIcon Glyph="&#xE7BA;" Visibility="{Binding MissingBadgeVisibility}" />
                        <FontIcon Glyph="&#xEA39;" Visibility="{Binding CorruptBadgeVisibility}" />
                        <FontIcon Glyph="&#xE8B9;" Visibility="{Binding NeedsMaterialsBadgeVisibility}" />
                        <FontIcon Glyph="&#xE711;" Visibility="{Binding CannotAutoSetupBadgeVisibility}" />
                        <FontIcon Glyph="&#xE81C;" Visibility="{Binding LegacySdk2BadgeVisibility}" />
                        <FontIcon Glyph="&#xE909;" Visibility="{Binding MadeForWorldsBadgeVisibility}" />
                    </StackPanel>
                    <Grid>
                        <FontIcon Glyph="&#xEB9F;" Visibility="{Binding PlaceholderVisibility}" />
                        <Image Stretch="UniformToFill"
                               Source="{Binding Thumbnail}"
                               Visibility="{Binding ThumbnailVisibility}" />
                    </Grid>
                </StackPanel>
                <Border Visibility="{Binding InUseVisibility}" />
                <Border Visibility="{Binding AssetMenuVisibility}" />
                <TextBlock Text="{Binding InUseText}" />
            </Grid>
        </DataTemplate>
        """;

    /// <summary>
    /// Each field stays null until its property is first read; ??= then stores the parsed template,
    /// so each page instance parses each string at most once.
    /// </summary>
    private DataTemplate? _textureRowTemplate;
    private DataTemplate? _textureCardTemplate;
    private DataTemplate? _assetCardTemplate;

    /// <summary>Texture row of an asset.</summary>
    private DataTemplate TextureRowTemplate
        => _textureRowTemplate ??= LoadTemplate(TextureRowXaml);

    /// <summary>Texture card with subtitle and name.</summary>
    private DataTemplate TextureCardTemplate
        => _textureCardTemplate ??= LoadTemplate(TextureCardXaml);

    /// <summary>Wardrobe asset card with its status badges.</summary>
    private DataTemplate AssetCardTemplate
        => _assetCardTemplate ??= LoadTemplate(AssetCardXaml);

    /// <summary>
    /// Parses the string anew on every call, which is why the properties cache the result. The cast
    /// throws if the root element is not a DataTemplate. A parse error in the string surfaces as an
    /// exception at first access, not at construction.
    /// </summary>
    private static DataTemplate LoadTemplate(string xaml)
        => (DataTemplate)XamlReader.Load(xaml);
}
