namespace TELNELIN.Core.Telemetry;

/// <summary>
/// The offer, after a problem, to leave an e-mail address so the problem can be followed up.
/// </summary>
public interface IProblemContact
{
    /// <summary>The offer waiting for an answer, or null.</summary>
    ProblemContactOffer? Pending { get; }

    /// <summary>Raised when <see cref="Pending"/> changes.</summary>
    event EventHandler? Changed;

    /// <summary>Offers contact for a problem that was reported.</summary>
    void Offer(ProblemKind kind, Guid eventId);

    /// <summary>Sends the contact details for the offer; true when they were accepted.</summary>
    Task<bool> GiveAsync(ProblemContactOffer offer, string email, string? note);

    /// <summary>Declines the offer, optionally for good.</summary>
    void Decline(ProblemContactOffer offer, bool dontAskAgain);
}

/// <summary>Sends the contact details given for an offer; true when the server accepted them.</summary>
public delegate Task<bool> ProblemContactSender(ProblemContactOffer offer, string email, string? note);
