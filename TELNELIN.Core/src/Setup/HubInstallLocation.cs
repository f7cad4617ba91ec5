/*
 * Holds a Hub install root path and whether that root is marked custom.
 */
namespace TELNELIN.Core.Setup;

public sealed record HubInstallLocation(string Root, bool Custom);
