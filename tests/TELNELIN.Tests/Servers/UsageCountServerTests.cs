using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Stubs.LocalHttpStandIn;
using Xunit;

namespace TELNELIN.Tests.Servers;

/// <summary>
/// Usage counts, built as App.ConfigureServices builds the counter, sent to the local stand-in that
/// <see cref="UsageOptions.OverrideVariable"/> points at.
/// </summary>
public sealed class UsageCountServerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-usage-").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public async Task A_milestone_is_sent_once_however_often_it_is_reached()
    {
        using var standIn = LocalHttpStandIn.Start(Path.Combine(_root, "server"));
        Environment.SetEnvironmentVariable(UsageOptions.OverrideVariable, new Uri(standIn.BaseUri, "usage/v1").AbsoluteUri);
        try
        {
            for (var launch = 0; launch < 2; launch++)
            {
                var services = new ServiceCollection();
                services.AddSingleton(new AppPaths(Path.Combine(_root, "data")));
                services.AddTelnelinCore();
                using var sp = services.BuildServiceProvider();
                using var counter = new UsageCounter(
                    sp.GetRequiredService<AppPaths>(),
                    sp.GetRequiredService<IAppSettingsService>(),
                    UsageOptions.For("stable", "1.0.0"),
                    new HttpUsageTransport(sp.GetRequiredService<HttpClient>()));

                counter.MilestoneReached(UsageMilestone.SetupDone);
                counter.MilestoneReached(UsageMilestone.SetupDone);
                await counter.FlushAsync();
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable(UsageOptions.OverrideVariable, null);
        }

        var pings = standIn.Received().Where(r => r.Path == "/usage/v1").Select(r => r.Query).ToList();
        Assert.Single(pings, q => q.Contains("kind=daily"));
        var milestone = Assert.Single(pings, q => q.Contains("kind=milestone"));
        Assert.Contains("milestone=setupDone", milestone);
        Assert.Contains("channel=stable", milestone);
    }
}
