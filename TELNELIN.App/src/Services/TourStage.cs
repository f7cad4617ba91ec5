using Microsoft.UI.Xaml;

namespace TELNELIN.App.Services;

/// <summary>
/// Where a tour callout points and what it says: its target element and the string keys of its
/// title and subtitle. The default value has no target and shows nothing.
/// </summary>
public readonly record struct TourStage(FrameworkElement? Target, string TitleKey, string SubtitleKey);
