using System;
using System.Collections.Generic;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace TELNELIN.App.DesignSystem;

/// <summary>
/// Display density: Compact / Default / Spacious.
///
/// Density NEVER resizes type — text sizes are fixed. It changes vertical row padding
/// and margins only (Compact 0.6x, Default 1x, Spacious 1.5x); horizontal values
/// stay constant.
///
/// The padding of the row containers is applied via the RowPadding / RowMargin
/// attached properties: they hold the base value (Default 1x) and Density re-applies
/// it scaled to the current level, live, as the user changes it.
/// </summary>
public sealed class Density : DependencyObject
{
    public const string Compact = "Compact";
    public const string Default = "Default";
    public const string Spacious = "Spacious";

    private static string _level = Default;

    private Density()
    {
    }

    /// <summary>Raised after the level changes and every padded row has been re-applied.</summary>
    public static event EventHandler? Changed;

    public static string Level
    {
        get => _level;
        set
        {
            // Any unknown or null level falls back to Default, so Level only ever holds one of the
            // three constants.
            var normalized = value is Compact or Spacious ? value : Default;
            // No-op on an unchanged level, so Changed fires only on a real change.
            if (_level == normalized) return;
            _level = normalized;
            // Rows are re-applied before Changed fires, so listeners see the new spacing already
            // in place.
            Reapply(PaddedRows, ApplyPadding);
            Reapply(MarginRows, ApplyMargin);
            Changed?.Invoke(null, EventArgs.Empty);
        }
    }

    private static readonly List<WeakReference<FrameworkElement>> PaddedRows = new();
    private static readonly List<WeakReference<FrameworkElement>> MarginRows = new();

    public static readonly DependencyProperty RowPaddingProperty =
        DependencyProperty.RegisterAttached(
            "RowPadding", typeof(Thickness), typeof(Density),
            new PropertyMetadata(default(Thickness), OnRowPaddingChanged));

    public static Thickness GetRowPadding(DependencyObject element) =>
        (Thickness)element.GetValue(RowPaddingProperty);

    public static void SetRowPadding(DependencyObject element, Thickness value) =>
        element.SetValue(RowPaddingProperty, value);

    public static readonly DependencyProperty RowMarginProperty =
        DependencyProperty.RegisterAttached(
            "RowMargin", typeof(Thickness), typeof(Density),
            new PropertyMetadata(default(Thickness), OnRowMarginChanged));

    public static Thickness GetRowMargin(DependencyObject element) =>
        (Thickness)element.GetValue(RowMarginProperty);

    public static void SetRowMargin(DependencyObject element, Thickness value) =>
        element.SetValue(RowMarginProperty, value);

    /// <summary>Vertical density multiplier for the current level.</summary>
    private static double VerticalScale => _level switch
    {
        Compact => 0.6,
        Spacious => 1.5,
        _ => 1.0
    };

    private static void OnRowPaddingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement element)
        {
            // Applied at once with the current level, then recorded for later level changes.
            ApplyPadding(element);
            // An element registers again each time its RowPadding changes, so the list can hold
            // duplicates; applying twice gives the same result.
            Register(PaddedRows, element);
        }
    }

    private static void OnRowMarginChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is FrameworkElement element)
        {
            ApplyMargin(element);
            Register(MarginRows, element);
        }
    }

    /// <summary>
    /// Sets the element's Padding to the attached RowPadding scaled by the current density level.
    /// </summary>
    private static void ApplyPadding(FrameworkElement element)
    {
        var padding = ScaleVertical(GetRowPadding(element));
        // Padding is declared separately on these types, so each is set through its own type; any
        // other element takes no padding.
        switch (element)
        {
            case Grid grid:
                grid.Padding = padding;
                break;
            case StackPanel panel:
                panel.Padding = padding;
                break;
            case Border border:
                border.Padding = padding;
                break;
            case Control control:
                control.Padding = padding;
                break;
        }
    }

    private static void ApplyMargin(FrameworkElement element) =>
        element.Margin = ScaleVertical(GetRowMargin(element));

    /// <summary>
    /// Only top and bottom scale, rounded to whole pixels; for example Top 10 under Compact becomes
    /// 6 and under Spacious 15.
    /// </summary>
    private static Thickness ScaleVertical(Thickness thickness) => new(
        thickness.Left,
        Math.Round(thickness.Top * VerticalScale),
        thickness.Right,
        Math.Round(thickness.Bottom * VerticalScale));

    /// <summary>
    /// Records a padded row (pruning dead entries so live-added rows do not accumulate),
    /// so Reapply can update it live as the level changes.
    /// </summary>
    private static void Register(List<WeakReference<FrameworkElement>> rows, FrameworkElement element)
    {
        // Prunes dead entries once every 64 adds (at counts 63, 127, …), keeping registration
        // cheap while bounding growth.
        if (rows.Count % 64 == 63)
            rows.RemoveAll(w => !w.TryGetTarget(out _));
        rows.Add(new WeakReference<FrameworkElement>(element));
    }

    /// <summary>
    /// Re-applies one padded-row family to its live elements, dropping entries whose
    /// element has been garbage collected.
    /// </summary>
    private static void Reapply(
        List<WeakReference<FrameworkElement>> rows,
        Action<FrameworkElement> apply)
    {
        // Dead entries are removed first; the TryGetTarget below still guards against one
        // collected mid-loop.
        rows.RemoveAll(w => !w.TryGetTarget(out _));
        foreach (var weak in rows)
        {
            if (weak.TryGetTarget(out var element))
                apply(element);
        }
    }
}
