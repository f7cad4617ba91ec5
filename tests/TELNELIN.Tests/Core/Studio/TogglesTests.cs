using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Toggles;
using TELNELIN.Core.Wardrobe;
using Xunit;

namespace TELNELIN.Tests.Core.Studio;

/// <summary>The menu and ability rules the toggles build on, read from plain shipped rows.</summary>
public sealed class TogglesTests
{
    [Fact]
    public void RowsBelowARowlessMenuFollowAMovedAncestor()
    {
        // No row is shipped for Clothes/Tops, the menu between these two.
        BridgeMenuItem[] shipped =
        [
            new("Clothes", "Clothes", "subMenu", "vrcfury", "Avatar/Clothes", false, "", null),
            new("Clothes/Tops/Shirt", "Shirt", "toggle", "vrcfury", "Avatar/Clothes", false, "ShirtOn", 1),
        ];

        // Only Clothes is moved; its descendants, including the rowless Tops, must follow it.
        var root = MenuTree.Build([], shipped, [new MenuOverride { Path = "Clothes", MoveTo = "Wardrobe" }]);

        var moved = Assert.Single(root.Children);
        Assert.Equal("Wardrobe", moved.Path);
        // The middle node is still built, so the shirt's path becomes Wardrobe/Tops/Shirt.
        Assert.Equal("Wardrobe/Tops/Shirt", Assert.Single(Assert.Single(moved.Children).Children).Path);
    }

    [Fact]
    public void ALayerlessModularAvatarAbilityBelongsToItsMenuItem()
    {
        BridgeMenuItem[] shipped = [new("Hat", "Hat", "toggle", "modularAvatar", "Avatar/Hat", false, "HatOn", 1)];
        // The ability has no layer (null!); it shares the menu item's tool and Avatar/Hat path.
        BridgeFxAbility hat = new("modularAvatar", null!, "Avatar/Hat", "Hat", [], ["Avatar/Hat/Mesh"], []);

        var effects = AbilityEffects.Build(shipped, [hat]);

        Assert.Empty(effects.NotInMenu);
        Assert.Equal(["Hat"], effects.MenuItemsFor(hat).Select(i => i.Path));
    }

    [Fact]
    public void IdenticalShapesWithAsManyHidesAsPathsAreSiblings()
    {
        // Two unplaced hides for two distinct paths, with the same shape on both prefabs.
        string[] shape = ["Body", "Hair", ColorwaySiblings.UnplacedHide("guid:1"), ColorwaySiblings.UnplacedHide("guid:2")];

        Assert.True(ColorwaySiblings.AreSiblings(new("Yuki_Vai.prefab", shape), new("Yuki_Snow.prefab", shape), null));
    }
}
