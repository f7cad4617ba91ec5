using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Setup;

/// <summary>
/// The moments worth retrying: a download, and a move whose destination a virus scanner still has open.
/// Everything else stays a single attempt, because a retry around a mutation is how you corrupt an unmanaged
/// editor or quietly overwrite something a person put there.
///
/// <para>Every retry names its site, so the diagnostics can say which moment threw. Each failed attempt that is
/// retried is journaled as a <c>SetupRetried</c> event before the wait.</para>
/// </summary>
public sealed class SetupRetry
{
    /// <summary>Every path starts after a download already ran and failed, so none of these is instant.</summary>
    public static readonly IReadOnlyList<TimeSpan> DownloadDelays = [TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(6)];

    /// <remarks>250/500/750/1500 ms: a scan holds a directory for milliseconds, so the budget is short and the last
    /// gap is still under two seconds.</remarks>
    public static readonly IReadOnlyList<TimeSpan> HeldFileDelays =
        [TimeSpan.FromMilliseconds(250), TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(750),
         TimeSpan.FromMilliseconds(1500)];

    /// <summary>"The retry ended with the condition cleared", on <see cref="JournalRetryEnded"/>.</summary>
    public const string Cleared = "cleared";

    /// <summary>"The retry ended with a condition that outlasted it", on <see cref="JournalRetryEnded"/>.</summary>
    public const string NotCleared = "notCleared";

    /// <summary>"The retry ended because the user gave up", on <see cref="JournalRetryEnded"/>.</summary>
    public const string Cancelled = "cancelled";
    /// <summary>
    /// Null means no journal: JournalRetry and JournalRetryEnded still build their facts but record
    /// nothing.
    /// </summary>
    private readonly ISessionJournal? _journal;
    private readonly TimeProvider _time;
    private readonly Action<string, string>? _beforeMove;

    /// <param name="journal">The app's journal. Null where there is none — a headless run records nothing rather
    /// than growing a second channel for it.</param>
    /// <param name="timeProvider">The clock that paces a wait — fake in a test, <see cref="TimeProvider.System"/>
    /// otherwise. Not the delay's length, which belongs to the call.</param>
    public SetupRetry(ISessionJournal? journal = null, TimeProvider? timeProvider = null)
        : this(journal, timeProvider, null)
    {
    }

    /// <summary>How long a download may go without reporting progress before it is abandoned as stalled — a stuck
    /// transfer that returned no error. Settable because the thirty seconds are a default for a real download, not
    /// a fact a test should race.</summary>
    public TimeSpan StallTimeout { get; init; } = TimeSpan.FromSeconds(30);

    /// <summary>The clock the stall timeout runs on. Settable so a test can reach it without waiting in it.</summary>
    public TimeProvider StallClock { get; init; } = TimeProvider.System;

    /// <param name="beforeMove">Runs before each move attempt with the site and destination path — where a test
    /// confiscates the destination. The lock belongs to the step, not to this class, so the class holds the hook
    /// rather than guessing at the path.</param>
    internal SetupRetry(ISessionJournal? journal, TimeProvider? timeProvider, Action<string, string>? beforeMove)
    {
        _journal = journal;
        // A null clock falls back to the system clock, so every later wait has a clock to run on.
        _time = timeProvider ?? TimeProvider.System;
        _beforeMove = beforeMove;
    }

    /// <summary>The clock the retries wait on, and so the clock a caller's deadline must agree with — a deadline on
    /// a second clock lets the two drift apart, and the longer wait then expires under the shorter delay.</summary>
    public TimeProvider Time => _time;

    /// <inheritdoc cref="WithStallGuardAsync{T}(TimeSpan,Func{CancellationToken, Action, Task{T}},CancellationToken)"/>
    public Task<T> WithStallGuardAsync<T>(Func<CancellationToken, Action, Task<T>> body,
        CancellationToken cancellationToken)
        => GuardAsync(() => StallTimeout, body, cancellationToken);

    /// <inheritdoc cref="WithStallGuardAsync{T}(Func{TimeSpan},Func{CancellationToken, Action, Task{T}},CancellationToken)"/>
    public Task<T> WithStallGuardAsync<T>(TimeSpan window, Func<CancellationToken, Action, Task<T>> body,
        CancellationToken cancellationToken)
        => GuardAsync(() => window, body, cancellationToken);

    /// <summary><paramref name="window"/> is consulted when each wait is armed, not once on entry, so whatever the
    /// caller had bound it to can have changed since.</summary>
    public Task<T> WithStallGuardAsync<T>(Func<TimeSpan> window, Func<CancellationToken, Action, Task<T>> body,
        CancellationToken cancellationToken)
        => GuardAsync(window, body, cancellationToken);

    private async Task<T> GuardAsync<T>(Func<TimeSpan> window, Func<CancellationToken, Action, Task<T>> body,
        CancellationToken cancellationToken)
    {
        // Checked before the stall source is created, so a null body leaves no timer running.
        ArgumentNullException.ThrowIfNull(body);
        // The body is expected to count progress through its `report` argument. Anything it never reports is a
        // stalled download: a share that goes away mid-transfer can return no error and never finish.
        using var stall = new CancellationTokenSource(window(), StallClock);

        // The body sees one token that ends on either cause; the catch below tells the two apart
        // by asking each source separately.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, stall.Token);
        try
        {
            // Each report re-arms the stall timer from now with a fresh window, so only a gap
            // longer than the window cancels; steady progress never does.
            return await body(linked.Token, () => stall.CancelAfter(window())).ConfigureAwait(false);
        }
        catch (OperationCanceledException exception) when (!cancellationToken.IsCancellationRequested
            && stall.IsCancellationRequested)
        {
            // The caller's own token first: once the user cancels, that is what ended the wait, and the step must see
            // an OperationCanceledException to walk away rather than a fault it would retry.
            throw new TimeoutException($"the download made no progress for {window().TotalSeconds:0} s", exception);
        }
    }

    /// <summary>Runs one download, retrying what the network says about itself and nothing else.</summary>
    /// <param name="site">The site this download belongs to, so <c>SetupRetried</c> names which one it was.</param>
    public Task<T> DownloadAsync<T>(string site, Func<CancellationToken, Task<T>> download,
        CancellationToken cancellationToken)
        => RunAsync(site, download, exception => IsRetryableDownload(exception, cancellationToken), DownloadDelays,
            cancellationToken);

    /// <summary>Runs <paramref name="action"/> under <see cref="HeldFileDelays"/> — for a move whose destination a
    /// virus scanner still has open. Synchronous, because moving the bundled data is.</summary>
    public void RetryWhileHeld(string site, string path, Action action)
        => RetryWhileHeldAsync(site, path, action, CancellationToken.None).GetAwaiter().GetResult();

    /// <summary>Cancellation can land inside a delay or inside a move, and either way the step must see it as a
    /// cancellation rather than a fault. Cancellation wins over a held-file exception here too: a move the user
    /// dismissed is not a move that failed.</summary>
    public Task RetryWhileHeldAsync(string site, string path, Action action, CancellationToken cancellationToken)
        => RunAsync<bool>(site, _ =>
        {
            // The hook runs inside the attempt, so a lock it takes fails that attempt and is
            // retried like a real scanner's hold.
            _beforeMove?.Invoke(site, path);
            action();
            return Task.FromResult(true);
        }, SetupIoCause.IsHeldFile, HeldFileDelays, cancellationToken);

    /// <summary>Writes one <c>SetupRetried</c> event. The failure's classified facts go in with it, so a later
    /// read can count by them without scraping an attempt's own prose.</summary>
    public void JournalRetry(string site, int attempt, Exception? failure, IReadOnlyDictionary<string, string>? extra = null)
    {
        // With no failure, the event carries only the site, the attempt and any extra facts.
        var facts = failure is null
            ? new Dictionary<string, string>(StringComparer.Ordinal)
            : SetupIoCause.Facts(failure);
        // The failure's own site and attempt count give way to this retry's.
        facts.Remove("ioSite");
        // Removed here rather than overwritten, so a failure that carried no ioSite still leaves
        // no stale key behind.
        facts.Remove("attempts");
        facts["site"] = site;
        facts["attempt"] = attempt.ToString(CultureInfo.InvariantCulture);
        // Extra facts are written last and win over everything, site and attempt included.
        foreach (var (key, value) in extra ?? new Dictionary<string, string>())
        {
            facts[key] = value;
        }

        _journal?.Record(JournalEventKind.Milestone, "SetupRetried", facts);
    }

    /// <summary>Writes one <c>SetupRetryEnded</c> event — the outcome a <see cref="JournalRetry"/> line opened.
    /// <paramref name="extra"/> carries whatever further facts the caller has about how the wait ended.</summary>
    public void JournalRetryEnded(string site, string outcome, IReadOnlyDictionary<string, string>? extra = null)
    {
        // Here the order is reversed: site and outcome are written after the extra facts, so a
        // caller cannot override them.
        var facts = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var (key, value) in extra ?? new Dictionary<string, string>())
        {
            facts[key] = value;
        }

        facts["site"] = site;
        facts["outcome"] = outcome;
        _journal?.Record(JournalEventKind.Milestone, "SetupRetryEnded", facts);
    }

    /// <summary>Runs <paramref name="attempt"/> once, then again after each delay in <paramref name="delays"/> while
    /// <paramref name="retryable"/> answers for the failure that just threw.</summary>
    /// <param name="onRetry">The 1-based number of the attempt that failed and the failure it threw, before the wait.</param>
    public static async Task<T> RunAsync<T>(Func<int, CancellationToken, Task<T>> attempt,
        Func<Exception, bool> retryable, IReadOnlyList<TimeSpan> delays, TimeProvider time,
        Action<int, Exception>? onRetry, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(attempt);
        ArgumentNullException.ThrowIfNull(retryable);
        ArgumentNullException.ThrowIfNull(delays);

        // With two delays this makes at most three attempts: the first, then one after each delay;
        // the third failure is rethrown as is.
        for (var tries = 1; ; tries++)
        {
            try
            {
                return await attempt(tries, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception) when (tries <= delays.Count
                && !cancellationToken.IsCancellationRequested && retryable(exception))
            {
                onRetry?.Invoke(tries, exception);
                // The delay observes the caller's token, so a cancel during the wait surfaces as
                // an OperationCanceledException rather than a last attempt.
                await Task.Delay(delays[tries - 1], time, cancellationToken).ConfigureAwait(false);
            }
        }
    }

    /// <summary>The split between a failure worth waiting out and one a second later answers the same — decided from
    /// the exception alone. A cancelled caller and a full disk are never retried.</summary>
    internal static bool IsRetryableDownload(Exception exception, CancellationToken callerToken)
    {
        // The caller's token is checked first, so a cancellation that arrives as any exception
        // type is never retried.
        if (callerToken.IsCancellationRequested || SetupIoCause.IsDiskFull(exception))
        {
            return false;
        }

        // Arm order matters: the status-carrying HttpRequestException must come before the bare
        // one, and the missing-path cases before the general IOException they derive from.
        return exception switch
        {
            HttpRequestException { StatusCode: { } status }
                => (int)status >= 500 || status is HttpStatusCode.RequestTimeout or HttpStatusCode.TooManyRequests,
            HttpRequestException => true,
            // A path that is not there does not turn into a different answer a second later.
            FileNotFoundException or DirectoryNotFoundException or PathTooLongException or DriveNotFoundException
                => false,
            IOException or TimeoutException => true,
            OperationCanceledException => true,
            _ => false,
        };
    }

    /// <summary>Runs <paramref name="operation"/> under <paramref name="delays"/>, journaling each failure it retries
    /// under <paramref name="site"/>.</summary>
    private async Task<T> RunAsync<T>(string site, Func<CancellationToken, Task<T>> operation,
        Func<Exception, bool> retryable, IReadOnlyList<TimeSpan> delays, CancellationToken cancellationToken)
        => await RunAsync((_, token) => operation(token), retryable, delays, _time,
            (attempt, failure) => JournalRetry(site, attempt, failure), cancellationToken).ConfigureAwait(false);
}
