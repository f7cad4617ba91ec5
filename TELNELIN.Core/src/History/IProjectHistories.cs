/*
 * Gets a project's history by id, or forgets it.
 */
namespace TELNELIN.Core.History;

public interface IProjectHistories
{
    ProjectHistory HistoryOf(Guid projectId);

    void Forget(Guid projectId);

}
