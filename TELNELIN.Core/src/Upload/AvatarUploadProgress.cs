/*
 * Reports the current upload stage, optionally with build progress from the bridge.
 */
using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.Upload;

public sealed record AvatarUploadProgress(
    AvatarUploadStage Stage,
    BridgeBuildProgress? Progress = null
);
