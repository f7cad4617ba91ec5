using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using TELNELIN.Core.Browser;
using TELNELIN.Core.Storage;

namespace TELNELIN.App.Services;

/// <summary>
/// Starts one embedded browser view: in <paramref name="environment"/> when the caller still holds
/// one, else in a new environment over the profile folder. The verdict comes from
/// <see cref="EmbeddedBrowserStartup"/>; a view its caller took out of the tree meanwhile counts as
/// withdrawn.
/// </summary>
internal static class WebViewStartup
{
    public static async Task<WebViewStart> StartAsync(
        AppPaths paths,
        WebView2 view,
        CoreWebView2Environment? environment,
        string profileDirectory,
        string log)
    {
        ArgumentNullException.ThrowIfNull(view);
        var shared = environment;
        var verdict = await EmbeddedBrowserStartup.TryStartAsync(
            paths,
            log,
            async () =>
            {
                shared ??= await CoreWebView2Environment.CreateWithOptionsAsync(null, profileDirectory, new CoreWebView2EnvironmentOptions());
                await view.EnsureCoreWebView2Async(shared);
            },
            () => view.Parent is null,
            () => view.CoreWebView2 is null ? "the view has no CoreWebView2 after its start" : null);
        return new WebViewStart(verdict, shared!, view.CoreWebView2!);
    }
}
