namespace TELNELIN.Core.Browser;

// Names the shapes so the tab can put the right line in the dock; `message` remains the fuller reason for
// diagnostics and for whatever did not fit in words.
public enum EmbeddedBrowserStart
{
    /// Ready. The sidecar and default engine are up, WebView2 is installed.
    Started,

    /// <summary>
    /// Failed and Withdrawn both leave the browser unstarted; message holds the detail behind
    /// either.
    /// </summary>
    Failed,

    Withdrawn
}
