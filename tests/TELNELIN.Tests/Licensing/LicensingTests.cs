using LicenseServerStandIn;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Licensing;
using Xunit;

namespace TELNELIN.Tests.Licensing;

/// <summary>
/// The licence jobs, joined as App.ConfigureServices joins them, against the always-refusing
/// licence server stand-in.
/// </summary>
public sealed class LicensingTests : IDisposable
{
    private readonly LicenseServer _server = new();
    private readonly string _directory = Directory.CreateTempSubdirectory("telnelin-licensing-").FullName;
    private readonly ServiceProvider _services;

    public LicensingTests()
    {
        var services = new ServiceCollection();
        // What AddTelnelinCore supplies to the Licensing classes.
        services.AddSingleton<HttpClient>();
        services.AddSingleton(TimeProvider.System);
        // App.ConfigureServices' Licensing registrations; the options are set through init, as the
        // App's TELNELIN_LICENSING_WORKER setting sets them, here for both servers.
        services.AddSingleton(new LicensingOptions { WorkerBase = _server.BaseUri, PolarApiBase = _server.BaseUri });
        services.AddSingleton<ILicenseStore>(_ => new LicenseStore(_directory));
        services.AddSingleton<ILicensingWorkerClient, LicensingWorkerClient>();
        services.AddSingleton<IPolarPortalClient, PolarPortalClient>();
        services.AddSingleton<ILicenseService, LicenseService>();
        services.AddSingleton<ILicenseContext, LiveLicenseContext>();
        services.AddSingleton<IPurchaseWorkerClient, PurchaseWorkerClient>();
        services.AddSingleton<IPolarCustomerApiClient, PolarCustomerApiClient>();
        services.AddSingleton<IPurchaseFlowService, PurchaseFlowService>();
        services.AddSingleton<IPlanUpgradeService, PlanUpgradeService>();
        services.AddSingleton<ISubscriptionInfoService, SubscriptionInfoService>();
        _services = services.BuildServiceProvider(new ServiceProviderOptions { ValidateOnBuild = true });
    }

    private T Get<T>() where T : notnull => _services.GetRequiredService<T>();

    private static StoredLicense Stored(DateTimeOffset now) => new(
        new LicenseActivation("NOT-AN-ISSUED-KEY", "act_1", "test", new Dictionary<string, string> { ["device_id"] = "d1" }, "cus_1", now),
        LicenseTier.Pro,
        LastGoodValidateAt: now,
        MaxSeenAt: now);

    [Fact]
    public void NothingStored_ReportsFreeTier()
    {
        Assert.Equal(LicenseStatus.NoLicense, Get<ILicenseService>().Current.Status);
        Assert.Equal(LicenseTier.Free, Get<ILicenseContext>().Tier);
        Assert.Equal(5, Get<ILicenseContext>().MaxActiveAvatars);
    }

    [Fact]
    public async Task ActivatingAKey_IsRefused_AndTierStaysFree()
    {
        Assert.Equal(ActivationOutcome.UnknownKey, await Get<ILicenseService>().ActivateAsync("NOT-AN-ISSUED-KEY"));

        Assert.Null(Get<ILicenseStore>().Load());
        Assert.Equal(LicenseTier.Free, Get<ILicenseContext>().Tier);
    }

    [Fact]
    public async Task ValidatingAStoredKey_IsRefused_EvenWithinGrace()
    {
        Get<ILicenseStore>().Save(Stored(DateTimeOffset.UtcNow));

        var snapshot = await Get<ILicenseService>().RefreshAsync();

        Assert.Equal(LicenseStatus.UnknownKey, snapshot.Status);
        Assert.Equal(LicenseTier.Free, snapshot.EffectiveTier);
        Assert.Equal(LicenseTier.Free, Get<ILicenseContext>().Tier);
    }

    [Fact]
    public async Task EmptyKey_IsTurnedAwayBeforeAnyCall()
    {
        await Assert.ThrowsAsync<ArgumentException>(() => Get<ILicenseService>().ActivateAsync(""));
    }

    [Fact]
    public async Task StartingACheckout_IsRefusedAsNotConfigured()
    {
        var result = await Get<IPurchaseWorkerClient>().CreateCheckoutAsync(PurchaseProduct.Pro, BillingInterval.Month);

        Assert.Equal(CheckoutCreateOutcome.NotConfigured, result.Outcome);
        Assert.Null(result.Session);
    }

    [Fact]
    public async Task CompletingAPurchase_RejectsTheSession()
    {
        var completion = await Get<IPurchaseFlowService>().CompleteAsync("chk_1", "cus_session");

        Assert.Equal(PurchaseCompletionOutcome.SessionRejected, completion.Outcome);
        Assert.Equal(LicenseTier.Free, Get<ILicenseContext>().Tier);
    }

    [Fact]
    public async Task PortalAndPlanChange_AreRefusedForAStoredActivation()
    {
        Get<ILicenseStore>().Save(Stored(DateTimeOffset.UtcNow));

        Assert.Null(await Get<ISubscriptionInfoService>().GetPortalUrlAsync());
        Assert.Equal(UpgradeOutcome.Unreachable, await Get<IPlanUpgradeService>().UpgradeToCommercialAsync());
    }

    [Fact]
    public void SavedLicense_IsReadBackByANewStore()
    {
        var saved = Stored(new DateTimeOffset(2026, 12, 1, 10, 0, 0, TimeSpan.Zero));
        new LicenseStore(_directory).Save(saved);

        var loaded = new LicenseStore(_directory).Load();

        Assert.NotNull(loaded);
        Assert.Equal(saved with { Activation = loaded.Activation }, loaded);
        Assert.Equal(saved.Activation with { Conditions = loaded.Activation.Conditions }, loaded.Activation);
        Assert.Equal(saved.Activation.Conditions, loaded.Activation.Conditions);
    }

    public void Dispose()
    {
        _services.Dispose();
        _server.Dispose();
        Directory.Delete(_directory, recursive: true);
    }
}
