/*
 * Avatar import result: imported, not a bundle, or a newer format.
 */
namespace TELNELIN.Core.Import;

public enum AvatarImportOutcome
{
    Imported,

    NotATelnelinBundle,

    NewerFormat
}
