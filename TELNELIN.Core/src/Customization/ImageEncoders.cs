using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.Versioning;
using System.Threading;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Eager GDI+ encoder readiness: one forced in-memory PNG save initializes
/// the encoder in one deterministic place instead of at the first render.
/// </summary>
[SupportedOSPlatform("windows")]
public static class ImageEncoders
{
    static readonly Lock Gate = new();
    /// <summary>
    /// The field is volatile so the unlocked fast-path check sees a completed initialization.
    /// </summary>
    static volatile bool s_ready;

    /// <summary>Forces one in-memory PNG encode on first call; no-op after.</summary>
    public static void EnsureReady()
    {
        if (s_ready) return;
        using var scope = Gate.EnterScope();
        // Checked again under the lock so concurrent first callers encode only once.
        if (s_ready) return;
        using var probe = new Bitmap(1, 1);
        using var stream = new MemoryStream();
        probe.Save(stream, ImageFormat.Png);
        // The flag is set only after the save succeeds. If the save throws, a later call tries
        // again.
        s_ready = true;
    }
}
