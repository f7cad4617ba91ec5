using TELNELIN.Core.Bridge;
using Xunit;

namespace TELNELIN.Tests.Core.Bridge;

/// <summary>
/// The depth cycle over repeat clicks on one viewport spot, as the side panel answers them.
/// </summary>
public sealed class ViewportClickCycleTests
{
    [Fact]
    public void A_repeat_click_after_the_deepest_layer_wraps_to_the_top()
    {
        var cycle = new ViewportClickCycle();
        var mapping = new ViewportFrameMapping(1280, 720, 1280, 720);
        var spot = new ViewportFramePoint(0.5, 0.5);

        // Two layers under the spot; the panel answers the deepest it has when asked deeper.
        var asked = new List<int>();
        for (var click = 0; click < 4; click++)
        {
            var depth = cycle.Next(spot, mapping, cameraRevision: 1);
            asked.Add(depth);
            cycle.Answered(Math.Min(depth, 1), 2);
        }

        Assert.Equal([0, 1, 0, 1], asked);
    }
}
