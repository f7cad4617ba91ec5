/*
 * Finds a vrc-get executable and drives it through IProcessRunner to register repositories,
 * install pinned packages and resolve a project. InstallPackagesAsync and ResolveAsync each
 * resolve the executable, then run EnsureRepositoriesAsync, then their own command. Every run goes
 * through RunAsync, which allows one delayed rerun after a network or held-file failure and
 * journals it through SetupRetry. A run that stays failed becomes a SetupStepException carrying a
 * classified VrcGetFailure with its run count and folder token. DownloadOnceAsync and VerifySha256
 * are static helpers for fetching bytes with progress callbacks and checking them against an
 * expected SHA-256.
 */
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// The one component that knows how vrc-get is found and invoked.
/// Resolve() is synchronous and never downloads, so the GUI can call it freely. InstallPackagesAsync() installs each
/// package at its pinned version; ResolveAsync() resolves a project's dependencies. Both first make sure the known
/// repositories are registered.
/// </summary>
public sealed partial class VrcGetTool : IVrcGetTool
{
    /// <summary>
    /// Held-file failures wait longer than network ones before the single rerun.
    /// </summary>
    internal static readonly TimeSpan NetworkRetryDelay = TimeSpan.FromSeconds(3);
    internal static readonly TimeSpan HeldFileRetryDelay = TimeSpan.FromSeconds(5);
    private readonly AppPaths _paths;
    private readonly IAppSettingsService _settings;
    private readonly KnownGoodVersions _versions;
    private readonly IProcessRunner _processRunner;
    private readonly HttpClient _httpClient;
    private readonly SetupRetry _retry;

    // Recorded as the retry's cause when the second run could not be started at all.
    internal const string NotStarted = "notStarted";

    // When false, Resolve() does not search PATH for a vrc-get it did not place itself.
    internal bool ProbePath { get; init; } = true;

    public VrcGetTool(AppPaths paths, IAppSettingsService settings, KnownGoodVersions versions,
        IProcessRunner processRunner, HttpClient httpClient, SetupRetry? retry = null)
    {
        _paths = paths;
        _settings = settings;
        _versions = versions;
        _processRunner = processRunner;
        _httpClient = httpClient;
        // Without a retry argument a SetupRetry(null, null) is used, so RunAsync never has to
        // check _retry for null.
        _retry = retry ?? new SetupRetry(null, null);
    }

    private string VendoredPath => Path.Combine(_paths.ToolsDirectory, "vrc-get.exe");

    public string? Resolve()
    {
        // A configured path wins over the vendored copy only if the file exists; a stale setting
        // is skipped without any report.
        var configured = _settings.Current.VrcGetPath;
        if (!string.IsNullOrEmpty(configured) && File.Exists(configured))
        {
            return configured;
        }

        if (File.Exists(VendoredPath))
        {
            return VendoredPath;
        }

        if (!ProbePath)
        {
            return null;
        }

        var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        // Empty PATH entries are dropped and each entry is trimmed; the first directory holding
        // vrc-get.exe wins, following PATH order.
        foreach (var directory in path.Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries))
        {
            var candidate = Path.Combine(directory.Trim(), "vrc-get.exe");
            if (File.Exists(candidate))
            {
                return candidate;
            }
        }

        return null;
    }

    // Reads the response body in chunks, calling touch after the headers and after every chunk so a stall guard
    // can tell a slow download from a stalled one.
    internal static async Task<byte[]> DownloadOnceAsync(HttpClient httpClient, Uri url, Action touch, CancellationToken cancellationToken)
    {
        // ResponseHeadersRead returns once headers arrive, so the body is streamed below rather
        // than buffered by HttpClient; a non-success status throws before touch is ever called.
        using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        touch();
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
        using var body = new MemoryStream();
        // The whole body still ends up in memory; the 81920-byte buffer only sets how often touch
        // fires.
        var chunk = new byte[81920];
        int read;
        while ((read = await source.ReadAsync(chunk, cancellationToken).ConfigureAwait(false)) > 0)
        {
            body.Write(chunk, 0, read);
            touch();
        }

        return body.ToArray();
    }

    // Installs each package at its pinned version; a run that reports "nothing to do" counts as done.
    public async Task InstallPackagesAsync(string projectPath, IReadOnlyDictionary<string, string> packages, CancellationToken cancellationToken = default)
    {
        // The null check comes before Resolve, and repositories are registered even when the
        // dictionary is empty.
        ArgumentNullException.ThrowIfNull(packages);
        var vrcGet = Resolve()
            ?? throw new SetupStepException(SetupStepReason.VrcGetMissing, "vrc-get is not available; call EnsureInstalledAsync first", default, null);

        await EnsureRepositoriesAsync(vrcGet, cancellationToken).ConfigureAwait(false);

        // Packages install one at a time in dictionary order; the first failure throws and later
        // packages are not attempted.
        foreach (var (name, version) in packages)
        {
            var (result, attempts) = await RunAsync(vrcGet, ["install", "--yes", name, version], projectPath, IsNothingToDo, cancellationToken).ConfigureAwait(false);
            if (!result.Succeeded && !IsNothingToDo(result))
            {
                // Names outside the known-good lists go into the VrcGetFailure as null.
                throw Failed(SetupStepReason.VrcGetInstallFailed, $"vrc-get install {name} {version} failed", result, attempts, IsPublicPackage(name) ? name : null, projectPath);
            }
        }
    }

    public async Task ResolveAsync(string projectPath, CancellationToken cancellationToken = default)
    {
        var vrcGet = Resolve()
            ?? throw new SetupStepException(SetupStepReason.VrcGetMissing, "vrc-get is not available; call EnsureInstalledAsync first", default, null);

        await EnsureRepositoriesAsync(vrcGet, cancellationToken).ConfigureAwait(false);

        // resolve has no "already done" output, so only a succeeded result counts.
        var (result, attempts) = await RunAsync(vrcGet, ["resolve"], projectPath, _ => false, cancellationToken).ConfigureAwait(false);
        if (!result.Succeeded)
        {
            throw Failed(SetupStepReason.VrcGetResolveFailed, "vrc-get resolve failed", result, attempts, null, projectPath);
        }
    }

    // Runs vrc-get once; after a network failure or a held file it waits briefly and runs it once more. The retry and
    // its outcome are written to the session journal.
    private async Task<(ProcessResult Result, int Attempts)> RunAsync(string vrcGet, IReadOnlyList<string> arguments, string? workingDirectory,
        Func<ProcessResult, bool> alreadyDone, CancellationToken cancellationToken)
    {
        var first = await _processRunner.RunAsync(vrcGet, arguments, workingDirectory, cancellationToken).ConfigureAwait(false);
        // Cancellation is checked even after the process returned, so a cancelled call never hands
        // back a result.
        cancellationToken.ThrowIfCancellationRequested();
        if (first.Succeeded || alreadyDone(first))
        {
            return (first, 1);
        }

        // The package is left null because this classification only decides whether to rerun;
        // Failed classifies again with the package.
        var cause = VrcGetFailure.Classify(first.StandardOutput, first.StandardError, null);
        if (cause.Cause != VrcGetCause.Network && !cause.IsHeldFile)
        {
            return (first, 1);
        }

        // arguments[0] is the subcommand, such as "install", "resolve" or "repo", recorded so
        // journal entries can be told apart.
        var verb = arguments[0];
        _retry.JournalRetry("vrcGetRun", 1, null, new Dictionary<string, string> { ["vrcGetCause"] = cause.CauseToken, ["verb"] = verb });
        // ended carries the verb and first cause into every JournalRetryEnded call; vrcGetCause is
        // added only when the rerun fails or throws.
        var ended = new Dictionary<string, string> { ["verb"] = verb, ["firstCause"] = cause.CauseToken };
        ProcessResult second;
        try
        {
            // The wait uses _retry.Time as its clock; a cancellation during the wait lands in the
            // cancelled branch below.
            await Task.Delay(cause.IsHeldFile ? HeldFileRetryDelay : NetworkRetryDelay, _retry.Time, cancellationToken).ConfigureAwait(false);
            second = await _processRunner.RunAsync(vrcGet, arguments, workingDirectory, cancellationToken).ConfigureAwait(false);
            cancellationToken.ThrowIfCancellationRequested();
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            _retry.JournalRetryEnded("vrcGetRun", "cancelled", ended);
            throw;
        }
        catch (Exception error)
        {
            // A process that could not be launched is marked with the NotStarted token; any other
            // exception records the unknown token.
            ended["vrcGetCause"] = error is Win32Exception or SetupStepException { Reason: SetupStepReason.ProcessNotStarted }
                ? NotStarted
                : VrcGetFailure.Token(VrcGetCause.Unknown);
            _retry.JournalRetryEnded("vrcGetRun", "notCleared", ended);
            throw;
        }

        // The rerun's result is returned with 2 attempts whether or not it cleared, leaving the
        // throw decision to the caller.
        var cleared = second.Succeeded || alreadyDone(second);
        if (!cleared)
        {
            ended["vrcGetCause"] = VrcGetFailure.Classify(second.StandardOutput, second.StandardError, null).CauseToken;
        }

        _retry.JournalRetryEnded("vrcGetRun", cleared ? "cleared" : "notCleared", ended);
        return (second, 2);
    }

    /// <summary>
    /// The message carries the run count and both trimmed streams. VrcGet re-classifies with the
    /// package and stamps Attempts and Folder; Folder stays null for repo add, which passes no
    /// project path.
    /// </summary>
    private static SetupStepException Failed(SetupStepReason reason, string what, ProcessResult result, int attempts, string? package, string? projectPath)
        => new(reason,
            $"{what} (runs {attempts}): stderr: {result.StandardError.Trim()} stdout: {result.StandardOutput.Trim()}",
            result.ExitCode, null)
        {
            VrcGet = VrcGetFailure.Classify(result.StandardOutput, result.StandardError, package) with { Attempts = attempts, Folder = projectPath is null ? null : VrcGetFailure.FolderToken(projectPath) },
        };

    // Only packages from the known-good lists are named in a failure report.
    private bool IsPublicPackage(string name) => _versions.VpmPackages.ContainsKey(name) || _versions.OptionalVpmPackages.ContainsKey(name);

    /// <summary>
    /// Checks both streams, unlike IsAlreadyAdded, which reads stderr only.
    /// </summary>
    private static bool IsNothingToDo(ProcessResult result)
        => result.StandardError.Contains("nothing to do", StringComparison.OrdinalIgnoreCase)
           || result.StandardOutput.Contains("nothing to do", StringComparison.OrdinalIgnoreCase);

    private async Task EnsureRepositoriesAsync(string vrcGet, CancellationToken cancellationToken)
    {
        // Distinct drops a repository listed both as known-good and by an optional package, so
        // each is added once per call. This runs on every install or resolve.
        var repositories = _versions.VpmRepositories
            .Concat(_versions.OptionalVpmPackages.Values.Select(p => p.Repository))
            .Distinct();
        foreach (var repository in repositories)
        {
            var (result, attempts) = await RunAsync(vrcGet, ["repo", "add", repository.AbsoluteUri], null, IsAlreadyAdded, cancellationToken).ConfigureAwait(false);
            if (!result.Succeeded && !IsAlreadyAdded(result))
            {
                throw Failed(SetupStepReason.VrcGetRepoFailed, $"vrc-get repo add {repository} failed", result, attempts, null, null);
            }
        }
    }

    /// <summary>
    /// Any stderr containing "already" counts as success for repo add.
    /// </summary>
    private static bool IsAlreadyAdded(ProcessResult result)
        => result.StandardError.Contains("already", StringComparison.OrdinalIgnoreCase);

    internal static void VerifySha256(byte[] content, string expectedHex)
    {
        // Convert.ToHexString yields uppercase, so the comparison ignores case to accept a
        // lowercase expected hash too.
        var actual = Convert.ToHexString(SHA256.HashData(content));
        if (!string.Equals(actual, expectedHex, StringComparison.OrdinalIgnoreCase))
        {
            throw new SetupStepException(SetupStepReason.VrcGetHashMismatch, $"vrc-get download hash mismatch: expected {expectedHex}, got {actual} — refusing to run it", default, null);
        }
    }

}
