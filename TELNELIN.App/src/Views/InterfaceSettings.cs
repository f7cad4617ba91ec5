/*
 * Defines an immutable set of interface preferences, where each parameter not supplied takes its
 * listed default.
 */
namespace TELNELIN.App.Views;

/// <summary>
/// Density, Theme, Accent, HeightUnits and ViewportFrameRate are plain strings, so this record
/// checks none of their values.
/// </summary>
public sealed record InterfaceSettings(
    double ZoomPercent = 100.0,
    bool ReduceMotion = false,
    double TextSize = 14.0,
    string Density = "Default",
    bool MaterialEditorAdvanced = false,
    bool AutoAdjustBlendshapes = true,
    string Theme = "System",
    string Accent = "System",
    string HeightUnits = "auto",
    string ViewportFrameRate = "60",
    bool ViewportPostFxOff = false,
    bool LibraryGridView = false);
