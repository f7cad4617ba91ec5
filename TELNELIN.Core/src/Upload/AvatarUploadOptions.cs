/*
 * Optional settings for an avatar upload; every field defaults to null or false.
 */
namespace TELNELIN.Core.Upload;

public sealed record AvatarUploadOptions(
    string? Name = null,
    string? Description = null,
    string? Visibility = null,
    string? ThumbnailPath = null,
    bool CopyrightAttested = false,
    string? NewRecordName = null
);
