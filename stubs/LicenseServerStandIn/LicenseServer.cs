// Stand-in for the licence, checkout and customer-portal servers (the licensing Worker and the
// payment processor's customer-portal API), which can't be had here. It always refuses: 401 to a
// request carrying a bearer token (it issued no customer session), 404 to every other request (it
// knows no key, activation, checkout, product or price).
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LicenseServerStandIn;

/// <summary>
/// An HTTP listener on 127.0.0.1 that refuses every request; <see cref="BaseUri"/> is what the
/// licensing base URLs point at.
/// </summary>
public sealed class LicenseServer : IDisposable
{
    private readonly HttpListener _listener = new();

    /// <summary>Port 0 takes a free port.</summary>
    public LicenseServer(int port = 0)
    {
        BaseUri = new Uri($"http://127.0.0.1:{(port == 0 ? FreePort() : port)}/");
        _listener.Prefixes.Add(BaseUri.AbsoluteUri);
        _listener.Start();
        _ = ServeAsync();
    }

    public Uri BaseUri { get; }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException)
            {
                return;
            }

            Refuse(context);
        }
    }

    private static void Refuse(HttpListenerContext context)
    {
        bool bearer = context.Request.Headers["Authorization"]?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true;
        byte[] body = Encoding.UTF8.GetBytes(
            $"{{\"error\":\"{(bearer ? "Unauthorized" : "ResourceNotFound")}\",\"detail\":\"refused by the licence server stand-in\"}}");
        context.Response.StatusCode = bearer ? 401 : 404;
        context.Response.ContentType = "application/json";
        context.Response.ContentLength64 = body.Length;
        context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }
}
