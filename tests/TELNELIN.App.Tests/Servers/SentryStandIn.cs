using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace TELNELIN.App.Tests.Servers;

/// <summary>
/// Test helper: CrashUploadService reads TELNELIN_SENTRY_DSN once per process, so before any test
/// runs it is pointed at a port of this machine that the local stand-in takes when a test starts it.
/// </summary>
internal static class SentryStandIn
{
    /// <summary>The port the DSN names.</summary>
    public static int Port { get; private set; }

    [ModuleInitializer]
    internal static void PointDsnAtThisMachine()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        Port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Environment.SetEnvironmentVariable("TELNELIN_SENTRY_DSN", $"http://public@127.0.0.1:{Port}/1");
    }
}
