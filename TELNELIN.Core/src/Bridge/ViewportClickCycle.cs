namespace TELNELIN.Core.Bridge;

/// <summary>Cmd/Ctrl-click stack through a picked overlap (H4): repeat clicks on the same spot walk
/// under the pick so every inspector reachable in the modal is one click away — a click through
/// the swatch over a part still lands a text box instead of losing the spot. The depth rerun is
/// the single-depth pick the plain click uses (H2 hit-target identity, H3 bounded rerun); material
/// mode has no rerun, so it re-picks whole to advance. Reset by any click elsewhere and by camera
/// motion between clicks — the spot has to still be the spot.</summary>
public sealed class ViewportClickCycle
{
    /// <summary>How close (image pixels) clicks must fall to count as the same spot — not a
    /// pointer-precision test; re-clicking roughly the same place is the whole affordance.</summary>
    public const double SameSpotPixels = 6;

    private ViewportFramePoint? _last;
    private long _cameraRevision;
    private int _depth;

    /// <summary>Registers a click at frame <paramref name="point"/> and returns the depth to pick
    /// at: 0 for a fresh spot (or after camera motion), #currentDepth + 1 for a repeat click, which
    /// wraps through the stack (and back to the top spot) after the deepest layer.</summary>
    public int Next(ViewportFramePoint point, ViewportFrameMapping mapping, long cameraRevision)
    {
        ArgumentNullException.ThrowIfNull(mapping);
        // A repeat needs a previous spot, an unchanged camera revision and a real frame; without a
        // frame, PixelDistance multiplies by zero and every click would read as the same spot.
        var repeat = _last is { } last
                     && cameraRevision == _cameraRevision
                     && mapping.HasFrame
                     && mapping.PixelDistance(last, point) <= SameSpotPixels;
        // The depth grows without bound here; it is Answered, checking the panel's layer count,
        // that turns the next repeat into a wrap back to the top.
        _depth = repeat ? _depth + 1 : 0;
        _last = point;
        // The revision is stored even on a fresh click, so camera motion resets only the first
        // click after it.
        _cameraRevision = cameraRevision;
        return _depth;
    }

    /// <summary>Records the depth the side panel actually answered with — fewer layers than asked
    /// for means the stack ended, so the next repeat wraps to the top instead of re-opening the
    /// deepest inspector. An answer with no layers at all resets the cycle.</summary>
    public void Answered(int depth, int depthCount)
    {
        // Zero or negative layer counts would make the clamp range invalid (max below min), so
        // they reset instead.
        if (depthCount <= 0)
        {
            Reset();
            return;
        }
        // Example: asked for depth 3 with 2 layers, the deepest layer was reached, so depth becomes
        // -1 and the next repeat asks for 0, the top of the stack again.
        _depth = depth >= depthCount - 1 ? -1 : Math.Clamp(depth, 0, depthCount - 1);
    }

    /// <summary>A click landed outside the viewport — the spot is gone; the next one starts fresh.</summary>
    public void Reset()
    {
        _last = null;
        _depth = 0;
    }
}
