/*
 * Builds the App's container with both licensing endpoints pointed at a local LicenseServer. It
 * checks that LicensingOptions picks them up, that activating an unknown key comes back as
 * UnknownKey, which means the server was reached, and that the tier stays Free. An empty key is
 * refused before any request is sent.
 */
using LicenseServerStandIn;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Licensing;
using Xunit;

namespace TELNELIN.App.Tests.Servers;

/// <summary>
/// Licence activation through the App's own container, started with TELNELIN_LICENSING_WORKER and
/// TELNELIN_LICENSING_POLAR_API pointing at the always-refusing licence server stand-in.
/// </summary>
[Collection(AppContainerTests.Collection)]
public sealed class LicenseServerTests : IDisposable
{
    private readonly LicenseServer _server = new();
    private readonly string _home = Directory.CreateTempSubdirectory("telnelin-licence-").FullName;
    private readonly ServiceProvider _services;

    public LicenseServerTests()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _home);
        // Both variables are set before the container is built, so that LicensingOptions reads
        // them.
        Environment.SetEnvironmentVariable("TELNELIN_LICENSING_WORKER", _server.BaseUri.AbsoluteUri);
        Environment.SetEnvironmentVariable("TELNELIN_LICENSING_POLAR_API", _server.BaseUri.AbsoluteUri);
        _services = AppContainerTests.ConfigureServices();
    }

    public void Dispose()
    {
        // The variables are cleared so that containers built later in the same process go back to
        // their default endpoints.
        Environment.SetEnvironmentVariable("TELNELIN_LICENSING_WORKER", null);
        Environment.SetEnvironmentVariable("TELNELIN_LICENSING_POLAR_API", null);
        _services.Dispose();
        _server.Dispose();
        Directory.Delete(_home, recursive: true);
    }

    [Fact]
    public async Task Activating_a_key_reaches_the_licence_stand_in_and_is_refused()
    {
        var options = _services.GetRequiredService<LicensingOptions>();
        Assert.Equal((_server.BaseUri, _server.BaseUri), (options.WorkerBase, options.PolarApiBase));
        var licenses = _services.GetRequiredService<ILicenseService>();

        // Unreachable would mean it never got there; the stand-in knows no key.
        Assert.Equal(ActivationOutcome.UnknownKey, await licenses.ActivateAsync("NOT-AN-ISSUED-KEY"));
        // A refused activation must leave the licence context on the Free tier.
        Assert.Equal(LicenseTier.Free, _services.GetRequiredService<ILicenseContext>().Tier);
        await Assert.ThrowsAsync<ArgumentException>(() => licenses.ActivateAsync(""));
    }
}
