using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Markup;
using TELNELIN.App.ViewModels;

namespace TELNELIN.App.Views;

/// <summary>
/// Studio page: item templates for the generated control tiles, the material cards and the material groups.
/// </summary>
public sealed partial class StudioPage : Page, ITitleBarHost
{
    /// <summary>
    /// Tile template for a <see cref="StudioControlViewModel"/>: the on/off switch and the option list
    /// (both two-way), the texture row (clear/reset actions, file name, empty marker, thumbnail; all
    /// collapsed when the control carries no texture) and the colour alpha bar.
    /// </summary>
    internal static DataTemplate CreateControlTileTemplate() => (DataTemplate)XamlReader.Load(
        """
        <DataTemplate
            xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
            xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml"
            xmlns:controls="using:TELNELIN.App.Controls">
            <StackPanel>
                <ToggleSwitch IsOn="{Binding IsOn, Mode=TwoWay}" />
                <controls:ScrollSafeComboBox SelectedIndex="{Binding SelectedEnumIndex, Mode=TwoWay}" />
                <StackPanel Orientation="Horizontal">
                    <Button Visibility="{Binding Texture.ClearVisibility, FallbackValue=Collapsed}" />
                    <Button Visibility="{Binding Texture.ResetVisibility, FallbackValue=Collapsed}" />
                </StackPanel>
                <TextBlock Text="{Binding Texture.FileName, FallbackValue=''}" />
                <TextBlock Visibility="{Binding Texture.EmptyVisibility, FallbackValue=Collapsed}" />
                <Image Source="{Binding Texture.Thumbnail}" />
                <Rectangle Width="{Binding AlphaBarWidth}">
                    <Rectangle.Fill>
                        <SolidColorBrush Color="{Binding OpaqueColor}" />
                    </Rectangle.Fill>
                </Rectangle>
            </StackPanel>
        </DataTemplate>
        """);

    /// <summary>
    /// Card template for a <see cref="CustomizeMaterialViewModel"/>: name, locked marker, unlock action and
    /// shader family are read once; the unlinked badge, swap badge and reset action follow the model.
    /// </summary>
    internal static DataTemplate CreateMaterialCardTemplate() => (DataTemplate)XamlReader.Load(
        """
        <DataTemplate
            xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
            xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
            <StackPanel AutomationProperties.Name="{Binding MaterialName, Mode=OneTime}">
                <TextBlock Visibility="{Binding LockedVisibility, Mode=OneTime}" />
                <TextBlock Visibility="{Binding UnlinkedBadgeVisibility}" />
                <Grid Visibility="{Binding SwapBadgeVisibility}">
                    <Button Visibility="{Binding UnlockVisibility, Mode=OneTime}" />
                    <TextBlock Text="{Binding SwapBadgeText}" />
                </Grid>
                <TextBlock Text="{Binding MaterialName, Mode=OneTime}" />
                <TextBlock
                    Text="{Binding ShaderFamilyLabel, Mode=OneTime}"
                    Visibility="{Binding ShaderFamilyVisibility, Mode=OneTime}" />
                <Button Visibility="{Binding ResetVisibility}" />
            </StackPanel>
        </DataTemplate>
        """);

    /// <summary>Group template for a <see cref="CustomizeMaterialGroupViewModel"/>: an expander with a two-line
    /// header over the group's items.</summary>
    internal static DataTemplate CreateMaterialGroupTemplate() => (DataTemplate)XamlReader.Load(
        """
        <DataTemplate
            xmlns="http://schemas.microsoft.com/winfx/2006/xaml/presentation"
            xmlns:x="http://schemas.microsoft.com/winfx/2006/xaml">
            <Expander HorizontalAlignment="Stretch" HorizontalContentAlignment="Stretch">
                <Expander.Header>
                    <StackPanel>
                        <TextBlock />
                        <TextBlock />
                    </StackPanel>
                </Expander.Header>
                <ItemsControl />
            </Expander>
        </DataTemplate>
        """);
}
