namespace TELNELIN.Core.Telemetry;

/// <summary>A first-time step a user reaches, counted once per install.</summary>
public enum UsageMilestone
{
    SetupDone,
    FirstAvatarOpened,
    FirstUploadSucceeded,
}

/// <summary>Whether an upload made a new avatar or updated one.</summary>
public enum UsageUpload
{
    New,
    Update,
}
