namespace TELNELIN.Core.Setup;

/// <summary>
/// Removes what an interrupted setup left behind.
/// </summary>
public interface ISetupResidueJanitor
{
    Task SweepAsync(CancellationToken cancellationToken = default);
}
