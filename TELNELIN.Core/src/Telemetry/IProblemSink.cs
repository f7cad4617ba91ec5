namespace TELNELIN.Core.Telemetry;

/// <summary>Takes the problem reports that <see cref="ProblemJournal"/> raises.</summary>
public interface IProblemSink
{
    /// <summary>Handles one raised report.</summary>
    void OnProblem(ProblemReport report);
}
