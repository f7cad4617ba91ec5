using TELNELIN.Core.Customization;
using Xunit;

namespace TELNELIN.Tests.Core.Customization;

/// <summary>The Transform tab's object listing as the worn items give it.</summary>
public sealed class TransformObjectRowsTests
{
    [Fact]
    public void Compose_lists_the_carriers_of_an_item_worn_inside_another_item()
    {
        // A hat worn on the outfit's head bone: the hat's root is a carrier inside the outfit and
        // is an item of its own, with a ribbon carrier inside it.
        const string outfit = "Avatar/Outfit", hat = "Avatar/Outfit/Armature/Head/Hat", ribbon = hat + "/Ribbon";
        var rows = TransformObjectRows.Compose(
            [new TransformCarrierInput { Path = hat }, new TransformCarrierInput { Path = ribbon }],
            [], [], [], [],
            [
                new TransformItemBoneInput { Path = outfit, ItemPath = outfit, IsItemRoot = true },
                new TransformItemBoneInput { Path = hat, ItemPath = outfit, ParentPath = outfit + "/Armature/Head" },
                new TransformItemBoneInput { Path = hat, ItemPath = hat, IsItemRoot = true },
                new TransformItemBoneInput { Path = ribbon, ItemPath = hat, ParentPath = hat },
            ]);

        Assert.Equal([(outfit, ""), (hat, outfit), (ribbon, hat)], rows.Select(r => (r.Path, r.ParentPath)));
    }
}
