/*
 * Why lollipop setup is blocked, with None meaning nothing blocks it.
 */
namespace TELNELIN.Core.Customization;

public enum LollipopBlockReason
{
    None,
    PackageMissing,
    PoiyomiFallback,
    PoiyomiMissing
}
