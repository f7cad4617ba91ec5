// LicenseService.cs — License activation and validation service.
//
// Device-bound activation against the licensing worker.

namespace TELNELIN.Licensing;

/// <summary>
/// Guards two pieces of state: _stored, the persisted activation, and _current, the last published
/// snapshot. _lock protects both. _gate lets only one activate, deactivate or refresh run at a
/// time.
/// </summary>
public sealed class LicenseService : ILicenseService, IDisposable
{
    // MARK: - State

    private ILicenseStore _store;
    private ILicensingWorkerClient _worker;
    private IPolarPortalClient _portal;

    private readonly TimeProvider _time;
    private readonly SemaphoreSlim _gate = new(initialCount: 1, maxCount: 1);
    private readonly Lock _lock = new();

    private StoredLicense? _stored;
    private LicenseSnapshot? _current;

    // MARK: - Events

    public event EventHandler? Changed;

    // MARK: - Init

    public LicenseService(
        ILicenseStore store,
        ILicensingWorkerClient worker,
        IPolarPortalClient portal,
        TimeProvider? timeProvider = null)
    {
        _store = store;
        _worker = worker;
        _portal = portal;
        // Every timestamp, including the values written to the store, comes from this provider;
        // without one the system clock is used.
        _time = timeProvider ?? TimeProvider.System;
    }

    // MARK: - ILicenseService

    public LicenseSnapshot Current
    {
        get
        {
            lock (_lock)
            {
                // On first read, before any refresh, the stored license is reduced as if the
                // worker were unreachable. Example: a last good validate 3 days ago gives
                // OfflineGrace with the stored tier, while one 20 days ago gives GraceExpired and
                // Free.
                if (_current is null)
                {
                    _stored = _store.Load();
                    _current = Reduce(_stored, new ValidationResult(ValidateOutcome.Unreachable, LicenseTier.Free, TierSource.Live), _time.GetUtcNow());
                }

                return _current;
            }
        }
    }

    public async Task<ActivationOutcome> ActivateAsync(string key, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrEmpty(key);

        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Release any existing activation first. Loaded() is lock-only, never Current's
            // reducer compute.
            StoredLicense? oldStored = Loaded();
            if (oldStored is not null)
            {
                await _portal.DeactivateAsync(oldStored.Activation.Key, oldStored.Activation.ActivationId, cancellationToken).ConfigureAwait(false);
            }

            // Each activation gets a new random device id, 32 hex digits without hyphens, so a
            // re-activation never reuses the previous id.
            Dictionary<string, string> conditions = new() { ["device_id"] = Guid.NewGuid().ToString("N") };
            ActivationResult result = await _portal
                .ActivateAsync(key, DeviceLabel(), conditions, cancellationToken)
                .ConfigureAwait(false);

            // Only an Activated result that carries activation data goes on; any other outcome is
            // returned as is, and nothing new is stored or published.
            if (result is not { Outcome: ActivationOutcome.Activated, Activation: { } activation })
            {
                return result.Outcome;
            }

            // Hardcoded Pro: the activate response carries no tier; the refresh below validates it.
            DateTimeOffset now = _time.GetUtcNow();
            // Setting both timestamps to now keeps the license in grace even if the refresh below
            // cannot reach the worker, because no time has passed since the last good validate.
            SetStored(new StoredLicense(activation, LicenseTier.Pro, LastGoodValidateAt: now, MaxSeenAt: now));
            // The gate is already held and allows a single holder, so calling RefreshAsync here
            // would wait forever.
            await RefreshUnderGateAsync(cancellationToken).ConfigureAwait(false);
            return ActivationOutcome.Activated;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<bool> DeactivateAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            StoredLicense? stored = Loaded();
            if (stored is null)
            {
                // With nothing stored there is nothing to release, so this counts as success.
                return true;
            }

            if (!await _portal
                    .DeactivateAsync(stored.Activation.Key, stored.Activation.ActivationId, cancellationToken)
                    .ConfigureAwait(false))
            {
                // If the portal refuses, the stored activation and the snapshot stay as they were.
                return false;
            }

            // The store is cleared before the lock is taken, so a failure here leaves the cached
            // state untouched.
            _store.Clear();
            lock (_lock)
            {
                _stored = null;
            }

            Publish(LicenseSnapshot.NoLicense);
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task<LicenseSnapshot> RefreshAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            return await RefreshUnderGateAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _gate.Release();
        }
    }

    // MARK: - Internals

    // Lock-only load of the stored license, never via Current, so no reducer compute runs
    // under the gate.
    private StoredLicense? Loaded()
    {
        lock (_lock)
        {
            // Once a snapshot has been published, a null _stored means the license was cleared, so
            // the store is not read again.
            if (_current is null && _stored is null)
            {
                _stored = _store.Load();
            }

            return _stored;
        }
    }

    private static LicenseSnapshot Reduce(StoredLicense? stored, ValidationResult result, DateTimeOffset now)
    {
        // The stored key is masked before it goes into the snapshot, so the full key never reaches
        // it.
        return stored is null
            ? LicenseSnapshot.NoLicense
            : LicenseStateMachine.Apply(
                result,
                lastGoodTier: stored.LastGoodTier,
                lastGoodValidateAt: stored.LastGoodValidateAt,
                maxSeenAt: stored.MaxSeenAt,
                displayKey: LicenseKeyMask.Mask(stored.Activation.Key),
                now: now);
    }

    // Swaps the cached state under the lock, then persists it.
    private void SetStored(StoredLicense state)
    {
        lock (_lock)
        {
            _stored = state;
        }

        _store.Save(state);
    }

    // Swaps the snapshot under the lock and raises Changed only when it differs.
    private void Publish(LicenseSnapshot snapshot)
    {
        bool changed;
        lock (_lock)
        {
            // Snapshots are records and compare by value. A non-Active result with unchanged
            // fields raises no event, but an Active one always does, because it carries the new
            // validate time.
            changed = _current != snapshot;
            _current = snapshot;
        }

        if (changed)
        {
            // The event is raised after the lock is released, so handlers do not run while it is
            // held.
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    private async Task<LicenseSnapshot> RefreshUnderGateAsync(CancellationToken cancellationToken)
    {
        StoredLicense? stored = Loaded(); // lock-only, never via Current.
        if (stored is null)
        {
            Publish(LicenseSnapshot.NoLicense);
            return LicenseSnapshot.NoLicense;
        }

        ValidationResult result = await _worker
            .ValidateAsync(
                stored.Activation.Key,
                stored.Activation.ActivationId,
                stored.Activation.Conditions,
                cancellationToken)
            .ConfigureAwait(false);

        // The time is read after the await, so it marks when the validation finished.
        DateTimeOffset now = _time.GetUtcNow();
        // Example for a non-Active verdict: MaxSeenAt is 10:00. If now is 09:30, nothing is
        // written. If now is 10:05, MaxSeenAt moves to 10:05, which raises the point a later clock
        // rollback is measured against.
        LicenseSnapshot snapshot = Reduce(stored, result, now);

        // Persist MaxSeenAt only when the clock moved strictly forward; an Active verdict also
        // records the tier and the validate time.
        StoredLicense? next =
            snapshot.Status != LicenseStatus.Active
                ? stored.MaxSeenAt is { } observed && observed >= now
                    ? null // Nothing changed.
                    : stored with { MaxSeenAt = now }
                : stored with { LastGoodTier = snapshot.Tier, LastGoodValidateAt = now, MaxSeenAt = now };

        // The cache is advisory offline-grace data: I/O failures are ignored.
        if (next is not null)
        {
            // SetStored updates _stored before it saves, so a failed save still leaves the newer
            // state in memory.
            try
            {
                SetStored(next);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }

        Publish(snapshot);
        return snapshot;
    }

    /// <summary>
    /// Only the gate needs disposing; the injected clients and store are not disposed here.
    /// </summary>
    public void Dispose() => _gate.Dispose();

    // Machine name or fallback label for device-bound activation.
    private static string DeviceLabel()
    {
        string host = Environment.MachineName;
        // A blank machine name falls back to a fixed label, so activation always sends a non-empty
        // label.
        return string.IsNullOrWhiteSpace(host) ? "TELNELIN device" : host;
    }
}
