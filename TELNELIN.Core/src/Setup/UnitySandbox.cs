using System.Net.Http;
using System.Runtime.Versioning;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace TELNELIN.Core.Setup;

/// <summary>
/// The Unity installation that lives under the sandbox folder, for scenarios that must not read or
/// write the real machine: Unity Hub's data directory and configuration, its credentials, and the
/// editors it installs.
/// </summary>
public static class UnitySandbox
{
    /// <summary>The environment variable that names the sandbox folder.</summary>
    public const string EnvironmentVariable = "TELNELIN_UNITY_SANDBOX";

    /// <summary>Where the editor versions Unity Hub installs live.</summary>
    public static string EditorRoot(string root) => Path.Combine(root, "editors");

    /// <summary>
    /// Where Unity Hub keeps what it knows about itself, which includes the editors it knows about.
    /// </summary>
    public static string HubDataDirectory(string root) => Path.Combine(root, "hub-data");

    /// <summary>Where Unity Hub keeps its configuration.</summary>
    public static string HubConfigDirectory(string root) => Path.Combine(root, "hub-config");

    /// <summary>Where Unity Hub itself is installed.</summary>
    public static string HubExecutable(string root) => Path.Combine(root, "hub", "Unity Hub.exe");

    /// <summary>Where serial activation writes the license it acquires.</summary>
    public static string SerialLicenseDirectory(string root) => Path.Combine(root, "license");

    /// <summary>Where entitlement activation writes its license.</summary>
    public static string EntitlementDirectory(string root) => Path.Combine(root, "licenses");

    /// <summary>Registers a Unity sandbox against the services that would otherwise read and write the machine's own Unity Hub.</summary>
    public static IServiceCollection Use(IServiceCollection services, string root)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrWhiteSpace(root);
        // Makes the path absolute before it is written anywhere, because a path resolved against
        // whatever directory the process happens to be running from finds a different sandbox on a
        // different run.
        var full = Path.GetFullPath(root);
        // The locator looks at the sandbox's editors, hub-data and hub-config.
        services.Replace(ServiceDescriptor.Singleton<IUnityLocator>(sp => new UnityLocator(sp.GetRequiredService<TELNELIN.Core.Settings.IAppSettingsService>(), EditorRoot(full), HubDataDirectory(full), HubConfigDirectory(full))));
        services.Replace(ServiceDescriptor.Singleton<IUnityHubLocator>(sp => new UnityHubLocator(sp.GetRequiredService<TELNELIN.Core.Settings.IAppSettingsService>(), [HubExecutable(full)], consultRegistry: false)));
        services.Replace(ServiceDescriptor.Singleton<IUnityHubTerms>(_ => new UnityHubTerms(Path.Combine(HubDataDirectory(full), "firstTimeSettings.json"))));
        // Where Hub keeps the close-to-tray setting.
        services.Replace(ServiceDescriptor.Singleton<IUnityHubTraySettings>(_ => new UnityHubTraySettings(HubDataDirectory(full))));
        // Where serial and entitlement activation write their licenses.
        services.Replace(ServiceDescriptor.Singleton<IUnityLicenseProbe>(_ => new UnityLicenseProbe(serialFolders: [SerialLicenseDirectory(full)], entitlementFolder: EntitlementDirectory(full))));
        // The one elevation the bootstrap step needs, with the user's answer replaced by the
        // absence of one — the only way a scenario can reach that step's failure path.
        services.Replace(ServiceDescriptor.Singleton<IElevatedProcessRunner>(_ => new DeclinedElevation()));
        // With a recorded real install the Hub runs against the sandbox's own folders; without one
        // only the editors listing reaches the Hub and every other headless verb is refused.
        services.Replace(ServiceDescriptor.Singleton<IProcessRunner>(_ => File.Exists(RealInstallFile(full))
            ? new SandboxedHub(HubDataDirectory(full), HubAppDataDirectory(full), HubProxyFile(full), null, null)
            : new HubListingOnly(new ProcessRunner(), HubInstallResultFile(full), HubInstallLandsFile(full), EditorRoot(full))));
        // A recorded real install replaces the pinned Unity version.
        var realInstall = RealInstallFile(full);
        if (File.Exists(realInstall))
        {
            // A pin file with fewer than two tokens is ignored and the stored pin stays.
            var pin = ReadRealInstallPin(realInstall);
            if (pin is not null)
            {
                // Only Unity is swapped; the rest of the known-good versions come from Load
                // unchanged.
                services.Replace(ServiceDescriptor.Singleton<KnownGoodVersions>(_ => KnownGoodVersions.Load() with { Unity = pin }));
            }
        }

        if (OperatingSystem.IsWindows())
        {
            LeaveHubRunning(services);
        }

        // Requests for the Hub installer and the vrc-get download are sent to a closed local port
        // until the scenario's count is spent, so they fail with a refused connection.
        var refuse = RefuseDownloadsFile(full);
        if (File.Exists(refuse))
        {
            // The refusal count is read once at registration, so editing the file later in the run
            // has no effect.
            services.Replace(ServiceDescriptor.Singleton(sp => new HttpClient(new RefusedDownloads(ReadCount(refuse), sp.GetRequiredService<KnownGoodVersions>(), new HttpClientHandler()))));
        }

        // Files a step is about to move are held open for the scenario's dwell time.
        var holds = HoldFilesFile(full);
        if (File.Exists(holds))
        {
            var gate = new HeldFiles(ReadHolds(holds));
            // The gate is built once here and captured, so every SetupRetry the container creates
            // shares one set of sites already held.
            services.Replace(ServiceDescriptor.Singleton<SetupRetry>(_ => new SetupRetry(_.GetService<Telemetry.ISessionJournal>(), _.GetService<TimeProvider>(), gate.BeforeMove)));
        }

        return services;
    }

    /// <summary>The memo the sandboxed Hub's install is observed from.</summary>
    public static string HubInstallResultFile(string root) => Path.Combine(root, "hub-install-result.txt");

    /// <summary>The editor a sandboxed Hub install lands.</summary>
    public static string HubInstallLandsFile(string root) => Path.Combine(root, "hub-install-lands.txt");

    /// <summary>How many download requests the sandbox refuses.</summary>
    public static string RefuseDownloadsFile(string root) => Path.Combine(root, "refuse-downloads.txt");

    /// <summary>Which steps a sandboxed run holds files for, and for how many milliseconds.</summary>
    public static string HoldFilesFile(string root) => Path.Combine(root, "hold-files.txt");

    /// <summary>Which Unity revision a sandboxed run provisions instead of the pin.</summary>
    public static string RealInstallFile(string root) => Path.Combine(root, "hub-install-real.txt");

    /// <summary>Where a scenario writes the proxy a sandboxed Hub should use — one line.</summary>
    public static string HubProxyFile(string root) => Path.Combine(root, "hub-proxy.txt");

    /// <summary>Where a sandboxed Hub's application data is pointed instead of at the account's own.</summary>
    public static string HubAppDataDirectory(string root) => Path.Combine(root, "hub-appdata");

    /// <summary>
    /// The line for one revision: its version and changeset, then, when recorded, the download and
    /// installed byte counts.
    /// </summary>
    internal static KnownGoodVersions.UnityVersionInfo? ReadRealInstallPin(string file)
    {
        // A null separator array splits on any whitespace, so the fields may be separated by
        // spaces, tabs or new lines.
        var tokens = File.ReadAllText(file).Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        if (tokens.Length < 2)
        {
            return null;
        }
        KnownGoodVersions.UnityEditorSizes? sizes = null;
        // Sizes are recorded only when both counts parse as plain digits; a missing or signed
        // count leaves sizes null but keeps the pin.
        if (tokens.Length >= 4
            && long.TryParse(tokens[2], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var downloaded)
            && long.TryParse(tokens[3], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var installed))
        {
            sizes = new KnownGoodVersions.UnityEditorSizes { Version = tokens[0], DownloadBytes = downloaded, InstalledBytes = installed };
        }
        return new KnownGoodVersions.UnityVersionInfo { Version = tokens[0], Revision = tokens[1], Sizes = sizes };
    }

    /// <summary>
    /// A scenario's file holds a count, or nothing readable — which reads as none rather than as an
    /// error.
    /// </summary>
    private static int ReadCount(string file) =>
        int.TryParse(File.ReadAllText(file).Trim(), System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var count) ? count : 0;

    /// <summary>The holds a scenario wants, one site and a dwell time in milliseconds per line — a malformed or unknown line is skipped rather than failing the probe.</summary>
    private static Dictionary<string, TimeSpan> ReadHolds(string file)
    {
        var holds = new Dictionary<string, TimeSpan>(StringComparer.Ordinal);
        foreach (var line in File.ReadAllLines(file))
        {
            var tokens = line.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            // A line for an unknown site, or with more than two tokens, is skipped; a later line
            // for the same site replaces an earlier one.
            if (tokens.Length == 2
                && SetupIoSite.All.Contains(tokens[0])
                && int.TryParse(tokens[1], System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out var milliseconds))
            {
                holds[tokens[0]] = TimeSpan.FromMilliseconds(milliseconds);
            }
        }
        return holds;
    }

    /// <summary>
    /// Keeps the lock-holder closer from closing Unity Hub; every other holder is still passed to
    /// the stock closer.
    /// </summary>
    [SupportedOSPlatform("windows")]
    private static void LeaveHubRunning(IServiceCollection services)
    {
        services.Replace(ServiceDescriptor.Singleton<ILockHolderCloser>(sp => new HubLeftRunning(ActivatorUtilities.CreateInstance<LockHolderCloser>(sp))));
    }

    internal sealed class DeclinedElevation : IElevatedProcessRunner
    {
        // ERROR_CANCELLED, the value the shell reports when its consent prompt has been refused.
        private const int ErrorCancelled = 1223;

        /// <summary>
        /// The method throws at once instead of returning a faulted task, so the exception comes
        /// from the call itself.
        /// </summary>
        public Task<ElevatedRunResult> RunElevatedAsync(string executable, IReadOnlyList<string> arguments, CancellationToken cancellationToken = default) =>
            throw new ElevationDeclinedException(new System.ComponentModel.Win32Exception(ErrorCancelled));
    }

    internal sealed class HubListingOnly : IProcessRunner
    {
        private readonly IProcessRunner _inner;
        private readonly string? _installResultFile;
        private readonly string? _landsFile;
        private readonly string? _editorRoot;

        public HubListingOnly(IProcessRunner inner, string? installResultFile = null, string? landsFile = null, string? editorRoot = null)
        {
            _inner = inner;
            _installResultFile = installResultFile;
            _landsFile = landsFile;
            _editorRoot = editorRoot;
        }

        public Task<ProcessResult> RunAsync(string executable, IReadOnlyList<string> arguments, string? workingDirectory = null, CancellationToken cancellationToken = default) =>
            RunAsync(executable, arguments, workingDirectory, null, cancellationToken);

        public Task<ProcessResult> RunAsync(string executable, IReadOnlyList<string> arguments, string? workingDirectory, ProcessObserver? observer, CancellationToken cancellationToken) =>
            IsRefused(arguments) ? Task.FromResult(Refusal(arguments)) : _inner.RunAsync(executable, arguments, workingDirectory, observer, cancellationToken);

        /// <summary>
        /// What the refused run is recorded as.
        /// </summary>
        /// <remarks>
        /// An install first tries to land the fixture editor; failing that, the install-result file
        /// supplies the exit code on its first line and the error output on the rest. Anything else
        /// is a decline.
        /// </remarks>
        private ProcessResult Refusal(IReadOnlyList<string> arguments)
        {
            var headless = arguments.ToList().IndexOf("--headless");
            // Only the token straight after --headless decides whether this is an install;
            // "install" further along does not count.
            var isInstall = headless >= 0 && arguments.Skip(headless + 1).FirstOrDefault() == "install";

            if (isInstall)
            {
                var landed = Lands(arguments);
                if (landed is not null)
                {
                    return landed;
                }
            }

            if (isInstall && _installResultFile is not null && File.Exists(_installResultFile))
            {
                var lines = File.ReadAllLines(_installResultFile);
                // AllowLeadingSign lets the scenario record a negative exit code as well as a
                // positive one.
                if (lines.Length > 0 && int.TryParse(lines[0].Trim(), System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out var exit))
                {
                    // The remaining lines are joined with '\n' into standard error, so a memo with
                    // a single line yields an empty error output.
                    return new ProcessResult(exit, string.Empty, string.Join('\n', lines.Skip(1)));
                }
            }
            return new ProcessResult(1, string.Empty, "the Unity sandbox runs no Hub headless verb but the editors listing");
        }

        /// <summary>
        /// Records the fixture's editor as the run's install.
        /// </summary>
        /// <remarks>
        /// When the requested version's folder under the editor root does not exist yet, the fixture
        /// named on the lands file's first line is copied there as Editor/Unity.exe and the install
        /// reports success. A root that already exists is never filled.
        /// </remarks>
        private ProcessResult? Lands(IReadOnlyList<string> arguments)
        {
            var versionFlag = arguments.ToList().IndexOf("--version");
            if (_landsFile is null
                || _editorRoot is null
                || !File.Exists(_landsFile)
                || versionFlag < 0
                || versionFlag + 1 >= arguments.Count)
            {
                return null;
            }
            var root = Path.Combine(_editorRoot, arguments[versionFlag + 1]);
            // An existing version folder is never overwritten; the install then falls through to
            // the result file or the decline, so a second install of the same version does not
            // land twice.
            if (Directory.Exists(root))
            {
                return null;
            }
            // Only the first line of the lands file is read; anything after it is ignored.
            var fixture = File.ReadLines(_landsFile).FirstOrDefault()?.Trim();
            if (string.IsNullOrEmpty(fixture) || !File.Exists(fixture))
            {
                return null;
            }
            // The folder has to exist before File.Copy, which does not create directories.
            Directory.CreateDirectory(Path.Combine(root, "Editor"));
            File.Copy(fixture, Path.Combine(root, "Editor", "Unity.exe"));
            return new ProcessResult(0, string.Empty, string.Empty);
        }

        private static bool IsRefused(IReadOnlyList<string> arguments)
        {
            // A command without --headless is not a Hub verb and always reaches the real runner.
            var headless = arguments.ToList().IndexOf("--headless");
            if (headless < 0)
            {
                return false;
            }
            var verb = arguments.Skip(headless + 1).ToList();
            // Listing is the only thing the suite may ask of Hub's editors.
            return !(verb is { Count: >= 2 } && verb[0] == "editors" && verb[1] is "-i" or "--installed");
        }
    }

    /// <summary>
    /// Runs Hub's headless verbs with the sandbox's user-data folder and, when one is set, the
    /// proxy, under an environment that points application data at the sandbox; every other
    /// command goes to the ordinary runner unchanged.
    /// </summary>
    internal sealed class SandboxedHub : IProcessRunner
    {
        private readonly string _hubData;
        private readonly string _hubAppData;
        private readonly string? _proxyFile;
        private readonly IProcessRunner? _hub;
        private readonly IProcessRunner _other;

        public SandboxedHub(string hubData, string hubAppData, string? proxyFile = null, IProcessRunner? hub = null, IProcessRunner? other = null)
        {
            _hubData = hubData;
            _hubAppData = hubAppData;
            _proxyFile = proxyFile;
            _hub = hub;
            _other = other ?? new ProcessRunner();
        }

        public Task<ProcessResult> RunAsync(string executable, IReadOnlyList<string> arguments, string? workingDirectory = null, CancellationToken cancellationToken = default) =>
            RunAsync(executable, arguments, workingDirectory, null, cancellationToken);

        public Task<ProcessResult> RunAsync(string executable, IReadOnlyList<string> arguments, string? workingDirectory, ProcessObserver? observer, CancellationToken cancellationToken)
        {
            // Contains looks at whole arguments, so an argument holding "--headless" as part of a
            // longer string does not count.
            if (!arguments.Contains("--headless"))
            {
                return _other.RunAsync(executable, arguments, workingDirectory, observer, cancellationToken);
            }

            // The proxy is read here, so the value a job was asked to use is the one in force when
            // the job actually starts.
            var proxy = ReadProxy(_proxyFile);
            // --user-data-dir comes before the caller's arguments, so every headless verb sees the
            // sandbox's hub-data in place of the account's own.
            var options = new List<string>(1) { "--user-data-dir=" + _hubData };
            if (proxy is not null)
            {
                options.Add("--proxy-server=" + proxy);
            }

            // The environment is built fresh for each call when no Hub runner was injected, so a
            // proxy that changes between jobs applies to the next job.
            var runner = _hub ?? new ProcessRunner(ProcessRunner.DefaultPipeGrace, HubEnvironment(_hubAppData, proxy));
            return runner.RunAsync(executable, [.. options, .. arguments], workingDirectory, observer, cancellationToken);
        }

        /// <summary>The one proxy a job is asked to read, or none when the file is absent or blank.</summary>
        internal static string? ReadProxy(string? file) =>
            file is not null && File.Exists(file) ? File.ReadLines(file).FirstOrDefault()?.Trim() is { Length: > 0 } line ? line : null : null;

        /// <summary>
        /// What a sandboxed Hub's environment carries — the compatibility layer that runs it as the
        /// invoker, application data kept out of the account's roaming store, and the proxy when
        /// one is set.
        /// </summary>
        internal static IReadOnlyDictionary<string, string> HubEnvironment(string hubAppData, string? proxy = null)
        {
            var environment = new Dictionary<string, string>
            {
                ["__COMPAT_LAYER"] = "RunAsInvoker",
                ["APPDATA"] = hubAppData,
            };
            if (proxy is not null)
            {
                // Both variables are set, so helpers that honour only one form still go through
                // the proxy.
                environment["HTTPS_PROXY"] = proxy;
                environment["HTTP_PROXY"] = proxy;
            }
            return environment;
        }
    }

    /// <summary>
    /// Sends requests for the Unity Hub installer and the vrc-get download to a closed local port
    /// until the scenario's count is spent; every other request, and those after the count, go
    /// through unchanged.
    /// </summary>
    internal sealed class RefusedDownloads : DelegatingHandler
    {
        /// <summary>
        /// Port 9 on loopback is expected to have no listener, so a redirected request fails at
        /// connect time and is not answered.
        /// </summary>
        internal static readonly Uri ClosedPort = new("http://127.0.0.1:9/telnelin-sandbox-refused");
        private KnownGoodVersions _versions;
        private int _left;

        public RefusedDownloads(int refusals, KnownGoodVersions versions, HttpMessageHandler inner) : base(inner)
        {
            _versions = versions;
            _left = refusals;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only these two URLs, taken from the versions in force, are counted; a request to any
            // other address leaves the count unchanged.
            if (request.RequestUri == _versions.UnityHub.WindowsInstallerUrl
                || request.RequestUri == _versions.VrcGet.WindowsX64Url)
            {
                // Decrement runs before the test, so a count of 2 redirects the first two matching
                // requests (left becomes 1, then 0) and lets the third through (left -1); a count
                // of 0 redirects none.
                if (Interlocked.Decrement(ref _left) >= 0)
                {
                    request.RequestUri = ClosedPort;
                }
            }
            return base.SendAsync(request, cancellationToken);
        }
    }

    /// <summary>
    /// Holds a file open for a site's dwell time the first time that site is about to move it: the
    /// file itself, exclusively, or the first file under a folder. Each site is held once.
    /// </summary>
    /// <remarks>
    /// A path that does not exist, or a file that cannot be opened, is left alone.
    /// </remarks>
    internal sealed class HeldFiles
    {
        private IReadOnlyDictionary<string, TimeSpan> _holds;
        private readonly HashSet<string> _done;
        private readonly Lock _gate;

        public HeldFiles(IReadOnlyDictionary<string, TimeSpan> holds)
        {
            _holds = holds;
            _done = [];
            _gate = new Lock();
        }

        public void BeforeMove(string site, string path)
        {
            if (!_holds.TryGetValue(site, out var dwell))
            {
                return;
            }
            bool elected;
            using (_gate.EnterScope())
            {
                // HashSet.Add under the lock elects exactly one caller per site, so two moves
                // racing at the same site cannot both open the file and each site is held only
                // once.
                elected = _done.Add(site);
            }
            if (!elected)
            {
                return;
            }

            FileStream? scan = null;
            try
            {
                if (File.Exists(path))
                {
                    // FileShare.None makes the move fail for as long as the dwell lasts, which is
                    // what the retry path is meant to meet.
                    scan = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.None);
                }
                else if (Directory.Exists(path))
                {
                    var first = Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories).FirstOrDefault();
                    if (first is not null)
                    {
                        // A folder is held through one file inside it, opened with read sharing,
                        // which is enough to block moving the folder itself.
                        scan = new FileStream(first, FileMode.Open, FileAccess.Read, FileShare.Read);
                    }
                }
            }
            catch (IOException)
            {
                return;
            }
            if (scan is not null)
            {
                // Disposal is scheduled and not awaited, so the step goes on to its move while the
                // file is still open and meets the hold.
                Task.Delay(dwell).ContinueWith(_ => scan.Dispose(), TaskScheduler.Default);
            }
        }
    }

    /// <summary>Closes every lock holder the inner closer would, except Unity Hub.</summary>
    internal sealed class HubLeftRunning : ILockHolderCloser
    {
        private readonly ILockHolderCloser _inner;

        public HubLeftRunning(ILockHolderCloser inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// Unity Hub is reported as not closed without asking the inner closer; every other kind
        /// goes through.
        /// </summary>
        public bool TryClose(LockHolder holder) =>
            holder.Kind != LockHolderKind.UnityHub && _inner.TryClose(holder);

        /// <summary>
        /// Always false, so a step that closes Hub meets a Hub still running.
        /// </summary>
        public bool TryCloseUnityHub() => false;
    }
}
