using CommunityToolkit.Mvvm.ComponentModel;
using TELNELIN.Core.Domain;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// One row of the loose-texture list: the catalog record, where its file lives now (the
/// library folder, or the external path of a reference-mode record), the thumbnail the
/// background load settles into, and whether that file has since gone missing.
/// </summary>
public sealed partial class LibraryTextureRowViewModel : BoundObject
{
    /// <summary>
    /// FilePath is resolved by the caller, so the row never asks the library where its file lives.
    /// </summary>
    public LibraryTextureRowViewModel(LibraryTexture texture, string filePath, string subtitle)
    {
        Texture = texture;
        FilePath = filePath;
        Subtitle = subtitle;
    }

    internal LibraryTexture Texture { get; }

    /// <summary>Current file path of the texture.</summary>
    internal string FilePath { get; }

    public string Name => Texture.DisplayName;

    /// <summary>Kind · dimensions · size, as the loose-texture row promises.</summary>
    public string Subtitle { get; }

    /// <summary>
    /// Thumbnail stays null until the background load lands or a previous row's image is reused;
    /// null shows the placeholder.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ThumbnailVisibility), nameof(PlaceholderVisibility))]
    public partial ImageSource? Thumbnail { get; set; }

    /// <summary>
    /// Exactly one of thumbnail and placeholder is visible at any time, both keyed on Thumbnail
    /// being null.
    /// </summary>
    public Visibility ThumbnailVisibility =>
        Thumbnail is null ? Visibility.Collapsed : Visibility.Visible;

    public Visibility PlaceholderVisibility =>
        Thumbnail is null ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>
    /// Set after construction by the missing-file pass, so a new row shows no badge until that pass
    /// finishes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(MissingBadgeVisibility))]
    public partial bool IsMissing { get; set; }

    public Visibility MissingBadgeVisibility => IsMissing ? Visibility.Visible : Visibility.Collapsed;
}
