using System;

namespace TELNELIN.Core.Bridge;

// Which of the three settings streams a preview changes beyond the transform: a gizmo moves bone transforms, which is
// the base document's transforms and nothing else.
// Flags rather than three booleans: both sinks take the whole set in one call, and "which streams did this cross"
// is compared as a set, not read off three separate questions somebody might forget to ask.
[Flags]
public enum PreviewStreamAlignment
{
    /// <summary>
    /// None means the preview touches transforms only and neither sink needs to realign a stream.
    /// </summary>
    None = 0,
    Settings = 1 << 0,
    Background = 1 << 1,
    Lighting = 1 << 2
}
