using TELNELIN.Core.Browser;
using Microsoft.Web.WebView2.Core;

namespace TELNELIN.App.Services;

/// <summary>
/// Everything the browser surface needs before it can know whether it is usable: the verdict on when it
/// runs, the shared environment it would run in, and that environment's CoreWebView2. Creation is one
/// asynchronous step, so this is built once.
/// </summary>
internal readonly record struct WebViewStart(
    EmbeddedBrowserStart Verdict,
    CoreWebView2Environment Environment,
    CoreWebView2 Core);
