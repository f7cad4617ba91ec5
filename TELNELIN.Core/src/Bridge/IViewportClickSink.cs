namespace TELNELIN.Core.Bridge;

// The seam where picking goes once interactive selection has a backend: a hit test and a selection request, in the
// same two calls the scene frame goes out over. Until then the seam still does the work the whole feature turns on -
// the geometry stops being "click at some unexplained point on the tab" and becomes "click at a point the editor
// accepted, meaning a pixel that held the avatar right now" - and what it can and cannot do is spelled out where
// someone asks rather than claimed in a tooltip.
// Settable rather than construct-time: one loaded instance serves every workspace, and only the presenter showing the
// frame right now may own the answer. Each presenter claims it as it binds, which is also what leaves it unanswered
// while the shelf that feeds it is away.
public interface IViewportClickSink
{
    /// <summary>
    /// False while no presenter has claimed the sink, as when the shelf that feeds it is away;
    /// ClickAsync should not be relied on then.
    /// </summary>
    bool AcceptsClicks { get; }

    /// <summary>
    /// The mapping carries the frame geometry the point was taken against, so the click lands on
    /// the same pixel the user saw.
    /// </summary>
    Task<ViewportClickResult> ClickAsync(ViewportFramePoint point, ViewportFrameMapping mapping);

}
