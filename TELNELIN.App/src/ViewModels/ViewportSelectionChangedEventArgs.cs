/*
 * Event data for a viewport selection change. Both values are set once in the constructor, and
 * either may be null.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// ビューポートで選択を変えた時の通知引数。
/// Path が null = 選択を外した。
/// </summary>
public sealed class ViewportSelectionChangedEventArgs : EventArgs
{
    public ViewportSelectionChangedEventArgs(string? path, BridgeViewportMarkerSet? markers)
    {
        Path = path;
        Markers = markers;
    }

    public string? Path { get; }

    /// <summary>選択物の位置マーク。</summary>
    public BridgeViewportMarkerSet? Markers { get; }
}
