/*
 * Stages a customization call can report through its IProgress<CustomizationStage> sink.
 */
namespace TELNELIN.Core.Customization;

public enum CustomizationStage
{
    StartingEditor,
    Reading,
    ImportingTexture,
    Syncing,
    InstallingPackages
}
