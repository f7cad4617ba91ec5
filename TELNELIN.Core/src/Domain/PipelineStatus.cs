/*
 * State of a pipeline run: pending, running, or one of three ends.
 */
namespace TELNELIN.Core.Domain;

public enum PipelineStatus
{
    Pending,
    Running,
    Succeeded,
    Failed,
    Cancelled
}
