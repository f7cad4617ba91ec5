using TELNELIN.Core.Bridge;

namespace TELNELIN.App.Graphics;

/// <summary>
/// Copies the latest shared frame into the presenter's texture and remembers whether the texture
/// holds a frame that may be redrawn. <see cref="Invalidate"/> drops that, for a device that lost
/// its texture.
/// </summary>
internal sealed class FrameCopyGate(ViewportFrameHandler copy)
{
    /// <summary>Whether the last copied frame is still in the texture.</summary>
    public bool FrameValid { get; private set; }

    /// <summary>Copies the reader's latest frame, if there is a new one; true when one was copied.</summary>
    public bool ReadLatest(ViewportFrameReader reader)
    {
        ArgumentNullException.ThrowIfNull(reader);
        if (!reader.TryReadLatest(copy))
        {
            return false;
        }

        FrameValid = true;
        return true;
    }

    /// <summary>Forgets the copied frame, so nothing is redrawn until the next copy.</summary>
    public void Invalidate() => FrameValid = false;
}
