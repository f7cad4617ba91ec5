/*
 * Tracks the one offer to send contact details after a problem, which a prompt reads through
 * Pending and learns of through Changed. Offer sets the pending offer, and GiveAsync or Decline
 * then clears it, each recording a journal event. GiveAsync hands the address and note to the
 * sender delegate. Decline can switch the offer off in settings.
 */
using TELNELIN.Core.Settings;

namespace TELNELIN.Core.Telemetry;

/// <summary>See <see cref="IProblemContact"/>.</summary>
public sealed class ProblemContact(IAppSettingsService settings, Func<ISessionJournal> journal, ProblemContactSender sender)
    : IProblemContact
{
    readonly IAppSettingsService _settings = settings;
    readonly Func<ISessionJournal> _journal = journal;
    readonly ProblemContactSender _sender = sender;
    readonly Lock _gate = new();
    /// <summary>
    /// _offered is set once and never reset, so one instance makes at most one offer in its
    /// lifetime.
    /// </summary>
    ProblemContactOffer? _pending;
    bool _offered;

    const string OfferedEvent = "ProblemContactOffered";
    const string GivenEvent = "ProblemContactGiven";
    const string DeclinedEvent = "ProblemContactDeclined";

    public ProblemContactOffer? Pending
    {
        get { lock (_gate) { return _pending; } }
    }

    public event EventHandler? Changed;

    public void Offer(ProblemKind kind, Guid eventId)
    {
        // A disabled setting or an empty event id returns early without using up the single offer.
        if (!_settings.Current.ProblemContactOfferEnabled || eventId == Guid.Empty)
        {
            return;
        }

        var offer = new ProblemContactOffer(kind, eventId);
        lock (_gate)
        {
            // Test and set under the lock, so if two failures offer at once only the first becomes
            // pending.
            if (_offered)
            {
                return;
            }

            _offered = true;
            _pending = offer;
        }

        _journal().Record(JournalEventKind.Action, OfferedEvent, new Dictionary<string, string>
        {
            ["kind"] = kind.ToString(),
        });
        Changed?.Invoke(this, EventArgs.Empty);
    }

    public async Task<bool> GiveAsync(ProblemContactOffer offer, string email, string? note)
    {
        // Invalid input returns false before Clear, so the prompt stays open for a correction.
        if (!ProblemContactRules.IsValidEmail(email) || !ProblemContactRules.IsValidNote(note))
        {
            return false;
        }

        // Decided the moment they send: however the send goes, the prompt is gone.
        Clear(offer);

        // A whitespace-only note counts as none, and the journal records only whether a note came,
        // never its text.
        note = string.IsNullOrWhiteSpace(note) ? null : note.Trim();
        var accepted = false;
        try
        {
            accepted = await _sender(offer, email.Trim(), note).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
            // A failed send counts as not accepted and is still journaled.
            accepted = false;
        }

        _journal().Record(JournalEventKind.Action, GivenEvent, new Dictionary<string, string>
        {
            ["kind"] = offer.Kind.ToString(),
            ["note"] = note is null ? "false" : "true",
            ["accepted"] = accepted ? "true" : "false",
        });
        return accepted;
    }

    public void Decline(ProblemContactOffer offer, bool dontAskAgain)
    {
        Clear(offer);
        if (dontAskAgain)
        {
            // With the setting off, every later Offer call returns at its first check.
            _settings.Update(s => s with { ProblemContactOfferEnabled = false });
        }

        _journal().Record(JournalEventKind.Action, DeclinedEvent, new Dictionary<string, string>
        {
            ["kind"] = offer.Kind.ToString(),
            ["remembered"] = dontAskAgain ? "true" : "false",
        });
    }

    void Clear(ProblemContactOffer offer)
    {
        lock (_gate)
        {
            // An offer other than the pending one leaves Pending alone, yet Changed is raised
            // either way.
            if (_pending == offer)
            {
                _pending = null;
            }
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }
}
