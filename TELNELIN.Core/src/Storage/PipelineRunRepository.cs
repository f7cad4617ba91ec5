using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Storage;

/// <summary>The stored build-and-upload pipeline runs, in the <c>pipeline_runs</c> collection.</summary>
public sealed class PipelineRunRepository(TelnelinDatabase database)
    : StoredCollection<PipelineRun>(database, "pipeline_runs"), IPipelineRunRepository
{
}
