namespace TELNELIN.Core.Telemetry;

/// <summary>Sends one usage ping.</summary>
public interface IUsageTransport
{
    /// <summary>Sends the ping; true when the server took it.</summary>
    Task<bool> SendAsync(Uri ping, CancellationToken cancellationToken);
}
