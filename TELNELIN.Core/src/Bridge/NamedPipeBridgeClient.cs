/*
 * Sends editor commands to a Unity bridge over a named pipe and turns each JSON reply into a typed
 * result record. The command methods pass through SendAsync with a timeout taken from the options
 * and an idempotency flag, then read reply fields with helpers such as Str, Int, BoolOrNull and
 * StrList. The waiting operations (bridge startup, reload recovery, refresh-and-wait and the
 * deferred Setup Outfit) poll with hello or pollDeferred. They sleep by RetryBackoff or
 * PollInterval on the injected TimeProvider and stop at their deadline. Process id and generation
 * from hello replies let these loops tell a reload of the same editor from a different editor
 * answering.
 */
using System.Text.Json;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Named-pipe <see cref="IUnityBridgeClient"/> talking to the Unity editor bridge.
/// </summary>
public sealed partial class NamedPipeBridgeClient : IUnityBridgeClient, IDisposable
{
    /// <summary>
    /// Defaults come from a fresh BridgeClientOptions when none is passed; every timeout, backoff
    /// and poll interval below is read from here.
    /// </summary>
    private readonly BridgeClientOptions _options;
    private readonly KeepAliveLane _lane;
    private volatile bool _negotiated;

    // Injected clock, so deadlines can be driven forward under test instead of slept out.
    private readonly TimeProvider _time;

    /// <summary>Raised when the bridge reports that a modal dialog blocked a request. Subscriber exceptions are
    /// swallowed. A handler may settle the dialog itself via <see cref="UseDialogSettler"/>.</summary>
    public event EventHandler<BridgeException>? DialogBlocked;

    private Func<BridgeException, CancellationToken, Task<bool>>? _dialogSettler;

    /// <summary>
    /// The first request id is drawn at random from 1 to 1,073,741,823, which stays well below
    /// int.MaxValue.
    /// </summary>
    private int _nextId = Random.Shared.Next(1, 1_073_741_824);

    public NamedPipeBridgeClient(BridgeClientOptions? options = null, TimeProvider? time = null)
    {
        _options = options ?? new BridgeClientOptions();
        _time = time ?? TimeProvider.System;
        // The lane is built last, after _options and _time are assigned, because it receives this
        // instance while the constructor is still running.
        _lane = new KeepAliveLane(this);
    }

    /// <summary>
    /// Only one settler is held; a later call replaces the earlier one, and passing a new settler
    /// does not combine it with the old one.
    /// </summary>
    public void UseDialogSettler(Func<BridgeException, CancellationToken, Task<bool>> settler) => _dialogSettler = settler;

    private bool Notify(BridgeException blocked)
    {
        // Each subscriber is invoked separately from the invocation list, so a handler that throws
        // does not stop the handlers after it from running.
        foreach (var handler in DialogBlocked?.GetInvocationList() ?? Array.Empty<Delegate>())
        {
            try { ((EventHandler<BridgeException>)handler)(this, blocked); } catch { /* a subscriber must not mask the flow */ }
        }

        return false;
    }

    /// <inheritdoc />
    public async Task<BridgePing> PingAsync(CancellationToken cancellationToken = default)
    {
        // Ping is marked idempotent and uses the fast timeout, since it only reads editor facts
        // such as version, project and process id.
        var result = await SendAsync("ping", _options.FastCommandTimeout, isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgePing(
            UnityVersion: Str(result, "unityVersion"),
            ProjectName: Str(result, "projectName"),
            ProcessId: Int(result, "processId"),
            CompileErrors: IntOrNull(result, "compileErrors"),
            CompileFailed: BoolOrNull(result, "compileFailed"));
    }

    /// <inheritdoc />
    public async Task<BridgeHello> HelloAsync(CancellationToken cancellationToken = default)
    {
        var result = await SendAsync("hello", _options.FastCommandTimeout, isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return ValidateHello(result);
    }

    /// <inheritdoc />
    public async Task<bool> IsBridgeUpAsync(CancellationToken cancellationToken = default)
    {
        try
        {
            // Only BridgeException counts as "down"; cancellation and any other exception type
            // propagate to the caller instead of returning false.
            await PingAsync(cancellationToken).ConfigureAwait(false);
            return true;
        }
        catch (BridgeException)
        {
            return false;
        }
    }

    /// <inheritdoc />
    public async Task WaitForBridgeAsync(TimeSpan deadline, CancellationToken cancellationToken = default)
    {
        // The limit is fixed once from the injected clock, so time spent inside each ping counts
        // against the deadline too.
        var limit = _time.GetUtcNow() + deadline;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The bridge is probed before any deadline check, so even a zero deadline gets exactly
            // one ping attempt.
            if (await IsBridgeUpAsync(cancellationToken).ConfigureAwait(false))
            {
                return;
            }

            var now = _time.GetUtcNow();
            // The loop gives up as soon as one more backoff would reach the limit, so it never
            // sleeps past it. Example: deadline 10s and backoff 2s with the clock at 8.5s gives
            // 10.5s, which is at or past the limit, so it throws instead of sleeping.
            if (now + _options.RetryBackoff >= limit)
            {
                throw new BridgeException(BridgeErrorCode.BridgeUnavailable, $"bridge did not become available within {deadline.TotalSeconds:F0}s");
            }

            await Task.Delay(_options.RetryBackoff, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    /// <remarks>Polls the bridge until its generation advances past <paramref name="lastSeenGeneration"/>. On timeout the
    /// message tells a bridge that answered without reloading apart from one that never answered.</remarks>
    public async Task<BridgeHello> WaitForReloadRecoveryAsync(int lastSeenGeneration, TimeSpan deadline, CancellationToken cancellationToken = default)
    {
        // Generation is compared strictly: a hello whose generation equals lastSeenGeneration
        // means no reload happened yet and keeps the loop going.
        var limit = _time.GetUtcNow() + deadline;
        var bridgeAnswered = false;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var hello = await HelloAsync(cancellationToken).ConfigureAwait(false);
                // Set only after a successful hello, so the timeout message below can say whether
                // the bridge ever replied during the wait.
                bridgeAnswered = true;
                // Example: lastSeenGeneration 7 with a reply of generation 7 keeps polling, while
                // a reply of generation 8 returns that hello at once.
                if (hello.Generation > lastSeenGeneration)
                {
                    return hello;
                }
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.BridgeUnavailable or BridgeErrorCode.Timeout or BridgeErrorCode.DialogBlocked or BridgeErrorCode.Reloading)
            {
                // Still down, reloading or blocked by a dialog — retry.
            }

            // Give up when another backoff would overrun the deadline.
            var now = _time.GetUtcNow();
            // The same overrun rule as WaitForBridgeAsync applies; error codes other than the four
            // caught above, such as a protocol mismatch, escape the loop immediately.
            if (now + _options.RetryBackoff >= limit)
            {
                throw bridgeAnswered
                    ? new BridgeException(BridgeErrorCode.Timeout, $"bridge answered but its generation never advanced past {lastSeenGeneration} within {deadline.TotalSeconds:F0}s — the expected domain reload did not happen")
                    : new BridgeException(BridgeErrorCode.BridgeUnavailable, $"bridge never answered within {deadline.TotalSeconds:F0}s after the reload — the editor is likely gone, not reloading");
            }

            await Task.Delay(_options.RetryBackoff, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public async Task<BridgeSceneRoots> ListSceneRootsAsync(CancellationToken cancellationToken = default)
    {
        // Positional arguments are passed here exactly as SendAsync declares them; keep their
        // order aligned with its parameter list when changing either.
        var result = await SendAsync("listRoots", _options.FastCommandTimeout, null, true, null, null, true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeSceneRoots(
            Roots: StrList(result, "roots"),
            ActiveScene: StrOrNull(result, "activeScene"),
            SceneCount: IntOrNull(result, "sceneCount"));
    }

    /// <inheritdoc />
    public async Task<BridgeSceneState> GetSceneStateAsync(CancellationToken cancellationToken = default)
    {
        // Scene commands use SceneCommandTimeout rather than the fast timeout, since they act on
        // editor scene state.
        var result = await SendAsync("debugSceneState", _options.SceneCommandTimeout, isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeSceneState(
            Path: Str(result, "path"),
            Dirty: Bool(result, "dirty"),
            Loaded: StrList(result, "loaded"));
    }

    /// <inheritdoc />
    public async Task<BridgeSceneSaveResult> SaveSceneAsync(CancellationToken cancellationToken = default)
    {
        // Saving is sent as non-idempotent, so SendAsync is told not to treat the command as safe
        // to repeat.
        var result = await SendAsync("saveScene", _options.SceneCommandTimeout, isIdempotent: false, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeSceneSaveResult(
            Path: Str(result, "path"),
            Saved: Bool(result, "saved"));
    }

    /// <inheritdoc />
    public async Task<bool> OpenSceneAsync(CancellationToken cancellationToken = default)
    {
        var result = await SendAsync("openScene", _options.SceneCommandTimeout, isIdempotent: false, cancellationToken: cancellationToken).ConfigureAwait(false);
        return Bool(result, "opened");
    }

    /// <inheritdoc />
    public async Task<BridgeImportResult> ImportPackageAsync(string packagePath, CancellationToken cancellationToken = default)
    {
        // Empty or null paths are rejected locally before any pipe traffic happens.
        ArgumentException.ThrowIfNullOrEmpty(packagePath);
        var result = await SendAsync(
                "importPackage",
                _options.LongCommandTimeout,
                Params(("path", packagePath)),
                isIdempotent: false,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        return new BridgeImportResult(
            Note: Str(result, "note"),
            Import: StrOrNull(result, "import"),
            Compiled: Bool(result, "compiled"),
            CompileFailed: BoolOrNull(result, "compileFailed"),
            CompileErrors: IntOrNull(result, "compileErrors"),
            Errors: ParseCompileErrors(result),
            ImportError: StrOrNull(result, "importError"));
    }

    /// <inheritdoc />
    public async Task<BridgeCompileLedger> ListCompileErrorsAsync(CancellationToken cancellationToken = default)
    {
        var result = await SendAsync("listCompileErrors", _options.FastCommandTimeout, isIdempotent: true, cancellationToken: cancellationToken).ConfigureAwait(false);
        return new BridgeCompileLedger(
            CompileFailed: Bool(result, "compileFailed"),
            CompileErrors: Int(result, "compileErrors"),
            Errors: ParseCompileErrors(result),
            MsSinceCompiled: LongOrNull(result, "msSinceCompiled"));
    }

    /// <summary>Parses the optional <c>errors</c> array; a missing or non-array value yields an empty list.</summary>
    private static List<BridgeCompileError> ParseCompileErrors(JsonElement result)
    {
        // The list is always non-null, so callers can enumerate it without a null check even when
        // the bridge sends no errors.
        var errors = new List<BridgeCompileError>();
        if (!result.TryGetProperty("errors", out var array) || array.ValueKind != JsonValueKind.Array)
        {
            return errors;
        }

        foreach (var element in array.EnumerateArray())
        {
            // Entries that are not JSON objects are skipped instead of failing the whole parse.
            if (element.ValueKind != JsonValueKind.Object)
            {
                continue;
            }

            // Entries without a message are skipped.
            var message = StrOrNull(element, "message");
            // The pattern rejects both a null message and an empty one, so an entry with message
            // "" is dropped just like a missing one.
            if (message is not { Length: > 0 })
            {
                continue;
            }

            errors.Add(new BridgeCompileError(
                Assembly: Str(element, "assembly"),
                // Normalize path separators to '/'.
                File: Str(element, "file").Replace('\\', '/'),
                Line: Int(element, "line"),
                Column: Int(element, "column"),
                Code: StrOrNull(element, "code"),
                Message: message));
        }

        return errors;
    }

    /// <inheritdoc />
    public async Task<bool> AssetExistsAsync(string assetPath, CancellationToken cancellationToken = default)
    {
        // The same positional argument layout as ListSceneRootsAsync is used here; the path is not
        // checked for null or empty before sending.
        var result = await SendAsync(
                "assetExists",
                _options.FastCommandTimeout,
                Params(("path", assetPath)),
                true,
                null,
                null,
                true,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return Bool(result, "exists");
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<string>> FindPrefabsAsync(string? folderFilter = null, CancellationToken cancellationToken = default)
    {
        var result = await SendAsync(
                "findPrefabs",
                _options.SceneCommandTimeout,
                string.IsNullOrEmpty(folderFilter) ? null : Params(("folder", folderFilter)),
                isIdempotent: true,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return StrList(result, "paths");
    }

    /// <inheritdoc />
    public async Task<BridgeInstantiatedPrefab> InstantiatePrefabAsync(string assetPath, string? parentName = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(assetPath);
        // The parent parameter is included only when parentName has text; otherwise only the path
        // is sent.
        var parameters = string.IsNullOrEmpty(parentName)
            ? Params(("path", assetPath))
            : Params(("path", assetPath), ("parent", parentName));
        var result = await SendAsync("instantiatePrefab", _options.SceneCommandTimeout, parameters, isIdempotent: false, cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return new BridgeInstantiatedPrefab(
            Name: Str(result, "name"),
            HasDescriptor: BoolOrNull(result, "hasDescriptor"));
    }

    /// <inheritdoc />
    public async Task<BridgePromoteSceneAvatarResult> PromoteSceneAvatarAsync(string scenePath, string? root = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(scenePath);
        var parameters = string.IsNullOrEmpty(root)
            ? Params(("scenePath", scenePath))
            : Params(("scenePath", scenePath), ("root", root));
        var result = await SendAsync("promoteSceneAvatar", _options.LongCommandTimeout, parameters, isIdempotent: false, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        var roots = new List<BridgeSceneAvatarRoot>();
        // Roots are read only when the reply is an object holding a roots array; anything else
        // yields an empty list, and non-object entries are skipped.
        if (result.ValueKind == JsonValueKind.Object && result.TryGetProperty("roots", out var rootsArray) && rootsArray.ValueKind == JsonValueKind.Array)
        {
            foreach (var element in rootsArray.EnumerateArray())
            {
                if (element.ValueKind == JsonValueKind.Object)
                {
                    roots.Add(new BridgeSceneAvatarRoot(
                        Name: Str(element, "name"),
                        Path: Str(element, "path"),
                        SkinnedRenderers: Int(element, "skinnedRenderers"),
                        Active: Bool(element, "active")));
                }
            }
        }

        return new BridgePromoteSceneAvatarResult(
            PrefabPath: StrOrNull(result, "prefabPath"),
            Root: StrOrNull(result, "root"),
            Replaced: Bool(result, "replaced"),
            Roots: roots,
            StrippedMissingScripts: Int(result, "strippedMissingScripts"),
            RootPath: StrOrNull(result, "rootPath"));
    }

    /// <inheritdoc />
    public async Task<BridgeSetupOutfitResult> SetupOutfitAsync(string target, string? rootName = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(target);
        // With a root name the target is sent as a path under that root; without one it is sent as
        // a plain object name.
        var parameters = string.IsNullOrEmpty(rootName)
            ? Params(("name", target))
            : Params(("root", rootName), ("path", target));
        // One id is used for the initial send, every poll and the final acknowledgement, so all
        // three refer to the same deferred command.
        var requestId = NextId();
        // The reply to this send is discarded; the command's outcome is learned only through the
        // pollDeferred loop below.
        await SendAsync("setupOutfit", _options.SceneCommandTimeout, parameters, isIdempotent: false, requestId: requestId, cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        // Poll until the deferred command settles or the deadline passes; a domain reload mid-poll leaves the outcome unknown.
        var deadline = _time.GetUtcNow() + _options.DeferredCommandTimeout;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // Stays null when a poll is lost to a timeout or dialog, so that iteration skips the
            // state switch and goes straight to the deadline check.
            JsonElement? poll = default;
            try
            {
                var reply = await SendAsync(
                        "pollDeferred",
                        _options.FastCommandTimeout,
                        Params(("requestId", requestId)),
                        true,
                        false,
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);
                poll = reply;
            }
            catch (BridgeException ex) when (ex.Code == BridgeErrorCode.Reloading)
            {
                // A reload is rethrown with the original exception as its inner one, since the
                // deferred command may or may not have applied.
                throw new BridgeException(BridgeErrorCode.Reloading, "Setup Outfit was interrupted by a domain reload — its effect is unknown; verify the outfit structurally before retrying", ex);
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.Timeout or BridgeErrorCode.DialogBlocked)
            {
                // A single lost poll is ignorable — the loop's own deadline is the only bound.
            }

            if (poll is { } answer)
            {
                switch (Str(answer, "state"))
                {
                    case "ok":
                        await AckDeferredAsync(requestId, cancellationToken).ConfigureAwait(false);
                        // A missing or non-object result still counts as success and yields an
                        // all-null record; alreadyWired is true only for a JSON true literal, not
                        // the string "true".
                        return answer.TryGetProperty("result", out var result) && result.ValueKind == JsonValueKind.Object
                            ? new BridgeSetupOutfitResult(
                                AlreadyWired: result.TryGetProperty("alreadyWired", out var alreadyWired) && alreadyWired.ValueKind == JsonValueKind.True,
                                MergeArmatureOn: StrOrNull(result, "mergeArmatureOn"),
                                WiredComponents: StrOrNull(result, "wiredComponents"),
                                Mode: StrOrNull(result, "mode"),
                                ArmatureLinkedTo: StrOrNull(result, "armatureLinkedTo"),
                                SetupMode: StrOrNull(result, "setupMode"),
                                OutfitHips: StrOrNull(result, "outfitHips"))
                            : new BridgeSetupOutfitResult(false, null, null, null, null, null, null);

                    case "error":
                        // The command ran and failed: acknowledge it and surface the error, never retry.
                        var error = answer.TryGetProperty("error", out var er) && er.ValueKind == JsonValueKind.Object
                            ? new BridgeError(Str(er, "code"), Str(er, "message"), StrOrNull(er, "detail"), false, StrOrNull(er, "reason"), null)
                            : null;
                        await AckDeferredAsync(requestId, cancellationToken).ConfigureAwait(false);
                        throw ToException("setupOutfit", error);

                    case "pending":
                        // A pending state leaves the switch without returning, which lets the
                        // deadline check below run on this iteration.
                        break; // still running — fall through to the deadline check

                    default:
                        // Any other state string is treated as a malformed reply and ends the wait
                        // at once rather than polling on.
                        throw new BridgeException(BridgeErrorCode.BadResponse, $"unrecognized deferred state '{Str(answer, "state")}' polling Setup Outfit", null, null, "badResult");
                }
            }

            // The deadline is checked after the state is handled, so a pending answer on the final
            // poll still ends in Timeout; the deadline starts only after the initial send
            // returned.
            if (_time.GetUtcNow() >= deadline)
            {
                throw new BridgeException(BridgeErrorCode.Timeout, $"Setup Outfit still pending after {_options.DeferredCommandTimeout.TotalSeconds:F0}s");
            }

            // Poll pacing uses PollInterval, not RetryBackoff, and sleeps on the injected clock so
            // tests can advance it.
            await Task.Delay(_options.PollInterval, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public Task RefreshAssetsAsync(CancellationToken cancellationToken = default) =>
        SendAsync("refresh", _options.SceneCommandTimeout, isIdempotent: false, cancellationToken: cancellationToken);

    /// <inheritdoc />
    /// <remarks>Sends one <c>refresh</c> with <c>wait:true</c> and, if it started a compile, waits for the script reload
    /// within <see cref="BridgeClientOptions.RefreshWaitTimeout"/>.</remarks>
    public async Task<bool> RefreshAssetsAndWaitAsync(CancellationToken cancellationToken = default)
    {
        // The hello is needed for three things: whether the bridge supports refresh generations,
        // the process id to stay pinned to, and the generation to wait past.
        var current = await HelloAsync(cancellationToken).ConfigureAwait(false);
        if (current.RefreshGeneration == null)
        {
            // A bridge without refresh generations gets a plain refresh.
            await RefreshAssetsAsync(cancellationToken).ConfigureAwait(false);
            return false;
        }

        var processId = current.ProcessId;
        // One deadline covers every retry, reconnect and reload wait below.
        var limit = _time.GetUtcNow() + _options.RefreshWaitTimeout;
        var answeredFailures = 0;

        while (true)
        {
            // Reset on every pass, so only a connection-level failure in this pass leads to the
            // reconnect step below.
            var attempt = 0;
            try
            {
                var result = await SendAsync(
                        "refresh",
                        _options.SceneCommandTimeout,
                        Params(("wait", true)),
                        isIdempotent: false,
                        cancellationToken: cancellationToken)
                    .ConfigureAwait(false);

                // A null or false refreshed field both return false, meaning no refresh was
                // reported.
                if (BoolOrNull(result, "refreshed") != true)
                {
                    return false;
                }

                if (BoolOrNull(result, "compiling") == true)
                {
                    // Errors thrown while waiting for the reload are caught by the same handlers
                    // below, so for example a dialog during the wait leads to a reconnect and a
                    // fresh refresh.
                    await WaitForScriptReloadAsync(current.Generation, processId, limit, cancellationToken).ConfigureAwait(false);
                }

                return true;
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.BridgeUnavailable or BridgeErrorCode.DialogBlocked or BridgeErrorCode.Timeout or BridgeErrorCode.PipeUnavailable or BridgeErrorCode.Reloading)
            {
                // Connection-level failure: wait for the same bridge process, then retry.
                attempt = 1;
            }
            catch (BridgeException ex) when (ex.Code is not BridgeErrorCode.DialogBlocked and not BridgeErrorCode.ProtocolMismatch and not BridgeErrorCode.WrongProject)
            {
                // A failure answered by a live bridge is retried once, within the deadline.
                answeredFailures++;
                // Example: the first answered failure sets the count to 1 and re-sends immediately
                // without a backoff; a second sets it to 2 and returns false. Protocol mismatch
                // and wrong project fall through both filters and propagate.
                if (answeredFailures > 1 || _time.GetUtcNow() >= limit)
                {
                    return false;
                }
            }

            if (attempt == 1)
            {
                if (_time.GetUtcNow() >= limit)
                {
                    return false;
                }

                // Reconnects do not count toward answeredFailures; only the shared deadline bounds
                // them. current is replaced, so a later reload wait uses the new generation.
                current = await WaitForSameBridgeAsync(processId, limit, cancellationToken).ConfigureAwait(false);
                if (current == null)
                {
                    return false;
                }
            }
        }
    }

    /// <summary>Polls until the bridge answers; null if it answered from a different process or the deadline passed.</summary>
    private async Task<BridgeHello?> WaitForSameBridgeAsync(int processId, DateTimeOffset limit, CancellationToken cancellationToken)
    {
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var hello = await HelloAsync(cancellationToken).ConfigureAwait(false);
                // The first successful hello decides: a different process id means another editor
                // answered, and null tells the caller to stop.
                return hello.ProcessId == processId ? hello : null;
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.BridgeUnavailable or BridgeErrorCode.Timeout or BridgeErrorCode.DialogBlocked or BridgeErrorCode.Reloading)
            {
                // Still down or reloading — keep polling until the outer deadline.
            }

            // Codes not caught above propagate; polling ends with null once another backoff would
            // reach the limit.
            if (_time.GetUtcNow() + _options.RetryBackoff >= limit)
            {
                return null;
            }

            await Task.Delay(_options.RetryBackoff, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Waits in two phases: first a hello whose generation is above the given one, then a later
    /// hello from the same process. It returns normally at the limit instead of throwing.
    /// </summary>
    private async Task WaitForScriptReloadAsync(int generation, int processId, DateTimeOffset limit, CancellationToken cancellationToken)
    {
        var observedGeneration = false;
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                var hello = await HelloAsync(cancellationToken).ConfigureAwait(false);
                // Example: generation 4. A reply of 4 does nothing; a reply of 5 marks the
                // advance; the next reply from the same process returns. If the advanced reply
                // came from another process, polling continues until the limit.
                if (hello.Generation > generation && !observedGeneration)
                {
                    observedGeneration = true;
                }
                else if (observedGeneration && hello.ProcessId == processId)
                {
                    return;
                }
            }
            catch (BridgeException ex) when (ex.Code is BridgeErrorCode.BridgeUnavailable or BridgeErrorCode.Timeout or BridgeErrorCode.Reloading)
            {
                // Still down or reloading — keep polling.
            }

            if (_time.GetUtcNow() >= limit)
            {
                return;
            }

            await Task.Delay(_options.RetryBackoff, _time, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <inheritdoc />
    public Task DeleteObjectAsync(string objectName, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(objectName);
        // The same deleteObject command is sent by name here and by root plus path in
        // DeleteObjectAtPathAsync.
        return SendAsync("deleteObject", _options.SceneCommandTimeout, Params(("name", objectName)), isIdempotent: false, cancellationToken: cancellationToken);
    }

    /// <inheritdoc />
    /// <remarks>Read-only. <c>root</c> is optional; an empty string is treated as omitted (every scene's roots).</remarks>
    public Task<BridgeObjectQueryResult> QueryObjectByNameAsync(string name, string? rootName = null, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(name);
        return QueryObjectAsync(
            string.IsNullOrEmpty(rootName)
                ? Params(("name", name))
                : Params(("name", name), ("root", rootName)),
            cancellationToken);
    }

    /// <inheritdoc />
    /// <remarks>Read-only. <c>path</c> itself is required, not optional — use <see cref="QueryObjectByNameAsync"/> with
    /// no <c>root</c> to search every scene instead.</remarks>
    public Task<BridgeObjectQueryResult> QueryObjectAtPathAsync(string rootName, string path, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(rootName);
        // Only null is rejected for path; an empty path is sent to the bridge as is.
        ArgumentNullException.ThrowIfNull(path);
        return QueryObjectAsync(
            Params(("root", rootName), ("path", path)),
            cancellationToken);
    }

    private async Task<BridgeObjectQueryResult> QueryObjectAsync(Dictionary<string, object?> parameters, CancellationToken cancellationToken)
    {
        // Queries are read-only, so they use the fast timeout and the same positional argument
        // layout as AssetExistsAsync.
        var result = await SendAsync(
                "queryObject",
                _options.FastCommandTimeout,
                parameters,
                true,
                null,
                null,
                true,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);

        var matches = new List<BridgeObjectMatch>();
        // Matches are read only when the reply is an object with a matches array; non-object
        // entries are skipped.
        if (result.ValueKind == JsonValueKind.Object && result.TryGetProperty("matches", out var matchesArray) && matchesArray.ValueKind == JsonValueKind.Array)
        {
            foreach (var element in matchesArray.EnumerateArray())
            {
                if (element.ValueKind != JsonValueKind.Object)
                {
                    continue;
                }
                matches.Add(new BridgeObjectMatch(
                    Root: Str(element, "root"),
                    Path: Str(element, "path"),
                    ActiveSelf: Bool(element, "activeSelf"),
                    ActiveInHierarchy: Bool(element, "activeInHierarchy"),
                    ChildNames: StrList(element, "childNames"),
                    ComponentTypes: StrList(element, "componentTypes"),
                    PrefabPath: StrOrNull(element, "prefabPath"),
                    FromPrefabContents: Bool(element, "fromPrefabContents")));
            }
        }

        // The root match count stays null unless the field is present and numeric, which keeps
        // "not reported" distinct from zero.
        var rootMatchCount = result.ValueKind == JsonValueKind.Object && result.TryGetProperty("rootMatchCount", out var rmc) && rmc.ValueKind == JsonValueKind.Number
            ? rmc.GetInt32()
            : (int?)null;

        return new BridgeObjectQueryResult(
            RootMatchCount: rootMatchCount,
            MatchCount: Int(result, "matchCount"),
            Exists: Bool(result, "exists"),
            Matches: matches);
    }

    /// <inheritdoc />
    public Task DeleteObjectAtPathAsync(string rootName, string path, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(rootName);
        ArgumentNullException.ThrowIfNull(path);
        // Only null is rejected for path, the same rule as QueryObjectAtPathAsync.
        return SendAsync("deleteObject", _options.SceneCommandTimeout, Params(("root", rootName), ("path", path)), isIdempotent: false, cancellationToken: cancellationToken);
    }

    /// <inheritdoc />
    public async Task<BridgeSyncTogglesResult> SyncTogglesAsync(string avatarRootName, IReadOnlyList<BridgeToggleSpec> toggles, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(avatarRootName);
        // An empty toggle list is allowed and is passed to the bridge as is; only null is
        // rejected.
        ArgumentNullException.ThrowIfNull(toggles);
        var result = await SendAsync(
                "syncToggles",
                _options.SceneCommandTimeout,
                Params(("avatarRoot", avatarRootName), ("toggles", toggles)),
                isIdempotent: false,
                cancellationToken: cancellationToken)
            .ConfigureAwait(false);
        return new BridgeSyncTogglesResult(
            Synced: Int(result, "synced"),
            Container: Str(result, "container"),
            IconFailures: StrList(result, "iconFailures"));
    }
}
