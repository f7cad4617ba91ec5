using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored build-and-upload pipeline runs.</summary>
public interface IPipelineRunRepository
{
    /// <summary>Inserts the run or replaces the stored one with the same id.</summary>
    void Upsert(PipelineRun run);
}
