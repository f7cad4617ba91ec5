/*
 * Result of PreviewMaterialsAsync: applied, needs a full sync, or dropped.
 */
namespace TELNELIN.Core.Customization;

public enum MaterialPreviewOutcome
{
    Applied,
    NeedsFullSync,
    Dropped
}
