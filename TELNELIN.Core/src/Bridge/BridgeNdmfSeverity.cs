namespace TELNELIN.Core.Bridge;

/// <summary>
/// The severity of one entry of the NDMF build report. Error and Fatal block a build.
/// </summary>
public enum BridgeNdmfSeverity
{
    Information,
    Warning,
    Error,
    Fatal
}
