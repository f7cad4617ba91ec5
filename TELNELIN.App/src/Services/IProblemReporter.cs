using TELNELIN.Core.Telemetry;

namespace TELNELIN.App.Services;

/// <summary>
/// The app's problem-report handling: takes each raised report, and holds the one offer the
/// window asks the person about.
/// </summary>
public interface IProblemReporter : IProblemSink
{
    /// <summary>The report being asked about, or <c>null</c>.</summary>
    ProblemReport? PendingOffer { get; }

    /// <summary>Raised when the offer appears or is answered.</summary>
    event EventHandler? OfferChanged;

    /// <summary>Records the person's answer to <paramref name="report"/>, sending it when asked to.</summary>
    void Answer(ProblemReport report, bool send, bool remember);
}
