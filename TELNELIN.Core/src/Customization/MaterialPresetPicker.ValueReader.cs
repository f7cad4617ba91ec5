namespace TELNELIN.Core.Customization;

public static partial class MaterialPresetPicker
{
    private abstract partial class ValueReader
    {
        /// <summary>Whether this source holds a value for the leaf, read the way the capture reads it.</summary>
        public bool Has(MaterialPresetPickerLeaf leaf) => leaf.Kind switch
        {
            MaterialPresetPickerKind.Scalar => Float(leaf.Property) is not null,
            MaterialPresetPickerKind.Color => Color(leaf.Property) is not null,
            MaterialPresetPickerKind.Vector => Vector(leaf.Property) is not null,
            MaterialPresetPickerKind.Tiling => Tiling(leaf.Property) is not null,
            MaterialPresetPickerKind.LilRenderingMode => Mode() is not null,
            MaterialPresetPickerKind.HdrIntensity => Intensity(leaf.Property) is not null,
            _ => false,
        };
    }
}
