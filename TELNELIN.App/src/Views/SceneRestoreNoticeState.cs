using TELNELIN.Core.Domain;

namespace TELNELIN.App.Views;

/// <summary>The open unsaved-scene notice: the project it is about and the edit areas still
/// pending, so a later acknowledgement can be matched against them.</summary>
internal sealed record SceneRestoreNoticeState(Guid ProjectId, SceneEditAreas Pending);
