// Stand-in for TELNELIN's own web services (news feed, update feed, store pages, problem and crash report
// intake, usage counts), for machines where those servers can't be had. It is NOT those services: a plain
// HTTP server on 127.0.0.1 over one folder, with no knowledge of any of them.
// - files/  : what it serves. A GET or HEAD whose path names a file here gets that file (200).
// - received/: what it keeps. Every other request with a body, or a GET carrying a query string (a usage
//   count is such a GET), is kept as one numbered JSON record (method, path, query, content type, body as
//   text) and answered 200 with {"id":"<32 hex>"}, the id being the record's own. A GET with neither a
//   file nor a query gets 404.
// The code reaches it only through the URL option or setting it already reads (see README).
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace TELNELIN.Stubs.LocalHttpStandIn;

/// <summary>One running stand-in: serves <see cref="FilesDirectory"/> and keeps requests in <see cref="ReceivedDirectory"/>.</summary>
public sealed class LocalHttpStandIn : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly Task _loop;
    private int _count;

    private LocalHttpStandIn(string root, int port)
    {
        FilesDirectory = Directory.CreateDirectory(Path.Combine(root, "files")).FullName;
        ReceivedDirectory = Directory.CreateDirectory(Path.Combine(root, "received")).FullName;
        BaseUri = new Uri($"http://127.0.0.1:{port}/");
        _listener.Prefixes.Add(BaseUri.AbsoluteUri);
        _listener.Start();
        _loop = Task.Run(LoopAsync);
    }

    /// <summary>Where it listens, ending in a slash.</summary>
    public Uri BaseUri { get; }

    /// <summary>The folder it serves files from.</summary>
    public string FilesDirectory { get; }

    /// <summary>The folder it keeps received requests in, one JSON file each.</summary>
    public string ReceivedDirectory { get; }

    /// <summary>Starts a stand-in over <paramref name="root"/> on a free port, or on <paramref name="port"/> when given.</summary>
    public static LocalHttpStandIn Start(string root, int port = 0) => new(root, port == 0 ? FreePort() : port);

    /// <summary>The requests kept so far, oldest first.</summary>
    public IReadOnlyList<ReceivedRequest> Received() =>
    [
        .. Directory.GetFiles(ReceivedDirectory, "*.json").Order(StringComparer.Ordinal)
            .Select(f => JsonSerializer.Deserialize<ReceivedRequest>(File.ReadAllText(f))!),
    ];

    public void Dispose()
    {
        _listener.Close();
        try { _loop.Wait(TimeSpan.FromSeconds(5)); } catch (AggregateException) { }
    }

    private static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync().ConfigureAwait(false); }
            catch (Exception e) when (e is HttpListenerException or ObjectDisposedException or InvalidOperationException) { return; }
            try { await AnswerAsync(context).ConfigureAwait(false); }
            catch (Exception e) when (e is HttpListenerException or IOException or InvalidDataException)
            {
                Console.Error.WriteLine($"stand-in: {context.Request.HttpMethod} {context.Request.Url}: {e.Message}");
            }
            finally { context.Response.Close(); }
        }
    }

    private async Task AnswerAsync(HttpListenerContext context)
    {
        var request = context.Request;
        var response = context.Response;
        var path = Uri.UnescapeDataString(request.Url!.AbsolutePath);
        var file = Path.GetFullPath(Path.Combine(FilesDirectory, path.TrimStart('/')));
        var isRead = request.HttpMethod is "GET" or "HEAD";
        if (isRead && file.StartsWith(FilesDirectory + Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file))
        {
            var bytes = await File.ReadAllBytesAsync(file).ConfigureAwait(false);
            response.ContentType = ContentTypeOf(file);
            response.ContentLength64 = bytes.Length;
            if (request.HttpMethod == "GET") await response.OutputStream.WriteAsync(bytes).ConfigureAwait(false);
            Console.Error.WriteLine($"stand-in: served {path}");
            return;
        }
        if (isRead && string.IsNullOrEmpty(request.Url.Query))
        {
            response.StatusCode = 404;
            Console.Error.WriteLine($"stand-in: 404 {path}");
            return;
        }

        // Everything else is kept as it came; a gzip body is kept unpacked so that the record reads as text.
        using var body = new MemoryStream();
        Stream input = request.Headers["Content-Encoding"] == "gzip"
            ? new GZipStream(request.InputStream, CompressionMode.Decompress)
            : request.InputStream;
        await using (input.ConfigureAwait(false)) await input.CopyToAsync(body).ConfigureAwait(false);
        var id = Guid.NewGuid().ToString("N");
        var kept = new ReceivedRequest(id, request.HttpMethod, path, request.Url.Query.TrimStart('?'),
            request.ContentType, Encoding.UTF8.GetString(body.ToArray()));
        var n = Interlocked.Increment(ref _count);
        await File.WriteAllTextAsync(Path.Combine(ReceivedDirectory, $"{n:D6}.json"), JsonSerializer.Serialize(kept))
            .ConfigureAwait(false);
        var answer = Encoding.UTF8.GetBytes($"{{\"id\":\"{id}\"}}");
        response.ContentType = "application/json";
        response.ContentLength64 = answer.Length;
        await response.OutputStream.WriteAsync(answer).ConfigureAwait(false);
        Console.Error.WriteLine($"stand-in: kept {request.HttpMethod} {path} as {n:D6}.json");
    }

    private static string ContentTypeOf(string file) => Path.GetExtension(file).ToLowerInvariant() switch
    {
        ".json" => "application/json",
        ".html" or ".htm" => "text/html; charset=utf-8",
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        _ => "application/octet-stream",
    };
}

/// <summary>One request the stand-in kept.</summary>
public sealed record ReceivedRequest(string Id, string Method, string Path, string Query, string? ContentType, string Body);
