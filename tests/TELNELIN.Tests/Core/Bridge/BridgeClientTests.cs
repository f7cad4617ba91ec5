/*
 * Runs the bridge client built by AddTelnelinCore against a named-pipe server that the test itself
 * runs. Each test starts Serve with an answer function, calls one client method, and then checks
 * either the parsed reply or the BridgeException it throws. The server reads one request line per
 * connection and writes the answer's pieces with flushes and short pauses between them, so the
 * client sees split reads. It then drops the connection. A pipe name made per instance keeps test
 * classes apart. One cancellation source caps every wait and stops the serving loops when Dispose
 * runs.
 */
using System.IO.Pipes;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Storage;
using Xunit;

namespace TELNELIN.Tests.Core.Bridge;

/// <summary>
/// The bridge client as AddTelnelinCore joins it, talking to a pipe the test serves under a name of
/// its own: the line framing of the replies, request and reply matching, and how error replies map
/// onto <see cref="BridgeErrorCode"/>.
/// </summary>
public sealed class BridgeClientTests : IDisposable
{
    /// <summary>
    /// Scratch root for the AppPaths the client is built with; Dispose removes it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-bridge-").FullName;
    /// <summary>
    /// Twelve hex characters of a fresh GUID give each test instance its own pipe, so servers of
    /// parallel tests never answer each other's clients.
    /// </summary>
    private readonly string _pipeName = "telnelin-test-" + Guid.NewGuid().ToString("N")[..12];
    /// <summary>
    /// Cancels itself after 30 seconds, so a hung client or server ends the test instead of
    /// stalling the run. Serve and every call pass its token.
    /// </summary>
    private readonly CancellationTokenSource _stop = new(TimeSpan.FromSeconds(30));

    public void Dispose()
    {
        // Cancelling first makes any serving loop still in WaitForConnectionAsync throw
        // OperationCanceledException and return before the source is disposed.
        _stop.Cancel();
        _stop.Dispose();
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Builds a fresh container on each call, so every client starts with no connection of its own.
    /// The timeouts are seconds long so failure paths finish quickly. The refresh test passes a 50
    /// ms backoff so its repeated hellos come quickly.
    /// </summary>
    private IUnityBridgeClient Client(TimeSpan? retryBackoff = null)
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(Path.Combine(_root, "app")));
        services.AddSingleton(new BridgeClientOptions
        {
            PipeName = _pipeName,
            ConnectTimeout = TimeSpan.FromSeconds(3),
            FastCommandTimeout = TimeSpan.FromSeconds(5),
            RefreshWaitTimeout = TimeSpan.FromSeconds(5),
            RetryBackoff = retryBackoff ?? TimeSpan.FromSeconds(1),
        });
        // The tests depend on the client reading the BridgeClientOptions registered above, so it
        // dials this test's pipe with these timeouts.
        services.AddTelnelinCore();
        return services.BuildServiceProvider().GetRequiredService<IUnityBridgeClient>();
    }

    /// <summary>
    /// Serves the pipe: each request line is handed to <paramref name="answer"/>, whose pieces are
    /// written one at a time with a flush between, and the connection is closed after them.
    /// </summary>
    private Task Serve(Func<JsonObject, IEnumerable<string>> answer) => Task.Run(async () =>
    {
        // One turn of the loop serves exactly one connection and one request. Any further exchange
        // has to connect again.
        while (!_stop.IsCancellationRequested)
        {
            // MaxAllowedServerInstances lets two Serve loops wait on the same name at once, which
            // the refresh test needs. Asynchronous lets the wait be cancelled.
            await using var server = new NamedPipeServerStream(_pipeName, PipeDirection.InOut,
                NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            try { await server.WaitForConnectionAsync(_stop.Token); }
            catch (OperationCanceledException) { return; }
            // leaveOpen keeps the reader from closing the pipe, whose disposal belongs to the
            // await using above.
            using var reader = new StreamReader(server, new UTF8Encoding(false), false, 1024, leaveOpen: true);
            var line = await reader.ReadLineAsync(_stop.Token);
            // A connection closed before any line is sent gives null. The loop skips the answer
            // and waits for the next client.
            if (line is null)
                continue;
            // The answer function gets the whole request, so a test can both record it and echo
            // its id.
            var request = JsonNode.Parse(line)!.AsObject();
            foreach (var piece in answer(request))
            {
                // Flushing after each piece and pausing 20 ms makes the pieces arrive as separate
                // reads, which tests how the client joins them into lines. A last piece without a
                // newline models a cut-off reply.
                var bytes = Encoding.UTF8.GetBytes(piece);
                await server.WriteAsync(bytes, _stop.Token);
                await server.FlushAsync(_stop.Token);
                await Task.Delay(20, _stop.Token);
            }
        }
    });

    /// <summary>
    /// Echoes the request's integer id; the client pairs replies to requests by it.
    /// </summary>
    private static string Reply(JsonObject request, JsonObject result) =>
        new JsonObject { ["id"] = request["id"]!.GetValue<int>(), ["ok"] = true, ["result"] = result }.ToJsonString();

    /// <summary>
    /// The fixed reason "why" is what the error test expects to find on the exception.
    /// </summary>
    private static string Failure(JsonObject request, string code, string message) =>
        new JsonObject
        {
            ["id"] = request["id"]!.GetValue<int>(),
            ["ok"] = false,
            ["error"] = new JsonObject { ["code"] = code, ["message"] = message, ["reason"] = "why" },
        }.ToJsonString();

    [Fact]
    public async Task Ping_sends_one_request_line_and_reads_a_reply_that_arrives_in_pieces()
    {
        // Set on the server's thread and read only after PingAsync has returned the reply to this
        // request.
        JsonObject? seen = null;
        _ = Serve(request =>
        {
            seen = request;
            // A stale reply to another id comes first; the client must skip it.
            var stale = new JsonObject { ["id"] = -1, ["ok"] = true, ["result"] = new JsonObject() }.ToJsonString();
            var reply = Reply(request, new JsonObject
            {
                ["unityVersion"] = "2022.3.22f1",
                ["projectName"] = "Avatar ü",
                ["processId"] = 4242,
                ["compileErrors"] = 0,
            });
            // Three pieces: a whole line for id -1, then the real reply split after 10 characters,
            // ending in CRLF. The client must skip the unmatched id, join two reads into one line,
            // and accept \r\n as a line end.
            return [stale + "\n", reply[..10], reply[10..] + "\r\n"];
        });

        var ping = await Client().PingAsync(_stop.Token);

        Assert.Equal(new BridgePing("2022.3.22f1", "Avatar ü", 4242, 0, null), ping);
        Assert.NotNull(seen);
        // The request envelope carries version 1 in "v".
        Assert.Equal(1, seen!["v"]!.GetValue<int>());
        Assert.Equal("ping", seen["method"]!.GetValue<string>());
        Assert.NotNull(seen["params"]);
    }

    [Theory]
    [InlineData("notFound", BridgeErrorCode.NotFound)]
    [InlineData("somethingNewer", BridgeErrorCode.CommandFailed)]
    public async Task An_error_reply_maps_its_code_word_onto_the_error_code(string word, BridgeErrorCode expected)
    {
        _ = Serve(request => [Failure(request, word, "no such object") + "\n"]);

        // Method on the exception is the wire name the client sent for DeleteObjectAsync.
        var ex = await Assert.ThrowsAsync<BridgeException>(() => Client().DeleteObjectAsync("Hat", _stop.Token));

        Assert.Equal(expected, ex.Code);
        Assert.Equal("no such object", ex.Message);
        Assert.Equal("deleteObject", ex.Method);
        Assert.Equal("why", ex.Reason);
    }

    [Fact]
    public async Task A_reply_cut_off_before_its_line_end_is_a_lost_connection()
    {
        // Sends only the first 15 characters and no newline, then closes, so the client hits end
        // of stream in the middle of a line.
        _ = Serve(request => [Reply(request, new JsonObject { ["saved"] = true })[..15]]);

        var ex = await Assert.ThrowsAsync<BridgeException>(() => Client().SaveSceneAsync(_stop.Token));

        Assert.Equal(BridgeErrorCode.ConnectionLost, ex.Code);
        Assert.Equal("truncated", ex.Reason);
        // ReplyLength holds the bucket of the 15 characters received, not the raw count.
        Assert.Equal(BridgeReplyLength.Bucket(15), ex.ReplyLength);
    }

    [Fact]
    public async Task A_hello_from_a_newer_protocol_major_is_refused()
    {
        _ = Serve(request => [Reply(request, new JsonObject
        {
            ["protocolVersion"] = "2.0",
            ["protocolMajor"] = 2,
            ["protocolMinor"] = 0,
            ["processId"] = 1,
        }) + "\n"]);

        var ex = await Assert.ThrowsAsync<BridgeException>(() => Client().HelloAsync(_stop.Token));

        Assert.Equal(BridgeErrorCode.VersionTooNew, ex.Code);
    }

    [Fact]
    public async Task A_refresh_that_compiles_ends_its_wait_at_the_second_hello_after_the_reload()
    {
        // Incremented with Interlocked because the two serving loops run on pool threads and can
        // answer at the same time.
        var hellosAfterRefresh = 0;
        var reloaded = false;
        // A refresh request sets reloaded and reports that compiling started. Every other request
        // gets a hello whose generation is 1 before the refresh and 2 after it.
        IEnumerable<string> Answer(JsonObject request)
        {
            if (request["method"]!.GetValue<string>() == "refresh")
            {
                reloaded = true;
                return [Reply(request, new JsonObject { ["refreshed"] = true, ["compiling"] = true }) + "\n"];
            }

            if (reloaded)
                Interlocked.Increment(ref hellosAfterRefresh);
            return [Reply(request, new JsonObject
            {
                ["protocolMajor"] = 1,
                ["processId"] = 7,
                ["generation"] = reloaded ? 2 : 1,
                ["refreshGeneration"] = 1,
            }) + "\n"];
        }

        // Two serving loops, so the refresh sent right after the first hello finds a pipe waiting.
        _ = Serve(Answer);
        _ = Serve(Answer);

        Assert.True(await Client(TimeSpan.FromMilliseconds(50)).RefreshAssetsAndWaitAsync(_stop.Token));
        // Exactly two hellos follow the refresh: the wait ends on the second one, not earlier and
        // not later.
        Assert.Equal(2, hellosAfterRefresh);
    }

    [Fact]
    public async Task No_bridge_on_the_pipe_reads_as_down()
    {
        // No Serve is started, so nothing listens on this pipe name.
        var client = Client();

        Assert.False(await client.IsBridgeUpAsync(_stop.Token));
        var ex = await Assert.ThrowsAsync<BridgeException>(() => client.PingAsync(_stop.Token));
        // Relies on the codes' order: every code at or below Refused counts as a connection that
        // never opened.
        Assert.True(ex.Code <= BridgeErrorCode.Refused, $"{ex.Code} is not a connection that would not open");
    }
}
