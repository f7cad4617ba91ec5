/*
 * Builds, in code, the element trees that item templates use for outfit groups and wardrobe asset
 * cards. Each factory returns a new, unparented element whose bindings carry only a path and no
 * source, so they resolve against whatever DataContext the hosting items control assigns. The
 * element therefore shows nothing useful until an item's view model becomes its context. Property
 * paths come from nameof on the view model types, so renaming a property renames the path with it.
 */
using TELNELIN.App.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Data;

namespace TELNELIN.App.Views;

public sealed partial class StudioPage : Page, ITitleBarHost
{
    // ---- Item layouts -------------------------------------------------------
    // Header and list bind once; visibility and thumbnail follow the item's
    // property changes.

    private static Binding OneTimeBinding(string path) =>
        new Binding { Path = new PropertyPath(path), Mode = BindingMode.OneTime };

    /// <summary>
    /// A one-way binding reaches the target only when the source raises a change notification for
    /// this exact property name.
    /// </summary>
    private static Binding OneWayBinding(string path) =>
        new Binding { Path = new PropertyPath(path), Mode = BindingMode.OneWay };

    /// <summary>Group of blendshape sliders for one outfit: header plus its groups.</summary>
    private static StackPanel CreateBlendshapeOutfitGroupElement()
    {
        var panel = new StackPanel();
        // Visibility sits on the outer panel, so one value hides or shows the header and its list
        // together.
        panel.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(CustomizeBlendshapeOutfitGroupViewModel.GroupVisibility)));

        var header = new TextBlock();
        header.SetBinding(TextBlock.TextProperty,
            OneTimeBinding(nameof(CustomizeBlendshapeOutfitGroupViewModel.Header)));

        var groups = new ItemsControl();
        // Being one-time, assigning a new Groups collection later is not picked up; changes inside
        // an observable collection still reach the ItemsControl, which tracks the collection
        // itself.
        groups.SetBinding(ItemsControl.ItemsSourceProperty,
            OneTimeBinding(nameof(CustomizeBlendshapeOutfitGroupViewModel.Groups)));

        // A StackPanel stacks vertically by default, so the header is placed above the list of
        // groups.
        panel.Children.Add(header);
        panel.Children.Add(groups);
        return panel;
    }

    /// <summary>Group of material controls for one outfit: header plus its groups.</summary>
    private static StackPanel CreateMaterialOutfitGroupElement()
    {
        // The paths match the blendshape factory's, but nameof is checked against the material
        // view model, so each factory stays tied to its own type when properties are renamed.
        var panel = new StackPanel();
        panel.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(CustomizeMaterialOutfitGroupViewModel.GroupVisibility)));

        var header = new TextBlock();
        header.SetBinding(TextBlock.TextProperty,
            OneTimeBinding(nameof(CustomizeMaterialOutfitGroupViewModel.Header)));

        var groups = new ItemsControl();
        groups.SetBinding(ItemsControl.ItemsSourceProperty,
            OneTimeBinding(nameof(CustomizeMaterialOutfitGroupViewModel.Groups)));

        panel.Children.Add(header);
        panel.Children.Add(groups);
        return panel;
    }

    /// <summary>Wardrobe asset card: thumbnail, name, category, status badges and base actions.</summary>
    private static Border CreateWardrobeAssetElement()
    {
        var card = new Border();
        // The automation name gives assistive technology the asset's name; like the visible name
        // text, it is read once and does not follow later changes.
        card.SetBinding(AutomationProperties.NameProperty,
            OneTimeBinding(nameof(WardrobeAssetViewModel.Name)));

        var currentBaseMarker = new Border();
        currentBaseMarker.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.CurrentBaseVisibility)));

        var applyBaseButton = new Button();
        applyBaseButton.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.ApplyBaseVisibility)));

        var removeBaseButton = new Button();
        removeBaseButton.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.RemoveBaseVisibility)));

        var chooseVersionButton = new Button();
        chooseVersionButton.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.ChooseVersionVisibility)));

        var categoryText = new TextBlock();
        categoryText.SetBinding(TextBlock.TextProperty,
            OneTimeBinding(nameof(WardrobeAssetViewModel.CategoryText)));

        var nameText = new TextBlock();
        nameText.SetBinding(TextBlock.TextProperty,
            OneTimeBinding(nameof(WardrobeAssetViewModel.Name)));

        var missingBadge = new FontIcon();
        missingBadge.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.MissingBadgeVisibility)));

        var corruptBadge = new FontIcon();
        corruptBadge.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.CorruptBadgeVisibility)));

        var needsMaterialsBadge = new FontIcon();
        needsMaterialsBadge.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.NeedsMaterialsBadgeVisibility)));

        var cannotAutoSetupBadge = new FontIcon();
        cannotAutoSetupBadge.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.CannotAutoSetupBadgeVisibility)));

        var legacySdk2Badge = new FontIcon();
        legacySdk2Badge.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.LegacySdk2BadgeVisibility)));

        // The placeholder has its own visibility property, separate from the thumbnail's, so the
        // view model decides when each one shows.
        var placeholderIcon = new FontIcon();
        placeholderIcon.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.PlaceholderVisibility)));

        var thumbnail = new Image();
        // Source and visibility are both one-way, so a thumbnail that finishes loading after the
        // card appears can replace the placeholder.
        thumbnail.SetBinding(Image.SourceProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.Thumbnail)));
        thumbnail.SetBinding(UIElement.VisibilityProperty,
            OneWayBinding(nameof(WardrobeAssetViewModel.ThumbnailVisibility)));

        // Each action button's visibility is bound separately, so the row shows any combination of
        // apply, remove and choose-version, including none.
        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        actions.Children.Add(applyBaseButton);
        actions.Children.Add(removeBaseButton);
        actions.Children.Add(chooseVersionButton);

        var badges = new StackPanel { Orientation = Orientation.Horizontal };
        badges.Children.Add(missingBadge);
        badges.Children.Add(corruptBadge);
        badges.Children.Add(needsMaterialsBadge);
        badges.Children.Add(cannotAutoSetupBadge);
        badges.Children.Add(legacySdk2Badge);

        // Both children share the single Grid cell; the thumbnail, added last, is drawn over the
        // placeholder when both are visible.
        var preview = new Grid();
        preview.Children.Add(placeholderIcon);
        preview.Children.Add(thumbnail);

        // Children appear top to bottom in this order: current-base marker, actions, category,
        // name, badges, then preview.
        var content = new StackPanel();
        content.Children.Add(currentBaseMarker);
        content.Children.Add(actions);
        content.Children.Add(categoryText);
        content.Children.Add(nameText);
        content.Children.Add(badges);
        content.Children.Add(preview);

        // A Border holds only one child, which is why everything is gathered into content first.
        card.Child = content;
        return card;
    }
}
